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
        Store.RestorePurchases(success =>
        {
            if (success && Store.HasReceipt(REMOVE_ADS))
            {
                purchasedRemoveAd = true;
                UICommon.BroadcastMessage("OnInitializedIAP");
            }
        });
    }
}
