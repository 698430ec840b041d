using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using BRIBEVEL.Modules;
using UnityEngine;
using SubscriptionEvent = BRIBEVEL.Modules.Iap.SubscriptionEvent;

/// <summary>
///     IAP wrapper.
///     Initializes the store module with the product ids and handles
///     buying, consuming and restoring purchases.
/// </summary>
public class IapWrapper : MonoBehaviour
{
    // iOS and Android timeout for IAP operations
    private static readonly float Timeout = 15f;

    /// <summary>
    /// Once set, this is never cleared. Update sends buys only after it becomes true.
    /// </summary>
    private bool _receivedProductList;
    private bool _waitingProductList;
    private float _restorePurchasesTime;

    // Current buying response
    private Response _response;

    // IAP ids to initialize
    private List<IapId> _iapIds;

    // Android restored purchased skus
    private Stack<string> _purchasedSkus;

    // Currently buying placement
    private string _placement;

    // Android restore purchases wait restore response
    private Action<bool, int> _restorePurchasesCallback;

    // Android restored purchases count
    private int _numberOfRestoredPurchases;

    // Product infos
    private List<ProductInfo> _productInfos;

    #region Structures

    // IAP products buying response class
    private class Response
    {
        public Transaction Transaction;
        public Action<BuyResult> Callback;
        public float Time;
        public bool Requested;
    }

    // IAP products buying transaction data
    public struct Transaction
    {
        /// <summary>
        ///     Related iap id.
        /// </summary>
        public IapId Id;

        /// <summary>
        ///     Current or minimum quantity for a product.
        /// </summary>
        public int Quantity;

        /// <summary>
        /// Each quantity maps to its own store product id.
        /// </summary>
        public string ProductId => Id[Quantity];

        /// <summary>
        ///     Identifier for verifying the transactions for this client.
        /// </summary>
        public string TransactionIdentifier;

        /// <summary>
        ///     Content that your app can use for purchase verification.
        /// </summary>
        public string TransactionReceipt;
    }

    // Product buying possible results
    /// <summary>
    ///     Buying result enumeration.
    /// </summary>
    /// All negative values are considered errors and shouldn't reward the user.
    public enum BuyResult
    {
        Unknown = 0,
        Succeeded = 1,

        /// <summary>
        ///     Error: iAP is disabled or unavailable.
        /// </summary>
        Disabled = -1,

        /// <summary>
        ///     Error: The app can't communicate with the Apple App Store or Google Play.
        /// </summary>
        Error = -2,

        /// <summary>
        ///     Error: The device isn't connected to the internet.
        /// </summary>
        ErrorConnectionDisabled = -3,

        /// <summary>
        ///     Error: Couldn't retrieve the product list.
        /// </summary>
        ErrorProductList = -4,
        Timeout = -10,

        /// <summary>
        ///     Error: Couldn't finish the purchase. User cancelled.
        /// </summary>
        Cancelled = -11,

        /// <summary>
        ///     Error: Another purchase is still in progress.
        /// </summary>
        Pending = -12,

        /// <summary>
        ///     Error: The purchase could not be verified.
        /// </summary>
        ValidationFailed = -13
    }

    #endregion Structures

    #region Events

    // Transaction succeeded event listener
    public event Action<Transaction> TransactionSucceeded;

    // Received product info event listener
    public event Action<IapId, ProductInfo> ProductInfoReceived;

    // Received product list event listener
    public event Action ProductListReceived;

    #endregion Events

    #region Public_methods

    /// <summary>
    ///     In-app ids.
    /// </summary>
    public List<IapId> Ids => _iapIds;

    /// <summary>
    ///     Initialize Iap
    /// </summary>
    /// <param name="ids">The Iap's product info to retrieve from store.</param>
    /// <param name="placement">The placement where iap is initialized and used.</param>
    public void Init(List<IapId> ids, string placement = "")
    {
        _iapIds = ids;
        _placement = placement;
        foreach (IapId id in _iapIds)
        {
            // Each id looks up prices through this wrapper. Lookups give null until the product
            // list is received.
            id.ProductInfoProvider = GetProductInfo;
        }

        // One flat list of every product id across all IapIds, one per quantity.
        Iap.Initialize(GetProductsIds(), null, null);
        RequestProductsData();
    }

