/*
 * Shows or hides the alert widget based on unread news, checked on enable and on remote config
 * change.
 */
using UnityEngine;

public class NewsAlert : MonoBehaviour
{
    void OnEnable()
    {
        _alert.gameObject.SetActive(NewsScreen.HasUnreadNews);
    }

    void OnRemoteConfigChanged()
    {
        _alert.gameObject.SetActive(NewsScreen.HasUnreadNews);
    }

    [SerializeField] UIWidget _alert;
}
