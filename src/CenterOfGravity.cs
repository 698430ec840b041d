/*
 * Each frame sets the root's Rigidbody center of mass to this object's local position and draws a
 * blue cross there; in the editor, a red sphere marks the spot.
 */
using UnityEngine;

[AddComponentMenu("UnityFS/Dynamics/Center Of Gravity")]
public class CenterOfGravity : AircraftAttachment{
	
	GameObject Root;

	public void Start(){
		Root = this.gameObject.transform.root.gameObject;
	}

	public void Update(){
		var rb = Root.GetComponent<Rigidbody>();
		if (null != rb) {
			// localPosition is relative to the parent, while centerOfMass is in the root's local
			// space.
			rb.centerOfMass = this.gameObject.transform.localPosition;
	    }

		Debug.DrawLine ((this.gameObject.transform.position-this.gameObject.transform.up*1f), (this.gameObject.transform.position+this.gameObject.transform.up*1f), Color.blue);
		Debug.DrawLine ((this.gameObject.transform.position-this.gameObject.transform.right*1f), (this.gameObject.transform.position+this.gameObject.transform.right*1f), Color.blue);

	}

	public void OnDrawGizmos(){
		Gizmos.color = Color.red;
		Gizmos.DrawSphere (transform.position, 0.1f);
	}
}
