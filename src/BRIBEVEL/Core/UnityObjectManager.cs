using UnityEngine;
using Framework;

namespace BRIBEVEL.Core
{
    /// <summary>
    /// Wraps all unity object manipulation functions, so that clients can
    /// specify how their objects are instantiated. Provides a default
    /// implementation that forwards to the Unity object functions.
    /// </summary>
    public static class UnityObjectManager
    {
        /// <summary>
        /// Forwards straight to UnityEngine.Object. Clients that need different instantiation
        /// provide their own IUnityObjectManager.
        /// </summary>
        public static readonly IUnityObjectManager Default = new DefaultUnityObjectManager();

        /// <summary>
        /// A field-less struct. Stored in the interface field, it is boxed once, and every use of
        /// Default shares that box.
        /// </summary>
        struct DefaultUnityObjectManager : IUnityObjectManager
        {
            public Object Instantiate(Object original)
            {
                return Object.Instantiate(original);
            }
            public Object Instantiate(Object original, Vector3 position, Quaternion rotation)
            {
                return Object.Instantiate(original, position, rotation);
            }
            public void Destroy(Object obj, float t)
            {
                Object.Destroy(obj, t);
            }
            public void DestroyImmediate(Object obj, bool allowDestroyingAssets)
            {
                Object.DestroyImmediate(obj, allowDestroyingAssets);
            }
        }
    }
}
