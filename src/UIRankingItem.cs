/*
 * Fills one ranking row from a RANKING_ITEM and its 1-based rank.
 */
using UnityEngine;
using UnityEngine.UI;


public class UIRankingItem : MonoBehaviour {

    public Text rank;
    public Text nickName;
    public Text unitName;
    public GameObject stars;
    public Text score;
    public Text region;
    public Image flag;
    public Image topRank;
    public Sprite[] topRankImages;


	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void Setup(int rank, RANKING_ITEM r)
    {
        this.rank.text = rank.ToString();
        nickName.text = r.nickname;
        unitName.text = r.unitname;
        score.text = r.score.ToString();
        region.text = r.region;

        // Ranks 1 to topRankImages.Length get a badge: with three images, rank 2 uses index 1 and
        // rank 4 hides the badge.
        if (rank <= topRankImages.Length)
        {
            topRank.sprite = topRankImages[rank - 1];
        }
        else
        {
            topRank.enabled = false;
        }

        // Flag sprites are looked up by country code under Resources; a missing sprite hides the
        // flag.
        Sprite sprite = Resources.Load("sprite/flags-mini/" + r.country, typeof(Sprite)) as Sprite;

        if (sprite != null)
        {
            flag.sprite = sprite;
        }
        else
        {
            flag.enabled = false;
        }

        // A null star count counts as 0. When stars are shown, the star container moves right by
        // half the unit name's rendered width.
        int starCount  = r.stars ?? 0;
        UICommon.AddStars(stars, starCount, false);
        
        if(starCount > 0) {
            RectTransform rt = stars.GetComponent<RectTransform>();
            Vector2 anchoredPosition = rt.anchoredPosition;
            anchoredPosition.x = unitName.preferredWidth / 2;
            rt.anchoredPosition = anchoredPosition;
        }

    }
}
