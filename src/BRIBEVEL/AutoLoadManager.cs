/*
 * Awake keeps the object across scene loads only while no instance of T is registered yet.
 */
using UnityEngine;

namespace BRIBEVEL
{
    public abstract class AutoLoadManager<T> : AutoLoadSingleton<T> where T : MonoBehaviour
    {
        protected virtual void Awake()
        {
            if (!Singleton<T>.IsValid)
            {
                DontDestroyOnLoad(gameObject);
            }
        }
    }
}
