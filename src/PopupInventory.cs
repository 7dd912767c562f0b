/*
 * Lists every unmounted inventory item as an equipment card and sends gacha purchase requests.
 * Refresh rebuilds the card list from Global.userData on Start, on every enable and on inventory
 * changes. It marks cards whose eid has five or more unmounted copies, then updates the gold and
 * gem buy buttons, which resource changes also refresh on their own. Each purchase handler first
 * calls CheckSpaceAndWarn and posts to the gacha endpoint only if the requested count still fits
 * under the 60-item limit.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using System;

public class PopupInventory : UIPopup
{
    private const int MAX_INVENTORY = 60;
    public GameObject contents;
    public Text buy1priceLabel;
    public Button buy1;
    public Text buyPremium1priceLabel;
    public Button buyPremium1;

    private void Start()
    {
        Refresh();
    }

    private void OnEnable()
    {
        base.OnEnable();
        Refresh();
    }

    void Clear()
    {
        foreach (Transform child in contents.transform)
        {
            Destroy(child.gameObject);
        }
    }

    void Refresh()
    {
        // Clearing comes before the null check, so with no user data the list is left empty.
        Clear();
        GameObject prefab = Resources.Load("Prefabs/UI/EquipCard") as GameObject;

        if (Global.userData == null) return;

        var inventoried = Global.userData.inventory.Where(e => !e.mounted_in.HasValue);
        // Per-eid counts let each card see how many copies exist: with six copies of one eid, all
        // six cards get the upgradable marker.
        var inventoryCountByeid = inventoried.GroupBy(e => e.eid).ToDictionary(g => g.Key, g => g.Count());

        foreach (RESPONSE_EQUIPMENT e in inventoried)
        {
            GameObject newCard = GameObject.Instantiate(prefab);
            EquipCard equipCard = newCard.GetComponent<EquipCard>();

            equipCard.Setup(e.eid, e.seq);

            int count = 0;
            inventoryCountByeid.TryGetValue(e.eid, out count);
            if (count >= 5)
            { // enough
                equipCard.upgradableObject.SetActive(true);
            }

            newCard.transform.SetParent(contents.transform, false);
        }
        RefreshBuyButtons();

    }

    private void OnInventoryChanged()
    {
        Refresh();
    }

    private void OnResourceChanged()
    {
        RefreshBuyButtons();
    }

    /// <summary>
    /// 보유 수량에 맞게 버튼들의 비활성 결정
    /// </summary>
    private void RefreshBuyButtons()
    {
        UICommon.SetupBuyButtonLabel(buy1, buy1priceLabel, Global.userData.constants.GACHA_GOLD, Global.userData.resource.gold_balance);
        UICommon.SetupBuyButtonLabel(buyPremium1, buyPremium1priceLabel, Global.userData.constants.GACHA_GEM, Global.userData.resource.gem_balance);
    }

    private bool CheckSpaceAndWarn(int need)
    {
        // Expects at least one open popup, since Last() throws on an empty list; a top result
        // popup or message box is closed before the space check, whatever that check decides.
        UIPopup top = UIPopup.popupList.Last();
        if (top.GetComponent<PopupResponseEquip>() != null || top.GetComponent<MessageBox>() != null)
        {
            top.OnClose();
        }

        // Returns true to block the request: with 55 unmounted items, one draw fits (56) but ten
        // do not (65).
        if (GetUnmountedCount() + need > MAX_INVENTORY)
        {
            UICommon.ShowMessage("Not enough space", null, false);
            return true;
        }

        return false;
    }

    public void OnFree()
    {
        if (CheckSpaceAndWarn(1)) return;
        T1NetworkManager.PostCommand("/user/gacha.php", new
        {
            currency_type = "FREE",
            count = 1
        },
        () =>
        {
            // Only the free draw resets notifications after success.
            Notification.ResetNotification();
        });
    }

    public void OnBuy1()
    {
        if (CheckSpaceAndWarn(1)) return;
        T1NetworkManager.PostCommand("/user/gacha.php", new
        {
            currency_type = "GOLD",
            count = 1
        });
    }

    public void OnBuyPremium1()
    {
        if (CheckSpaceAndWarn(1)) return;
        T1NetworkManager.PostCommand("/user/gacha.php", new
        {
            currency_type = "GEM",
            count = 1
        });
    }

    public void OnBuy10()
    {
        if (CheckSpaceAndWarn(10)) return;
        T1NetworkManager.PostCommand("/user/gacha.php", new
        {
            currency_type = "GOLD",
            count = 10
        });
    }

    public void OnBuyPremium10()
    {
        if (CheckSpaceAndWarn(10)) return;
        T1NetworkManager.PostCommand("/user/gacha.php", new
        {
            currency_type = "GEM",
            count = 10
        });
    }

    public int GetUnmountedCount()
    {
        return Global.userData.inventory.Where(e => !e.mounted_in.HasValue).Count();
    }
}
