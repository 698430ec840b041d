/*
 * Takes the mouse offset from the screen centre, scales it to -1 to 1 and divides it by range. The
 * value is eased toward each frame, and it tilts the object away from its start rotation by up to
 * degrees on each axis.
 */
using UnityEngine;

/// <summary>
/// Smoothly rotates an object to match the mouse.
/// </summary>

[AddComponentMenu("NGUI/Examples/Pan With Mouse")]
public class PanWithMouse : MonoBehaviour
{
	public Vector2 degrees = new Vector2(5f, 3f);
	public float range = 1f;

	Transform mTrans;
	Quaternion mStart;
	Vector2 mRot = Vector2.zero;

	void Start ()
	{
		mTrans = transform;
		mStart = mTrans.localRotation;
	}

	void Update ()
	{
		float delta = RealTime.deltaTime;

		Vector3 pos = Input.mousePosition;
		float halfWidth = Screen.width * 0.5f;
		float halfHeight = Screen.height * 0.5f;

		if (range < 0.1f) range = 0.1f;
		// With range 1, the screen edge gives 1, which is 5 degrees of yaw. With range 0.5, the
		// full value is reached a quarter of the width from the centre.
		float x = Mathf.Clamp((pos.x - halfWidth) / halfWidth / range, -1f, 1f);
		float y = Mathf.Clamp((pos.y - halfHeight) / halfHeight / range, -1f, 1f);
		// The blend factor is delta × 5, so the motion follows RealTime.deltaTime.
		mRot = Vector2.Lerp(mRot, new Vector2(x, y), delta * 5f);

		mTrans.localRotation = mStart * Quaternion.Euler(-mRot.y * degrees.y, mRot.x * degrees.x, 0f);
	}
}
