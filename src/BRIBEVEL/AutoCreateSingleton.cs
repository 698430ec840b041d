/*
 * Singleton that builds itself on demand: reading Instance or calling Create adds T to a new
 * GameObject named after its full type name, unless one exists or the application is quitting.
 */
using UnityEngine;

namespace BRIBEVEL
{
	public abstract class AutoCreateSingleton<T> : Singleton<T> where T : MonoBehaviour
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

		public static void Create()
		{
			if (!_quitting && Singleton<T>.Instance == null)
			{
				GameObject go = new GameObject(typeof(T).FullName);
				Singleton<T>.Instance = go.AddComponent<T>();
			}
		}

		virtual protected void OnApplicationQuit()
		{
			_quitting = true;
		}
		
		/// <summary>
		/// Static per closed generic type, so it blocks re-creation only for this T.
		/// </summary>
		static private bool _quitting = false;
	}
}
