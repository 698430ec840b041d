/*
 * Static helpers for a Unity game: LINQ and string extensions, XOR and hash-string helpers, an
 * editor-only debug cross, coroutines that wait in real or fixed time, transform and texture
 * sizing helpers, and a serializable particle spawner that throttles repeats.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System;
using System.Text;
using System.Linq;


namespace FlighPilot
{
	public static class Utils
	{
		#region Extenders
		public static IEnumerable<TSource> Compact<TSource> (this IEnumerable<TSource> list)
		{
			// Filters lazily, so nulls are dropped as the result is enumerated.
			return list.Where (element => element != null);
		}

		/// <summary>
		/// XORing each byte with the same key twice cancels out, so one method both encodes and
		/// decodes.
		/// </summary>
		public static string EncryptDecrypt(string text, byte key) 
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            for (int i = 0; i < bytes.Length; i++) 
            {
                bytes[i] = (Byte)(bytes[i] ^ key);
            }
            return Encoding.ASCII.GetString(bytes);
        }

		/// <summary>
		/// Returns the digest as lowercase hex, two characters per byte, 32 in total for MD5.
		/// </summary>
		public static string CalculateMD5Hash(string data)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            var dataBytes = Encoding.ASCII.GetBytes(data);
            var hash = md5.ComputeHash(dataBytes);
            var sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }

            return sb.ToString().ToLower();
        }
		
		/// <summary>
		/// Key and data are read as UTF-8; the result is 40 lowercase hex characters.
		/// </summary>
		public static string CalculateHMACSHA1Hash(string data, string key)
		{
			SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
			sha1.Initialize();
			var hmacsha1 = new HMACSHA1(Encoding.UTF8.GetBytes(key));
			var dataBytes = Encoding.UTF8.GetBytes(data);
			var hash = hmacsha1.ComputeHash(dataBytes);         
			var sb = new StringBuilder();
			
			for (int i = 0; i < hash.Length; i++)
			{
				sb.Append(hash[i].ToString("X2"));
			}
			
			return sb.ToString().ToLower();
		}

		public static string NullIfEmpty (this string x) { return string.IsNullOrEmpty (x) ? null : x; }
		#endregion

		#region Debug methods
		/// <summary>
		/// Calls are compiled out unless UNITY_EDITOR is defined. Draws three lines of length size,
		/// centred on position, one along each axis.
		/// </summary>
		[System.Diagnostics.Conditional("UNITY_EDITOR")]
		public static void DrawCross (Vector3 position, float size, Color color, float duration)
		{
			Debug.DrawLine (position - Vector3.right * size / 2, position + Vector3.right * size / 2, color, duration);
			Debug.DrawLine (position - Vector3.up * size / 2, position + Vector3.up * size / 2, color, duration);
			Debug.DrawLine (position - Vector3.forward * size / 2, position + Vector3.forward * size / 2, color, duration);
		}
		#endregion


		/// <summary>
		/// Averaging three uniform draws keeps the result within [min, max] but clusters it near
		/// the middle; for 0 and 9 the mean is 4.5.
		/// </summary>
		public static float normalRandomRange (float min, float max) { return (UnityEngine.Random.Range (min, max) + UnityEngine.Random.Range (min, max) + UnityEngine.Random.Range (min, max)) / 3; }

		
		/// <summary>
		/// Items count as duplicates when their GetHashCode values match, and each item is checked
		/// only against list1, so repeats inside list2 are all added.
		/// </summary>
		public static List<T> Union<T>(List<T> list1, List<T> list2) {
			List<T> union = new List<T>(list1);
			foreach (T item in list2) {
				bool found = false;
				foreach (T existing in list1) {
					if (existing.GetHashCode() == item.GetHashCode())
						found = true;
				}
				if (!found)
					union.Add(item);
			}
			return union;
		}

		/// <summary>
		/// Measures real time, so it keeps running when Time.timeScale is zero.
		/// </summary>
		public static IEnumerator WaitForSecondsNoTimeScale (float seconds)
		{
			float time = Time.realtimeSinceStartup;
			while (Time.realtimeSinceStartup - time < seconds) {
				yield return null;
			}
		}

		/// <summary>
		/// Adds one fixedDeltaTime per physics step; 0.05 seconds at 0.02 per step takes 3 steps.
		/// </summary>
		public static IEnumerator WaitForSecondsFixed (float seconds)
		{
			float time = 0f;
			while (time < seconds) {
				time += Time.fixedDeltaTime;
				yield return new WaitForFixedUpdate();
			}
		}
		
		/// <summary>
		/// breakCheck runs before each step and ends the wait early once it returns true.
		/// </summary>
		public static IEnumerator WaitForSecondsFixed (float seconds, Func<bool> breakCheck)
		{
			float time = 0f;
			while (time < seconds && !breakCheck()) {
				time += Time.fixedDeltaTime;
				yield return new WaitForFixedUpdate();
			}
		}
		
		public static T GetComponentUpwards<T> (this GameObject go) where T : Component
		{
			return GetComponentUpwards<T> (go.transform);
		}
		
		/// <summary>
		/// Checks the component's own object first, then each parent, returning the nearest match
		/// or null at the root.
		/// </summary>
		public static T GetComponentUpwards<T> (this Component component) where T : Component
		{
			for (Transform current = component.transform; current != null; current = current.parent) {
				T found = current.GetComponent<T>();
				if (found) {
					return found;
				}
			}
			return null;
		}
		
		public static void ResetLocal (this Transform value)
		{
			value.localPosition = Vector3.zero;
			value.localRotation = Quaternion.identity;
			value.localScale = Vector3.one;
		}

		/// <summary>
		/// Each axis over its target scales the whole vector, keeping proportions; (4,2,1) with
		/// target (2,2,2) becomes (2,1,0.5). Zero axes are skipped.
		/// </summary>
		public static Vector3 ResizeToFit (this Vector3 value, Vector3 target)
		{            
			for (int i = 0; i < 3; i++) {
				if (target [i] != 0 && value [i] != 0 && value [i] > target [i]) {
					value *= target [i] / value [i]; 
				}
			}
			return value;
		}

		public static void MainTextureKeepWidth (this UITexture value, Texture texture)
		{
			value.mainTexture = texture;
			// Height follows the texture's aspect from the current x scale; a 200x100 texture with
			// x 2 gives y 1.
			value.transform.localScale = new Vector3 (value.transform.localScale.x, texture.height * value.transform.localScale.x / texture.width, value.transform.localScale.z); 
		}
		
		public static void MainTextureKeekHeight (this UITexture value, Texture texture)
		{
			value.mainTexture = texture;
			// Width follows the texture's aspect from the current y scale.
			value.transform.localScale = new Vector3 (texture.width * value.transform.localScale.y / texture.height, value.transform.localScale.y, value.transform.localScale.z); 
		}
		
		
		[Serializable]
		public class ParticleFX
		{
			[SerializeField]
			private ParticleSystem _particleFX;
			public GameObject Prefab {
				get { return _particleFX.gameObject; }
			}
			[SerializeField]
			private Vector3 _particleOffset;
			[SerializeField]
			private Vector3 _particleRotation;
			[SerializeField]
			private float _repeatMinTime;
			[SerializeField]
			private float _timeToDestroy;
			/// <summary>
			/// Time of the last spawn; starting at zero, the first spawn needs timeSinceLevelLoad
			/// to reach _repeatMinTime.
			/// </summary>
			private float _time;

			/// <summary>
			/// Returns null while throttled; otherwise spawns at target plus offset, schedules its
			/// destruction, and restarts the repeat timer.
			/// </summary>
			public GameObject showEffect (Framework.IUnityObjectManager manager, Vector3 target)
			{
				if (Time.timeSinceLevelLoad >= _time + _repeatMinTime) {
					GameObject go = manager.Instantiate (_particleFX.gameObject, target + _particleOffset, Quaternion.Euler (_particleRotation)) as GameObject;
					manager.Destroy (go, _timeToDestroy);
					_time = Time.timeSinceLevelLoad;
					return go;
				}
				return null;
			}

		}				
	}
}
