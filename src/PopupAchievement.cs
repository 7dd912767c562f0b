/*
 * Builds a two-column grid of cards, one per achievement description, inside the content object,
 * then sizes content to fit every row. Start calls Setup through Refresh.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopupAchievement : UIPopup
{
    public GameObject prefabAchievement;
    public GameObject content;

    private void Start()
    {
        Refresh();
    }

    public void Setup()
    {
        // Row height is the card height plus 10 units of spacing.
        float height = prefabAchievement.GetComponent<RectTransform>().rect.height + 10;
        int count = 0;
        float pivotX = GetComponent<RectTransform>().rect.width / 2 - 20;

        List<GameObject> cards = new List<GameObject>();
        foreach (AchievementDescription desc in Global.desc.achievement)
        {
            // Even counts go in the left column and odd counts in the right; for example, count 3
            // sits at x = pivotX + 10, y = -height - 10.
            Vector3 position = new Vector3(count % 2 * pivotX + 10, -(count / 2) * height - 10, 0);
            count++;
            GameObject card = Instantiate(prefabAchievement, position, Quaternion.identity);
            card.transform.SetParent(content.transform, false);
            card.GetComponent<UIAchievement>().Setup(desc);

            cards.Add(card);
        }

        // Rows are rounded up, so 5 cards give (5 + 1) / 2 = 3 rows of height.
        content.GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().rect.width, ((count + 1) / 2) * height);
    }
    
    void Refresh()
    {
        Setup();
    }

    void Update()
    {

    }
}
