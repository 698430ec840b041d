/*
 * Inventory item describing one airplane: inspector flags for landing gear and glider or water
 * types, passenger capacity, a cruise speed band and an optional powerup. Each prefab getter first
 * asks App.Bundles for a prefab by its stored resource name, and falls back to the directly
 * referenced GameObject only when that lookup returns null. IsReady and Request pass bundle
 * availability and download to App.Bundles, so callers check IsReady and call Request before they
 * use the prefab getters. Derived values such as the danger speed band and IsIAP are worked out
 * from the fields and StoreItem each time they are read.
 */
using UnityEngine;

public class AirplaneData : InventoryItemData
{
    [SerializeField]
    private bool _fixedLandingGear;

    [SerializeField]
    private bool _specificMissionOnly;

    [SerializeField]
    private bool _isGlider;

    [SerializeField]
    private bool _isWater;
    
    [SerializeField]
    private bool _isAmphibius;

    [SerializeField]
    private bool _isLotteryReward;

    [SerializeField]
    private bool _canBuyWithSoftCurrency;

    [SerializeField]
    private int _passengersCapacity = 6;

    [SerializeField]
    private float _cruiseSpeedStart = 40;

    [SerializeField]
    private float _cruiseSpeedEnd = 100;

    [SerializeField]
    private PowerupData _powerupData;

    /// <summary>
    /// Hidden from the inspector but still serialized; these names are the keys given to
    /// App.Bundles.FindPrefab.
    /// </summary>
    [SerializeField, HideInInspector]
    private string _airplaneResourceName;

    [SerializeField, HideInInspector]
    private string _airplaneHangarResourceName;

    [SerializeField, HideInInspector]
    private string _airplaneResourceNameAI;

    [SerializeField]
    private GameObject _airplaneResource;

    [SerializeField]
    private GameObject _airplaneHangarResource;

    [SerializeField]
    private GameObject _airplaneResourceAI;

    /// <summary>
    /// A player can hold at most one copy, which is why ownership checks in these files compare
    /// Amount with zero.
    /// </summary>
    public override int MaxQuantity
    {
        get { return 1; }
    }

    public string AirplaneResourceName
    {
        get { return _airplaneResourceName; }
    }

    public string AirplaneHangarResourceName
    {
        get { return _airplaneHangarResourceName; }
    }

    public string AirplaneResourceNameAI
    {
        get { return _airplaneResourceNameAI; }
    }

    public bool CanBuyWithSoftCurrency
    {
        get { return _canBuyWithSoftCurrency; }
    }

    public GameObject Airplane
    {
        get
        {
            Debug.Log("AirplaneData: Get: name: " + _airplaneResourceName + "; isNull: " + (_airplaneResource == null).ToString());
            // The ?? operator tests for a real null reference, not Unity's destroyed-object
            // equality, so _airplaneResource is used only when FindPrefab returns a plain null.
            return App.Bundles.FindPrefab(_airplaneResourceName) ?? _airplaneResource;
        }
    }

    public GameObject AirplaneHangar
    {
        get
        {
            Debug.Log("AirplaneData: GetHangar: name: " + _airplaneHangarResourceName + "; isNull: " + (_airplaneHangarResource == null).ToString());
            return App.Bundles.FindPrefab(_airplaneHangarResourceName) ?? _airplaneHangarResource;
        }
    }

    public GameObject AirplaneAI
    {
        get
        {
            return App.Bundles.FindPrefab(_airplaneResourceNameAI) ?? _airplaneResourceAI;
        }
    }

    public bool IsReady
    {
        get { return App.Bundles.IsAirplaneReady(this); }
    }

    public bool FixedLandingGear
    {
        get { return _fixedLandingGear; }
    }

    public bool SpecificMissionOnly
    {
        get { return _specificMissionOnly; }
    }

    public float CruiseSpeedStart
    {
        get { return _cruiseSpeedStart; }
    }

    public float CruiseSpeedEnd
    {
        get { return _cruiseSpeedEnd; }
    }

    public bool LotteryReward
    {
        get { return _isLotteryReward; }
    }

    public float DangerSpeedStart
    {
        // The danger band starts one unit above the top of the cruise band.
        get { return CruiseSpeedEnd + 1.0f; }
    }

    public float DangerSpeedEnd
    {
        // Its width is 30% of the cruise band: with the defaults 40 and 100 it runs from 101 to
        // 101 + 60 * 0.3 = 119.
        get { return DangerSpeedStart + (CruiseSpeedEnd - CruiseSpeedStart) * 0.3f; }
    }

    public int PassengersCapacity
    {
        get { return _passengersCapacity; }
    }

    public bool IsGlider
    {
        get { return _isGlider; }
    }

    public bool IsWater
    {
        get { return _isWater; }
    }

    public bool IsAmphibius
    {
        get { return _isAmphibius; }
    }

    public bool LandOnWater
    {
        // True for both water-only and amphibious planes.
        get { return IsWater || IsAmphibius; }
    }

    public PowerupData PowerupData
    {
        get { return _powerupData; }
    }

    public bool IsIAP
    {
        get
        {
            // With no store item or no IAP id the plane is never IAP; otherwise it is IAP only
            // when it costs no soft currency, so a plane costing 500 soft currency with an IAP id
            // gives false.
            if (StoreItem == null || StoreItem.IapId == null)
            {
                return false;
            }
            else
            {
                return StoreItem.SoftCurrencyCost == 0 && StoreItem.IapId.HasValue;
            }
        }
    }

    public override void OnBeforeSerialize()
    {

    }

    /// <summary>
    /// Starts the bundle download; callers then poll IsReady, as AirplaneDownloadStatus does each
    /// frame.
    /// </summary>
    public void Request()
    {
        App.Bundles.RequestAirplane(this);
    }

    private void OnEnable()
    {

    }
}
