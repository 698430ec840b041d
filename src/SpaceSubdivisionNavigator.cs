/*
 * Tracks which grid region of a SpaceSubdivisionData contains a moving position, and keeps the
 * list of regions within a square window around it. Callers pass the position and the window
 * radius to the public UpdateSurroundingRegions on each update. That method checks the overall
 * bounds first, then the cached region, then the cells near the last region, and finally every
 * region. The list it returns is one shared instance that is cleared and refilled in place.
 * EventRegionsChanged fires when the position leaves the bounds, changes region, falls in no
 * region, or comes back inside.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpaceSubdivisionNavigator
{
    private List<SpaceSubdivisionData.SubdivisionRegion> _allRegions;
    /// <summary>
    /// Callers receive this same instance, so a list they hold changes on later updates.
    /// </summary>
    private List<SpaceSubdivisionData.SubdivisionRegion> _surroundingRegions;
    int _regionsX;
    int _regionsZ;
    Bounds _bounds;

    /// <summary>
    /// Starts at 0, so the first search looks around region 0 before it falls back to a full scan.
    /// </summary>
    int _currentRegionIndex;

    /// <summary>
    /// -1 until the first call, so that call always builds the list, whatever depth it asks for.
    /// </summary>
    int _regionsDepth = -1;

    /// <summary>
    /// This flag and _invalidRegion make the event fire once on entering each state, not on every
    /// call while the state lasts.
    /// </summary>
    bool _outOfBounds;

    bool _invalidRegion;

    /// <summary>
    /// Invoked with no arguments; RaiseRegionChangedEvent does nothing while no handler is
    /// attached.
    /// </summary>
    public Action EventRegionsChanged;

    public SpaceSubdivisionNavigator(SpaceSubdivisionData data)
    {
        _allRegions = data.Regions;
        _regionsX = data.RegionsX;
        _regionsZ = data.RegionsZ;
        _bounds = data.Bounds;

        _surroundingRegions = new List<SpaceSubdivisionData.SubdivisionRegion>();
    }

    /// <summary>
    /// Scans the regions in list order and returns the first one whose Bounds contains the point,
    /// so a point on a shared edge resolves to the lower index; returns -1 if none does.
    /// </summary>
    int FindRegionIndex(Vector3 position)
    {
        for (int i = 0; i < _allRegions.Count; i++)
        {
            if (_allRegions[i].Bounds.Contains(position))
            {
                return i;
            }
        }
        return -1;
    }

    bool SearchNewIndexAround(Vector3 position, int regionIndex, out int newIndex)
    {
        // Row-major decomposition: with _regionsX = 4, index 9 gives x = 1 and z = 2.
        int initialRegionX = regionIndex % _regionsX;
        int initialRegionZ = Mathf.FloorToInt(regionIndex / _regionsX);

        // The window is clamped to the grid: x = 1 with depth 2 on a 4-wide grid checks x from 0
        // to 3. With depth 0 only the cell itself is checked.
        int minIndexX = Mathf.Clamp(initialRegionX - _regionsDepth, 0, _regionsX - 1);
        int maxIndexX = Mathf.Clamp(initialRegionX + _regionsDepth, 0, _regionsX - 1);

        int minIndexZ = Mathf.Clamp(initialRegionZ - _regionsDepth, 0, _regionsZ - 1);
        int maxIndexZ = Mathf.Clamp(initialRegionZ + _regionsDepth, 0, _regionsZ - 1);

        for (int i = minIndexX; i <= maxIndexX; i++)
        {
            for (int j = minIndexZ; j <= maxIndexZ; j++)
            {
                int index = j * _regionsX + i;
                if (_allRegions[index].Bounds.Contains(position))
                {
                    newIndex = index;
                    return true;
                }
            }
        }

        // On a miss, newIndex keeps the old index and the caller falls back to FindRegionIndex.
        newIndex = regionIndex;
        return false;
    }

    /// <summary>
    /// Fills the shared list with the same clamped window, looping over X on the outside and Z
    /// inside; depth 1 gives 9 regions in the interior of the grid and 4 at a corner.
    /// </summary>
    void UpdateSurroundingRegions(int regionIndex)
    {
        _surroundingRegions.Clear();
        int initialRegionX = regionIndex % _regionsX;
        int initialRegionZ = Mathf.FloorToInt(regionIndex / _regionsX);

        int minIndexX = Mathf.Clamp(initialRegionX - _regionsDepth, 0, _regionsX - 1);
        int maxIndexX = Mathf.Clamp(initialRegionX + _regionsDepth, 0, _regionsX - 1);

        int minIndexZ = Mathf.Clamp(initialRegionZ - _regionsDepth, 0, _regionsZ - 1);
        int maxIndexZ = Mathf.Clamp(initialRegionZ + _regionsDepth, 0, _regionsZ - 1);

        for (int i = minIndexX; i <= maxIndexX; i++)
        {
            for (int j = minIndexZ; j <= maxIndexZ; j++)
            {
                int index = j * _regionsX + i;
                _surroundingRegions.Add(_allRegions[index]);
            }
        }
    }

    /// <summary>
    /// Sets the out list to null when the position is outside the data's Bounds or inside no
    /// region; otherwise it receives the shared list.
    /// </summary>
    public void UpdateSurroundingRegions(Vector3 position, int regionsDepth, out List<SpaceSubdivisionData.SubdivisionRegion> surroundingRegions)
    {
        // When outside, the stored list and region index are left unchanged, so an earlier list
        // keeps its old contents.
        if (!_bounds.Contains(position))
        {
            surroundingRegions = null;
            if (!_outOfBounds)
            {
                RaiseRegionChangedEvent();
            }
            _outOfBounds = true;
            return;
        }

        surroundingRegions = _surroundingRegions;

        // first try current region and surrounding ones for position
        if (_invalidRegion || _regionsDepth != regionsDepth || !_allRegions[_currentRegionIndex].Bounds.Contains(position))
        {
            // Must be stored before searching, because SearchNewIndexAround and
            // UpdateSurroundingRegions read the radius from _regionsDepth.
            _regionsDepth = regionsDepth;

            int newIndex;
            if (SearchNewIndexAround(position, _currentRegionIndex, out newIndex))
            {
                _currentRegionIndex = newIndex;
                UpdateSurroundingRegions(_currentRegionIndex);
                surroundingRegions = _surroundingRegions;
                // Raised even when the index is unchanged, for example when only the depth differs
                // from the last call.
                RaiseRegionChangedEvent();
            }
            else
            {
                // no success. try again with all regions
                int regionIndex = FindRegionIndex(position);

                // No region contains the position; the event fires only on the first such call in
                // a row.
                if (regionIndex <= -1)
                {
                    surroundingRegions = null;
                    if (!_invalidRegion)
                    {
                        RaiseRegionChangedEvent();
                    }
                    _invalidRegion = true;
                    return;
                }
                _currentRegionIndex = regionIndex;
                UpdateSurroundingRegions(_currentRegionIndex);
                surroundingRegions = _surroundingRegions;
                RaiseRegionChangedEvent();
            }
        }
        // Coming back inside the bounds raises the event even if the region did not change, so one
        // call can raise it twice.
        if (_outOfBounds)
        {
            RaiseRegionChangedEvent();
        }
        _outOfBounds = false;
        _invalidRegion = false;
    }

    void RaiseRegionChangedEvent()
    {
        if(EventRegionsChanged != null)
        {
            EventRegionsChanged();
        }
    }
}
