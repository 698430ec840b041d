/*
 * Acts as the game's central singleton. On Awake it restores audio settings from PlayerPrefs,
 * derives the app state from the active scene, starts a session, gets or creates a persistent user
 * id and loads the best local save; Start then either loads the map or fades the current scene in.
 * Static properties forward to instance getters or to components on the same GameObject. Saving
 * builds a SaveDocument whose root holds the user profile under the UserProfile tag, and loading
 * compares several candidate files by their stored player level. Scene changes run as coroutines
 * that set _appState, load the scene and then raise the matching static event.
 */
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Framework;
using FlighPilot;
using BRIBEVEL;
using BRIBEVEL.Core;
using BRIBEVEL.Modules;
using User;
using UnityEngine;
using UnityEngine.SceneManagement;
using Ads;

public class App : AppBase<App>
{
	// Apple
	static readonly string appId = "YOUR_APP_STORE_ID";

	/// <summary>
	/// When true, SaveGame returns false without writing, which also blocks the saves made on pause
	/// and on quit.
	/// </summary>
	private static bool _forceQuit = false;
	/// <summary>
	/// The same key is passed to SaveDocument.Save and SaveDocument.Load, so files are read back
	/// with the key they were written with.
	/// </summary>
	private static readonly byte[] SaveGameKey = new byte[16];

    public enum AppState
	{
		None,
		Main,
		Map,
		Level
	}

	public enum LevelResult
	{
		Unlock,
		Won,
		Lost,
		LostGoFarm,
		GaveUp,
		GotNeededPowerup,
		None
	}

	/// <summary>
	/// Pairs a level with its latest result for the current run.
	/// </summary>
	public class PlayedLevel
	{
		private LevelData _level;
		private LevelResult _state;

		public LevelData Level
		{
			get { return _level; }
		}
		public LevelResult State
		{
			get { return _state; }
			// Once the state is Unlock it is frozen and later assignments are ignored, so an
			// Unlock given to the constructor survives any Won or Lost written afterwards.
			set
			{
				if (_state != LevelResult.Unlock)
				{
					_state = value;
				}
			}
		}

		public PlayedLevel(LevelData level, LevelResult state = LevelResult.None)
		{
			_level = level;
			_state = state;
		}

		/// <summary>
		/// Uses as rather than a cast, so it returns null when the stored level is not of type T.
		/// </summary>
		public T GetLevel<T>() where T : LevelData
		{
			return _level as T;
		}
	}

	private class AppRaterAnalytics : IAppRaterAnalytics
	{
		public void OnReviewPopupShown(bool showCustomPopup)
		{
		}

		public void OnReviewOptionSelected(string option)
		{
		}
	}

	private class AppRaterRemoteConfig : IAppRaterRemoteConfig
	{
		/// <summary>
		/// Hands the built-in defaults to RemoteConfigWrapper, which returns the config to use.
		/// </summary>
		public AppRater.Config GetAppRaterConfig(AppRater.Config defaultConfig)
		{
			return RemoteConfigWrapper.GetAppRaterConfig<AppRater.Config>(defaultConfig);
		}
	}

	/// <summary>
	/// The enum values serve as keys in the save root. UserProfile is written on every save, while
	/// PlayerProfile is only read as a fallback in Load.
	/// </summary>
	public enum SaveTag
	{
		PlayerProfile /* old save tag, use only for backwards compatibility */,
		UserProfile
	}

    #region Framework.AppBase implementations
    // Properties ==============================================================
    public List<PassengersObjectiveSave> _savedObjectives = null;

    /// <summary>
    /// Setting this only stores the list on the instance in memory.
    /// </summary>
    static public List<PassengersObjectiveSave> SavedObjectives
    {
        get { return Instance.GetSavedObjectives(); }
        set { Instance.SetSavedObjectives(value); }
    }

    private List<PassengersObjectiveSave> GetSavedObjectives()
    {
        return _savedObjectives;
    }

    private void SetSavedObjectives(List<PassengersObjectiveSave> s)
    {
        _savedObjectives = s;
    }

    [SerializeField]
    private string _mainSceneName;
    [SerializeField]
    private string _mapSceneName;
    [SerializeField]
    private Loading _loading = null;
    [SerializeField]
    private float _pausedMinutesThreshold;
    [SerializeField]
    private Profile.ProfileData _userProfileData = null;
    [SerializeField]
    private Framework.AudioClipInfo _music = null;
    [SerializeField]
    private SystemLanguage[] _localizationLanguages;

