using UnityEngine;

/// <summary>
/// Keeps the last snapshot of the scene's airplane, to put it back there after a crash.
/// </summary>
public class CheckpointController : MonoBehaviour
{
    private Airplane.AirplaneSnapshot _checkpoint;

    public bool HasCheckPoint
    {
        get { return _checkpoint != null; }
    }

    public void SaveCheckPoint()
    {
        _checkpoint = FindObjectOfType<Airplane>().Snapshot();
    }

    public void RestoreCheckPoint()
    {
        FindObjectOfType<Airplane>().RestoreSnapshot(_checkpoint);
    }
}
