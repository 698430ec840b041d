/*
 * Drives the home hangar by spawning the selected airplane at the spawn point and taking the
 * camera distance limits from it. If the plane's bundle is not ready, it requests the bundle and
 * spawns the plane when the request finishes. Start wires the top bar and screen events, shows the
 * hangar screen and checks cloud progress. Most buttons act only while the SDK's isPause flag is
 * true. MissionSelect either opens mode select or, before the first level is completed, starts
 * that level with the starter plane.
 */
using UnityEngine;
using BRIBEVEL;
using Modules = BRIBEVEL.Modules;

public class HomeUIController : MonoBehaviour{
  [SerializeField] private HangarCamera _hangarCamera;
  [SerializeField] private Transform _spawnPoint;
  [SerializeField] private AirplaneData _startPlane;
  [SerializeField] private AirplaneDownloadStatus _downloadStatus;

  private TopBarController _topbar;

  private ScreenController _screenController;
  public GameObject AboutPanel;

  public GameObject yinsi;
  public GameObject yonghu;
  public GameObject gengduo;
  public GameObject ContainerAndroid;
  /// <summary>
  /// The name argument is not read. Spawning needs a hangar prefab and a plane that is ready or is
  /// the starter plane; after a spawn the handler unsubscribes itself, so a later finished request
  /// spawns no second copy.
  /// </summary>
  private void SpawnAirplane(string airplaneName) {
      if (App.User.SelectedAirplane != null && App.User.SelectedAirplane.AirplaneHangar != null) {
        if (App.User.SelectedAirplane.IsReady || App.User.SelectedAirplane == _startPlane) {
          HangarAirplane clone = GameObject.Instantiate(App.User.SelectedAirplane.AirplaneHangar, _spawnPoint.position, _spawnPoint.rotation).GetComponent<HangarAirplane>();
          _hangarCamera.DistanceMax = clone.CameraDistanceMax;
          _hangarCamera.DistanceMin = clone.CameraDistanceMin;

          App.Bundles.EventFinishedRequest -= SpawnAirplane;
        }
      }
   }

  /// <summary>
  /// Runs once, because it unsubscribes itself after creating the plane.
  /// </summary>
  private void OnBundlesManifestLoad() {
    CreatePlane();
    App.Bundles.EventManifestSet -= OnBundlesManifestLoad;
  }

  private void CreatePlane(){
    // Cleared first so the download status shows nothing unless the plane still has to be
    // requested below.
    _downloadStatus.SelectedAirplane = null;
    SpawnAirplane(string.Empty);
    // A plane that is not ready yet is requested and spawned when its bundle arrives.
    if (!App.User.SelectedAirplane.IsReady && App.User.SelectedAirplane != _startPlane) {
      _downloadStatus.SelectedAirplane = App.User.SelectedAirplane;
      App.User.SelectedAirplane.Request();
      App.Bundles.EventFinishedRequest += SpawnAirplane;
    }

  }
  private void Start() {
    CreatePlane();
    _topbar = GameObject.FindObjectOfType<TopBarController>();
    _topbar.EventMoreCoinsPressed += MoreCoinsPressed;

    _screenController = GameObject.FindObjectOfType<ScreenController>();
    OptionsScreen options = _screenController.GetScreen<OptionsScreen>();
    options.EventBackPressed += BackPressedHide;
    options.EventRestorePurchasesPressed += RestorePurchases;
    _screenController.GetScreen<NewsScreen>().EventBackPressed += BackPressedHide;
    _screenController.GetScreen<StoreBoxScreen>().EventBackPressed += BackPressed;

    MusicContainer.PlayMusic();

    // Tips stay enabled only while no level in the first region has been completed.
    TipSystemManager.Enabled = App.User.Regions[0].Levels.GetCompletedCount() == 0;
    TipSystemManager.ShowTip("TapToPlayAndroid");
    _screenController.ShowScreen<HangarScreen>();
    CloudSaveUI.PopupScreenController = _screenController;
    CloudSaveUI.CheckCloudProgress();
  }

  #region Event Handlers
  //-----------------

  private void Awake() {
    Modules.RemoteConfig.Changed += OnRemoteConfigChanged;
  }

  private void OnDisable() {
    // Unsubscribes only while the App singleton is still valid.
    if(Singleton<App>.IsValid) {
      Modules.RemoteConfig.Changed -= OnRemoteConfigChanged;
    }
  }

  private void OnRemoteConfigChanged() {
    UIRoot.Broadcast("OnRemoteConfigChanged");
  }

