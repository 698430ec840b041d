/*
 * Spins the object continuously by rotationsPerSecond full turns per second on each axis. With a
 * Rigidbody it rotates through MoveRotation in FixedUpdate; without one it rotates the transform
 * in Update.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Examples/Spin")]
public class Spin : MonoBehaviour
{
	public Vector3 rotationsPerSecond = new Vector3(0f, 0.1f, 0f);

	Rigidbody mRb;
	Transform mTrans;

	void Start ()
	{
		mTrans = transform;
		// Looked up once, so a Rigidbody added later is not used.
		mRb = GetComponent<Rigidbody>();
	}

	void Update () { if (mRb == null) ApplyDelta(Time.deltaTime); }
	void FixedUpdate () { if (mRb != null) ApplyDelta(Time.deltaTime); }

	/// <summary>
	/// Rotate the game object.
	/// </summary>
    public void ApplyDelta(float delta)
    {
        // Turns become degrees: 0.1 turns per second over 0.02 s gives 0.72 degrees.
        delta *= 360;
        Quaternion r = Quaternion.Euler(rotationsPerSecond * delta);

        if (mRb == null)
        {
            mTrans.rotation *= r;
        }
        else
        {
            mRb.MoveRotation(mRb.rotation * r);
        }
    }
}
