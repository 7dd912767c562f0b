/*
 * Shows the ranking list for today or one of the previous five days. Refresh rebuilds the rows
 * from the static ranking list, which the code here only reads, and labels the day. The previous
 * and next buttons change day, post a ranking request for it and refresh when the request
 * succeeds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

public class PopupRanking : UIPopup
{
    public static List<RANKING_ITEM> ranking = new List<RANKING_ITEM>();
    public GameObject contents;
    public Text dayText;
    public Button prevButton;
    public Button nextButton;

    int day;

    private void Start()
    {
        Refresh();
    }

    private void OnEnable()
    {
        day = 0;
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
        Clear();
        GameObject prefab = Resources.Load("Prefabs/UI/RankingItem") as GameObject;

        if (Global.userData == null) return;

        int lastScore = -1;
        int lastRank = 0;
        int listPos = 0;

        foreach (RANKING_ITEM rItem in ranking)
        {
            GameObject newCard = GameObject.Instantiate(prefab);

            UIRankingItem rItemComponent = newCard.GetComponent<UIRankingItem>();

            listPos++;
            // Tied scores share a rank, and the next distinct score takes its list position:
            // scores 900, 900, 800 give ranks 1, 1, 3.
            if (lastScore != rItem.score)
            {
                lastRank = listPos;
            }
            lastScore = rItem.score;
            rItemComponent.Setup(lastRank, rItem);

            newCard.transform.SetParent(contents.transform, false);
        }

        if (day == 0)
        {
            dayText.text = "Today";
        }
        else
        {
            string format = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            DateTime date = DateTime.Now.AddDays(-day);
            dayText.text = date.ToString(format);
        }

        // Together these keep day within 0 to 5, and OnEnable resets it to 0.
        nextButton.interactable = day > 0;
        prevButton.interactable = day < 5;
    }

    public void OnClickPrevious()
    {
        // day is changed before the request is built, so the request asks for the new day.
        T1NetworkManager.PostCommand("/ranking.php", new { req = true, day = ++day }, () =>
        {
            Refresh();
        });
    }

    public void OnClickNext()
    {
        T1NetworkManager.PostCommand("/ranking.php", new { req = true, day = --day }, () =>
        {
            Refresh();
        });
    }
}
