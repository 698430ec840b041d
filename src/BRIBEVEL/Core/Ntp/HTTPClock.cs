/*
 * Runs as a coroutine that fetches a clock value over HTTP, parses the body as an epoch count,
 * stores it in ServerTime, then sets Ready and raises OnReady.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace BRIBEVEL.Core.Ntp
{
    public class HTTPClock
    {
		public event Action OnReady;

		public bool Ready { get; private set; }
		public DateTime ServerTime { get; private set; }

		private const string serverUrl = "https://clock.example/";

        public IEnumerator Sync()
        {
			// Cleared first so a failed resync never reports ready, though ServerTime keeps its
			// previous value.
			Ready = false;

            UnityWebRequest www = UnityWebRequest.Get(serverUrl);
            yield return www.SendWebRequest();

            if (!www.isHttpError && !www.isNetworkError)
            {
                long time;
				// A body that is not an integer leaves Ready false and logs nothing.
				if (long.TryParse(www.downloadHandler.text, out time))
				{
					ServerTime = DateTimeExtensions.FromEpoch(time);
					Ready = true;

					if (OnReady != null)
						OnReady();
				}
            }
            else
            {
                Debug.LogWarning("Core: error while getting remote clock: " + www.error);
            }
        }
    }
}
