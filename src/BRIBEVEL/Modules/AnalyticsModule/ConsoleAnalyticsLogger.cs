/*
 * Writes analytics events to the Unity console as one message: the event id, the timed flag, then
 * each parameter on its own line.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace BRIBEVEL.Modules.AnalyticsModule {
    public class ConsoleAnalyticsLogger : IAnalyticsLogger {
        public void LogEvent (string eventId, Dictionary<string, object> parameters = null, bool timed = false) {
            Debug.Log ("Event: " + eventId + " - Timed: " + timed.ToString() + "\n" + 
                "Params: " + DictionaryToString(parameters));
        }

        /// <summary>
        /// Null or empty input yields an empty string; {"level": 3} yields "level: 3" followed by a
        /// newline.
        /// </summary>
        private string DictionaryToString(Dictionary<string, object> dictionary) {
            StringBuilder sb = new StringBuilder();
            if(dictionary != null) {
                foreach(KeyValuePair<string, object> keyValue in dictionary) {
                    sb.AppendLine(keyValue.Key + ": " + keyValue.Value);
                }
            }
            return sb.ToString();
        }
    }
}
