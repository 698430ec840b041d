/*
 * Keeps one player's progress: currency, XP and user level, lottery tickets and reward date,
 * flight stats, settings, unlocked powerups and the selected airplane, plus a RegionList and
 * Inventory built from the serialized ProfileData. Setters for currency, tickets, XP and flight
 * time raise change events with the new value and, where shown, the difference. The XP setter also
 * derives the level from the UserLevelsData thresholds and pays level-up rewards. Save writes the
 * fields into a SaveObject keyed by SaveTag. Load reads them back with _isLoading set, so restored
 * XP grants no rewards, and then upgrades older saves through ApplySaveCompatibility1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRIBEVEL.Core;
using UnityEngine;

namespace User
{
	public class Profile : BRIBEVEL.Core.ISaveable
	{
		/// <summary>
		/// Serialized data the profile is built from; the constructor wraps Regions and Inventory,
		/// while UserLevelsData holds the per-level XP thresholds, badges, ranks and rewards that
		/// the level properties index into.
		/// </summary>
		[System.Serializable]
		public class ProfileData
		{
			[SerializeField]
			private List<RegionData> _regionsData;
			public  List<RegionData> Regions => _regionsData;

			[SerializeField]
			private Inventory.InventoryData _inventoryData;
			public  Inventory.InventoryData Inventory => _inventoryData;

			[SerializeField]
			private List<UserLevelData> _userLevelsData;
			public  List<UserLevelData> UserLevelsData => _userLevelsData;

			[SerializeField]
			private List<LotteryRewardData> _lotteryRewardsData;
			public  List<LotteryRewardData> LotteryRewardsData => _lotteryRewardsData;

			[SerializeField]
			private List<LotteryRewardData> _lotteryRewardsOrder;
			public  List<LotteryRewardData> LotteryRewardsOrder => _lotteryRewardsOrder;
		}

		/// <summary>
		/// Compatibility version of the current save format; new profiles start at it, and Load
		/// runs the upgrade step for any save whose stored version is lower.
		/// </summary>
		private static int MaxCompatility = 1;

		private ProfileData _data;

		private RegionList _regions;
		public  List<LotteryRewardData> LotteryRewardsData => _data.LotteryRewardsData;
		public  List<LotteryRewardData> LotteryRewardsOrder => _data.LotteryRewardsOrder;
		public  RegionList Regions => _regions;

		/// <summary>
		/// DateTime.MinValue means no reward date yet; SetRewardDate only fills the date while it
		/// still holds this value.
		/// </summary>
		private DateTime _lotteryRewardDate = DateTime.MinValue;

		public  DateTime LotteryRewardDate { get { return _lotteryRewardDate; } set  { _lotteryRewardDate = value; } }


		private bool _started;

		// User airplanes
		private Inventory _inventory;
		private AirplaneData _selectedAirplane;

		// User stats variables

		// Soft Currency
		private int _softCurrency = 0;

		private int _totalLoons = 0;

		private float _totalFlightTime = 0;

		private bool _controlTypeArcade = true;

		private bool _buyer = false;

		private int _compatibilityVersion = MaxCompatility;

		private bool _videoRewardAvailable = false;

		private bool _hasCompletedMission = false;

		private int _xp = 0;

		private bool _leveledUp = false;

		private int _currentLotteryPrize = 0;

		public int CurrentLotteryPrize { get { return _currentLotteryPrize; } set { _currentLotteryPrize = value; } }

		/// <summary>
		/// Set to true by the XP setter on a level-up; nothing in this class sets it back to false.
		/// </summary>
		public bool LeveledUp { get { return _leveledUp; } set { _leveledUp = value; } }

		private int _userLevel = 1;

		private int _lotteryTickets = 0;

		public Texture2D BigBadge
        {
            get
            {
                // Level 1 maps to entry 0, and the clamp keeps levels above the table on its last
                // entry, so level 7 with five entries shows entry 4; an empty UserLevelsData list
                // makes the lookup throw.
                int index = Mathf.Clamp(Level - 1, 0, _data.UserLevelsData.Count() - 1);
                return _data.UserLevelsData[index].BigBadge;
            }
        }

		public Texture2D PreviousBigBadge
        {
            get
            {
				// One level behind the current one; at level 1 the clamp keeps the index at 0, so
				// it returns the same badge as BigBadge.
				int index = Mathf.Clamp(Level - 2, 0, _data.UserLevelsData.Count() - 1);
				return _data.UserLevelsData[index].BigBadge;
            }
        }

        public Texture2D SmallBadge
        {
            get
            {
				int index = Mathf.Clamp(Level - 1, 0, _data.UserLevelsData.Count() - 1);
				return _data.UserLevelsData[index].SmallBadge;
            }
        }

        public string Rank
        {
			get
			{ 
				int index = Mathf.Clamp(Level - 1, 0, _data.UserLevelsData.Count() - 1);
				// The stored Rank is passed through Localization.Get here, while RankForXP returns
				// it unchanged.
				return Localization.Get(_data.UserLevelsData[index].Rank);
			}
        }

        public int GoldReward
        {
            get
            {
                int index = Mathf.Clamp(Level - 1, 0, _data.UserLevelsData.Count() - 1);
                return _data.UserLevelsData[index].GoldReward;
            }
        }

        public int LotteryTicketsReward
		{
			get
			{
				int index = Mathf.Clamp(Level - 1, 0, _data.UserLevelsData.Count() - 1);
				return _data.UserLevelsData[index].LotteryTicketsReward;
			}
		}

		/// <summary>
		/// Plain setter with no events or rewards; Load uses it to restore the saved level after
		/// XP.
		/// </summary>
		public int Level { get { return _userLevel; } set { _userLevel = value; } }



		public int SoftCurrency
        {
            get { return _softCurrency; }
            set
            {
                // Example: going from 50 to 80 raises EventSoftCurrencyChanged(80, 30); spending
                // gives a negative difference.
                var diff = value - _softCurrency;
                _softCurrency = value;
				if (EventSoftCurrencyChanged != null)
					EventSoftCurrencyChanged(_softCurrency, diff);
            }
        }

		public int LotteryTickets
		{
			get { return _lotteryTickets; }
			set 
			{
				_lotteryTickets = value;
				if (EventLotteryTickesChanged != null)
					EventLotteryTickesChanged(_lotteryTickets);
            }
		}

		public int XP
		{
			get { return _xp; }
			set
			{
				var diff = value - _xp;
				_xp = value;
				if (EventXPChanged != null)
					EventXPChanged(_xp, diff);

				// User level
				var lvl = this.LevelFromXP(_xp);
				// Only a rise in level counts, and not while Load is restoring values, so loading
				// a save's XP never pays rewards again; lowering XP never lowers Level.
				if (lvl > Level && !_isLoading)
				{
					// A jump over several levels sets Level straight to the new one and pays a
					// single reward read from the new level's entry: going from level 2 to level 4
					// pays only entry 3's tickets and gold.
					Level = lvl;
					LeveledUp = true;

					if (EventLevelUP != null)
						EventLevelUP(Level);

					// These go through the setters, so EventLotteryTickesChanged and
					// EventSoftCurrencyChanged fire after EventLevelUP.
					LotteryTickets += LotteryTicketsReward;
					SoftCurrency += GoldReward;
				}
			}
		}

		public int TotalLoons
		{
			get { return _totalLoons; }
			set { _totalLoons = value; }
		}

		public float TotalFlightTime
		{
			get { return _totalFlightTime; }
			set 
			{
				var diff = value - _totalFlightTime;
				_totalFlightTime = value;
				if (EventFlightTimeChanged != null)
					EventFlightTimeChanged(_totalFlightTime, diff);
			}
		}

		public bool ControlTypeArcade
		{
			get { return _controlTypeArcade; }
			set { _controlTypeArcade = value; }
		}

		public bool Buyer
		{
			get { return _buyer; }
			set { _buyer = value; }
		}

		public bool VideoRewardAvailable
        {
            get { return _videoRewardAvailable; }
            set { _videoRewardAvailable = value; }
        }

		public bool HasCompletedMission
		{
			get { return _hasCompletedMission; }
			set { _hasCompletedMission = value; }
		}

		/// <summary>
		/// Lazily walks every region's levels in list order; nothing is collected until the
		/// sequence is enumerated.
		/// </summary>
		public IEnumerable<LevelData> AllLevels
        {
            get
            {
                foreach(var r in Regions)
                {
					foreach(var l in r.Levels)
                    {
                        yield return l;
                    }
                }
            }
        }

		// Airplanes

        public Inventory Inventory
        {
            get
            {
                return _inventory;
            }
        }

        public AirplaneData SelectedAirplane
        {
            get
            {
                return _selectedAirplane;
            }
            set
            {
                if(_selectedAirplane != value)
                {
                    _selectedAirplane = value;
                }
                
            }
        }

		// Event's declarations

		public event Action<int, int> EventSoftCurrencyChanged;

		public event Action<int, int> EventXPChanged;

		public event Action<int> EventLevelUP;

		public event Action<int> EventLotteryTickesChanged;

		public event Action<float, float> EventFlightTimeChanged;

		/// <summary>
		/// User's data constructor.
		/// </summary>
		/// <param name="data">Profile's data.</param>
		public Profile(ProfileData data)
		{
            // _data must be set first because the region list and the inventory are built from its
            // Regions and Inventory.
            _data = data;
            _regions = new RegionList(_data.Regions);
            _inventory = new Inventory(_data.Inventory);
            // First() throws when the inventory holds no AirplaneData, so the data must contain at
            // least one airplane.
            _selectedAirplane = _inventory.GetItemsData<AirplaneData>().First();

            _controlTypeArcade = true;
            _buyer = false;

            _compatibilityVersion = MaxCompatility;
            _videoRewardAvailable = false;
            _hasCompletedMission = false;

            // SetRewardDate runs when remote config downloads, and it leaves alone any date that
            // Load has already restored.
            RemoteConfigWrapper.RegisterOnConfigDownloaded(SetRewardDate);
        }

        private void SetRewardDate()
        {
            // Only fills an unset date, and only once AppDateTime is validated; otherwise the call
            // does nothing. Example: validated time of 10:00 UTC sets the date to 10:00 UTC the
            // next day.
            if(LotteryRewardDate == DateTime.MinValue && BRIBEVEL.AppDateTime.Validated)
            {
                LotteryRewardDate = BRIBEVEL.AppDateTime.UtcNow.AddDays(1);
            }
        }

 

		public enum PowerupType
		{
			SMOKE,
			WATER,
			FLARES,
			DROP
		}

		private bool _unlockedSmokePowerUp;
		private bool _unlockedWaterPowerUp;
		private bool _unlockedFlaresPowerUp;
		private bool _unlockedDropPowerUp;

		/// <summary>
		/// A value outside the four cases reports false.
		/// </summary>
		public bool HasUnlockedPowerup(PowerupType type)
		{
			var value = false;
			switch (type)
			{
				case PowerupType.SMOKE:
					value = _unlockedSmokePowerUp;
					break;
				case PowerupType.WATER:
					value = _unlockedWaterPowerUp;
					break;
				case PowerupType.FLARES:
					value = _unlockedFlaresPowerUp;
					break;
				case PowerupType.DROP:
					value = _unlockedDropPowerUp;
					break;
			}

			return value;
		}

		/// <summary>
		/// A value outside the four cases is ignored.
		/// </summary>
		public void SetUnlockedPowerup(PowerupType type, bool unlocked)
		{
			switch (type)
			{
				case PowerupType.SMOKE:
					_unlockedSmokePowerUp = unlocked;
					break;
				case PowerupType.WATER:
					_unlockedWaterPowerUp = unlocked;
					break;
				case PowerupType.FLARES:
					_unlockedFlaresPowerUp = unlocked;
					break;
				case PowerupType.DROP:
					_unlockedDropPowerUp = unlocked;
					break;
			}
		}

		/// <summary>
		/// Counts the thresholds from entry 1 on that the XP reaches and stops at the first it does
		/// not; entry 0 is never checked. With thresholds 0, 100 and 250: 99 gives 1, 120 gives 2
		/// and 300 gives 3, which is also the cap at the table size.
		/// </summary>
		public int LevelFromXP(int xp)
        {
            var level = 1;
            for(var i = 1; i < _data.UserLevelsData.Count() && _data.UserLevelsData[i].Xp <= xp; i++)
            {
                level++;
            }
            return level;
        }

		public Texture2D SmallBadgeForXP(int xp)
		{
			int index = Mathf.Clamp(LevelFromXP(xp) - 1, 0, _data.UserLevelsData.Count() - 1);
			return _data.UserLevelsData[index].SmallBadge;
		}

		public string RankForXP(int xp)
		{
			int index = Mathf.Clamp(LevelFromXP(xp) - 1, 0, _data.UserLevelsData.Count() - 1);
			return _data.UserLevelsData[index].Rank;
		}

		/// <summary>
		/// Returns the XP needed for a level: levels at or below 1 read entry 0, and levels past
		/// the table read the last entry, so asking for the level after the top repeats the top
		/// threshold.
		/// </summary>
		public int LevelXP(int level)
		{
			if (level <= 1)
			{
				return _data.UserLevelsData[0].Xp;
			}
			else if (level > _data.UserLevelsData.Count())
			{
				return _data.UserLevelsData[_data.UserLevelsData.Count() - 1].Xp;
			}
			else
			{
				return _data.UserLevelsData[level - 1].Xp;
			}
		}

		/// <summary>
		/// Fraction of the way from the current level's threshold to the next; XP is truncated only
		/// to find the level. With thresholds 0, 100 and 250 and 175 XP: level 2, 100 to 250,
		/// giving 75 / 150 = 0.5. At the top level both thresholds match, and the result stays 1.
		/// </summary>
		public float ProgressForXP(float xp)
        {
            var lvlFrom = LevelFromXP((int) xp);
            var xpFrom = LevelXP(lvlFrom);
            var xpTo = LevelXP(lvlFrom + 1);
            float progress = 1f;

			if (xpTo != xpFrom)
				progress = (xp - xpFrom) / (xpTo - xpFrom);

			return progress;
        }

		/// <summary>
		/// Same calculation for the stored XP, but it uses the stored Level rather than deriving
		/// the level from XP, so the two must agree for a result between 0 and 1.
		/// </summary>
		public float XpProgress()
        {
            float xpFrom = LevelXP(Level);
            float xpTo = LevelXP(Level + 1);
            if (xpTo == xpFrom)
                return 1f;
            return (XP - xpFrom) / (xpTo - xpFrom);
        }

		/// <summary>
		/// Sums CollectedStars over every region in list order.
		/// </summary>
		public int TotalStars()
        {
            var stars = 0;
            foreach(var r in Regions)
            {
                stars += r.CollectedStars();
            }
            return stars;
        }

		/// <summary>
		/// Gets the generated <see cref="BRIBEVEL.Core.SaveObject"/>.
		/// </summary>
		/// <returns>The save.</returns>
		public SaveValue Save(SaveDocument document)
		{
			// The selected airplane is stored by UniqueId, or as an empty string when none is
			// selected, and Load skips an empty id.
			var save = new SaveObject();
			save[SaveTag.Regions] = _regions.Save(document);
			save[SaveTag.Inventory] = _inventory.Save(document);
            save[SaveTag.SelectedAirplane] = _selectedAirplane != null ? _selectedAirplane.UniqueId : string.Empty;
            save[SaveTag.SoftCurrency] = _softCurrency;
			save[SaveTag.TotalLoons] = _totalLoons;
			save[SaveTag.TotalFlightTime] = _totalFlightTime;
			save[SaveTag.ControlTypeArcade] = _controlTypeArcade;
			save[SaveTag.Buyer] = _buyer;

			save[SaveTag.CompatibilityVersion] = _compatibilityVersion;

			save[SaveTag.XP] = _xp;
			save[SaveTag.Level] = _userLevel;
			save[SaveTag.LotteryTickets] = _lotteryTickets;

			save[SaveTag.CurrentLotteryPrize] = _currentLotteryPrize;
			// The round-trip format keeps the kind, and DateTime.Parse in Load reads that back.
			// DateTime.MinValue is also written this way when no date has been set.
			save[SaveTag.LotteryRewardDate] = _lotteryRewardDate.ToString("O");

			save[SaveTag.SmokePowerup] = _unlockedSmokePowerUp;
			save[SaveTag.WaterPowerup] = _unlockedWaterPowerUp;
			save[SaveTag.DropPowerup] = _unlockedDropPowerUp;
			save[SaveTag.FlaresPowerup] = _unlockedFlaresPowerUp;

			return save;
		}


		/// <summary>
		/// Loads a given <see cref="BRIBEVEL.Core.SaveObject"/>.
		/// </summary>
		/// <param name="saveValue">Save from where to load.</param>
		public void Load(SaveValue saveValue, SaveDocument document)
		{
			// Anything other than a SaveObject is ignored and leaves the profile unchanged.
			var saveObj = saveValue as SaveObject;
			if (saveObj != null)
			{
				// While _isLoading is set, the XP setter pays no level-up rewards as saved values
				// are applied; the finally block clears it even if a step throws.
				_isLoading = true;
				try
				{
					if (saveObj.Has(SaveTag.Regions))
					{
						_regions.Load(saveObj[SaveTag.Regions], document);
					}

					if (saveObj.Has(SaveTag.Inventory))
					{
						_inventory.Load(saveObj[SaveTag.Inventory], document);
					}

					// A null or empty id keeps the airplane chosen in the constructor; otherwise
					// the id is looked up in the inventory data and cast to AirplaneData.
					var selectedId = (string)saveObj[SaveTag.SelectedAirplane];
                    if (!string.IsNullOrEmpty(selectedId))
                    {
                        _selectedAirplane = _data.Inventory.FindItem(selectedId) as AirplaneData;
                    }

					// Values go through the public setters, so change events fire during loading,
					// with the difference measured from the constructor defaults.
					if (saveObj.Has(SaveTag.SoftCurrency))
					{
						SoftCurrency = saveObj[SaveTag.SoftCurrency];
					}


					// XP is applied before Level; with _isLoading set no level-up happens, and the
					// saved Level then sets the level directly.
					if (saveObj.Has(SaveTag.XP))
					{
						XP = saveObj[SaveTag.XP];
					}

					if (saveObj.Has(SaveTag.Level))
					{
						Level = saveObj[SaveTag.Level];
						Debug.Log("Level = " + Level);
					}

					if(saveObj.Has(SaveTag.LotteryTickets))
					{
						LotteryTickets = saveObj[SaveTag.LotteryTickets];
					}

					if(saveObj.Has(SaveTag.LotteryRewardDate))
					{
						LotteryRewardDate = DateTime.Parse(saveObj[SaveTag.LotteryRewardDate], null, System.Globalization.DateTimeStyles.RoundtripKind);
					}

					if(saveObj.Has(SaveTag.CurrentLotteryPrize))
					{
						CurrentLotteryPrize = saveObj[SaveTag.CurrentLotteryPrize];
					}

					if (saveObj.Has(SaveTag.TotalLoons))
					{
						TotalLoons = saveObj[SaveTag.TotalLoons];
					}

					if (saveObj.Has(SaveTag.TotalFlightTime))
					{
						TotalFlightTime = saveObj[SaveTag.TotalFlightTime];
					}

					if (saveObj.Has(SaveTag.ControlTypeArcade))
					{
						ControlTypeArcade = saveObj[SaveTag.ControlTypeArcade];
					}

					if (saveObj.Has(SaveTag.Buyer))
					{
						Buyer = saveObj[SaveTag.Buyer];
					}

					if (saveObj.Has(SaveTag.SmokePowerup))
					{
						_unlockedSmokePowerUp = saveObj[SaveTag.SmokePowerup];
					}

					if (saveObj.Has(SaveTag.WaterPowerup))
					{
						_unlockedWaterPowerUp = saveObj[SaveTag.WaterPowerup];
					}

					if (saveObj.Has(SaveTag.DropPowerup))
					{
						_unlockedDropPowerUp = saveObj[SaveTag.DropPowerup];
					}

					if (saveObj.Has(SaveTag.FlaresPowerup))
					{
						_unlockedFlaresPowerUp = saveObj[SaveTag.FlaresPowerup];
					}

					if (saveObj.Has(SaveTag.CompatibilityVersion))
					{
						_compatibilityVersion = saveObj[SaveTag.CompatibilityVersion];
					}
                    else
                    {
                        // Existing local save, reapply compatibility
                        _compatibilityVersion = 0;
                    }

                    // PlayerPrefs.GetInt returns 0 for a missing key, so MainUIPlayerNum is
                    // reported once and the key is then set to 1, while MainUINum is reported on
                    // every load that reaches this point.
                    if(PlayerPrefs.GetInt("MainUIPlayerNum") == 0)
                    {
                        PlayerPrefs.SetInt("MainUIPlayerNum", 1);
                        UnityCallSDK.U3dCallSDKGameProgress("MainUIPlayerNum");
                    }
                    UnityCallSDK.U3dCallSDKGameProgress("MainUINum");

                    // Runs last, so it sees the loaded regions, currency and version.
                    this.ApplySaveCompatibility1();
				}
				finally
				{
					_isLoading = false;
				}
			}
		}

        /// <summary>
        /// Upgrades saves below version 1. If the level at index 1 of region 0 is completed and the
        /// level at index 1 of region 1 is not, that mission is won with the same three star
        /// results, and its FixedReward is added to App.User's soft currency. Setting the version
        /// to 1 first means a save written afterwards records the upgrade as done.
        /// </summary>
        private void ApplySaveCompatibility1()
        {
            if(_compatibilityVersion >= 1)
            {
                return;
            }

            _compatibilityVersion = 1;

            var target = _regions[0][1];
            if(target.IsCompleted && !_regions[1][1].IsCompleted)
            {
                var mission = _regions[1][1] as MissionData;
                int reward = mission.FixedReward;
                if (target.Star1IsCompleted)
                {
                    reward += mission.ApplyRewardForStar(0);
                }

                if(target.Star2IsCompleted)
                {
                    reward += mission.ApplyRewardForStar(1);
                }

                if(target.Star3IsCompleted)
                {
                    reward += mission.ApplyRewardForStar(2);
                }

                App.User.SoftCurrency += mission.FixedReward;
                _regions[1][1].Win(target.Star1IsCompleted, target.Star2IsCompleted, target.Star3IsCompleted); 
            }
        }

        /// <summary>
        /// True only inside Load; the XP setter reads it.
        /// </summary>
        private bool _isLoading;

        /// <summary>
        /// Each member keys one value in Save and Load; Load checks most keys with Has, so a save
        /// missing a key keeps the current value.
        /// </summary>
        private enum SaveTag
		{
			Regions,
			Inventory,
            SelectedAirplane,
			SoftCurrency,
			TotalLoons,
			TotalFlightTime,
			ControlTypeArcade,
			Buyer,
			CompatibilityVersion,
			XP,
			Level,
			LotteryTickets,
			CurrentLotteryPrize,
			LotteryRewardDate,
			SmokePowerup,
			WaterPowerup,
			FlaresPowerup,
			DropPowerup
		}
	}
}
