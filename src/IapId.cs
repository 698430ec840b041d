/*
 * Maps an in-app purchase entry to a store product ID for the running platform, with optional
 * quantity variants built from a format string. Per-platform entries are matched on
 * Application.platform. When none matches, _defaultId is used and always counts as quantity 1.
 * With quantities, {0} in the ID is filled with an empty string for the base product or with a
 * quantity. GetProductsIds lists every variant, and ExtractQuantity reverses the mapping,
 * returning 0 for an unknown ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class IapId
{
    [Serializable]
    private class PlatformId
    {
        [SerializeField] private RuntimePlatform _platform;
        [SerializeField] private string _id;
        [SerializeField] private List<int> _quantities;

        public RuntimePlatform Platform
        {
            get { return _platform; }
        }

        /// <summary>
        /// Example: with _id "coins{0}" and quantities [5, 10], quantity 10 gives "coins10" and an
        /// unlisted 7 gives "coins".
        /// </summary>
        public string GetProductId(int quantity)
        {
            // With no quantities the ID is returned as written, without formatting.
            if (_quantities.Count == 0) return _id;
            
            if (!_quantities.Contains(quantity))
                return string.Format(_id, string.Empty);
            
            return string.Format(_id, quantity);
        }

        public IEnumerable<string> GetProductsIds()
        {
            if (_quantities.Count == 0)
            {
                yield return _id;
            }
            else
            {
                // The base product comes first, then one ID per listed quantity.
                yield return string.Format(_id, string.Empty);
                foreach (var quantity in _quantities)
                {
                    yield return string.Format(_id, quantity);
                }
            }
        }

        public int ExtractQuantity(string productId)
        {
            if (_quantities.Count == 0)
            {
                return (productId == _id) ? 1 : 0;
            }
            
            // The base ID counts as 1. A listed variant such as "coins5" returns 5. Anything else
            // returns 0.
            if (productId == string.Format(_id, string.Empty)) return 1;
            
            foreach (var quantity in _quantities)
            {
                if (productId == string.Format(_id, quantity))
                    return quantity;
            }

            return 0;
        }
    }

    [SerializeField] private string _name;
    [SerializeField] private string _defaultId;
    [SerializeField] private bool _consumable;
    [SerializeField] private int _expectedPriceTier;
    [SerializeField] private List<PlatformId> _platformIds;

    /// <summary>
    /// GetProductInfo returns null while this is unassigned.
    /// </summary>
    public Func<IapId, int, ProductInfo> ProductInfoProvider = null;
    
    public string Name
    {
        get { return _name; }
    }

    public bool Consumable
    {
        get { return _consumable; }
    }

    public bool HasValue
    {
        // True when a default ID is set or at least one platform entry exists.
        get { return !String.IsNullOrEmpty(_defaultId) || _platformIds.Count > 0; }
    }

    public int ExpectedPriceTier
    {
        get { return _expectedPriceTier; }
    }

    public string this[int quantity]
    {
        get
        {
            RuntimePlatform platform = Application.platform;
            // Find returns the first entry for the platform, so later entries for the same
            // platform are ignored.
            PlatformId platformId = _platformIds.Find(pid => pid.Platform == platform);
            if (platformId != null)
                return platformId.GetProductId(quantity);
            // With no platform entry, the quantity is ignored.
            return _defaultId;
        }
    }

    public ProductInfo GetProductInfo(int quantity)
    {
        if (ProductInfoProvider != null)
        {
            return ProductInfoProvider(this, quantity);
        }
        return null;
    }

    public IEnumerable<string> GetProductsIds()
    {
        RuntimePlatform platform = Application.platform;
        PlatformId platformId = _platformIds.Find(pid => pid.Platform == platform);
        if (platformId != null)
        {
            foreach (string idVariation in platformId.GetProductsIds())
                yield return idVariation;
        }
        else
            yield return _defaultId;
    }

    public int ExtractQuantity(string productId)
    {
        RuntimePlatform platform = Application.platform;
        PlatformId platformId = _platformIds.Find(pid => pid.Platform == platform);
        if (platformId == null)
            return (productId == _defaultId) ? 1 : 0;

        return platformId.ExtractQuantity(productId);
    }
}