    /// <summary>
    ///     Performs an individual request to buy an IAP product
    /// </summary>
    /// <param name="id">The iap id of the product to buy</param>
    /// <param name="result">The buy result</param>
    public void Buy(IapId id, Action<BuyResult> result)
    {
        Buy(id, result, 1);
    }

    /// <summary>
    ///     Performs an individual request to buy an IAP product
    ///     with the specified quantity.
    /// </summary>
    /// <param name="id">The iap id of the product to buy.</param>
    /// <param name="result">The buy result.</param>
    /// <param name="quantity">The product quantity.</param>
    public void Buy(IapId id, Action<BuyResult> result, int quantity)
    {
        // Only one purchase can be in flight. A second call is answered at once with Pending and
        // does not replace the first.
        if (_response != null)
        {
            result(BuyResult.Pending);
            return;
        }

        // Nothing is sent to the store here. Update sends the request once the product list has
        // arrived, so a buy made before that waits.
        _response = new Response
        {
            Transaction = new Transaction { Id = id, Quantity = quantity },
            Callback = result,
            Time = 0,
            Requested = false
        };
    }

    /// <summary>
    ///     Restores purchases after reinstalling the app.
    ///     Use it for non-consumables and subscriptions.
    /// </summary>
    /// Please don't use for iOS, restore purchases with different
    /// button/event so Apple Store don't require the user to login.
    public void RestorePurchases(Action<bool, int> result)
    {
        // A new restore replaces any pending callback without invoking it.
        _restorePurchasesCallback = result;
        _numberOfRestoredPurchases = 0;
        _restorePurchasesTime = 0;
        // The owned skus are snapshotted before UpdateItems. ProcessRestore then pops them one by
        // one.
        _purchasedSkus = AllPurchasedSkus();

        Iap.UpdateItems();
    }

    #endregion Public_methods

    #region MonoBehaviour_methods

    // MonoBehaviour's Awake function
    private void Awake()
    {
        _productInfos = new List<ProductInfo>();
        // Store events are subscribed in Awake so they are in place before Init. OnDestroy removes
        // them so a destroyed wrapper gets no callbacks.
        RegisterIapEvents();
    }

