// Stand-in setting shared by the ad network stand-ins (AdColony, Vungle, AppLovin, BRIBEVELAdNet): which networks answer "no fill".
using System.Collections.Generic;

namespace StandIns
{
    public static class AdNetworks
    {
        /// <summary>Network names ("AdColony", "Vungle", "AppLovin", "BRIBEVELAdNet") that load no ad while listed.</summary>
        public static readonly HashSet<string> NoFill = new HashSet<string>();

        /// <summary>Each network stand-in forgets its state (and its listeners) when the engine stand-in resets; NoFill is emptied.</summary>
        public static void OnReset(System.Action reset)
        {
            UnityEngine.Runner.Resetting += reset;
        }

        static AdNetworks() { OnReset(() => { lock (NoFill) NoFill.Clear(); }); }

        public static bool Fills(string network) { lock (NoFill) return !NoFill.Contains(network); }
    }
}
