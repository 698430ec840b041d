/*
 * Each frame maps the quality level to Shader.globalMaximumLOD as (level + 1) × 100, so level 2
 * gives 300, and writes it only when it changes.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("NGUI/Examples/Shader Quality")]
public class ShaderQuality : MonoBehaviour
{
	/// <summary>
	/// Starting at 600 means that at level 5 nothing is written at first.
	/// </summary>
	int mCurrent = 600;

	void Update ()
	{
		int lod = (QualitySettings.GetQualityLevel() + 1) * 100;

		if (mCurrent != lod)
		{
			mCurrent = lod;
			Shader.globalMaximumLOD = mCurrent;
		}
	}
}
