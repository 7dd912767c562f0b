// Stand-in for the UnityEngine.Purchasing store: initializes at once, nothing is paid unless a test records it, a purchase answers unpaid, restores nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public static class Store
    {
        public static readonly HashSet<string> Receipts = new HashSet<string>();
        public static void Initialize(Action onInitialized) { onInitialized?.Invoke(); }
        public static bool HasReceipt(string productId) => Receipts.Contains(productId);
        public static void RecordPurchaseForTest(string productId) { Receipts.Add(productId); }
        public static void RestorePurchases(Action<bool> callback) { callback?.Invoke(true); }
        public static void Purchase(string productId, Action<bool> callback)
        {
            Debug.Log("[store] purchase " + productId + (HasReceipt(productId) ? ": paid" : ": unpaid"));
            callback?.Invoke(HasReceipt(productId));
        }
    }
}
