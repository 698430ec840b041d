// Stand-in for the app store's billing service: products and prices come from the Resources text asset
// "StandIns/AppStoreProducts" (a JSON array of {"Sku","Name","Price"}); a purchase fails as cancelled unless
// a test called SetPaid (cleared by Runner.Reset); a restore finds nothing; a consume succeeds. Callbacks run on the frame loop (Runner.Post).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace StandIns
{
    public static class AppStore
    {
        public class Product
        {
            public string Sku;
            public string Name;
            /// <summary>Display string with its currency, e.g. "$0.99".</summary>
            public string Price;
        }

        public const string Cancelled = "cancelled";
        private static readonly HashSet<string> paid = new HashSet<string>();
        private static bool allPaid;

        static AppStore() { Runner.Resetting += ClearPaid; }

        /// <summary>For tests only: purchases of sku (null: of every product) succeed from now on.</summary>
        public static void SetPaid(string sku = null)
        {
            lock (paid) { if (sku == null) allPaid = true; else paid.Add(sku); }
        }

        public static void ClearPaid()
        {
            lock (paid) { allPaid = false; paid.Clear(); }
        }

        private static List<Product> Products()
        {
            var asset = Resources.Load<TextAsset>("StandIns/AppStoreProducts");
            return (asset == null ? null : JsonConvert.DeserializeObject<List<Product>>(asset.text)) ?? new List<Product>();
        }

        public static void RequestProducts(IEnumerable<string> skus, Action<List<Product>> done)
        {
            var wanted = new HashSet<string>(skus);
            Runner.Post(() => done(Products().FindAll(p => wanted.Contains(p.Sku))));
        }

        public static void Purchase(string sku, Action<bool, string> done)
        {
            bool ok;
            lock (paid) ok = allPaid || paid.Contains(sku);
            Debug.Log("[AppStore] purchase " + sku + (ok ? " paid" : " cancelled"));
            Runner.Post(() => done(ok, ok ? null : Cancelled));
        }

        public static void Consume(string sku, Action<bool> done)
        {
            Runner.Post(() => done(true));
        }

        public static void Restore(Action<List<string>> done)
        {
            Runner.Post(() => done(new List<string>()));
        }
    }
}
