/*
 * Sets the object's local scale to a fixed value after every frame's updates, in the editor as
 * well.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ForceScale : MonoBehaviour
{
    [SerializeField]
    private Vector3 _scale;

    private void LateUpdate()
    {
        transform.localScale = _scale;
    }
}