    /// <summary>
    /// Runs from the component's inspector context menu and prints every level name, region by
    /// region, from the serialized profile data.
    /// </summary>
    [ContextMenu("Display levels")]
    void DisplayLevel()
    {
        foreach (var region in _userProfileData.Regions)
        {
            foreach (var level in region.Levels)
            {
                Console.WriteLine(level.name);
            }
        }
    }

    private bool _audioEnabled = true;
    private bool _musicEnabled = true;
    /// <summary>
    /// Filled in Awake from the keychain, or freshly generated and stored there when the keychain
    /// has none.
    /// </summary>
    private string _userId = string.Empty;

    private Profile _userProfile = null;
    private AppState _appState = AppState.None;
    private PlayedLevel _lastPlayedLevel = null;
    /// <summary>
    /// Set only by NewGame, and cleared when a resume after a long pause starts a new session.
    /// </summary>
    private bool _isFirstSession = false;
    private bool _notifyNewVersion = false;
    private bool _showAds;

    /// <summary>
    /// Both hold real-time stamps in seconds taken from Time.realtimeSinceStartup, so they are
    /// unaffected by the time scale.
    /// </summary>
    private float _pauseTime;
    private float _sessionStartTime;
    private string GetUserId()
    {
        return _userId;
    }

    public static void PlayMusic()
	{
        Instance.PlayGameMusic();
	}
	public static void StopMusic()
	{
        Instance.StopGameMusic();
	}

    private SystemLanguage CurrentLanguageInternal()
    {
        return Application.systemLanguage;
    }

    #region IAppBase Getters
    public static string UserId
    {
        get { return Instance.GetUserId(); }
    }

    /// <summary>
    /// Shortens the id to its first eight characters with a dash inserted after the fourth, so an
    /// id starting "1a2b3c4d" gives "1a2b-3c4d". An empty or null id gives "-".
    /// </summary>
    public static string UserIdShort
    {
        get {
            if (string.IsNullOrEmpty(Instance.GetUserId()))
            {
                return "-";
            }
            else
            {
                return Instance.GetUserId().Substring(0, 8).Insert(4, "-");
            }
        }
    }

    public static CloudSave CloudSave
    {
        get { return Instance.CloudSaveImpl; }
    }
    public CloudSave CloudSaveImpl { get; set; }
    
    private ISocialInitializer SocialInitializer { get; set; }

    /// <summary>
    /// Each of these accessors calls GetComponent on the App's GameObject on every use, and returns
    /// null if that component is not attached.
    /// </summary>
    public static Bundles Bundles
    {
        get { return Instance.GetComponent<Bundles>(); }
    }

    public static OneTimeOfferManager OneTimeOfferManager
    {
        get { return Instance.GetComponent<OneTimeOfferManager>(); }
    }

    public static RouletteManager RouletteManager
    {
        get { return Instance.GetComponent<RouletteManager>(); }
    }

    public static Store Store
    {
        get { return Instance.GetComponent<Store>(); }
    }

    public static Social.AchievementManager Achievements
    {
        get { return Instance.GetComponent<Social.AchievementManager>(); }
    }

    public static Offers Offers
    {
        get { return Instance.GetComponent<Offers>(); }
    }

    public static Ads.Control Ads
    {
        get { return Instance.GetComponent<Ads.Control>(); }
    }

    public static Quality Quality
    {
        get { return Instance.GetComponent<Quality>(); }
    }

    public static Profile User
    {
        // Returns null when Instance evaluates false under Unity's object check, or when no
        // profile is loaded.
        get { return Instance && Instance.GetUserProfile() != null ? Instance.GetUserProfile() : null; }
    }

    public static AppState State
    {
        get { return Instance.GetAppState(); }
    }

    public static PlayedLevel LastPlayedLevel
    {
        get { return Instance.GetLastPlayedLevel(); }
    }

    public static bool AudioEnabled
    {
        get { return Instance.GetAudioEnabled(); }
        set { Instance.SetAudioEnabled(value); }
    }

    public static bool MusicEnabled
    {
        get { return Instance.GetMusicEnabled(); }
        set { Instance.SetMusicEnabled(value); }
    }

    public static bool ShowAds
    {
        get { return Instance.GetShowAds(); }
        set { Instance.SetShowAds(value); }
    }

