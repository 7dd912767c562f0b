/*
 * Shows one equipment item in a detail popup and sends the equip, upgrade, upgrade-and-equip and
 * sell requests for it. The Setup overload that takes a DETAIL_TYPE chooses which buttons and
 * whether the upgrade progress bar are visible. It also stores eid, seq and unitId in fields that
 * the button handlers later send to the server, so a Setup call must come before any handler. The
 * other Setup methods only fix the type and zero the arguments they don't use. After an upgrade
 * request succeeds, the equipment one star higher with the same size and type is looked up and
 * shown in a new popup.
 */
using System;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

public class PopupEquipDetail : UIPopup
{
    /// <summary>
    /// Selects the layout: NONE shows the item only, EQUIP adds the equip button, and UPGRADE and
    /// UPGRADE_EQUIP add the progress bar and their own upgrade button.
    /// </summary>
    public enum DETAIL_TYPE
    {
        NONE,
        EQUIP,
        UPGRADE,
        UPGRADE_EQUIP,
    }

    public EquipCard equipCard;
    public Slider upgradeProgress;
    public Text upgradeProgressText;

    public Button EquipButton;
    public Button upgradeButton;
    public Text upgradePrice;
    public Button upgradeEquipButton;
    public Text upgradeEquipPrice;
    public Button sellButton;

    public System.Action onEquip;
    public System.Action onUpgradeComplete;

    private int eid;
    private int seq;
    private int unitId;

    public void Setup(int eid, int seq, int unitId, DETAIL_TYPE type)
    {
        this.eid = eid;
        this.seq = seq;
        this.unitId = unitId;
        equipCard.Setup(eid, seq);

        EquipButton.gameObject.SetActive(type == DETAIL_TYPE.EQUIP);

        bool progress = type == DETAIL_TYPE.UPGRADE || type == DETAIL_TYPE.UPGRADE_EQUIP;
        upgradeProgress.gameObject.SetActive(progress);
        upgradeProgressText.gameObject.SetActive(progress);
        upgradeButton.gameObject.SetActive(type == DETAIL_TYPE.UPGRADE);
        upgradeEquipButton.gameObject.SetActive(type == DETAIL_TYPE.UPGRADE_EQUIP);

        // The sell button is only ever hidden here, with seq 0 or in the equip layout; otherwise
        // it keeps whatever active state it already had.
        if (seq == 0 || type == DETAIL_TYPE.EQUIP)
        {
            sellButton.gameObject.SetActive(false);
        }

        if (type == DETAIL_TYPE.NONE) return;
        if (type == DETAIL_TYPE.EQUIP) return;
        if (type == DETAIL_TYPE.UPGRADE || type == DETAIL_TYPE.UPGRADE_EQUIP)
        {
            int stars = Global.desc.getEquipment(eid).stars;
            // Three or more stars hides the progress bar and the plain upgrade button, while the
            // upgrade-and-equip button stays visible.
            if (stars >= 3)
            {
                upgradeProgress.gameObject.SetActive(false);
                upgradeProgressText.gameObject.SetActive(false);
                upgradeButton.gameObject.SetActive(false);
            }
            else
            {
                // Counts unmounted copies of this eid against a need of five: 3 copies give a 3/5
                // bar and an upgrade button that can't be pressed.
                int count = Global.userData.inventory.Where(e => (e.eid == eid && !e.mounted_in.HasValue)).Count();
                upgradeProgress.minValue = 0;
                upgradeProgress.maxValue = 5;
                upgradeProgress.value = count;
                upgradeProgressText.text = string.Format("{0}/{1}", count, 5);
                UICommon.SetButtonInteractableWithCanvasGroup(upgradeButton, count >= 5);

                int price = PopupDetail.GetUpgradeGold(stars);
                UICommon.SetupBuyButtonLabel(upgradeButton, upgradePrice, price, Global.userData.resource.gold_balance);
                UICommon.SetupBuyButtonLabel(upgradeEquipButton, upgradeEquipPrice, price, Global.userData.resource.gold_balance);
            }
        }
    }

    public void Setup(int eid)
    {
        Setup(eid, 0, 0, DETAIL_TYPE.NONE);
    }

    public void SetupEquipStyle(int eid, int seq, int unitId)
    {
        Setup(eid, seq, unitId, DETAIL_TYPE.EQUIP);
    }

    public void SetupUpgradeStyle(int eid, int seq)
    {
        Setup(eid, seq, 0, DETAIL_TYPE.UPGRADE);
    }

    public void SetupUpgradeEquipStyle(int eid, int unitId)
    {
        Setup(eid, 0, unitId, DETAIL_TYPE.UPGRADE_EQUIP);
    }

    public void OnEquip()
    {
        T1NetworkManager.PostCommand("/user/equip.php", new
        {
            unitId = this.unitId,
            seq = this.seq
        });
    }

    public void OnUpgrade()
    {
        T1NetworkManager.PostCommand("/user/upgrade.php", new
        {
            id = eid
        }, () =>
        {
            ShowUpgradedEquip();
        });
    }

    private void ShowUpgradedEquip()
    {
        Equipment eDesc = Global.desc.getEquipment(eid);
        // Picks equipment one star above the current one with the same size and type; if none
        // exists, no popup opens.
        var upgraded = Global.desc.equip.Where(e => e.size == eDesc.size && e.type == eDesc.type && e.stars == (eDesc.stars + 1));
        if (upgraded.Count() > 0)
        {
            var neweid = upgraded.First().id;
            T1NetworkManager.ShowEquipPopup(neweid);
        }
    }

    public void OnUpgradeEquip()
    {
        T1NetworkManager.PostCommand("/user/upgrade.php", new
        {
            id = eid,
            unitId = unitId
        }, () =>
        {
            ShowUpgradedEquip();
        });
    }

    public void OnSell()
    {
        T1NetworkManager.PostCommand("/user/sell.php", new
        {
            seq = seq,
        });
    }

    public void OnInventoryChanged()
    {
		Show(false);
    }
}
