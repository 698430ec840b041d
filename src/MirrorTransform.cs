/*
 * Copies the selected parts of another transform onto this object at Start and every frame: world
 * position, rotation and active state in the hierarchy.
 */
using UnityEngine;

public class MirrorTransform : MonoBehaviour
{
    [SerializeField] Transform _transform;
    [SerializeField] bool _position;
    [SerializeField] bool _rotation;
    [SerializeField] bool _activeState;

    void Start()
    {
        Mirror();
    }

    void Update()
    {
        Mirror();
    }

    void Mirror()
    {
        if (_position)
        {
            transform.position = _transform.position;
        }
        if (_rotation)
        {
            transform.rotation = _transform.rotation;
        }
        // Once this object is deactivated its Update stops, so it cannot turn itself back on.
        if (_activeState && gameObject.activeInHierarchy != _transform.gameObject.activeInHierarchy)
        {
            gameObject.SetActive(_transform.gameObject.activeInHierarchy);
            Debug.Log("aaa");
        }
    }
}
