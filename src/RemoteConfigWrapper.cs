using System;
using BRIBEVEL.Modules;

/// <summary>
/// The game's sections of the remote config. Each getter returns the section parsed as T, or
/// defaultConfig when the config holds none.
/// </summary>
public static class RemoteConfigWrapper
{
    public static T GetAppRaterConfig<T>(T defaultConfig) where T : class, new()
    {
        return RemoteConfig.Get("AppRater", defaultConfig);
    }

    public static T GetIapPlanesFirstConfig<T>(T defaultConfig) where T : class, new()
    {
        return RemoteConfig.Get("IapPlanesFirst", defaultConfig);
    }

    public static T GetRouletteManagerConfig<T>(T defaultConfig) where T : class, new()
    {
        return RemoteConfig.Get("RouletteManager", defaultConfig);
    }

    public static T GetOneTimeOfferManagerConfig<T>(T defaultConfig) where T : class, new()
    {
        return RemoteConfig.Get("OneTimeOfferManager", defaultConfig);
    }

    public static T GetNewsConfig<T>(T defaultConfig) where T : class, new()
    {
        return RemoteConfig.Get("News", defaultConfig);
    }

    /// <summary>
    /// The action runs after every finished download of the config.
    /// </summary>
    public static void RegisterOnConfigDownloaded(Action action)
    {
        RemoteConfig.DownloadFinished += action;
    }
}
