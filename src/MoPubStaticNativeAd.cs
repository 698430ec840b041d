/*
 * Concrete native ad type that adds no members to its abstract base.
 */
using UnityEngine;

public class MoPubStaticNativeAd : AbstractNativeAd
{
}
