using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Attaching this script to a widget will have it load the specified level on click.
/// </summary>

[AddComponentMenu("NGUI/Examples/Load Level On Click")]
public class LoadLevelOnClick : MonoBehaviour
{
	public string levelName;
	/// <summary>
	/// NGUI sends OnClick. A null or empty name does nothing instead of trying to load.
	/// </summary>
	void OnClick () { if (!string.IsNullOrEmpty(levelName)) { SceneManager.LoadScene(levelName); } }
}
