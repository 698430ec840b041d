/*
 * Stores three Inspector-edited animation curves, CL, CD and CM, with no logic.
 */
using UnityEngine;

[AddComponentMenu("UnityFS/Dynamics/Aerofoil")]
public class Aerofoil : MonoBehaviour 
{
	public AnimationCurve CL;
	public AnimationCurve CD;
	public AnimationCurve CM;
}
