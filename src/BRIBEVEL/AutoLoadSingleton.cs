/*
 * Singleton built from a prefab loaded from Resources at a path equal to T's full type name,
 * either synchronously on first access or through a coroutine.
 */
using System.Collections;
using UnityEngine;

namespace BRIBEVEL
{
	public abstract class AutoLoadSingleton<T> : Singleton<T> where T : MonoBehaviour
	{
		static protected new T Instance
		{
			get
			{
				var instance = Singleton<T>.Instance;
				if (instance)
				{
					return instance;
				}
				Create();
				return Singleton<T>.Instance;
			}
		}

		public static IEnumerator CreateAsync()
		{
			var name = typeof(T).FullName ?? "empty";

			var request = Resources.LoadAsync(name);
			yield return request;

			var component = Object.Instantiate(((GameObject) request.asset).GetComponent<T>());
			component.name = name;
			Singleton<T>.Instance = component;
		}

		public static void Create()
		{
			if (_quitting || Singleton<T>.Instance)
			{
				return;
			}
			GameObject original = Resources.Load(typeof(T).FullName) as GameObject;
			// With no such prefab, or no T on it, nothing is registered and Instance stays null.
			if (original == null)
			{
				return;
			}
			T component = original.GetComponent<T>();
			if (component != null)
			{
				// Instantiating the component clones its whole GameObject, and the clone is
				// renamed to the type name in place of Unity's default clone name.
				T singleton = Object.Instantiate(component);
				if (singleton)
				{
					singleton.name = typeof(T).FullName;
					Singleton<T>.Instance = singleton;
				}
			}
		}

		virtual protected void OnApplicationQuit()
		{
			_quitting = true;
		}
		
		static private bool _quitting = false;
	}
}
