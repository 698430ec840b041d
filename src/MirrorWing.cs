/*
 * Empty component that runs in edit mode and is listed under UnityFS/Helpers/Mirror Wing.
 */
using UnityEngine;

[AddComponentMenu("UnityFS/Helpers/Mirror Wing")]
[ExecuteInEditMode]
public class MirrorWing : MonoBehaviour
{
}