  private void MoreCoinsPressed() {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
      {
        return;
      }
    StoreBoxScreen screen = _screenController.GetScreen<StoreBoxScreen>();
    // Opens the store on its coins tab only when the store screen is not already showing.
    if (!screen.IsActive()) {
      _screenController.ShowScreen<StoreBoxScreen>();
      screen.ShowCoins();
    }
  }
  /// <summary>
  /// 更多游戏
  /// </summary>
  public void GengDuoBtnOnClick()
  {
    UnityCallSDK.U3dCallSDK("902");
  }

  #endregion

  #region UI Event Handlers
  //-----------------
  public void AirplaneSelect() {
    if (!SingleData<UnityCallSDK>.Instance.isPause)
    {
      return;
    }
    _screenController.ShowScreen<StoreBoxScreen>().ShowPackages();
  }

  public void Options() {
    if (SingleData<UnityCallSDK>.Instance.isPause) {
      _screenController.ShowScreen<OptionsScreen>();
    }
    
  }

  public void News(){
    if (SingleData<UnityCallSDK>.Instance.isPause) {
      _screenController.ShowScreen<NewsScreen>();
    }
    
  }

  public void Achievements() {
    if (!SingleData<UnityCallSDK>.Instance.isPause)
    {
      return;
    }
    AboutPanel.SetActive(true);
    ContainerAndroid.SetActive(false);
  }

  public void CloseAboutPanel()
  {
    if (!SingleData<UnityCallSDK>.Instance.isPause)
    {
      return;
    }
    AboutPanel.SetActive(false);
    ContainerAndroid.SetActive(true);
    
  }
  #endregion

  #region  隐私协议 + 用户协议

  public void UserBtnOnClickOpen()
  {
    yonghu.SetActive(true);
  }

  public void YinSiBtnOnClickOpen()
  {
    yinsi.SetActive(true);
  }
  
  public void UserCloseOnClick()
  {
    yonghu.SetActive(false);
  }
  
  public void YinSiCloseOnClick()
  {
    yinsi.SetActive(false);
  }
  #endregion
  /// <summary>
  /// BackPressed returns to the previous screen, while BackPressedHide, used by the options and
  /// news screens, goes straight to the hangar screen.
  /// </summary>
  private void BackPressed(){
    if (SingleData<UnityCallSDK>.Instance.isPause)
    {
      _screenController.Back();
    }
  }

  private void BackPressedHide(){
    if (SingleData<UnityCallSDK>.Instance.isPause)
    {
      _screenController.ShowScreen<HangarScreen>();     
    }
  }




  #region Review UI

  private void OnClick() {
  }

  private void ReturnGame() {
    // Unsubscribes itself so the handler runs once per subscription.
    _screenController.GetScreen<InfoPopupScreen>().EventButtonPressed -= ReturnGame;
  }

  private void ExitGame() {
  }

  #endregion Review UI

  private void RestorePurchases(){
        if (SingleData<UnityCallSDK>.Instance.isPause)
        {
            App.Store.RestorePurchases();
        }
    
  }

  private void DeclinedCoinsOffer() {
    _screenController.GetScreen<CoinsPopUp>().EventCancelled -= DeclinedCoinsOffer;
  }
  

  public void MissionSelect() {
    if (!SingleData<UnityCallSDK>.Instance.isPause)
    {
      return;
    }
    // Drops the pending spawn handler so a bundle that finishes after leaving does not spawn a
    // plane here.
    App.Bundles.EventFinishedRequest -= SpawnAirplane;

    if (App.User.Regions[0].Levels[0].IsCompleted) {

      // GetInt returns 0 for a missing key, so the first entry to mode select is reported once and
      // the flag is then set to 1.
      if (PlayerPrefs.GetInt("FlightUIPlayerNum") == 0) 
      {
        PlayerPrefs.SetInt("FlightUIPlayerNum", 1);
        UnityCallSDK.U3dCallSDKGameProgress("FlightUIPlayerNum");
      }
      UnityCallSDK.U3dCallSDKGameProgress("FlightUINum");
      Debug.Log("执行这里");
      App.GotoModeSelect();
    } else {
      // Before the first level is completed, the starter plane is forced and saved, and that level
      // is played directly.
      MusicContainer.StopMusic();

      App.User.SelectedAirplane = _startPlane;
      App.SaveGame();

      App.User.Regions.SelectedLevel = App.User.Regions[0].Levels[0];
      App.PlayLevel(App.User.Regions.SelectedLevel);
    }
  }
}
