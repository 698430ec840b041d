/*
 * Static vector helpers: in-place rotations of a Vector3 about each axis, plus a 2D dot product on
 * loose components.
 */
using UnityEngine;

public class VectorUtil
{
	/// <summary>
	/// Angle is in radians, as Mathf.Sin and Mathf.Cos take it. Example: (1,0,0) turned by π/2
	/// becomes (0,1,0).
	/// </summary>
	public static void RotateZ(ref Vector3 v, float angle)
	{
		float sin = Mathf.Sin(angle);
		float cos = Mathf.Cos(angle);
		// Copies the old components first, because v.x is overwritten before v.y is computed.
		float x = v.x;
		float y = v.y;
		v.x = cos * x - sin * y;
		v.y = cos * y + sin * x;
	}

	public static void RotateY(ref Vector3 v, float angle)
	{
		float sin = Mathf.Sin(angle);
		float cos = Mathf.Cos(angle);
		float x = v.x;
		float z = v.z;
		v.x = cos * x + sin * z;
		v.z = cos * z - sin * x;
	}

	public static void RotateX(ref Vector3 v, float angle)
	{
		float sin = Mathf.Sin(angle);
		float cos = Mathf.Cos(angle);
		float y = v.y;
		float z = v.z;
		v.y = cos * y - sin * z;
		v.z = cos * z + sin * y;
	}

	public static float Dot2d(float xa, float ya, float xb, float yb)
	{
		Vector2 lhs = new Vector2(xa, ya);
		Vector2 rhs = new Vector2(xb, yb);
		return Vector2.Dot(lhs, rhs);
	}
}
