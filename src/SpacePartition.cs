/*
 * Holds a reference to a SpaceSubdivisionData asset together with serialized display settings: how
 * many regions to view, toggles for showing elements, the grid, the region grid and element
 * bounds, and a gizmo size.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SpacePartition : MonoBehaviour
{
    [SerializeField]
    SpaceSubdivisionData _subdivisionData = default;
    public SpaceSubdivisionData SubdivisionData
    {
        get
        {
            return _subdivisionData;
        }
    }

    [SerializeField]
    int _viewRegions = 2;

    [SerializeField]
    bool _displayAllElements = default;
    [SerializeField]
    bool _displayGrid = default;
    [SerializeField]
    bool _displayReqionGrid = default;
    [SerializeField]
    bool _calculateElementBoundBox = default;

    [SerializeField]
    float _gizmoSize = 20f;

}
