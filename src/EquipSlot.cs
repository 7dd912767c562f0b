/*
 * Shows one equipment slot on a unit card. It finds the equipment of this slot's type that matches
 * the unit's promote level and size, then works out whether that item is mounted on the unit,
 * whether an unmounted copy can be equipped, or whether unmounted copies of the one-star-lower
 * item allow an upgrade. Refresh rebuilds all of this from the global inventory and descriptions.
 * Start calls Refresh once, and OnInventoryChanged calls it again and plays an animation and sound
 * when the mounted state flips. OnEquipButton opens the detail popup in a view chosen from the
 * flags that Refresh set last.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Linq;

public class EquipSlot : MonoBehaviour {
    public EQUIP_TYPE equipType;
    public GameObject equippableObject;         // 장착 가능
    public GameObject upgradableObject;         // 강화 가능.

    /// <summary>
    /// Zero means no equipment applies to this slot, which also disables the button.
    /// </summary>
    int properEquipId;
    bool equipped;
    bool equippable;
    bool upgradable;

    int equippableSeq;

    int upgradableEid;

    // Use this for initialization
    void Start () {
        Refresh();
	}

    /// <summary>
    /// Clears the flags so a Refresh that finds nothing cannot keep values from the previous pass.
    /// </summary>
    void Reset() {
        equipped = false;
        equippable = false;
        upgradable = false;
        equippableSeq = 0;
        upgradableEid = 0;
    }

    void Refresh() {
        Reset();

        int unitId = GetUnitId();
        int promoteLevel = PopupDetail.GetPromoteLevel(unitId);
        bool isUnlocked = Global.desc.get(unitId).isUnlockedInTree;

        properEquipId = GetProperId(promoteLevel);
        GetComponent<Button>().interactable = isUnlocked && properEquipId != 0;
        GetComponent<EquipCard>().Setup(properEquipId, /* seq */ 0);

        // Equipped when any inventory entry with the proper id is mounted on this unit.
        equipped = Global.userData.inventory.Where(e => e.eid == properEquipId && e.mounted_in == unitId).Count() != 0;
        if (equipped) {
            equippableObject.SetActive(false);
            upgradableObject.SetActive(false);
            GetComponent<CanvasGroup>().alpha = 1.0f;
        } else {
            GetComponent<CanvasGroup>().alpha = 0.3f;

            var candidates = Global.userData.inventory.Where(e => e.eid == properEquipId && e.mounted_in == null);
            equippable = candidates.Count() > 0;
            equippableObject.SetActive(equippable);
            if (equippable) {
                // The first unmounted copy's seq is kept so the equip popup targets that specific
                // item.
                equippableSeq = candidates.First().seq;
            } 
            else if(!equipped && !equippable) {
                Equipment eDesc = Global.desc.getEquipment(properEquipId);
                if(eDesc != null) {
                    // The upgrade source has the same size and type with one star fewer; for a
                    // two-star target it looks for a one-star item, and only the first match is
                    // used.
                    var sourceCandidates = Global.desc.equip.Where(e => e.size == eDesc.size && e.type == eDesc.type && e.stars == eDesc.stars - 1);
                    if(sourceCandidates.Count() > 0) {
                        int sourceEid = sourceCandidates.First().id;
                        var upgradableCandidates = Global.userData.inventory.Where(e => e.eid == sourceEid && e.mounted_in == null);
                        // An upgrade needs at least five unmounted copies of the source item.
                        if(upgradableCandidates.Count() >= 5) {
                            upgradable = true;
                            upgradableEid = sourceEid;
                        }
                    }
                }
            }
            upgradableObject.SetActive(upgradable);
        }
    }
    public void OnInventoryChanged() {
        // Captured before Refresh overwrites it, so the animation and sound play only when the
        // mounted state actually changes.
        bool wasEquipped = equipped; 
        Refresh();
        
        if(wasEquipped != equipped) {
            Animator animator = GetComponent<Animator>();
            if(animator) animator.SetTrigger("equipped");

            AudioSource audio = GetComponentInChildren<AudioSource>();
            if(audio) audio.Play();
        }
    }

    int GetUnitId() {
        return transform.parent.GetComponent<UnitCard>().unitId;
    }

    int GetProperId(int promoteLevel) {
        // Any promote level above 3 yields 0, which leaves the slot disabled.
        if (promoteLevel > 3) return 0; //  3 초과는 승급장치가 필요하지 않음.

        EQUIP_SIZE mySize = Global.desc.get(GetUnitId()).size;

        var descs = Global.desc.equip.Where(e => e.type == equipType && e.stars == promoteLevel && e.size == mySize);
        if (descs.Count() == 0) return 0;

        return descs.First().id;
    }

    public void OnEquipButton() {
        int unitId = GetUnitId();
        GameObject prefab = Resources.Load("Prefabs/UI/EquipDetail") as GameObject;
        GameObject canvas = GameObject.Find("UI");

        GameObject go = Instantiate(prefab, canvas.transform, false);
        PopupEquipDetail detail = go.GetComponent<PopupEquipDetail>();

        // Upgrade is checked first, but Refresh only sets upgradable when no equippable copy
        // exists, so the two cases do not overlap.
        if(upgradable) {
            detail.SetupUpgradeEquipStyle(upgradableEid, unitId);
        } 
        else if (equippable) {
            detail.SetupEquipStyle(properEquipId, equippableSeq, unitId);
        } else {
            detail.Setup(properEquipId);
        }
    }
}
