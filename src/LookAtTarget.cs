using UnityEngine;

/// <summary>
/// Smoothly rotate an object to look at the specified target.
/// Reuseable, and works in both 2D and 3D modes.
/// </summary>

[AddComponentMenu("NGUI/Examples/Look At Target")]
public class LookAtTarget : MonoBehaviour
{
	public float speed = 8f;
	public int level = 0;
	public Transform target;

	Transform mTrans;

	void Start () { mTrans = transform; }

	void LateUpdate()
	{
		if (target != null)
		{
		

			Vector3 dir = target.position - mTrans.position;

		

			// Skips a near-zero direction, since LookRotation gives no usable rotation for it.
			if (dir.magnitude > 0.001f)
			{
				Quaternion rot = Quaternion.LookRotation(dir);
				// The fraction is clamped to 1 so a long frame snaps to the target. For example,
				// speed 8 at 0.05 s turns 0.4 of the way.
				mTrans.rotation = Quaternion.Slerp(mTrans.rotation, rot, Mathf.Clamp01(speed * Time.deltaTime));
			}
		}
	}
}
