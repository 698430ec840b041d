using UnityEngine;

namespace Framework
{
    /// <summary>
    /// How objects are made and removed, so a pool can stand in for Unity's own functions.
    /// BRIBEVEL.Core.UnityObjectManager.Default forwards to them.
    /// </summary>
    public interface IUnityObjectManager
    {
        Object Instantiate(Object original);
        Object Instantiate(Object original, Vector3 position, Quaternion rotation);
        void Destroy(Object obj, float t);
        void DestroyImmediate(Object obj, bool allowDestroyingAssets);
    }
}
