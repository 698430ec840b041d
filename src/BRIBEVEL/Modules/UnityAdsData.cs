/*
 * Holds Unity Ads settings loaded once from a ProviderData asset. Config returns the Android entry
 * after passing its GameId by ref to LoadProviderConfig with unityads and gameId.
 */
using System;
using BRIBEVEL.Modules;


[assembly:OptionalDependency("Unity.UnityAdsProvider", "UnityProvider")]

namespace BRIBEVEL.Modules
{
public class UnityAdsData : ProviderData
{
	public UnityAdsConfig iOSConfig;
	public UnityAdsConfig AndroidConfig;

	private static UnityAdsData m_data;

	public static UnityAdsConfig Config
	{
		get
		{
			if (m_data == null)
				m_data = Load<UnityAdsData>();

			UnityAdsConfig config = m_data.AndroidConfig;
			LoadProviderConfig("unityads", "gameId", ref config.GameId);

			return config;
		}
	}

	[Serializable]
	public class UnityAdsConfig 
	{
		public string GameId;
	}
}

}
