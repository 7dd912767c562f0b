using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Sits on App's object. Once the store is ready, OnInitializedIAP tells the UI whether ads stay.
/// </summary>
public class IAP : MonoBehaviour
{
    const string REMOVE_ADS = "remove_ads";
    public static bool purchasedRemoveAd = false;

    void Start()
    {
        Store.Initialize(() =>
        {
            purchasedRemoveAd = Store.HasReceipt(REMOVE_ADS);
            UICommon.BroadcastMessage("OnInitializedIAP");
        });
    }

    public static void RestorePurchases()
    {
        Store.RestorePurchases(success => OnRemoveAdPaid(success && Store.HasReceipt(REMOVE_ADS)));
    }

    public static void PurchaseRemoveAd()
    {
        Store.Purchase(REMOVE_ADS, OnRemoveAdPaid);
    }

    static void OnRemoveAdPaid(bool paid)
    {
        if (paid)
        {
            purchasedRemoveAd = true;
            UICommon.BroadcastMessage("OnInitializedIAP");
        }
    }
}