    public static SystemLanguage CurrentLanguage
    {
        get { return Instance.CurrentLanguageInternal(); }
    }

    public static ValidateCertificatesRequestDecorator CertificateValidator { get; set; }

    private bool GetAudioEnabled()
    {
        return _audioEnabled;
    }

    /// <summary>
    /// Saves the choice to disk at once with PlayerPrefs.Save, then reapplies the listener pause so
    /// the change takes effect immediately.
    /// </summary>
    private void SetAudioEnabled(bool enabled)
    {
        _audioEnabled = enabled;
        PlayerPrefs.SetInt("AudioEnabled", _audioEnabled ? 1 : 0);
        PlayerPrefs.Save();
        UpdateAudioEnabled();
    }

    private void UpdateAudioEnabled()
    {
        // All audio is paused when IsAudioMuted is true or when the player's audio setting is off.
        AudioListener.pause = IsAudioMuted || !_audioEnabled;
    }

    private bool GetMusicEnabled()
    {
        return _musicEnabled;
    }

    private void SetMusicEnabled(bool enabled)
    {
        _musicEnabled = enabled;
        PlayerPrefs.SetInt("MusicEnabled", _musicEnabled ? 1 : 0);
        PlayerPrefs.Save();
        UpdateMusicEnabled();
    }

    private bool GetShowAds()
    {
        return _showAds;
    }

    private void SetShowAds(bool enabled)
    {
        _showAds = enabled;
    }

    private void UpdateMusicEnabled()
    {
        // Music is muted apart from the listener pause, so sound effects can stay on while music
        // is off.
        Music.Mute = !_musicEnabled;
    }


    public static float SessionLength
    {
        get { return Instance.GetSessionLength(); }
    }

    public static bool IsFirstSession
    {
        get { return Instance.GetIsFirstSession(); }
    }

    public static bool NotifyNewVersion
    {
        get { return Instance.GetNotifyNewVersion(); }
        set { Instance.SetNotifyNewVersion(value); }
    }

    public static bool HasAskedForRating
    {
        get { return true; }
    }

    private bool GetIsFirstSession()
    {
        return _isFirstSession;
    }

    private bool GetNotifyNewVersion()
    {
        return _notifyNewVersion;
    }

    private void SetNotifyNewVersion(bool value)
    {
        _notifyNewVersion = value;
    }

    private Profile GetUserProfile()
    {
        return _userProfile;
    }

    private AppState GetAppState()
    {
        return _appState;
    }

    private PlayedLevel GetLastPlayedLevel()
    {
        return _lastPlayedLevel;
    }
    #endregion

    private void PlayGameMusic()
    {
        // Starts playback only when Music reports stopped, so repeated calls do not restart the
        // track. The volume is reset to full first.
        if (Music.Stopped)
        {
            AudioListener.volume = 1f;
            Music.Play(_music);
        }
    }

    private void StopGameMusic()
    {
        Music.Stop();
    }

    private float GetSessionLength()
    {
        // Seconds since the last StartSession. For example, a session started at 100 s and read at
        // 250 s gives 150.
        return Time.realtimeSinceStartup - _sessionStartTime;
    }
    #endregion // Framework.AppBase implementations

    public static RegionData InitialRegion { get; private set; }

    // Methods =================================================================
    private string MakeUserId()
    {
        // A GUID in "N" format (32 hex digits without dashes) followed by the "_fp" suffix.
        return Guid.NewGuid().ToString("N") + "_fp";
    }
    /// <summary>
    /// Updates the in-memory id and the keychain together, so the next Awake reads the same id
    /// back.
    /// </summary>
    public static void SetUserId(string userId)
    {
        Instance._userId = userId;
        KeychainAccess.SaveKeychainString(userId);
    }

    /// <summary>
    /// Returns the first existing instance of T in the scene, or creates a new GameObject named
    /// after the type with T added.
    /// </summary>
    private T CreateUnique<T>()
        where T : MonoBehaviour
    {
        var type = typeof(T);
        T instance = GameObject.FindObjectOfType<T>();
        if (instance == null)
        {
            instance = new GameObject(type.ToString(), type).GetComponent<T>();
        }

        return instance;
    }

