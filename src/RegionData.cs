using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BRIBEVEL.Core;
using UnityEngine;

/// <summary>
/// One region of the map: its missions in order, its free flight, how it unlocks and the level
/// selected in it. The region gives each of its levels their region and number and relays their
/// events.
/// </summary>
public class RegionData : ScriptableObject, ISaveable
{
    /// <summary>
    /// The region's missions in list order; a level's number is its index here.
    /// </summary>
    public class LevelList : ReadOnlyCollection<MissionData>
    {
        public LevelList(IList<MissionData> levels) : base(levels)
        {
        }

        public int GetCompletedCount()
        {
            return this.Count(l => l.IsCompleted);
        }

        /// <summary>
        /// The last level once it is completed; otherwise the furthest level that is not completed
        /// and is the first or follows a completed one.
        /// </summary>
        public MissionData Top
        {
            get
            {
                if (Count == 0 || this[Count - 1].IsCompleted)
                {
                    return this.LastOrDefault();
                }

                return this.Where((l, i) => !l.IsCompleted && (i == 0 || this[i - 1].IsCompleted)).LastOrDefault();
            }
        }
    }

    [Serializable]
    public class FreeFlightData
    {
        [SerializeField]
        private MissionData _mission;
        [SerializeField]
        private int _starsNeeded;
        [SerializeField]
        private float _missionsRewardMultiplier = 1f;

        public MissionData Mission { get { return _mission; } }
        public int StarsNeeded { get { return _starsNeeded; } }
        public float MissionsRewardMultiplier { get { return _missionsRewardMultiplier; } }
    }

    public event Action Unlocked;
    public event Action<LevelData, LevelData> SelectedLevelChanged;
    public event Action<LevelData> LevelCompleted;
    public event Action<LevelData> LevelWillWin;
    public event Action<LevelData> LevelWon;
    public event Action<LevelData> LevelFailed;

    [SerializeField]
    [ReadOnly]
    private string _uniqueId;
    [SerializeField]
    private string _title;
    [SerializeField]
    private bool _hidden;
    /// <summary>
    /// Whether the region starts unlocked; at runtime it holds the unlock state.
    /// </summary>
    [SerializeField]
    private bool _unlocked;
    [SerializeField]
    private int _starsNeeded;
    [SerializeField]
    private LevelData _levelRequiredToUnlock;
    [SerializeField]
    private List<MissionData> _levels;
    [SerializeField]
    private FreeFlightData _freeFlight;

    private LevelList _levelList;
    private LevelData _selectedLevel;
    private Converter<RegionData, int> _numberProvider;

    public string UniqueId { get { return _uniqueId; } }
    public string Title { get { return Localization.Get(_title); } }
    public bool Hidden { get { return _hidden; } }
    public bool IsUnlocked { get { return _unlocked; } }
    public int StarsNeeded { get { return _starsNeeded; } }
    public LevelData LevelRequiredToUnlock { get { return _levelRequiredToUnlock; } }
    public FreeFlightData FreeFlight { get { return _freeFlight; } }

    /// <summary>
    /// Set by the region list when the profile is built; the levels are wired to the region then.
    /// </summary>
    public Converter<RegionData, int> NumberProvider
    {
        get { return _numberProvider; }
        set
        {
            _numberProvider = value;
            WireLevels();
        }
    }

    public int Number { get { return NumberProvider(this); } }

    public LevelList Levels
    {
        get
        {
            WireLevels();
            return _levelList;
        }
    }

    public LevelData this[int index] { get { return Levels[index]; } }

    /// <summary>
    /// With nothing selected yet, this is the region's top level.
    /// </summary>
    public LevelData SelectedLevel
    {
        get { return _selectedLevel ?? Levels.Top; }
        set
        {
            var oldLevel = SelectedLevel;
            if (oldLevel == value)
            {
                return;
            }

            _selectedLevel = value;
            if (SelectedLevelChanged != null)
                SelectedLevelChanged(oldLevel, value);
        }
    }

    public void Unlock()
    {
        if (_unlocked)
        {
            return;
        }

        _unlocked = true;
        if (Unlocked != null)
            Unlocked();
    }

    public int CollectedStars()
    {
        return Levels.Sum(l => l.NumberOfStars);
    }

    public LevelData FindLevel(string uniqueId)
    {
        foreach (var level in AllLevels())
        {
            if (level.UniqueId == uniqueId)
            {
                return level;
            }
        }

        return null;
    }

    /// <summary>
    /// The missions, then the free flight mission when it is not one of them.
    /// </summary>
    private IEnumerable<LevelData> AllLevels()
    {
        var levels = _levels.Cast<LevelData>();
        var mission = _freeFlight != null ? _freeFlight.Mission : null;
        return mission != null && !_levels.Contains(mission) ? levels.Concat(new[] { mission }) : levels;
    }

    private void WireLevels()
    {
        if (_levelList != null)
        {
            return;
        }

        _levelList = new LevelList(_levels);
        foreach (var level in AllLevels())
        {
            var l = level;
            l.RegionProvider = d => this;
            l.NumberProvider = d => _levelList.IndexOf(d as MissionData);
            l.Completed += () => { if (LevelCompleted != null) LevelCompleted(l); };
            l.WillWin += () => { if (LevelWillWin != null) LevelWillWin(l); };
            l.Won += () => { if (LevelWon != null) LevelWon(l); };
            l.Failed += () => { if (LevelFailed != null) LevelFailed(l); };
        }
    }

    #region Save

    private enum SaveTag
    {
        Unlocked,
        Levels,
        SelectedLevel
    }

    public SaveValue Save(SaveDocument document)
    {
        var levels = new SaveObject();
        foreach (var level in AllLevels())
        {
            levels[level.UniqueId, level.name] = level.Save(document);
        }

        return new SaveObject()
        {
            { SaveTag.Unlocked, _unlocked },
            { SaveTag.Levels, levels },
            { SaveTag.SelectedLevel, _selectedLevel != null ? _selectedLevel.UniqueId : string.Empty }
        };
    }

    public void Load(SaveValue saveValue, SaveDocument document)
    {
        var save = saveValue as SaveObject;
        if (save == null)
        {
            return;
        }

        _unlocked = save.Get(SaveTag.Unlocked, _unlocked);
        var levels = save[SaveTag.Levels] as SaveObject;
        if (levels != null)
        {
            // Saved levels no longer in the region are skipped; the others keep their state.
            foreach (var kvp in levels)
            {
                var level = FindLevel(kvp.Key);
                if (level != null)
                {
                    level.Load(kvp.Value, document);
                }
            }
        }

        // The selection is restored without an event.
        _selectedLevel = FindLevel(save.Get(SaveTag.SelectedLevel, string.Empty));
    }

    #endregion
}
