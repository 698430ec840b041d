using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Adds nothing of its own; all behaviour comes from AbstractNativeAd.
/// </summary>
public class MoPubStaticNativeAd : AbstractNativeAd
{
}