    protected override void Awake()
    {
        base.Awake();

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Read information that is stored using PlayerPrefs.
        _audioEnabled = PlayerPrefs.GetInt("AudioEnabled", 1) == 1;
        // Both settings default to 1 when the key is missing, so a first run starts with audio and
        // music on. Each value is applied right after it is read.
        UpdateAudioEnabled();
        _musicEnabled = PlayerPrefs.GetInt("MusicEnabled", 1) == 1;
        UpdateMusicEnabled();


        // Scene names other than the configured map and main names map to AppState.Level.
        _appState = GetAppStateForScene(SceneManager.GetActiveScene().name);

        // StartSession runs during Awake, so only handlers subscribed before this point see this
        // first SessionStarted.
        StartSession();

        SetupAdjust();

        _userId = KeychainAccess.GetKeychainString();
        // On a first launch, or when the keychain is cleared, a new id is generated and stored
        // straight away.
        if (string.IsNullOrEmpty(_userId))
        {
            _userId = MakeUserId();
            KeychainAccess.SaveKeychainString(_userId);
        }
        Debug.Log("User Id: " + _userId);
        CertificateValidator = GetComponent<CertificateValidationFactory>().CreateDecorator();

		// CloudSaveImpl must be assigned before LoadGame, because NewGame calls
		// CloudSave.ResetLocalMetadata through the static CloudSave property.
		CloudSaveImpl = Instance.GetComponent<CloudSave>();
		LoadGame();

		// Computed after LoadGame because _isFirstSession is set there through NewGame, so a fresh
		// install never gets the new-version notice.
		_notifyNewVersion = HasBuildNumberChanged && !_isFirstSession;

		ApplyMainLanguage();
	}

	/// <summary>
	/// As a coroutine, Start can wait for the map to load. In the main scene it sets up the rater
	/// and loads the map without fading out; otherwise it only reveals the current scene.
	/// </summary>
	private IEnumerator Start()
    {
        AnrManager.Initialize();
        GameMonitor.GameInitialized();

        if (_appState == AppState.Main)
        {
            EnableRotation();

            AppRater.Init(
                appId,
                Application.identifier,
                new AppRaterAnalytics(),
                new AppRaterRemoteConfig()
            );

            yield return GotoMapInternal(false);
        }
        else
        {
            // Hide white splash screen
            InitialFadeFromBlack();
        }
    }

    private void DelayedAutoConnect()
    {

    }

    public static void SocialConnect(Action<bool> callBack)
    {
    }

    /// <summary>
    /// Gives the player a new id, both in memory and in the keychain, and resets cloud save.
    /// </summary>
    public static void ResetGame()
    {
        SetUserId(Instance.MakeUserId());
        CloudSave.Reset();
    }

	/// <summary>
	/// Picks the first configured language equal to the system language and stores its enum name,
	/// so SystemLanguage.French becomes "French". With no match it falls back to English.
	/// </summary>
	private void ApplyMainLanguage()
	{
		var systemLanguage = CurrentLanguage;

		foreach (var language in _localizationLanguages)
		{
			if (systemLanguage == language) { Localization.language = language.ToString(); return; }
		}
		Localization.language = SystemLanguage.English.ToString();
	}

	#region Save&Load
	/// <summary>
	/// Wraps the given SaveObject, or a new one, and sets version 0. It then writes the current
	/// profile into the root under UserProfile, replacing any earlier value there.
	/// </summary>
	public static SaveDocument CreateGameSaveDocument(SaveObject saveObject = null)
	{
		var document = saveObject != null ? new SaveDocument(saveObject) : new SaveDocument();
		document.Version = 0;
		Instance.Save(document.Root, document);
		return document;
	}

	private static string SaveFilePath
	{
		get { return Path.Combine(Application.persistentDataPath, "savegame"); }
	}

	/// <summary>
	/// Builds a document from the current profile, writes it to SaveFilePath with SaveGameKey and
	/// returns the result of SaveDocument.Save.
	/// </summary>
	public static bool SaveGame(SaveObject saveObject = null)
	{
		if (_forceQuit) { return false; }
		return CreateGameSaveDocument(saveObject).Save(SaveFilePath, SaveGameKey);
	}

	/// <summary>
	/// Both upload methods send a freshly built save root along with the profile's Level. They rely
	/// on _userProfile, which LoadGame sets on both of its paths.
	/// </summary>
	public static void UploadLocalData(bool solvingConflict = false)
	{
		CloudSave.UploadLocalData(CreateGameSaveDocument().Root, Instance._userProfile.Level, solvingConflict);
	}