    //MonoBehaviour's Update function
    private void Update()
    {
        CheckRestoreTimeout();

        if (_response == null)
        {
            return;
        }

        if (!_response.Requested)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                InvokeResponse(BuyResult.ErrorConnectionDisabled);
            }
            else if (!Iap.Initialized || !Iap.CanMakePayments)
            {
                InvokeResponse(BuyResult.Disabled);
            }
            else if (_receivedProductList)
            {
                // This is set before Iap.Buy so later frames only run the timeout check and never
                // send a second buy.
                _response.Requested = true;
                // The quantity travels in the product id picked by Id[Quantity]. The store call
                // itself always asks for one unit.
                int quantity = 1;
                Iap.Buy(_response.Transaction.ProductId, _placement, quantity, null);
            }
            else
            {
                // The timeout also counts while waiting for the product list, so a list that never
                // arrives ends as Timeout after 15 seconds.
                RequestProductsData();
                CheckResponseTimeout();
            }
        }
        else
        {
            CheckResponseTimeout();
        }
    }

    // MonoBehaviour's OnDestroy function
    private void OnDestroy()
    {
        UnregisterIapEvents();
    }

    #endregion MonoBehaviour_methods

    #region Get_products

    // Register Iap events
    private void RegisterIapEvents()
    {
        Iap.InitializedEvent += ProcessIapInitialized;
        Iap.ItemUpdateEvent += ProcessRestore;
        Iap.ProductsUpdateEvent += ProcessProductsUpdate;
        Iap.SubscriptionUpdateEvent += ProcessSubscriptionUpdate;
        Iap.PurchaseEvent += ProcessPurchase;
        Iap.ConsumeEvent += ProcessConsumePurchase;
    }

    // Unregister Iap events
    private void UnregisterIapEvents()
    {
        Iap.InitializedEvent -= ProcessIapInitialized;
        Iap.ItemUpdateEvent -= ProcessRestore;
        Iap.ProductsUpdateEvent -= ProcessProductsUpdate;
        Iap.SubscriptionUpdateEvent -= ProcessSubscriptionUpdate;
        Iap.PurchaseEvent -= ProcessPurchase;
        Iap.ConsumeEvent -= ProcessConsumePurchase;
    }

    // Requests the products data
    private void RequestProductsData()
    {
        // This prevents duplicate UpdateProducts requests from Init, the initialized event and
        // every waiting Update frame. The flag is cleared by either result.
        if (_waitingProductList)
        {
            return;
        }

        _waitingProductList = true;
        Iap.UpdateProducts();
    }

    // Process Iap initialized event
    private void ProcessIapInitialized(Iap.IapEvent iapEvent)
    {
        if (iapEvent.Success)
        {
            RequestProductsData();
        }
    }

    // Process restore product event
    private void ProcessRestore(Iap.IapEvent iapEvent)
    {
        AndroidRestorePurchases(_purchasedSkus);
    }

    // Process product update event
    private void ProcessProductsUpdate(Iap.IapEvent iapEvent)
    {
        if (iapEvent.Success)
        {
            ProductListRequestReceived();
        }
        else
        {
            ProductListRequestFailed();
        }
    }

    // When the product's request is successfully completed
    private void ProductListRequestReceived()
    {
        _waitingProductList = false;
        _receivedProductList = true;

        // The list is cleared so that a repeated product update rebuilds it without duplicates.
        _productInfos.Clear();
        foreach (IapId id in _iapIds)
        {
            foreach (string productId in id.GetProductsIds())
            {
                Iap.ProductInfo info = Iap.GetProductInfo(productId);
                if (info != null)
                {
                    var productInfo = new ProductInfo(info.Sku, info.Name, info.Price);
                    _productInfos.Add(productInfo);
                    if (ProductInfoReceived != null)
                    {
                        ProductInfoReceived(id, productInfo);
                    }
                }
            }
        }

        if (ProductListReceived != default)
        {
            ProductListReceived();
        }
    }

    /// <summary>
    ///     When the product's request is failed
    /// </summary>
    private void ProductListRequestFailed()
    {
        _waitingProductList = false;

        // A failed product list ends both a pending restore (false) and a pending buy (Error).
        InvokeRestorePurchasesCallback(false);
        InvokeResponse(BuyResult.Error);
    }

    #endregion Get_products

    #region Other_store_events

    private void ProcessSubscriptionUpdate(SubscriptionEvent subscriptionEvent)
    {
    }

    #endregion Other_store_events

    #region Purchase_product

    // Process purchase event
    private void ProcessPurchase(Iap.Transaction transaction)
    {
        if (transaction.Success)
        {
            PurchaseSucced(transaction);
        }
        else
        {
            PurchaseFailed(transaction);
        }
    }

    // When purchase is succeeded
    private void PurchaseSucced(Iap.Transaction transaction)
    {
        string productSku = transaction.ProductSku;
        // A sku not found in _iapIds is ignored, so a pending buy for it ends only by timeout.
        IapId id = FindId(productSku);
        if (id == null)
        {
            return;
        }
        // A consumable is reported only after its consume event succeeds. A non-consumable is
        // reported and answered right away.
        if (id.Consumable)
        {
            Iap.ConsumeItem(productSku);
        }
        else
        {
            if (TransactionSucceeded != null)
            {
                TransactionSucceeded(CreateTransaction(productSku));
            }

            InvokeResponse(BuyResult.Succeeded);
        }
    }

    // When purchase is failed
    private void PurchaseFailed(Iap.Transaction transaction)
    {
        BuyResult result = BuyResult.Error;

        // Only a user cancel is told apart. Every other failure becomes Error.
        if (transaction.Error == Iap.TransactionError.Cancel)
        {
            result = BuyResult.Cancelled;
        }

        InvokeResponse(result);
    }

    // Process consume purchase event
    private void ProcessConsumePurchase(BRIBEVEL.Modules.Iap.ProductEvent productEvent)
    {
        // The consume event also resumes an interrupted restore drain. During a plain buy the
        // stack is empty or null, so this only requests product data.
        AndroidRestorePurchases(_purchasedSkus);
        if (productEvent.Success)
        {
            ConsumePurchaseSucceeded(productEvent);
        }
        else
        {
            ConsumePurchaseFailed();
        }
    }

    // When the consume request is successfully completed
    private void ConsumePurchaseSucceeded(BRIBEVEL.Modules.Iap.ProductEvent productEvent)
    {
        if (TransactionSucceeded != null)
        {
            TransactionSucceeded(CreateTransaction(productEvent.ProductSku));
        }

        InvokeResponse(BuyResult.Succeeded);
    }

    // When the consume request is failed
    private void ConsumePurchaseFailed()
    {
        InvokeResponse(BuyResult.Error);
    }
    #endregion Purchase_product

    #region Timeout_checks

    // Checks if the restored purchases isn't taking too long
    private void CheckRestoreTimeout()
    {
        if (_restorePurchasesCallback != default)
        {
            _restorePurchasesTime += Time.deltaTime;
            // A restore that times out still reports true, with the count gathered so far.
            if (_restorePurchasesTime > Timeout)
            {
                InvokeRestorePurchasesCallback(true);
            }
        }
    }

    // Checks if the individual buy response isn't taking too long
    private void CheckResponseTimeout()
    {
        // This accumulates scaled Time.deltaTime, so with timeScale 0 the timeout never fires.
        // Callers have already checked that _response is not null.
        _response.Time += Time.deltaTime;
        if (_response.Time > Timeout)
        {
            InvokeResponse(BuyResult.Timeout);
        }
    }

    #endregion Timeout_checks

    #region Tools

    // Returns all product ids from the scriptable objects
    private IEnumerable<string> GetProductsIds()
    {
        return from id in _iapIds
               from productId in id.GetProductsIds()
               select productId;
    }

    // Finds the related iap id using the product id
    private IapId FindId(string productId)
    {
        // This returns the first IapId whose product ids contain the sku, or null.
        return _iapIds.Find(id => id.GetProductsIds().Contains(productId));
    }

    // Finds the related iap id using the quantity base product id
    private IapId FindId(string productId, int quantity)
    {
        return _iapIds.Find(id => id[quantity] == productId);
    }

    // Returns a product info object
    public ProductInfo GetProductInfo(IapId id, int quantity)
    {
        // This returns null until the product list has arrived or if the sku is not in it.
        return _productInfos.Find(pi => pi.ProductId == id[quantity]);
    }

    // Creates the transaction object
    private Transaction CreateTransaction(string productId)
    {
        Transaction transaction = default;
        transaction.Id = FindId(productId);
        // The quantity is recovered from the sku itself, not from the pending response.
        transaction.Quantity = transaction.Id.ExtractQuantity(productId);
        return transaction;
    }

    // Invokes the purchase response and then removes it
    private void InvokeResponse(BuyResult result)
    {
        if (_response != default)
        {
            // The callback runs while _response is still set, so a Buy call made from inside the
            // callback gets Pending.
            _response.Callback(result);
            _response = default;
        }
    }

    // Invokes the restore purchases response and then removes it
    private void InvokeRestorePurchasesCallback(bool result)
    {
        if (_restorePurchasesCallback != default)
        {
            _restorePurchasesCallback(result, _numberOfRestoredPurchases);
            _restorePurchasesCallback = default;
            _numberOfRestoredPurchases = 0;
        }
    }

    // Restore all owned purchases
    // http://docs.unity3d.com/Manual/UnityIAPAndroidBilling.html
    private void AndroidRestorePurchases(Stack<string> purchasedSkus)
    {
        // Please do not construct a boolean iterator (hasNext, next, advance, etc.),
        // Because it is a reference called by closure and we must empty the purchase queue.
        while (purchasedSkus != null && purchasedSkus.Count > 0)
        {
            string productId = purchasedSkus.Pop();
            if (productId != null)
            {
                IapId id = FindId(productId);
                if (id == null)
                {
                    continue;
                }

                if (id.Consumable)
                {
                    // Force removal of consumables
                    Iap.ConsumeItem(productId);
                    // Only one consume is issued at a time. The rest of the stack is drained when
                    // ProcessConsumePurchase calls this method again on the consume event.
                    return;
                }
                else
                {
                    Transaction transaction = CreateTransaction(productId);
                    if (TransactionSucceeded != null)
                    {
                        TransactionSucceeded(transaction);
                    }
                }
            }
        }

        // This also runs when the stack is null or empty. The callback call does nothing if no
        // restore is pending.
        InvokeRestorePurchasesCallback(true);
        RequestProductsData();
    }

    // Gets all owned product skus
    private Stack<string> AllPurchasedSkus()
    {
        // The capacity is a rough estimate, for example 10 ids gives 12. The stack grows past it
        // if needed.
        var skus = new Stack<string>((int)(_iapIds.Count * 1.2f));
        foreach (IapId id in _iapIds)
        {
            foreach (string productId in id.GetProductsIds())
            {
                if (Iap.IsItemOwned(productId))
                {
                    skus.Push(productId);
                }
            }
        }

        return skus;
    }

    #endregion Tools
}
