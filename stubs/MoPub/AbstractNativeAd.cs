// Stand-in for the MoPub SDK's native-ad base component (the ad network is not rebuilt): no native ad is ever served.
using UnityEngine;

public abstract class AbstractNativeAd : MonoBehaviour
{
}
