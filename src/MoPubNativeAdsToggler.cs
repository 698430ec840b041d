/*
 * Editor helper that, in edit mode, hides its own object from the hierarchy and from saving and
 * deactivates every direct child; in play mode it disables itself.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MoPubNativeAdsToggler : MonoBehaviour
{
    void Awake()
    {
        if (Application.isPlaying)
        {
            enabled = false;
        }
    }

    // Update is called once per frame
    void Update()
    {
        gameObject.hideFlags = HideFlags.HideAndDontSave;

        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
    }
}
