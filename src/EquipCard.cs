/*
 * Fills an equipment card from the description-table entry for an id and opens a detail popup when
 * clicked. Setup must run before OnClick, because the click passes on the id and seq that Setup
 * stores.
 */
using UnityEngine;
using UnityEngine.UI;

public class EquipCard : MonoBehaviour {
    public Text equipName;
    public Text equipDesc;
    public Image image;
    public GameObject stars;
    public GameObject upgradableObject;
    public GameObject[] backgrounds;

    private int equipmentId;
    private int seq;

    public void Setup(int equipmentId, int seq) {
        this.equipmentId = equipmentId;
        this.seq = seq;
        Equipment eq = Global.desc.getEquipment(equipmentId);
        // An unknown id falls back to a default Equipment, so the card still fills from its
        // default field values.
        if (eq == null) {
            eq = new Equipment();
        }
        if (equipName != null) {
            equipName.text = GetFullName(eq);
        }
        if (equipDesc) {
            equipDesc.text = GetDescriptionString(equipmentId);
        }
        UICommon.AddStars(stars, eq.stars, true);
        float sizeFactor = GetSizeFactor(eq.size);
        image.transform.localScale = new Vector3(sizeFactor, sizeFactor, sizeFactor);
        // Only the background whose index equals the size enum's integer value is shown; every
        // other one is hidden.
        for (int i = 0; i < backgrounds.Length; i++)
        {
            backgrounds[i].SetActive(i == (int)eq.size);
        }
        if (!string.IsNullOrEmpty(eq.sprite)) {
            Sprite sprite = Resources.Load("sprite/equip/" + eq.sprite, typeof(Sprite)) as Sprite;
            // If the resource is missing, the image keeps the sprite it already had.
            if (sprite != null) {
                image.sprite = sprite;
            }
        }
    }

    /// <summary>
    /// L gives 1, M gives 0.9, S gives 0.8 and any other value gives 1. For M the image is scaled
    /// to 0.9 on all three axes.
    /// </summary>
    private static float GetSizeFactor(EQUIP_SIZE size) {
        switch (size) {
            case EQUIP_SIZE.L: return 1f;
            case EQUIP_SIZE.M: return 0.9f;
            case EQUIP_SIZE.S: return 0.8f;
        }
        return 1f;
    }

    private static string GetFullName(Equipment equip) {
        Strings strSize = Global.desc.getStrings("equipsize." + equip.size);
        Strings strType = Global.desc.getStrings("equiptype." + equip.type);
        return strSize.text + " " + strType.text;
    }

    /// <summary>
    /// This looks the id up again instead of using Setup's fallback, so an unknown id gives an
    /// empty string. The four listed types fill the format with 5 times the level (level 3 gives
    /// 15), and any other type gives an empty string.
    /// </summary>
    private string GetDescriptionString(int equipId) {
        Equipment equip = Global.desc.getEquipment(equipId);
        if (equip == null)
            return string.Empty;
        string descFormat = Global.desc.getStrings("equipdesc." + equip.type).text;
        switch (equip.type)
        {
            case EQUIP_TYPE.ARMOR:
                return string.Format(descFormat, (5f * equip.level));
            case EQUIP_TYPE.RELOADER:
                return string.Format(descFormat, (5f * equip.level)); 
            case EQUIP_TYPE.SUSPENSION:
                return string.Format(descFormat, (5f * equip.level));
            case EQUIP_TYPE.TURRET:
                return string.Format(descFormat, (5f * equip.level));
        }
        return string.Empty;
    }

    public void OnClick () {
        GameObject prefab = Resources.Load("Prefabs/UI/EquipDetail") as GameObject;
        GameObject UI = GameObject.Find("UI");
        GameObject go = GameObject.Instantiate(prefab, UI.transform, false);
        PopupEquipDetail popup = go.GetComponent<PopupEquipDetail>();
        popup.SetupUpgradeStyle(equipmentId, seq);
    }
}
