/*
 * Fetches a JSON configuration over HTTP, keeps the raw text in PlayerPrefs across launches, and
 * hands out typed objects deserialized from its top-level elements. Start begins a download and
 * applies any cached text, and a resume more than 660 seconds after the last download start
 * triggers another download. Each successful download goes through UpdateLocalConfig, which stores
 * the text, clears the per-root object cache and raises Changed or ConfigUnchanged. Get returns
 * the cached object for a root, or else parses the stored text.
 */
using SimpleJson;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using BRIBEVEL.Core;
using UnityEngine;

namespace BRIBEVEL.Modules
{
    public class RemoteConfig : AutoCreateManager<RemoteConfig>
    {
        /// <summary>
        /// Transport used for downloads; its callback receives a success flag and the response
        /// text, and Initialize accepts a replacement.
        /// </summary>
        public delegate void HTTPClientGet(string url,
                                           string path,
                                           string login = null,
                                           string password = null,
                                           System.Action<bool, string> callback = null,
                                           NameValueCollection queryParameters = null);

        public static string ApiVersion => "2.1.0";

        /// <summary>
        /// Raised only after a successful download, and after Changed or ConfigUnchanged has fired.
        /// </summary>
        public static event System.Action DownloadFinished;
        public static event System.Action Changed;
        public static event System.Action ConfigUnchanged;

        private const string _prefsKeyCacheData = "RemoteConfig.CacheData";
        private const float _expireTime = 660.0f;

        private List<NameValueCollection> _customParametersList = new List<NameValueCollection>();

        /// <summary>
        /// Guards against overlapping downloads; Download does nothing while it is set.
        /// </summary>
        private bool _downloading;
        /// <summary>
        /// Set by ForceUpdate during a download, so the finishing callback drops its response and
        /// fetches again.
        /// </summary>
        private bool _downloadAgain;
        private float _downloadTime;

        private string _dataCached;

        private Dictionary<string, object> _objectCache = new Dictionary<string, object>();

        private HTTPClientGet httpClientGet;

        /// <summary>
        /// Reads and writes go through Instance. When the in-memory copy is empty, PlayerPrefs is
        /// read again, giving an empty string if nothing was saved; the setter saves to disk at
        /// once.
        /// </summary>
        private string _data
        {
            get
            {
                if (string.IsNullOrEmpty(Instance._dataCached))
                {
                    Instance._dataCached = PlayerPrefs.GetString(_prefsKeyCacheData);
                }

                return Instance._dataCached;
            }

            set
            {
                PlayerPrefs.SetString(_prefsKeyCacheData, value);
                PlayerPrefs.Save();

                Instance._dataCached = value;
            }
        }

        public static void AddCustomParameters(NameValueCollection customParameters)
        {
            // Null or empty collections are ignored, and the same collection object is added only
            // once.
            if (customParameters != null && customParameters.Count > 0 && !Instance._customParametersList.Contains(customParameters))
            {
                Instance._customParametersList.Add(customParameters);
            }
        }

        /// <summary>
        /// T needs a parameterless constructor because a missing default is replaced with new T().
        /// </summary>
        public static T Get<T>(string rootElement, T defaultValue = null) where T : class, new()
        {
            return Instance.InstanceGet(rootElement, defaultValue);
        }

        public static void ForceUpdate()
        {
            // Download is a no-op while one is running, so this flag makes the running callback
            // start a fresh request.
            if (Instance._downloading)
            {
                Instance._downloadAgain = true;
            }

            // Clearing the stored text also wipes it from PlayerPrefs; until new data arrives, Get
            // returns defaults.
            Instance._data = string.Empty;
            Instance._objectCache.Clear();

            Instance.Download();
        }


        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void InitializeOnLoadMethod()
        {
            Initialize();
        }

        public static void Initialize(HTTPClientGet clientGet = null)
        {
            // Passing a client resets the instance and replaces the transport; otherwise a default
            // client based on SecureNetworking is installed only if none exists yet.
            if (clientGet != null)
            {
                Instance.Reset();
                Instance.httpClientGet = clientGet;
            }

            if (Instance.httpClientGet == null)
            {
                Instance.httpClientGet = (url, path, login, password, callback, queryParameters) =>
                {
                    SecureNetworking.Get(
                        url, path, login, password,
                        response =>
                        {
                            if (callback != null)
                            {
                                callback(response?.IsSuccess ?? false, response != null ? response.DataAsText : string.Empty);
                            }
                        },
                        queryParameters);
                };
            }

            // Trigger singleton initialization.
            Create();
        }

        private void Awake()
        {
            base.Awake();

            RemoteConfigInitialize();
        }

        private void Start()
        {
            Download();

            string cachedData = _data;
            if (!string.IsNullOrEmpty(cachedData))
            {
                RemoteConfigUpdateData(cachedData);
            }
        }

        private void OnApplicationPause(bool paused)
        {
            if (!paused)
            {
                float now = Time.realtimeSinceStartup;
                // Only a resume more than 660 s after the last download start refreshes: if the
                // download started at 100 s, a resume at 700 s waits, while one at 800 s
                // downloads.
                if (now - _downloadTime > _expireTime)
                {
                    Download();
                }
            }
        }