	public static void UploadGame(bool solvingConflict = false)
	{
		CloudSave.Upload(CreateGameSaveDocument().Root, Instance._userProfile.Level, solvingConflict);
	}

	/// <summary>
	/// Wraps the given save in a new document, then hands it to the instance overload, which
	/// applies it, saves it again and returns home.
	/// </summary>
	public static void RestoreGame(SaveObject restoredGame)
	{
		SaveDocument document = new SaveDocument(restoredGame);
		document.Version = 0;
		Instance.RestoreGame(document.Root, document);
	}

	private static SaveDocument GetDocumentFromPath(string path)
	{
		return SaveDocument.Load(path, SaveGameKey);
	}

	/// <summary>
	/// Ranks a save by the Level stored under its UserProfile entry. It returns -1 when there is no
	/// save, no UserProfile tag (including saves that only carry PlayerProfile) or no Level value.
	/// </summary>
	private static int GetPlayerLevel(SaveObject save)
	{
		if (save == null) { return -1; }
		if (!save.Has(SaveTag.UserProfile)) { return -1; }
		var profile = save[SaveTag.UserProfile] as SaveObject;
		Debug.Log("saveObject.Has(Level) = " + (profile != null && profile.Has("Level")));
		if (profile == null || !profile.Has("Level")) { return -1; }
		Debug.Log("(int)saveObject[Level] = " + (int)profile["Level"]);
		return (int)profile["Level"];
	}

	private static SaveObject DocRoot(SaveDocument doc)
	{
		return doc != null ? doc.Root : null;
	}

	private static string TraditionalFilePath
	{
		get { return Path.Combine(Application.persistentDataPath, "savegame"); }
	}

	private static string InternalFilePath
	{
		get { return Path.Combine(InternalDataPath, "savegame"); }
	}

	private static string ExternalFilePath
	{
		get { return Path.Combine(ExternalDataPath, "savegame"); }
	}

	private static string NoMountFilePath
	{
		get { return Path.Combine(NoMountDataPath, "savegame"); }
	}

	public static string InternalDataPath
	{
		get { return "/data/data/com.zalnoro.flightpilot/files"; }
	}

	public static string ExternalDataPath
	{
		get { return "/mnt/sdcard/Android/data/com.zalnoro.flightpilot/files"; }
	}

	public static string NoMountDataPath
	{
		get { return "/sdcard/Android/data/com.zalnoro.flightpilot/files"; }
	}

	/// <summary>
	/// Reads the main save and every candidate path and orders the documents by player level. The
	/// main document is replaced only when the best candidate's level is strictly higher. For
	/// example, a main save at level 5 and another copy at level 7 loads the copy, while a tie at 5
	/// keeps the main save. With no document at all both levels are -1, mainDocument stays null and
	/// a new game starts.
	/// </summary>
	public static bool LoadGame()
	{
		SaveDocument mainDocument = GetDocumentFromPath(SaveFilePath);

		var acceptableDocumentPaths = new List<string> {
            	InternalFilePath,
            	ExternalFilePath,
            	TraditionalFilePath,
            	NoMountFilePath
        	};

		var locallyStored = acceptableDocumentPaths.Select(GetDocumentFromPath).ToList();
		locallyStored.Add(mainDocument);

		// OrderByDescending is deferred, so the sort is evaluated again by Count, by the Select
		// below and by FirstOrDefault.
		var sortedDocuments = locallyStored.Compact().OrderByDescending(document => GetPlayerLevel(document.Root));

		Debug.Log("LoadGame: non-null docs: " + sortedDocuments.Count());
		Debug.Log("LoadGame: Player Level docs: " + string.Join(", ", sortedDocuments.Select(document => GetPlayerLevel(document.Root).ToString()).ToArray()));

		var firstDoc = sortedDocuments.FirstOrDefault();
		var firstDocFound = GetPlayerLevel(DocRoot(firstDoc)) > GetPlayerLevel(DocRoot(mainDocument));

		if (firstDocFound)
		{
			mainDocument = firstDoc;
		}

		if (mainDocument != null)
		{
			Instance.Load(mainDocument.Root, mainDocument);
			return true;
		}
		else
		{
			Instance.NewGame();
			return false;
		}
	}

