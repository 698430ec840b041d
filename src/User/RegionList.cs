/*
 * Wraps the profile's regions in a read-only list that tracks the selected region and forwards
 * each region's unlock, level and selection events with the region attached. The constructor hooks
 * every region and selects the first one, and unlocking a region also selects it. SelectedLevel
 * moves both the region and its level selection. Save stores each region under its UniqueId, and
 * Load restores the matching regions, then reselects the last unlocked, visible one without
 * raising events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BRIBEVEL.Core;
using UnityEngine;

namespace User
{
    public class RegionList : ReadOnlyCollection<RegionData>, ISaveable
    {
        public event Action<RegionData> RegionUnlocked;
        public event Action<RegionData, RegionData> SelectedRegionChanged;

        public event Action<RegionData, LevelData> RegionLevelCompleted;
        public event Action<RegionData, LevelData> RegionLevelWillWin;
        public event Action<RegionData, LevelData> RegionLevelWon;
        public event Action<RegionData, LevelData> RegionLevelFailed;
        public event Action<RegionData, LevelData, LevelData> RegionSelectedLevelChanged;

        /// <summary>
        /// Looks a region up by UniqueId, giving null when none matches; SingleOrDefault throws if
        /// two regions share the id. Assigning through this indexer throws.
        /// </summary>
        public RegionData this[string id]
        {
            get { return this.SingleOrDefault(r => r.UniqueId == id); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// The last region in list order that is unlocked and not hidden, or null when there is
        /// none.
        /// </summary>
        public RegionData Top
        {
            get { return this.Where(r => r.IsUnlocked && !r.Hidden).LastOrDefault(); }
        }

        private RegionData _selected;
        public RegionData Selected
        {
            get { return _selected; }
            set
            {
                // Reselecting the current region does nothing and raises no events; null, or a
                // region outside this list, throws before anything changes.
                if(_selected == value)
                {
                    return;
                }

                if(value == null)
                {
                    throw new ArgumentNullException("Selected region can't be null");
                }

                if(!this.Contains(value))
                {
                    throw new ArgumentException("Region not on region list");
                }

                var oldRegion = _selected;
                // Read before the assignment, so this is the previously selected region's level.
                var oldLevel = Selected != null ? Selected.SelectedLevel : null;
                _selected = value;

                if(SelectedRegionChanged != null)
                    SelectedRegionChanged(oldRegion, _selected);

                if(RegionSelectedLevelChanged != null)
                    RegionSelectedLevelChanged(_selected, oldLevel, Selected.SelectedLevel);
            }
        }

        public LevelData SelectedLevel
        {
            get { return Selected.SelectedLevel; }
            // Selects the level's region first, which raises the region events, then that region's
            // level; a null value throws.
            set
            {
                Selected = value.Region;
                Selected.SelectedLevel = value;
            }
        }

        public RegionList(List<RegionData> regions) : base(regions)
        {
            for(int i = 0; i < this.Count; i++)
            {
                var region = this[i];
                // A region's number is its index in this list, so the first region is 0.
                region.NumberProvider = r => this.IndexOf(r);
                // Unlocking raises RegionUnlocked and then selects the region through the setter,
                // which raises the selection events.
                region.Unlocked += () =>
                {
                    if(RegionUnlocked != null)
                        RegionUnlocked(region);

                    Selected = region;
                };
                region.LevelCompleted += (level) =>
                {
                    if(RegionLevelCompleted != null)
                        RegionLevelCompleted(region, level);
                };
                region.LevelWillWin += (level) =>
                {
                    if(RegionLevelWillWin != null)
                        RegionLevelWillWin(region, level);
                };
                region.LevelWon += (level) =>
                {
                    if(RegionLevelWon != null)
                        RegionLevelWon(region, level);
                };
                region.LevelFailed += (level) =>
                {
                    if(RegionLevelFailed != null)
                        RegionLevelFailed(region, level);
                };
                region.SelectedLevelChanged += (oldLevel, newLevel) =>
                {
                    if(RegionSelectedLevelChanged != null)
                        RegionSelectedLevelChanged(region, oldLevel, newLevel);
                };
            }

            // Starts on the first region; an empty list throws here.
            _selected = this[0];
        }

        /// <summary>
        /// Unlocks the region after the given one; for the last region nothing happens.
        /// </summary>
        public void UnlockNextRegion(RegionData region)
        {
            int regionNumber = IndexOf(region);

            if (regionNumber < Count - 1)
            {
                this[regionNumber + 1].Unlock();
            }
        }

        public SaveValue Save(SaveDocument document)
        {
            var save = new SaveObject();
            foreach(var r in this)
            {
                // Keyed by UniqueId, with the region's name passed alongside, so Load can match
                // entries back through the id indexer.
                save[r.UniqueId, r.name] = r.Save(document);
            }

            return save;
        }

        public void Load(SaveValue saveValue, SaveDocument document)
        {
            var save = saveValue as SaveObject;
            if(save != null)
            {
                // Entries with no matching region are skipped, and regions absent from the save
                // keep their state.
                foreach(var kvp in save)
                {
                    var region = this[kvp.Key];
                    if(region != null)
                    {
                        region.Load(kvp.Value, document);
                    }
                }
                // Assigned to the field directly, so no selection events fire, and Top may leave
                // it null when no region is unlocked and visible.
                _selected = Top;
            }
        }

        /// <summary>
        /// Returns the first match found while searching regions in list order, or null.
        /// </summary>
        public LevelData FindLevel(string uniqueId)
        {
            foreach(var region in this)
            {
                var level = region.FindLevel(uniqueId);
                if(level != null)
                {
                    return level;
                }
            }

            return null;
        }
    }
}