        private T InstanceGet<T>(string rootElement, T defaultValue) where T : class, new()
        {
            // The type check lets one root be read as different types; on a mismatch the text is
            // parsed again and the cache entry is overwritten.
            if (_objectCache.TryGetValue(rootElement, out object cached) && cached is T)
            {
                return (T)cached;
            }

            if (defaultValue == null)
            {
                defaultValue = new T();
            }

            // With no stored text the default is returned without being cached, so data from a
            // later download is picked up on the next call.
            if (string.IsNullOrEmpty(_data))
            {
                return defaultValue;
            }

            T finalObject = FindConfigRoot(_data, rootElement, defaultValue);
            if (finalObject == null)
            {
                finalObject = defaultValue;
            }

            // Callers share the cached instance, including a fallback default, until the cache is
            // cleared.
            _objectCache[rootElement] = finalObject;

            return finalObject;
        }

        public static NameValueCollection GetQueryParameters()
        {
            NameValueCollection queryParameters = new NameValueCollection();

            queryParameters.Add("region", Region.Id);
            queryParameters.Add("language", Region.Locale);

            string platform = "android";

            queryParameters.Add("platform", platform);
            queryParameters.Add("build_n", BuildInfo.BuildNumber);
            queryParameters.Add("lib_v", ApiVersion);
            queryParameters.Add("game_v", BuildInfo.AppVersion);
            queryParameters.Add("bundle_id", Application.identifier);

            foreach (var customParameters in Instance._customParametersList)
            {
                // NameValueCollection.Add merges keys, so a custom key that repeats a built-in one
                // is sent with both values.
                queryParameters.Add(customParameters);
            }

            return queryParameters;
        }

        public static void UpdateLocalConfig(string newConfig)
        {
            // Plain string comparison; identical text only raises ConfigUnchanged.
            if (Instance._data != newConfig)
            {
                Instance._data = newConfig;

                // The cache is cleared before Changed fires, so listeners that call Get see the
                // new data.
                Instance._objectCache.Clear();

                Instance.RemoteConfigUpdateData(Instance._data);

                if (Changed != null)
                {
                    Changed();
                }
            }
            else if (ConfigUnchanged != null)
            {
                ConfigUnchanged();
            }
        }

        private void Download()
        {
            if (!_downloading)
            {
                _downloading = true;
                _downloadTime = Time.realtimeSinceStartup;

                var queryParameters = GetQueryParameters();
                DateTime startTime = AppDateTime.UtcNow;

                // If the client throws synchronously, the flag is reset before rethrowing so later
                // downloads are not blocked.
                try { httpClientGet(
                    "https://remote-config.example",
                    "/config",
                    "rcuser",
                    "REMOTE_CONFIG_PASSWORD",
                    (bool success, string response) =>
                    {
                        _downloading = false;

                        // A pending forced update takes priority: this response is dropped even on
                        // success, though the download event below is still logged.
                        if (_downloadAgain)
                        {
                            _downloadAgain = false;
                            Download();
                        }
                        else if (success)
                        {
                            UpdateLocalConfig(response);

                            if (DownloadFinished != null)
                            {
                                DownloadFinished();
                            }
                        }

                        Dictionary<string, string> downloadParams = new Dictionary<string, string>()
                        {
                            { "success", success.ToString() }
                        };

                        if (!success)
                        {
                            downloadParams.Add("response", response);
                        }

                        // Duration is wall-clock milliseconds from the start of the request,
                        // truncated to an int; failures also carry the response text.
                        downloadParams.Add("duration", ((int)(AppDateTime.UtcNow - startTime).TotalMilliseconds).ToString());

                        LogMonitorEvent("download", downloadParams);
                    },
                    queryParameters); }
                catch { _downloading = false; throw; }
            }
        }

        /// <summary>
        /// Parses the whole text, takes the named top-level element and deserializes its JSON into
        /// T. A missing root, non-object text or any thrown error yields default(T), which
        /// InstanceGet replaces with the default; thrown errors are also logged with the full text.
        /// </summary>
        private T FindConfigRoot<T>(string data, string rootElement, T defaultValue)
        {
            try
            {
                var parsedData = SimpleJson.SimpleJson.DeserializeObject(data) as JsonObject;

                if (parsedData != null && parsedData.TryGetValue(rootElement, out object rootData))
                {
                    return SimpleJson.SimpleJson.DeserializeObject<T>(rootData.ToString(), defaultValue);
                }
            }
            catch
            {
                LogMonitorEvent("failToDeserializeResponse", new Dictionary<string, string>() { { "response", data } });
            }

            return default(T);
        }

        #region Monitoring
        Monitor _monitor;

        void LogMonitorEvent(string eventId, IDictionary<string, string> parameters = null)
        {
            if (_monitor == null)
            {
                _monitor = new Monitor("RemoteConfig");
            }

            _monitor.LogEvent(eventId, parameters);
        }
        #endregion

        #region RC Platform Specific
        private void RemoteConfigInitialize()
        {

        }

        private void RemoteConfigUpdateData(string data)
        {

        }
        #endregion
    }
}
