/*
 * Base component whose protected Controllable flag is set only through SetControllable.
 */
using UnityEngine;

[AddComponentMenu("UnityFS/Base/AircraftAttachment")]
public class AircraftAttachment : MonoBehaviour
{
	protected bool Controllable;
    
    public void SetControllable(bool enable)
    {
	    Controllable = enable;
    }
}
