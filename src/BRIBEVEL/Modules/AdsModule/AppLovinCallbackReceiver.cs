/*
 * Turns string event names arriving by message into AppLovinEventId values and broadcasts them
 * through a static Action. Awake gives the GameObject a fixed name and keeps it across scene
 * loads, so messages addressed by that name keep reaching one receiver. Several raw names fold
 * into a single id, and unknown names arrive as NONE.
 */
using System;
using UnityEngine;

namespace BRIBEVEL.Modules.AdsModule {
    public class AppLovinCallbackReceiver : MonoBehaviour {
        public enum AppLovinEventId {
            NONE,
            LOADEDINTER,
            LOADEDREWARDED,
            LOADINTERFAILED,
            LOADREWARDEDFAILED,
            DISPLAYEDINTER,
            DISPLAYEDREWARDED,
            CLICKED,
            HIDDENINTER,
            HIDDENREWARDED,
            VIDEOBEGAN,
            VIDEOSTOPPED,
            REWARDAPPROVED,
            REWARDREJECTED
        }
        /// <summary>
        /// Static, so subscribers are shared by every receiver instance and stay attached across
        /// scenes until removed.
        /// </summary>
        public static Action<AppLovinEventId> EventReceived;

        private void Awake() {
            // The object name becomes "AppLovinCallbackReceiver", whatever it was in the scene.
            name = this.GetType().Name;
            DontDestroyOnLoad(gameObject);
        }

        private void onAppLovinEventReceived(string ev) {
            Debug.Log("app lovin callback: " + ev);
            // Stays NONE for any string not matched below, such as "FOO", and NONE is still
            // broadcast.
            AppLovinEventId evId = AppLovinEventId.NONE;
            switch(ev) {
                case "LOADEDINTER": evId = AppLovinEventId.LOADEDINTER; break;
                case "LOADEDREWARDED": evId = AppLovinEventId.LOADEDREWARDED; break;
                case "LOADINTERFAILED": evId = AppLovinEventId.LOADINTERFAILED; break;
                case "LOADREWARDEDFAILED": evId = AppLovinEventId.LOADREWARDEDFAILED; break;
                case "DISPLAYEDINTER": evId = AppLovinEventId.DISPLAYEDINTER; break;
                case "DISPLAYEDREWARDED": evId = AppLovinEventId.DISPLAYEDREWARDED; break;
                case "CLICKED": evId = AppLovinEventId.CLICKED; break;
                case "HIDDENINTER": evId = AppLovinEventId.HIDDENINTER; break;
                case "HIDDENREWARDED": evId = AppLovinEventId.HIDDENREWARDED; break;
                case "VIDEOBEGAN": evId = AppLovinEventId.VIDEOBEGAN; break;
                case "VIDEOSTOPPED": evId = AppLovinEventId.VIDEOSTOPPED; break;
                // The info variant reports the same approved reward.
                case "REWARDAPPROVEDINFO":
                case "REWARDAPPROVED": evId = AppLovinEventId.REWARDAPPROVED; break;
                // Timeout and early close count as a rejected reward, so listeners see just one
                // failure outcome.
                case "REWARDTIMEOUT":
                case "USERCLOSEDEARLY":
                case "REWARDREJECTED": evId = AppLovinEventId.REWARDREJECTED; break;
            }
            // The delegate is null when nobody has subscribed, and the check avoids invoking it
            // then.
            if(EventReceived != null) {
                EventReceived(evId);
            }
        }
	}
}
