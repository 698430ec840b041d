// Stand-in for the publisher SDK's native dialog manager DialogMgr (the channel SDK is not rebuilt): dialogs go to the log.
using UnityEngine;

public class DialogMgr
{
    public static readonly DialogMgr _Instance = new DialogMgr();

    public void ShowDialog(string text)
    {
        Debug.Log("[DialogMgr] " + text);
    }
}
