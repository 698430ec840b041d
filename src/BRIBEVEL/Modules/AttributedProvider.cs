/*
 * Identifies one ad source as a provider, a placement string and an ad format, with placement and
 * format held in an AttributedProviderInfo. Equality and hashing both use provider id, placement
 * and ad type, so two instances for the same triple match in sets and dictionary keys. Valid logs
 * and reports a missing provider, info or placement.
 */
using System;

namespace BRIBEVEL.Modules
{
	public class AttributedProvider : IEquatable<AttributedProvider>
	{
		public readonly IProvider Provider;

		private AttributedProviderInfo providerInfo = new AttributedProviderInfo();

		public string Placement => providerInfo.Placement;

		public AttributedProviderInfo ProviderInfo => providerInfo;

		public Ads.Ad AdType => providerInfo.AdType;

		public AttributedProvider(IProvider provider, string placement, Ads.Ad adType)
		{
			Provider = provider;
			providerInfo.Placement = placement;
			providerInfo.AdType = adType;
		}

		public override string ToString()
		{
			return $"provider={Provider.Id} placement={Placement} ad type={providerInfo.AdType}";
		}

		/// <summary>
		/// Returns false rather than throwing when either side lacks a provider or info.
		/// </summary>
		public bool Equals(AttributedProvider other)
		{
			if (other == null || Provider == null || other.Provider == null || ProviderInfo == null || other.ProviderInfo == null)
			{
				return false;
			}
			return Provider.Id == other.Provider.Id && Placement == other.Placement && ProviderInfo.AdType == other.ProviderInfo.AdType;
		}

		/// <summary>
		/// Hashes a string such as "applovin|placementA|Video", built from the same three fields
		/// Equals compares; a null Provider throws here.
		/// </summary>
		public override int GetHashCode()
		{
			return $"{Provider.Id}|{Placement}|{ProviderInfo.AdType}".GetHashCode();
		}

		public bool Valid()
		{
			if (Provider == null)
			{
				AdsLogger.Log("Provider is null");
				return false;
			}
			if (providerInfo == null)
			{
				AdsLogger.Log("ProviderInfo is null");
				return false;
			}
			if (string.IsNullOrEmpty(Placement))
			{
				AdsLogger.Log("Placement is null or empty");
				return false;
			}
			return true;
		}
	}
}