	private void NewGame()
	{
		// Builds a new profile from the serialized defaults. Marking the first session suppresses
		// the new-version notice computed in Awake.
		_userProfile = new Profile(_userProfileData);
		_isFirstSession = true;
		CloudSave.ResetLocalMetadata();
	}

	private void Save(SaveObject saveObject, SaveDocument document)
	{
		// Overwrites the UserProfile entry with the current profile's serialized data.
		saveObject[SaveTag.UserProfile] = _userProfile.Save(document);
	}

    private void Load(SaveObject saveObject, SaveDocument document)
    {
        // A fresh profile is built from the defaults first, so the previous profile object is
        // replaced before the saved data is loaded.
        _userProfile = new Profile(_userProfileData);

        if (saveObject.Has(SaveTag.UserProfile))
        {
            _userProfile.Load(saveObject[SaveTag.UserProfile], document);
        }
        else
        {
            // Fallback for older versions (SaveTag.PlayerProfile is a deprecated tag)
            _userProfile.Load(saveObject[SaveTag.PlayerProfile], document);
        }
    }

	/// <summary>
	/// The order matters. Load applies the restored data, and Save writes it back under
	/// UserProfile, so a save carrying only PlayerProfile gains the current tag. SaveGame then
	/// writes that same object to disk before returning home.
	/// </summary>
	private void RestoreGame(SaveObject saveObject, SaveDocument document)
	{
		Load(saveObject, document);
		Save(saveObject, document);
		SaveGame(saveObject);

		GotoHome();
	}

	/// <summary>
	/// Each navigation method below ignores the call while ChangingScene is true, so a request made
	/// during a load is dropped, not queued.
	/// </summary>
	public static void PlayLevel(LevelData level)
	{
		if (!Instance.ChangingScene)
		{
			Instance.PlayLevelInternal(level);
			LockRotation();
		}
	}

	public static void GotoFreeflight()
	{
		if (!Instance.ChangingScene)
		{
			Instance.GotoSceneInternal("Freeflight");
			LockRotation();
		}
	}

	/// <summary>
	/// InitialRegion is set before the load starts so the RegionSelect scene can read it. Passing
	/// null clears any earlier choice.
	/// </summary>
	public static void GotoModeSelect(RegionData initialRegion = null)
	{
		if (!Instance.ChangingScene)
		{
			InitialRegion = initialRegion;

			Instance.GotoSceneInternal("RegionSelect");
			EnableRotation();
		}
	}

	public static void GotoAirplaneSelect()
	{
		if (!Instance.ChangingScene)
		{
			Instance.GotoSceneInternal("AirplaneSelect");

			EnableRotation();
		}
	}

	public static void GotoHome()
	{
		if (!Instance.ChangingScene)
		{
			Instance.GotoMapInternal();

			EnableRotation();
		}
	}

	public static void GotoUpgrades()
	{
		if (!Instance.ChangingScene)
		{
			Instance.GotoSceneInternal("Airplaneupgrades");
		}
	}

	/// <summary>
	/// On pause the game is saved and the session so far is added to TotalSessionTimes. A resume
	/// after at least _pausedMinutesThreshold minutes starts a new session. A shorter pause undoes
	/// that addition, because the session goes on and is counted in full at the next pause. For
	/// example, with a session starting at 100 s, a pause at 400 adds 300; a resume at 430 with a
	/// 5-minute threshold subtracts 330 and adds 30, a net of -300.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			SaveGame();

			_pauseTime = Time.realtimeSinceStartup;

