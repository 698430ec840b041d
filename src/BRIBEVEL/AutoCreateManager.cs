/*
 * Base for auto-created managers: Awake throws when an instance is already registered, otherwise
 * keeps the object across scene loads.
 */
using UnityEngine;

namespace BRIBEVEL
{
    public abstract class AutoCreateManager<T> : AutoCreateSingleton<T> where T : MonoBehaviour
    {
        protected virtual void Awake()
        {
            if (Singleton<T>.IsValid)
                throw new UnityEngine.UnityException("Duplicated manager");
            DontDestroyOnLoad(gameObject);
        }
    }
}
