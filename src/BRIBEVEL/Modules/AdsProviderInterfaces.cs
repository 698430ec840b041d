using System;
using System.Collections.Generic;

namespace BRIBEVEL.Modules
{
    /// <summary>
    /// An ad network registered with Ads. It gets its placements on Initialize, keyed "regular_banners",
    /// "regular_interstitials", "regular_videos", "crosspromo_interstitials" and "crosspromo_videos".
    /// </summary>
    public interface IProvider
    {
        string Id { get; }
        bool Initialized { get; }
        void Initialize(Dictionary<string, List<string>> allPlacements);
    }

    public interface IVideo : IProvider
    {
        void Show(AttributedProvider attrProvider, string analyticsLocation);
        bool HasVideoAvailable(AttributedProvider attrProvider);
        void CacheVideo(AttributedProvider attrProvider);
    }

    public interface IInterstitial : IProvider
    {
        void Show(AttributedProvider attrProvider, string analyticsLocation);
        bool HasInterstitialAvailable(AttributedProvider attrProvider);
        void CacheInterstitial(AttributedProvider attrProvider);
    }

    public interface IBanner : IProvider
    {
        void Show(AttributedProvider attrProvider, string analyticsLocation, Ads.BannerAdPosition position, int width, int height);
        void Close(AttributedProvider attrProvider);
    }

    /// <summary>
    /// A cross-promotion provider tells Ads when it has finished caching.
    /// </summary>
    public interface ICrosspromo
    {
        void SetCacheEventHandler(Action handler);
    }

    public interface IVideoCrosspromo : IVideo, ICrosspromo
    {
    }

    public interface IInterstitialCrosspromo : IInterstitial, ICrosspromo
    {
    }
}
