using System;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace BRIBEVEL.Modules
{
    [Serializable]
    public abstract class ProviderData : ModuleData
    {
        protected static void LoadProviderConfig(string providerId, string configId, ref string outConfig)
        {
            if (Ads.Config.providersSetup.ContainsKey(providerId))
            {
                var config = Ads.Config.providersSetup[providerId];

                string value = string.Empty;
                config.TryGetValue(configId, out value);

                if (!string.IsNullOrEmpty(value))
                {
                    outConfig = value;
                    Debug.Log(providerId + ": looking for config " + configId + " and found value: " + value);
                }
            }
        }
    }

}
