/*
 * Reads OneTimeOfferCount from a remote config on every access, passing Config.Default, whose
 * count is 4.
 */
using UnityEngine;

public class OneTimeOfferManager : MonoBehaviour
{
	protected class Config
	{
		public static readonly Config Default = new Config();

		public int OneTimeOfferCount = 4;
	}

	public int OneTimeOfferCount
	{
		get
		{
			return GetConfig().OneTimeOfferCount;
		}
	}

	protected Config GetConfig()
	{
		return RemoteConfigWrapper.GetOneTimeOfferManagerConfig<Config>(Config.Default);
	}
}
