/*
 * Detail popup for one unit. It moves itself under the "UI" canvas, fills the unit card and the
 * cards for units it can upgrade to, and enables promotion only when mounted equipment of all four
 * types matches the current promote level. Choosing another unit pushes the current id onto a
 * static stack so OnBackButton can pop it and reopen that unit's details, while OnClose clears the
 * stack. Login and inventory changes rebuild the view through Setup. OnPromote posts a promote
 * request and, in its callback, opens a promote popup.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class PopupDetail : UIPopup {
    public GameObject upgradeToContents;
    public Button promoteButton;
    public Text promotePrice;

    int unit;
    int promoteLevel;

    /// <summary>
    /// Static, so the back-navigation history is shared across every PopupDetail instance.
    /// </summary>
    static Stack<int> IdStack = new Stack<int>();

    public void Setup(int unitId) {
        unit = unitId;
        promoteLevel = GetPromoteLevel(unitId);

        GameObject goCanvas = GameObject.Find("UI");
        transform.SetParent(goCanvas.transform, false);

        GetComponent<UnitCard>().Setup(unitId);

        {
            List<GameObject> cards = new List<GameObject>();
            // The filled card list is not used afterwards.
            PopupUpgrade.SetupCards(unitId, upgradeToContents, null, ref cards, false);
        }
        
        SetupDetailInfo();
    }

    // 유닛에 장착된 장치로 승급 레벨을 가져오기.
    public static int GetPromoteLevel(int unitId) {
        // The promote level is the star count of the first promoter mounted on the unit, or 0 when
        // none is mounted.
        var promoters = Global.userData.inventory.Where(e => Global.desc.getEquipment(e.eid).type == EQUIP_TYPE.PROMOTER && e.mounted_in == unitId);
        return promoters.Count() > 0 ? Global.desc.getEquipment(promoters.First().eid).stars : 0;
    }

    void Refresh() {
        Setup(unit);
    }

    public static int GetPromoteGold(int star) {
        // Cost doubles per star; star 2 costs 4 times PROMOTE_GOLD.
        return (int)Math.Pow(2.0f, star) * Global.userData.constants.PROMOTE_GOLD;
    }

    public static int GetUpgradeGold(int star) {
        return (int)Math.Pow(2.0f, star) * Global.userData.constants.UPGRADE_GOLD;
    }

    void SetupDetailInfo() {
        // At level 3 or above the promote button is hidden, matching EquipSlot, which offers no
        // equipment above level 3.
        if (promoteLevel >= 3) {
            promoteButton.gameObject.SetActive(false);
        } else {
            bool promotable = true;
            // The loop index is compared to the equipment type as an integer for values 0 to 3,
            // and each of those types needs a mounted item at the current star level.
            for(int i=0; i<4; i++) {
                if(Global.userData.inventory.Where(e => {
                    Equipment desc = Global.desc.getEquipment(e.eid);
                    return (int)desc.type == i && desc.stars == promoteLevel && e.mounted_in == unit;
                }).Count() == 0) {
                    promotable = false;
                    break;
                }
            }

            UICommon.SetButtonInteractableWithCanvasGroup(promoteButton, promotable);
            UICommon.SetupBuyButtonLabel(promoteButton, promotePrice, GetPromoteGold(promoteLevel), Global.userData.resource.gold_balance);
        }
    }

    public override void OnBackButton() {
        if (IdStack.Count > 0) {
            Animator animator = GetComponent<Animator>();
            animator.SetTrigger("hide_down");

            // The current popup hides while the previous unit's popup is recreated from the popped
            // id.
            int id = IdStack.Pop();
            GameObject go = UnitCard.NewPopupDetail(id);
            
            go.GetComponent<Animator>().SetTrigger("show_down");
        } else {
            OnClose();
        }
    }

    public void OnClose() {
        IdStack.Clear();
        
        Animator animator = GetComponent<Animator>();
        animator.SetTrigger("hide_down");

        UICommon.BroadcastMessage("OnClosePopupDetail");
    }

    public void OnSelectUnit(int unitId) {
        // The current unit is pushed before switching so OnBackButton can return to it.
        IdStack.Push(unit);
        Show(false);
        UnitCard.NewPopupDetail(unitId);
    }

    public void OnLogin() {
        App.Login();
    }

    public void OnLoginSuccess() {
        Refresh();
    }

    public void OnInventoryChanged() {
        Refresh();
    }

    public void OnPromote() {
        // Requests the next level up; the popup itself is refreshed only through later
        // OnInventoryChanged or OnLoginSuccess calls.
        T1NetworkManager.PostCommand("/user/promote.php", new { unit = unit, promote_level = promoteLevel + 1 }, () => {
            GameObject prefab = Resources.Load("Prefabs/UI/PromotePopup") as GameObject;
            GameObject canvas = GameObject.Find("UI");
            GameObject go = UnityEngine.Object.Instantiate(prefab, canvas.transform, false);
            UnitCard tree = go.GetComponentInChildren<UnitCard>();
            tree.Setup(unit);
        });
    }

}
