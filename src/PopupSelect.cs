/*
 * Builds a horizontally scrolling carousel of selectable unit cards and tracks which card sits at
 * the center of the view. SetupCards places the cards one unitCardWidth apart and scrolls to the
 * last used unit. Each Update recycles cards from one end to the other so scrolling wraps around,
 * finds the centered card from the content offset and highlights it. It then eases the content so
 * that card is centered once touching stops, and deactivates cards outside the view. The static
 * selectedUnit and selectedUnitId pass the current choice to other code, and the detail popup
 * handlers refresh the new tag on the card last opened.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PopupSelect : MonoBehaviour
{
    public AudioClip selectChange;
    public AudioClip selectChangeLocked;

    public GameObject content;

    List<GameObject> uiObjects = new List<GameObject>();

    const int GAP = 10;

	float unitCardWidth;

    [HideInInspector]
    public static GameObject selectedUnit;
    public const int INITIAL_ID = 300;
    GameObject previousSelected;

    /// <summary>
    /// Card the content is eased toward while nothing is touching; currentVelocity keeps the
    /// SmoothDamp state between frames.
    /// </summary>
    GameObject snapObject;
    float currentVelocity;

    int topPopupDetailId;

    public void Start()
    {
		// Start must run before Refresh or Update, as every position and index calculation scales
		// by this width.
		unitCardWidth = UICommon.prefabSelectUnitCard.GetComponent<RectTransform>().rect.width + GAP;
        Refresh();
    }

    void Clear()
    {
        foreach (GameObject e in uiObjects)
        {
            Destroy(e);
        }

        uiObjects = new List<GameObject>();
    }

    void Refresh()
    {
        Clear();

        SetupCards(content, ref uiObjects);
    }

    public void OnChange()
    {
        Refresh();
    }

    public void OnLoginSuccess()
    {
        Refresh();
    }

    public void SetupCards(GameObject content, ref List<GameObject> uiObjects)
    {
        int index = 0;

        Description[] units = GetSelectables();
        Vector3 savedPosition = new Vector3();

        foreach (Description selectable in units)
        {
            // Cards with parent_id -1 appear only once unlocked; GetSelectables already limits
            // them to those with unlock_by entries.
            if (selectable.parent_id == -1 && selectable.isLocked) continue;
            Vector3 cardPos = new Vector3(index * unitCardWidth + GAP, 0.0f, 0.0f);
            GameObject newCard = GameObject.Instantiate(UICommon.prefabSelectUnitCard, cardPos, Quaternion.identity);
            newCard.transform.SetParent(content.transform, false);
            newCard.GetComponent<UnitCard>().Setup(selectable.id);
            uiObjects.Add(newCard);
            newCard.name = selectable.name;

            // && binds before ||, so the INITIAL_ID card is the default only while nothing is
            // saved, and the lastUnitId card always wins.
            if (selectable.id == INITIAL_ID && savedPosition == Vector3.zero || Global.userData.lastUnitId == selectable.id)
            {
                savedPosition = cardPos;
            }

            index++;
        }

        content.GetComponent<RectTransform>().sizeDelta = new Vector2(index * unitCardWidth + GAP, 0);
        // Offsets the content so the saved card sits at x 960, half the 1920 width that the scroll
        // checks use.
        savedPosition.x = 960f - savedPosition.x + GAP;
        content.GetComponent<RectTransform>().anchoredPosition = savedPosition;
    }

    public static Description[] GetSelectables()
    {
        return Global.desc.stat.Where(c => c.parent_id == 0 || (c.parent_id == -1 && c.unlock_by.Length > 0)).ToArray();
    }

    public static Description[] GetUnitsByTier(int tier)
    {
        return Global.desc.stat.Where(c => c.tier == tier && !c.isNPC).ToArray();
    }

    private void UpdateScroll(RectTransform rect)
    {
        // When the left view edge passes the first card, the last card moves in front of it, one
        // card width to the left.
        if (-rect.anchoredPosition.x < uiObjects[0].GetComponent<RectTransform>().anchoredPosition.x)
        {
            float xPosRef = uiObjects[0].GetComponent<RectTransform>().anchoredPosition.x;
            GameObject lastObject = uiObjects.Last();
            uiObjects.Remove(lastObject);
            uiObjects.Insert(0, lastObject);
            Vector2 child = lastObject.GetComponent<RectTransform>().anchoredPosition;
            child.x = xPosRef - unitCardWidth;
            lastObject.GetComponent<UnitCard>().MovePosition(child);
        }

        // When the right view edge, less one card, passes the last card, the first card moves
        // behind it.
        if (-rect.anchoredPosition.x + 1920f - unitCardWidth > uiObjects.Last().GetComponent<RectTransform>().anchoredPosition.x)
        {
            float xPosRef = uiObjects.Last().GetComponent<RectTransform>().anchoredPosition.x;
            GameObject firstObject = uiObjects.First();
            uiObjects.Remove(firstObject);
            uiObjects.Add(firstObject);
            Vector2 child = firstObject.GetComponent<RectTransform>().anchoredPosition;
            child.x = xPosRef + unitCardWidth;
            firstObject.GetComponent<UnitCard>().MovePosition(child);
        }
    }

    public void Update()
    {
        RectTransform rect = content.GetComponent<RectTransform>();
        UpdateScroll(rect);

        bool touching = Input.GetMouseButton(0) || Input.touches.Length > 0;

        // Gives the distance from the first card to the view center plus half a card: width 410,
        // content at 0 and first card at 10 give 1155, which is index 2.
        float centerPosition = (1920f + unitCardWidth) * 0.5f - rect.anchoredPosition.x - uiObjects.First().GetComponent<RectTransform>().anchoredPosition.x;
        int selectedIndex = (int)(centerPosition / unitCardWidth);
        // An out-of-range index logs and returns, skipping selection, snapping and culling for
        // that frame.
        if (selectedIndex < 0 || selectedIndex >= uiObjects.Count)
        {
            Debug.LogErrorFormat("select index error {0} : {1}", selectedIndex, unitCardWidth);
            return;
        }
        selectedUnit = uiObjects[selectedIndex];
        if (previousSelected != selectedUnit)
        {
            UpdateSelection(touching);
        }

        selectedUnitId = selectedUnit.GetComponent<UnitCard>().unitId;

        if (snapObject != null && !touching)
        {
            float dest = 960f - snapObject.GetComponent<RectTransform>().anchoredPosition.x;
            float snapx = Mathf.SmoothDamp(rect.anchoredPosition.x, dest, ref currentVelocity, 0.2f);
            rect.anchoredPosition = new Vector3(snapx, 0.0f);
        }

        UpdateCull(rect);
    }

    void LateUpdate()
    {
        // Looks up TankDesk every frame and matches its world x to the content, so it scrolls with
        // the cards.
        Transform desk = GameObject.Find("TankDesk").transform;
        Vector3 v = desk.position;
        v.x = content.transform.position.x;
        desk.position = v;
    }

    bool firstSound = true;
    private void UpdateSelection(bool touching)
    {
        if (selectChange != null)
        {
            // The first selection after creation plays no sound.
            if (firstSound) firstSound = false;
            else
            {
                if (Global.desc.get(selectedUnit.GetComponent<UnitCard>().unitId).isLocked)
                {
                    GetComponent<AudioSource>().PlayOneShot(selectChangeLocked);
                }
                else
                {
                     GetComponent<AudioSource>().PlayOneShot(selectChange);
                }
            }
        }

        if (previousSelected != null)
        {
            previousSelected.GetComponent<UnitCard>().SetHighlighted(false);
        }

            selectedUnit.GetComponent<UnitCard>().SetHighlighted(true);
            previousSelected = selectedUnit;
            snapObject = selectedUnit;

            ScrollRect scrollRect = transform.Find("Scroll View").GetComponent<ScrollRect>();
            Vector2 velocity = scrollRect.velocity;
            // On a slow, untouched scroll, the x speed is capped at half the speed magnitude and y
            // is zeroed: 1000 becomes 500, easing the carousel to a stop.
            if (velocity.magnitude < 2000 && !touching)
            {
                float cap = velocity.magnitude * 0.5f;
                float x = Mathf.Max(Mathf.Min(velocity.x, cap), -cap);
                scrollRect.velocity = new Vector2(x, 0);
            }
    }

    private void UpdateCull(RectTransform rect)
    {
        foreach (GameObject e in uiObjects)
        {
            UnitCard c = e.GetComponent<UnitCard>();
            float pos = e.GetComponent<RectTransform>().anchoredPosition.x;
            // Cards within one card width past either view edge stay active; all others are
            // disabled and get ActivateTarget(false).
            if ((-rect.anchoredPosition.x - unitCardWidth < pos) && (pos < -rect.anchoredPosition.x + 1920f + unitCardWidth))
            {
                e.SetActive(true);
                c.ActivateTarget(true);
            }
            else
            {
                e.SetActive(false);
                c.ActivateTarget(false);
            }
        }
    }

    public static bool isSelectedUnitLocked
    {
        get
        {
            // With nothing selected, the unit counts as locked.
            if (selectedUnit == null) return true;
            UnitCard c = selectedUnit.GetComponent<UnitCard>();
            return c.lockObject.activeSelf;
        }
    }

    /// <summary>
    /// PopupSelect는 세팅이 바껴도 동일하게 유지하도록 처리
    /// </summary>
    [HideInInspector]
    public static int selectedUnitId = -1;
    public void OnSelectUnit(int unitId)
    {
        UnitCard.NewPopupDetail(unitId);
        topPopupDetailId = unitId;
    }

    /// <summary>
    /// Refreshes the new tag on every card whose unitId matches the unit last opened through
    /// OnSelectUnit.
    /// </summary>
    public void OnClosePopupDetail()
    {
        foreach (GameObject go in uiObjects)
        {
            UnitCard unitCard = go.GetComponent<UnitCard>();
            if (unitCard.unitId == topPopupDetailId)
            {
                unitCard.RefreshNewTag();
            }
        }
    }
}
