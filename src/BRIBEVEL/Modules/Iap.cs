/*
 * Static purchase facade over the AppStore calls. Initialize must run first: it records the item
 * ids, subscribes to player id changes and asks the store for owned items, raising
 * InitializedEvent when they arrive. Later calls check initialization, send one store request each
 * and raise their matching event from the store callback. Owned items and product details are kept
 * in static lists, and the paying-user flag is kept in PlayerPrefs, so it survives restarts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BRIBEVEL.Modules {
    // ReSharper disable once UnusedMember.Global
    public class Iap {
        public static bool Initialized { get; private set; }
        
        private const string _keyIsPayingUser = "BRIBEVEL.Iap.IsPayingUserCache";

        /// <summary>
        /// Ids passed to Initialize; UpdateProducts requests details for these.
        /// </summary>
        private static List<string> _itemIds = new List<string>();
        /// <summary>
        /// Replaced as a whole by each Restore callback.
        /// </summary>
        private static List<string> _ownedItems = new List<string>();
        /// <summary>
        /// Keyed by SKU and filled only by UpdateProducts.
        /// </summary>
        private static readonly Dictionary<string, ProductInfo> _products = new Dictionary<string, ProductInfo>();

        /// <summary>
        /// Logs an error on every read while not initialized, so callers that check it also report
        /// the misuse.
        /// </summary>
        private static bool notInitialized {
            get {
                if (!Initialized) {
                    Debug.LogError("Iap: You must call Initialize before using the Iap class");
                }
                return !Initialized;
            }
        }
        
        /// <summary>
        /// Read from the cache that MarkAsPayingUser writes, before and after Initialize.
        /// </summary>
        public static bool IsPayingUser => PlayerPrefs.HasKey(_keyIsPayingUser);
        /// <summary>
        /// Equal to Initialized, but logs the error when it is false.
        /// </summary>
        public static bool CanMakePayments => notInitialized ? false : true;

        public static event Action<IapEvent> InitializedEvent;
        public static event Action<IapEvent> ItemUpdateEvent;
        public static event Action<IapEvent> ProductsUpdateEvent;
        public static event Action<Transaction> PurchaseEvent;
        public static event Action<SubscriptionEvent> SubscriptionUpdateEvent;
        public static event Action<ProductEvent> ConsumeEvent;

        public class IapEvent {
            public bool Success;
            public string ErrorMessage;

            public IapEvent(bool success = false, string errorMessage = null) {
                Success = success;
                ErrorMessage = errorMessage;
            }
        }

        public class ProductEvent : IapEvent {
            public string ProductSku;
        }
        
        public class ProductInfo {
            public string Name;
            public string Price;
            public string Sku;

            /// <summary>
            /// Expects name, SKU and price separated by ';'; for example "Gems;gems_100;0.99" gives
            /// Name Gems, Sku gems_100 and Price 0.99. Extra fields are ignored, and empty input or
            /// fewer than three fields gives null.
            /// </summary>
            public static ProductInfo DeserializeProductInfo(string productString) {
                if (string.IsNullOrEmpty(productString)) {
                    Debug.LogWarning("IAP: missing or invalid product information from native call");
                    return null;
                }

                string[] tokens = productString.Split(';');
                if (tokens.Count() < 3) {
                    Debug.LogWarning("IAP: missing parameters coming from native call");
                    return null;
                }

                return new ProductInfo {
                    Name = tokens[0],
                    Sku = tokens[1],
                    Price = tokens[2]
                };
            }
        }

        public enum TransactionError {
            None,
            Cancel,
            Fail
        }

        public class Transaction : ProductEvent {
            public string Id;
            public int Quantity;
            public TransactionError Error;
            public bool IsSubscription;
            public DateTime SubscriptionExpiration;

            public Transaction() {
                Error = TransactionError.None;
            }
        }

        public class SubscriptionEvent {
            /// <summary>
            /// Evaluated on each read against AppDateTime.UtcNow, so the same event can become
            /// inactive later.
            /// </summary>
            public bool IsActive => Expiration > AppDateTime.UtcNow;
            public string Sku { get; private set; }
            public DateTime Expiration { get; private set; }

            public SubscriptionEvent(string sku, DateTime expiration) {
                Sku = sku;
                Expiration = expiration;
            }
        }

        /// <summary>
        /// Does nothing after the first call, so the PlayerIdChanged handler is added only once.
        /// </summary>
        public static void Initialize(IEnumerable<string> itemIds, IDictionary<string, string> payload = null, IEnumerable<string> nonConsumablesProductList = null) {
            if (!Initialized) {
                if (payload != null) {
                    foreach (var pair in payload) {
                    }
                }

                SetPayload(payload);
                
                PlayerProfile.PlayerIdChanged += () => {
                    UpdatePlayerId();
                };

                if (!string.IsNullOrEmpty(PlayerProfile.PlayerId)) {
                    UpdatePlayerId();
                }

                // Set before the store answers, so calls made in the meantime pass the guard while
                // the owned items are still empty.
                Initialized = true;
                _itemIds = itemIds.ToList();
                // The store reports the owned items once it is ready.
                StandIns.AppStore.Restore(owned => {
                    _ownedItems = owned;
                    InitializedEvent?.Invoke(new IapEvent(true));
                });
            }
        }

        /// <summary>
        /// Null until the store's product list has this item.
        /// </summary>
        public static ProductInfo GetProductInfo(string itemId) {
            _products.TryGetValue(itemId, out ProductInfo info);
            return info;
        }

        /// <summary>
        /// False until a Restore callback has delivered the owned items.
        /// </summary>
        public static bool IsItemOwned(string itemId) => _ownedItems.Contains(itemId);

        private static void UpdatePlayerId() {
            var playerId = PlayerProfile.PlayerId;
        }


        public static void UpdateSubscription() {
        }

        public static void SetPayload(IDictionary<string, string> payload = null) {
            if (payload == null) {
                payload = new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Before Initialize this logs the error and returns; after it, any quantity other than 1
        /// throws.
        /// </summary>
        public static void Buy(string itemId, string placement, int quantity = 1, IDictionary<string, string> analyticsParameters = null) {
            if (!notInitialized && quantity != 1) {
                throw new Exception("IAP Exception: Buying in quantity is not supported in Android!");
            }
            if (!Initialized) {
                return;
            }

            // A successful purchase marks the user as paying before the event fires, so handlers
            // already see IsPayingUser as true. A failure counts as Cancel only when the store's
            // error equals its Cancelled value, and as Fail otherwise.
            StandIns.AppStore.Purchase(itemId, (paid, error) => {
                if (paid) {
                    MarkAsPayingUser();
                }
                PurchaseEvent?.Invoke(new Transaction {
                    Success = paid, ProductSku = itemId, Id = itemId, Quantity = quantity,
                    Error = paid ? TransactionError.None : error == StandIns.AppStore.Cancelled ? TransactionError.Cancel : TransactionError.Fail
                });
            });
        }

        public static void ResetSubscriptionExpirations() {
            if (notInitialized) {
                return;
            }
        }

        public static void UpdateItems() {
            if (notInitialized) {
                return;
            }
            StandIns.AppStore.Restore(owned => {
                _ownedItems = owned;
                ItemUpdateEvent?.Invoke(new IapEvent(true));
            });
        }

        public static void UpdateProducts() {
            if (notInitialized) {
                return;
            }
            StandIns.AppStore.RequestProducts(_itemIds, products => {
                foreach (var product in products) {
                    // Entries are added or overwritten by SKU; products missing from a reply keep
                    // their earlier entry.
                    _products[product.Sku] = new ProductInfo { Name = product.Name, Sku = product.Sku, Price = product.Price };
                }
                ProductsUpdateEvent?.Invoke(new IapEvent(true));
            });
        }

        /// <summary>
        /// Stores 1, but only the presence of the key is ever read back.
        /// </summary>
        public static void MarkAsPayingUser() {
            if (!IsPayingUser) {
                PlayerPrefs.SetInt(_keyIsPayingUser, 1);
            }
        }

        public static void BuySubscription(string itemId,
            string placement,
            string[] subscriptionIdsToReplace = null,
            IDictionary<string, string> analyticsParameters = null) {
            
            if (notInitialized) {
                return;
            }
        }

        public static void ConsumeItem(string itemId) {
            if (notInitialized) {
                return;
            }
            StandIns.AppStore.Consume(itemId, consumed => {
                ConsumeEvent?.Invoke(new ProductEvent { Success = consumed, ProductSku = itemId });
            });
        }
    }
}
