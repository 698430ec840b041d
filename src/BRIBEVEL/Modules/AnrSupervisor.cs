/*
 * Unity component that forwards app lifecycle changes to AnrSupervisorNative: pausing or quitting
 * stops the native supervisor, and resuming starts it again. The static Initialize, StartSession
 * and StopSession pass straight through, with Initialize first initializing RemoteConfig with
 * null. The lifecycle hooks fire only while an instance of this component exists in a scene.
 */
using UnityEngine;

namespace BRIBEVEL.Modules
{
	public class AnrSupervisor : MonoBehaviour
	{
		public static void Initialize(bool enable, uint responseTimeoutInSec, uint testIntervalInSec, string eventKey)
		{
			RemoteConfig.Initialize(null);
			AnrSupervisorNative.Initialize(enable, responseTimeoutInSec, testIntervalInSec, eventKey);
		}

		public static void StartSession()
		{
			AnrSupervisorNative.Start();
		}

		public static void StopSession()
		{
			AnrSupervisorNative.Stop();
		}

		/// <summary>
		/// Quitting is handled as a pause, so the supervisor is stopped.
		/// </summary>
		private void OnApplicationQuit()
		{
			HandleApplicationStateChange(paused: true);
		}

		private void OnApplicationPause(bool paused)
		{
			HandleApplicationStateChange(paused);
		}

		private static void HandleApplicationStateChange(bool paused)
		{
			Debug.Log("HandleApplicationStateChange: " + paused);
			if (paused)
			{
				AnrSupervisorNative.Stop();
			}
			else
			{
				AnrSupervisorNative.Start();
			}
		}
	}
}
