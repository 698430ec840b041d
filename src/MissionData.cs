/*
 * Holds the designer-set data for one mission: localized text, the star and fixed rewards, which
 * kinds of airplane may fly it and which downloadable airplanes it needs. The reward properties
 * combine the star amounts with the completion flags. IsReady tells the download screen whether
 * the mission can start without fetching more assets.
 */
using System.Collections.Generic;
using UnityEngine;

public class MissionData : LevelData
{
    [SerializeField]
    private string                  _name;
    [SerializeField]
    private string                  _location;
	[SerializeField]
	private string                  _summary;
    [SerializeField]
    private int                     _star1Reward;
    [SerializeField]
    private int                     _star2Reward;
    [SerializeField]
    private int                     _star3Reward;
	[SerializeField]
	private int                     _fixedReward;
	[SerializeField]
	private int                     _xpReward;
	[SerializeField]
	private int                     _fixedXpReward;
	[SerializeField]
	private bool                    _airplanesRequired;
    [SerializeField]
    private AirplaneData[]          _missionAirplanes;
    [SerializeField]
    private bool                    _supportsGlider;
    [SerializeField]
    private bool                    _supportsSeaAirplanes;
    [SerializeField]
    private bool                    _supportsAmphibiusAirplanes;
    [SerializeField]
    private List<AirplaneData>      _requiredAssets;
    [SerializeField]
    [ReadOnly]
    private string                  _imagePath;

    public bool AirplanesRequired
	{
		get { return _airplanesRequired; }
	}

    public AirplaneData[] MissionAirplanes
    {
        get { return _missionAirplanes; }
    }

    public bool SupportsGlider
    {
        get { return _supportsGlider; }
    }
    
    public bool SupportsSeaAirplanes
    {
        get { return _supportsSeaAirplanes; }
    }
     

	public bool SupportsAmphibiusAirplanes
    {
        get {
            return _supportsAmphibiusAirplanes; 
        }
    }

    public List<AirplaneData> RequiredAssets
    {
        get { return _requiredAssets; }
    }

    public string Name
    {
        // The stored field is a localization key, and each read looks up the current translation.
        get { return Localization.Get(_name); }
    }
    
    public string Location
    {
        get { return Localization.Get(_location); }
    }
    
    public string Summary
    {
        get { return Localization.Get(_summary); }
    }
    
    public int Star1Reward
    {
        get { return _star1Reward; }
    }
    
    public int Star2Reward
    {
        get { return _star2Reward; }
    }
    
    public int Star3Reward
    {
        get { return _star3Reward; }
    }
	
	public int FixedReward
	{
		get { return _fixedReward; }
	}
    
	public int XpReward
	{
		get { return _xpReward; }
	}

	public int FixedXpReward
	{
		get { return _fixedXpReward; }
	}

    public int TotalReward
    {
        // Sum of all three stars plus the fixed amount, whatever the player's progress.
        get { return _star1Reward + _star2Reward + _star3Reward + _fixedReward; }
    }
    
    public int RemaningReward
    {
        get 
        {
			// Leaves out each star already marked completed. Example: rewards of 100, 200 and 300
			// with a fixed 50 and star 1 completed give 200 + 300 + 50 = 550.
			return (!Star1IsCompleted ? _star1Reward : 0) + (!Star2IsCompleted ? _star2Reward : 0) + (!Star3IsCompleted ? _star3Reward : 0) + _fixedReward;
        }
    }
    
    public Texture2D Image
    {
        // Loads from Resources on every read; the as cast gives null if the asset is missing or is
        // not a texture.
        get { return Resources.Load(_imagePath) as Texture2D; }
    }

    public bool IsReady
    {
        get
        { 
            // A mission with no required assets is ready; otherwise every listed airplane must
            // report ready.
            if(RequiredAssets == null || RequiredAssets.Count == 0)
                return true;

            foreach(var req in RequiredAssets)
                if(!req.IsReady)
                    return false;

            return true; 
        }
    }

    /// <summary>
    /// The star index starts at 0: 0, 1 and 2 pay the first, second and third star into
    /// SoftCurrency and return the amount, while any other value pays nothing and returns 0.
    /// </summary>
    public int ApplyRewardForStar(int star)
    { 
        switch(star)
        {
            case 0:
                App.User.SoftCurrency += Star1Reward;
                return Star1Reward;
            
            case 1:
                App.User.SoftCurrency += Star2Reward;
                return Star2Reward;
            
            case 2:
                App.User.SoftCurrency += Star3Reward;
                return Star3Reward;
        }
        return 0;
    }
    public override void OnBeforeSerialize()
    {}
}
