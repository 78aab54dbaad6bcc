// Stand-in for the Prime31 Google Play in-app billing plugin (Prime31): GoogleIAB calls, the
// GoogleIABManager events, GooglePurchase and GoogleSkuInfo. Billing is supported and the store
// lists the queried SKUs with their details. Every purchase fails as unpaid unless a test sets
// GoogleIAB.purchasesPaid; the store's answer to each purchase is logged. As on the device, the
// events arrive on the game's thread in a later frame, from GoogleIABManager's Update.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Prime31
{
    public class GooglePurchase
    {
        public string productId { get; set; }
        public string originalJson { get; set; }
        public string signature { get; set; }
    }

    public class GoogleSkuInfo
    {
        public string title { get; set; }
        public string price { get; set; }
        public string productId { get; set; }
        public string priceCurrencyCode { get; set; }
        public long priceAmountMicros { get; set; }
    }

    public static class GoogleIAB
    {
        /// <summary>
        /// Only a test sets this: purchases then succeed as if paid. Off, every purchase fails as
        /// unpaid.
        /// </summary>
        public static bool purchasesPaid;

        /// <summary>
        /// The store's listing of the app's products: SKU, title, price in micros of USD.
        /// </summary>
        private static readonly Dictionary<string, KeyValuePair<string, long>> mStoreListing = new Dictionary<string, KeyValuePair<string, long>>
        {
            { "res.gems.60", new KeyValuePair<string, long>("Pile Of Gems", 990000) },
            { "res.gems.150", new KeyValuePair<string, long>("Barrel Of Gems", 1990000) },
            { "res.gems.300", new KeyValuePair<string, long>("Chest Of Gems", 3990000) },
            { "res.gems.3000", new KeyValuePair<string, long>("Tons Of Gems", 29990000) },
            { "chest.gold", new KeyValuePair<string, long>("Gold Chest", 1990000) },
            { "character.mutant4", new KeyValuePair<string, long>("Mutant", 2990000) },
            { "pack.starter.1", new KeyValuePair<string, long>("Starter Pack", 4990000) },
            { "character.zatman", new KeyValuePair<string, long>("Zatman", 2990000) },
            { "character.zimpson", new KeyValuePair<string, long>("Zimpson", 2990000) },
            { "character.zario", new KeyValuePair<string, long>("Zario", 2990000) },
        };

        /// <summary>
        /// Purchases made and not yet consumed, by SKU.
        /// </summary>
        private static readonly Dictionary<string, GooglePurchase> mOwnedPurchases = new Dictionary<string, GooglePurchase>();

        /// <summary>
        /// The key is ignored and billing is always reported as supported, whereas the Prime31
        /// plugin checks purchase signatures with it and can raise billingNotSupportedEvent
        /// instead.
        /// </summary>
        public static void init(string iPublicKey)
        {
            GoogleIABManager.Post(() => GoogleIABManager.RaiseBillingSupported());
        }

        public static void queryInventory(string[] iSkus)
        {
            List<GooglePurchase> tPurchases = new List<GooglePurchase>();
            List<GoogleSkuInfo> tSkuInfos = new List<GoogleSkuInfo>();
            foreach (string tSku in iSkus)
            {
                KeyValuePair<string, long> tListing;
                if (mStoreListing.TryGetValue(tSku, out tListing))
                {
                    tSkuInfos.Add(new GoogleSkuInfo
                    {
                        title = tListing.Key + " (" + Application.productName + ")",
                        price = "$" + (tListing.Value / 1000000m).ToString(CultureInfo.InvariantCulture),
                        productId = tSku,
                        priceCurrencyCode = "USD",
                        priceAmountMicros = tListing.Value
                    });
                }
                GooglePurchase tPurchase;
                if (mOwnedPurchases.TryGetValue(tSku, out tPurchase))
                {
                    tPurchases.Add(tPurchase);
                }
            }
            GoogleIABManager.Post(() => GoogleIABManager.RaiseQueryInventorySucceeded(tPurchases, tSkuInfos));
        }

        public static void purchaseProduct(string iSku)
        {
            Debug.Log("GoogleIAB: purchase of " + iSku + (purchasesPaid ? " paid" : " refused as unpaid"));
            if (!purchasesPaid)
            {
                GoogleIABManager.Post(() => GoogleIABManager.RaisePurchaseFailed("Purchase of " + iSku + " was not paid", BillingResponseError));
                return;
            }

            // The signature is left empty, whereas a purchase from Google Play carries Google's
            // signature of originalJson.
            GooglePurchase tPurchase = new GooglePurchase
            {
                productId = iSku,
                originalJson = "{\"orderId\":\"" + Guid.NewGuid() + "\",\"packageName\":\"" + Application.identifier + "\",\"productId\":\"" + iSku + "\",\"purchaseTime\":" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + ",\"purchaseState\":0}",
                signature = string.Empty
            };
            // Purchases are kept only in memory and are lost when the process ends, whereas Google
            // Play keeps unconsumed purchases and a later queryInventory returns them.
            mOwnedPurchases[iSku] = tPurchase;
            GoogleIABManager.Post(() => GoogleIABManager.RaisePurchaseSucceeded(tPurchase));
        }

        public static void consumeProduct(string iSku)
        {
            GooglePurchase tPurchase;
            if (!mOwnedPurchases.TryGetValue(iSku, out tPurchase))
            {
                GoogleIABManager.Post(() => GoogleIABManager.RaiseConsumePurchaseFailed("Item " + iSku + " is not owned"));
                return;
            }

            mOwnedPurchases.Remove(iSku);
            GoogleIABManager.Post(() => GoogleIABManager.RaiseConsumePurchaseSucceeded(tPurchase));
        }

        /// <summary>
        /// Google Play's BILLING_RESPONSE_RESULT_ERROR.
        /// </summary>
        private const int BillingResponseError = 6;
    }

    /// <summary>
    /// Receives the billing results and raises its events from Update on the game's thread.
    /// </summary>
    public class GoogleIABManager : MonoBehaviour
    {
        public static event Action billingSupportedEvent;
        /// <summary>
        /// This stub never raises billingNotSupportedEvent or queryInventoryFailedEvent, which the
        /// Prime31 plugin raises when billing is unavailable or an inventory query fails.
        /// </summary>
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static event Action<string> queryInventoryFailedEvent;
        public static event Action<GooglePurchase> purchaseSucceededEvent;
        public static event Action<string, int> purchaseFailedEvent;
        public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;

        private static GoogleIABManager mInstance;
        private readonly List<Action> mPendingEvents = new List<Action>();

        /// <summary>
        /// Queues a result for the next Update, creating the manager's object when there is none.
        /// </summary>
        internal static void Post(Action iEvent)
        {
            if (mInstance == null)
            {
                mInstance = new GameObject("GoogleIABManager").AddComponent<GoogleIABManager>();
            }
            mInstance.mPendingEvents.Add(iEvent);
        }

        private void Update()
        {
            Action[] tEvents = mPendingEvents.ToArray();
            mPendingEvents.Clear();
            foreach (Action tEvent in tEvents)
            {
                tEvent();
            }
        }

        internal static void RaiseBillingSupported()
        {
            if (billingSupportedEvent != null) billingSupportedEvent();
        }

        internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> iPurchases, List<GoogleSkuInfo> iSkuInfos)
        {
            if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(iPurchases, iSkuInfos);
        }

        internal static void RaisePurchaseSucceeded(GooglePurchase iPurchase)
        {
            if (purchaseSucceededEvent != null) purchaseSucceededEvent(iPurchase);
        }

        internal static void RaisePurchaseFailed(string iError, int iResponse)
        {
            if (purchaseFailedEvent != null) purchaseFailedEvent(iError, iResponse);
        }

        internal static void RaiseConsumePurchaseSucceeded(GooglePurchase iPurchase)
        {
            if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(iPurchase);
        }

        internal static void RaiseConsumePurchaseFailed(string iError)
        {
            if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(iError);
        }
    }
}
