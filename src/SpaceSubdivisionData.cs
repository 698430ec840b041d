/*
 * Serializable asset that stores a subdivided area: its overall Bounds, its grid size along X and
 * Z, and a list of regions. Each region has its own Bounds and a list of elements, and each
 * element records an object reference, a position and a rotation. SpaceSubdivisionNavigator reads
 * Regions, RegionsX, RegionsZ and Bounds once when it is constructed. It treats the list as a
 * row-major grid, so the order of the list matters as much as its contents.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// the resulting data from the space subdivision
public class SpaceSubdivisionData : ScriptableObject
{
    /// <summary>
    /// Serialized but hidden from the Inspector; it is read and written only through TimeStamp.
    /// </summary>
    [SerializeField, HideInInspector]
    int _timeStamp;
    public int TimeStamp
    {
        get
        {
            return _timeStamp;
        }
        set
        {
            _timeStamp = value;
        }
    }

    [SerializeField]
    Bounds _bounds;
    public List<SubdivisionRegion> Regions
    {
        get
        {
            return _regions;
        }
        set
        {
            _regions = value;
        }
    }
    public Bounds Bounds
    {
        get
        {
            return _bounds;
        }
        set
        {
            _bounds = value;
        }

    }

    /// <summary>
    /// The navigator reads cell (x, z) at index z * RegionsX + x, so Regions must hold at least
    /// RegionsX * RegionsZ entries in that order.
    /// </summary>
    [SerializeField]
    int _regionsX;
    [SerializeField]
    int _regionsZ;

    public int RegionsX
    {
        get
        {
            return _regionsX;
        }
        set
        {
            _regionsX = value;
        }
    }
    public int RegionsZ
    {
        get
        {
            return _regionsZ;
        }
        set
        {
            _regionsZ = value;
        }
    }

    /// <summary>
    /// This is the serialized backing list for the Regions property declared above.
    /// </summary>
    [SerializeField]
    List<SubdivisionRegion> _regions;

    /// <summary>
    /// Marked Serializable so that elements are stored inline inside the asset.
    /// </summary>
    [Serializable]
    public class SubdivisionElement
    {
        [SerializeField]
        UnityEngine.Object _object;
        public UnityEngine.Object Object
        {
            get
            {
                return _object;
            }
        }

        [SerializeField]
        Vector3 _position;
        public Vector3 Position
        {
            get
            {
                return _position;
            }
        }

        [SerializeField]
        Quaternion _rotation;
        public Quaternion Rotation
        {
            get
            {
                return _rotation;
            }
        }

        /// <summary>
        /// Unity does not serialize an auto-property, so this runtime GameObject is null after the
        /// asset loads.
        /// </summary>
        public GameObject Instance { get; set; }

        public SubdivisionElement(UnityEngine.Object obj, Vector3 position, Quaternion rotation)
        {
            _object = obj;
            _position = position;
            _rotation = rotation;
        }
    }

    [Serializable]
    public class SubdivisionRegion
    {
        [SerializeField]
        Bounds _bounds;
        public Bounds Bounds
        {
            get
            {
                return _bounds;
            }
        }

        /// <summary>
        /// The constructor leaves this unset, so a region created in code has no list until
        /// Elements is assigned.
        /// </summary>
        [SerializeField]
        List<SubdivisionElement> _elements;
        public List<SubdivisionElement> Elements
        {
            get
            {
                return _elements;
            }
            set
            {
                _elements = value;
            }
        }

        public SubdivisionRegion(Bounds bounds)
        {
            _bounds = bounds;
        }
    }

}
