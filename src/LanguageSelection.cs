/*
 * Fills the popup with the known languages, selects the current one, and writes later choices back
 * to Localization.language.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Language Selection")]
[RequireComponent(typeof(UIPopupList))]
public class LanguageSelection : MonoBehaviour
{
	private UIPopupList mList;

	private void Start()
	{
		mList = GetComponent<UIPopupList>();
		// With no known languages, the popup keeps its existing items but still gets the handler.
		if (Localization.knownLanguages != null)
		{
			mList.items.Clear();
			for (int i = 0; i < Localization.knownLanguages.Length; i++)
			{
				mList.items.Add(Localization.knownLanguages[i]);
			}
			mList.value = Localization.language;
		}
		EventDelegate.Add(mList.onChange, OnChange);
	}

	private void OnChange()
	{
		Localization.language = UIPopupList.current.value;
	}
}
