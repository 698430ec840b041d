/*
 * Base for one-per-type MonoBehaviours: a static field caches the instance, found by a scene
 * search when unset, and OnDestroy clears it when the registered object goes away.
 */
using UnityEngine;

namespace BRIBEVEL
{
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static private T _instance;

        protected static T Instance
        {
            get
            {
                if (_instance)
                    return _instance;

                _instance = FindObjectOfType(typeof(T)) as T;

                if (_instance)
                    return _instance;

                return null;
            }

            set => _instance = value;
        }

        /// <summary>
        /// Checks only the cached field, without searching the scene.
        /// </summary>
        public static bool IsValid => _instance != null;

        protected virtual void OnDestroy()
        {
            if (_instance == this)
                Clear();
        }

        public void Clear()
        {
            _instance = null;
        }

        /// <summary>
        /// Destroys the registered instance's GameObject immediately rather than at the end of the
        /// frame.
        /// </summary>
        public void Reset()
        {
            if (_instance != null)
                DestroyImmediate(_instance.gameObject);
        }
    }   
}
