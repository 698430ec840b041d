/*
 * Mutable holder for a placement string and ad format, filled in by AttributedProvider's
 * constructor.
 */
namespace BRIBEVEL.Modules
{
	public class AttributedProviderInfo
	{
		public string Placement
		{
			get;
			set;
		}

		public Ads.Ad AdType
		{
			get;
			set;
		}
	}
}
