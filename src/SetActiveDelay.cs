/*
 * Sets the configured object's active state to _active once _delay seconds have passed after
 * Start, using a coroutine on this component.
 */
using UnityEngine;
using System.Collections;

public class SetActiveDelay : MonoBehaviour
{
    [SerializeField]
    private GameObject _gameObject;
    [SerializeField]
    private float _delay;
    [SerializeField]
    private bool _active;

    void Start()
    {
        ActiveDelay(_gameObject, _active, _delay);
    }

    void ActiveDelay(GameObject gameObject, bool active, float delay)
    {
        StartCoroutine(SetActiveDelayCoroutine(gameObject, active, delay));
    }

    IEnumerator SetActiveDelayCoroutine(GameObject gameObject, bool active, float delay)
    {
        // Coroutines stop when this component's object is deactivated or destroyed, and in that
        // case the change never happens.
        yield return new WaitForSeconds(delay);
        gameObject.SetActive(active);
    }
}
