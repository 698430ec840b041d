using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Sells the store items: with coins, or through IapWrapper for items that have an IapId. A bought
/// item is applied to the user and the game is saved.
/// </summary>
public class Store : MonoBehaviour
{
    public enum BuyResult
    {
        Succeeded,
        FailedNotEnoughCurrency,
        FailedCantBuyApply,
        FailedIap
    }

    [SerializeField]
    private List<StoreItem> _items;

    /// <summary>
    /// The overlay shown while the app store handles a purchase.
    /// </summary>
    [SerializeField]
    private IapProcessing _processing;

    private IapWrapper _iap;
    private bool _restoring;

    /// <summary>
    /// Raised when the app store's product list (prices) arrives.
    /// </summary>
    public event Action ProductListReceived;

    private void Awake()
    {
        _iap = gameObject.AddComponent<IapWrapper>();
        _iap.ProductListReceived += OnProductListReceived;
        _iap.TransactionSucceeded += OnTransactionSucceeded;
    }

    private void Start()
    {
        _iap.Init(_items.Where(item => item.IapId != null && item.IapId.HasValue).Select(item => item.IapId).Distinct().ToList(), "Store");
    }

    public IEnumerable<T> GetItems<T>() where T : StoreItem
    {
        return _items.OfType<T>();
    }

    /// <summary>
    /// Null for a coin item, or while the app store has not sent the product.
    /// </summary>
    public ProductInfo ProductInfo(StoreItem item, int quantity)
    {
        return item.IapId != null ? item.IapId.GetProductInfo(quantity) : null;
    }

    public void Buy(StoreItem item, Action<BuyResult> result)
    {
        if (item.IapId != null)
        {
            _processing.ShowProcessing();
            _iap.Buy(item.IapId, iapResult =>
            {
                _processing.CloseMessage();
                if (iapResult != IapWrapper.BuyResult.Succeeded)
                {
                    result(BuyResult.FailedIap);
                }
                else
                {
                    result(ApplyAndSave(item) ? BuyResult.Succeeded : BuyResult.FailedCantBuyApply);
                }
            });
            return;
        }

        int cost = item.SoftCurrencyCost;
        if (App.User.SoftCurrency < cost)
        {
            result(BuyResult.FailedNotEnoughCurrency);
            return;
        }
        if (!item.Apply(1))
        {
            result(BuyResult.FailedCantBuyApply);
            return;
        }
        App.User.SoftCurrency -= cost;
        App.SaveGame();
        result(BuyResult.Succeeded);
    }

    /// <summary>
    /// Asks the app store for the items bought before (after a reinstall); each one found is
    /// applied again.
    /// </summary>
    public void RestorePurchases()
    {
        _restoring = true;
        _iap.RestorePurchases((success, count) => { _restoring = false; });
    }

    private bool ApplyAndSave(StoreItem item)
    {
        if (!item.Apply(1))
        {
            return false;
        }
        App.SaveGame();
        return true;
    }

    private void OnTransactionSucceeded(IapWrapper.Transaction transaction)
    {
        // A purchase made through Buy is applied by its own callback.
        if (_restoring)
        {
            var item = _items.Find(i => i.IapId == transaction.Id);
            if (item)
            {
                ApplyAndSave(item);
            }
        }
    }

    private void OnProductListReceived()
    {
        if (ProductListReceived != null)
        {
            ProductListReceived();
        }
    }
}
