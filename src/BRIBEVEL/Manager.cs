/*
 * Base for scene-placed managers: Awake throws if an instance is already registered, else keeps
 * the object across scene loads.
 */
using UnityEngine;

namespace BRIBEVEL
{
    public abstract class Manager<T> : Singleton<T> where T : MonoBehaviour
    {
        protected virtual void Awake()
        {
            if (Singleton<T>.IsValid)
                throw new UnityEngine.UnityException("Duplicated manager");
            DontDestroyOnLoad(gameObject);
        }
    }
}
