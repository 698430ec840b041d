/*
 * Slides a pedal along a local axis in proportion to the controller's axis input, starting from
 * the local position it had at Start.
 */
using UnityEngine;

[AddComponentMenu("UnityFS/Cockpit/Rudder Pedal")]
public class RudderPedal : MonoBehaviour
{
	public Vector3 TranslateAxis = Vector3.forward;
	public float DeflectionMeters = 0.1f;
	
	[HideInInspector]
	public InputController Controller = new InputController();
	private Vector3 InitialPosition = Vector3.zero;
	
	void Start ()
	{
		InitialPosition = this.transform.localPosition;
		// Normalizing makes DeflectionMeters the travel at full input; for example, input 0.5 with
		// 0.1 gives 0.05.
		TranslateAxis.Normalize();
	}
	
	void Update ()
	{
		float effective = Controller.GetAxisInput() * DeflectionMeters;
		
		// The position is rebuilt from the start point each frame, so offsets never accumulate.
		this.transform.localPosition = InitialPosition;
		this.transform.localPosition += TranslateAxis * effective;
	}

}
