/*
 * Offers three gold packs; each one asks for confirmation and posts its buy_amount to the gold
 * purchase endpoint only from the confirm callback.
 */
using UnityEngine;

public class PopupShop : UIPopup {
	public void OnGold4000()
    {
        UICommon.ShowMessage("Use gem ?", () =>
        {
            T1NetworkManager.PostCommand("/user/buy_gold.php", new
            {
                buy_amount = 4000
            });
        }, true);
    }
    public void OnGold50000()
    {
        UICommon.ShowMessage("Use gem ?", () =>
        {
            T1NetworkManager.PostCommand("/user/buy_gold.php", new
            {
                buy_amount = 50000
            });
        }, true);
    }
    public void OnGold120000()
    {
        UICommon.ShowMessage("Use gem ?", () =>
        {
            T1NetworkManager.PostCommand("/user/buy_gold.php", new
            {
                buy_amount = 120000
            });
        }, true);
    }
}
