using System;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace BRIBEVEL.Modules
{
    [Serializable]
    public abstract class ModuleData : ScriptableObject
    {
        const string m_moduleDataRootPath = "Assets/BRIBEVEL/Resources/";

        protected virtual object configObject => null;

        protected static T Load<T>() where T : ModuleData
        {
            string dataFileName = typeof(T).Name;

            if (Application.platform == RuntimePlatform.Android)
            {
                T assetForPlatform = Resources.Load<T>(dataFileName + "_Android");
                if (assetForPlatform)
                {
                    return assetForPlatform;
                }
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                T assetForPlatform = Resources.Load<T>(dataFileName + "_iOS");
                if (assetForPlatform)
                {
                    return assetForPlatform;
                }
            }

            return Resources.Load<T>(dataFileName);
        }
    }
}
