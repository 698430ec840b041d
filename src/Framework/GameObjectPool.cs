/*
 * Pools GameObject instances by their original. _originals maps each instance this pool created to
 * its prefab, and _free stacks that prefab's deactivated instances. Instantiate pops a live free
 * instance or creates and records a new one. Destroy and DestroyImmediate reset and deactivate
 * recorded instances instead of destroying them, and pass non-GameObjects and unrecorded objects
 * to Unity.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Framework
{
    /// <summary>
    /// Reuses game objects: Destroy deactivates an instance it made and keeps it for the next
    /// Instantiate of the same original. Other objects go to Unity's functions.
    /// </summary>
    public class GameObjectPool : MonoBehaviour, IUnityObjectManager
    {
        /// <summary>
        /// Told when its object goes back to the pool, to put itself back in its first state.
        /// </summary>
        public interface IPoolable
        {
            void PoolReset(GameObject original);
        }

        /// <summary>
        /// Entries are kept after release, so a reused instance is still recognised on its next
        /// Destroy.
        /// </summary>
        private readonly Dictionary<GameObject, GameObject> _originals = new Dictionary<GameObject, GameObject>();
        private readonly Dictionary<GameObject, Stack<GameObject>> _free = new Dictionary<GameObject, Stack<GameObject>>();

        public Object Instantiate(Object original)
        {
            var go = original as GameObject;
            // Without a given position, the copy takes the original's own position and rotation,
            // so a prefab saved at (0, 2, 0) spawns there.
            return go ? Instantiate(original, go.transform.position, go.transform.rotation) : Object.Instantiate(original);
        }

        public Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var go = original as GameObject;
            if (!go)
            {
                return Object.Instantiate(original, position, rotation);
            }
            Stack<GameObject> free;
            // Instances destroyed by other code test false and are dropped here, one by one, until
            // a live one turns up or the stack is empty.
            while (_free.TryGetValue(go, out free) && free.Count > 0)
            {
                var instance = free.Pop();
                if (instance)
                {
                    instance.transform.position = position;
                    instance.transform.rotation = rotation;
                    // Activation comes after the move, so OnEnable handlers already see the new
                    // position and rotation.
                    instance.SetActive(true);
                    return instance;
                }
            }
            var created = Object.Instantiate(go, position, rotation);
            _originals[created] = go;
            return created;
        }

        public void Destroy(Object obj, float t)
        {
            var go = obj as GameObject;
            if (go && _originals.ContainsKey(go))
            {
                // With t <= 0 the coroutine runs Release before returning, since nothing is
                // yielded; otherwise it waits in scaled time.
                StartCoroutine(ReleaseLater(go, t));
            }
            else
            {
                Object.Destroy(obj, t);
            }
        }

        public void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            var go = obj as GameObject;
            if (go && _originals.ContainsKey(go))
            {
                // A recorded instance is released at once, and allowDestroyingAssets has no effect
                // on it.
                Release(go);
            }
            else
            {
                Object.DestroyImmediate(obj, allowDestroyingAssets);
            }
        }

        private IEnumerator ReleaseLater(GameObject instance, float t)
        {
            if (t > 0f)
            {
                yield return new WaitForSeconds(t);
            }
            // The instance may have been destroyed during the wait, in which case nothing is
            // released.
            if (instance)
            {
                Release(instance);
            }
        }

        private void Release(GameObject instance)
        {
            var original = _originals[instance];
            // Passing true includes inactive children, and the resets run before the object is
            // deactivated.
            foreach (var behaviour in instance.GetComponentsInChildren<MonoBehaviour>(true))
            {
                var poolable = behaviour as IPoolable;
                if (poolable != null)
                {
                    poolable.PoolReset(original);
                }
            }
            instance.SetActive(false);
            Stack<GameObject> free;
            if (!_free.TryGetValue(original, out free))
            {
                _free[original] = free = new Stack<GameObject>();
            }
            // Releasing the same instance twice would otherwise push it twice and hand it to two
            // callers.
            if (!free.Contains(instance))
            {
                free.Push(instance);
            }
        }
    }
}