			PlayerPrefs.SetFloat("TotalSessionTimes", PlayerPrefs.GetFloat("TotalSessionTimes", 0) + SessionLength);
		}
		else
		{

			// Reapplied on every resume so the listener pause and the music mute match the stored
			// settings again.
			UpdateAudioEnabled();
			UpdateMusicEnabled();

			if (Time.realtimeSinceStartup - _pauseTime >= _pausedMinutesThreshold * 60)
			{
				_isFirstSession = false;
				StartSession();
			}
			else
			{
				PlayerPrefs.SetFloat("TotalSessionTimes", PlayerPrefs.GetFloat("TotalSessionTimes", 0) - SessionLength + (Time.realtimeSinceStartup - _pauseTime));
			}
		}
	}

	public static void LockRotation()
	{
	}

	public static void EnableRotation()
	{
	}

    private void SetupAdjust()
    {
    }

    /// <summary>
    /// Resets the reference time for SessionLength, then notifies any SessionStarted subscribers.
    /// </summary>
    private void StartSession()
    {
        _sessionStartTime = Time.realtimeSinceStartup;

        if (SessionStarted != null)
        {
            SessionStarted();
        }
    }

    public static event Action SessionStarted;
    public static event Action<string, int> LevelLoaded;
    public static event Action MapLoaded;
    public static event Action<string> SceneLoaded;
    #endregion

    #region Internals

    /// <summary>
    /// Any name other than the configured map or main scene name is treated as a level scene.
    /// </summary>
    private AppState GetAppStateForScene(string scene)
    {
        if (scene == _mapSceneName)
        {
            return AppState.Map;
        }
        else if (scene == _mainSceneName)
        {
            return AppState.Main;
        }
        else
        {
            return AppState.Level;
        }
    }

    private Coroutine PlayLevelInternal(LevelData level, bool fadeOut = true)
    {
        return StartCoroutine(LoadLevel(level, fadeOut));
    }

    /// <summary>
    /// The state becomes Level before the scene loads. Afterwards the PlayedLevel is kept when the
    /// same level is replayed, so its result survives a retry; a different level gets a new one.
    /// </summary>
    private IEnumerator LoadLevel(LevelData level, bool fadeOut)
    {
        _appState = AppState.Level;
        yield return LoadSceneAsync(level.SceneName, fadeOut: fadeOut);

        if (_lastPlayedLevel == null || level != _lastPlayedLevel.Level)
        {
            _lastPlayedLevel = new PlayedLevel(level, LevelResult.None);
        }
        // The SDK progress calls run only when something subscribes to LevelLoaded. A per-mission
        // PlayerPrefs flag sends GoToLevelPlayerNum only the first time that mission is entered,
        // while GoToLevelNum is sent on every load. Both read the selected level's region from the
        // user profile.
        if (LevelLoaded != null)
        {
            if (PlayerPrefs.GetInt("GoToLevelPlayerNum" + UnityCallSDK.missionName) == 0)
            {
                PlayerPrefs.SetInt("GoToLevelPlayerNum" + UnityCallSDK.missionName, 1);
                UnityCallSDK.U3dCallSDKGameProgress("GoToLevelPlayerNum", User.Regions.SelectedLevel.Region.Title + UnityCallSDK.missionName);
            }
            UnityCallSDK.U3dCallSDKGameProgress("GoToLevelNum", User.Regions.SelectedLevel.Region.Title + UnityCallSDK.missionName);
            Debug.Log("_selectedMission.Region.Title+UnityCallSDK.missionName = " + User.Regions.SelectedLevel.Region.Title + UnityCallSDK.missionName);
            LevelLoaded(level.name, level.Number);
        }
    }
    bool _mapFadeOut;
    /// <summary>
    /// Records the fade choice in _mapFadeOut, then starts LoadMap. Returning the Coroutine lets
    /// Start yield until the map has loaded.
    /// </summary>
    private Coroutine GotoMapInternal(bool fadeOut = true)
    {
        _mapFadeOut = fadeOut;
        return StartCoroutine(LoadMap(fadeOut));
    }

    private IEnumerator LoadMap(bool fadeOut)
    {
        _appState = AppState.Map;
        if (_mapSceneName == "Home")
        {
            yield return LoadSceneAsync(_mapSceneName, fadeOut: fadeOut);
        } else
        {
	            yield return LoadSceneAsync(_mapSceneName, fadeOut: fadeOut);
        }

        if (MapLoaded != null)
        {
            MapLoaded();
        }
    }

    private Coroutine GotoSceneInternal(string sceneName, bool fadeOut = true)
    {
        return StartCoroutine(LoadScene(sceneName, fadeOut));
    }

    /// <summary>
    /// Every scene loaded through this path is recorded as AppState.Map.
    /// </summary>
    private IEnumerator LoadScene(string sceneName, bool fadeOut)
    {
        _appState = AppState.Map;
        yield return LoadSceneAsync(sceneName, fadeOut: fadeOut);

        if (SceneLoaded != null)
        {
            SceneLoaded(sceneName);
        }
    }

    /// <summary>
    /// Saves before the base class handles quitting. SaveGame returns early when _forceQuit is set.
    /// </summary>
    protected override void OnApplicationQuit()
    {
        SaveGame();
        base.OnApplicationQuit();
    }

    

    #endregion
}
