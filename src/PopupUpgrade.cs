using UnityEngine;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// The next units of a unit's upgrade tree. In a match it offers them to the player whose tank has
/// the experience of its tier; the chosen card asks the server for the upgrade.
/// </summary>
public class PopupUpgrade : UIPopup
{
    const string PREFAB_PATH = "Prefabs/UI/UpgradePopup";
    const int GAP = 10;

    public GameObject content;

    List<GameObject> cards = new List<GameObject>();
    int unitId;

    public static Description[] GetNextIds(int unitId)
    {
        return Global.desc.stat.Where(d => d.parent_id == unitId).ToArray();
    }

    /// <summary>
    /// Replaces the cards under content with one a next unit, side by side around its centre.
    /// </summary>
    public static void SetupCards(int unitId, GameObject content, GameObject prefab, ref List<GameObject> cards, bool showChildNew)
    {
        foreach (UnitCard old in content.GetComponentsInChildren<UnitCard>())
        {
            Destroy(old.gameObject);
        }
        cards.Clear();

        if (prefab == null)
        {
            prefab = UICommon.prefabSelectUnitCard;
        }
        float width = prefab.GetComponent<RectTransform>().rect.width + GAP;
        Description[] next = GetNextIds(unitId);
        for (int i = 0; i < next.Length; i++)
        {
            Vector3 pos = new Vector3((i - (next.Length - 1) * 0.5f) * width, 0, 0);
            GameObject card = Instantiate(prefab, pos, Quaternion.identity);
            card.transform.SetParent(content.transform, false);
            UnitCard unitCard = card.GetComponent<UnitCard>();
            unitCard.showChildNew = showChildNew;
            unitCard.Setup(next[i].id);
            card.name = next[i].name;
            cards.Add(card);
        }
    }

    /// <summary>
    /// Opens the match's popup (made under UI the first time) with the next units of unitId,
    /// unless it already shows them.
    /// </summary>
    public static void Offer(int unitId)
    {
        GameObject ui = GameObject.Find("UI");
        if (!ui || GetNextIds(unitId).Length == 0)
        {
            return;
        }
        PopupUpgrade popup = ui.GetComponentInChildren<PopupUpgrade>(true);
        if (popup == null)
        {
            GameObject go = Instantiate(Resources.Load(PREFAB_PATH), ui.transform, false) as GameObject;
            popup = go.GetComponent<PopupUpgrade>();
        }
        else if (popup.gameObject.activeSelf && !popup.isClosing && popup.unitId == unitId)
        {
            return;
        }
        popup.unitId = unitId;
        popup.Show(true);
        SetupCards(unitId, popup.content, null, ref popup.cards, false);
    }

    public void OnSelectUnit(int id)
    {
        GameObject me = GameManager.GetMyObject();
        if (me)
        {
            me.GetComponent<TankHealth>().CallCmdRequestUpgrade(id, TankSetup.GetMountedEquips(id));
        }
        Show(false);
    }
}
