using UnityEngine;

public class LookAtCamera : MonoBehaviour {
	
	[SerializeField]
	Transform _targetCamera;
	// Update is called once per frame
	void Update () {
		// Camera.main is null when no camera is tagged MainCamera. The object then keeps its
		// current rotation.
		if(Camera.main != null)
		{			
			transform.LookAt(Camera.main.transform.position);
		}
	}
}
