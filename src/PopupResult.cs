/*
 * Shows the end-of-match score and gold gain and spins the bonus roulette. SetGainResult stores
 * the server result, and DoSpin and OnStartRouletteFade act on whether one has been stored.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupResult : UIPopup
{
    public Roulette roulette;
    public TextWithIcon baseGold;
    public TextWithIcon finalGold;
    public Text Score;
    public GameObject gainGold;

    RESPONSE_RESULT result;

	void Start()
    {
        if (!IAP.purchasedRemoveAd)
            App.ShowBannerAd();

        GameObject obj = GameManager.GetMyObject();
        if (obj)
        {
            Score.text = "Your Score : " + obj.GetComponent<TankHealth>().m_nScore;
        }
    }

    public void SetGainResult(RESPONSE_RESULT result) {
		// The rich-text color tag makes the $ fully transparent.
		baseGold.text = result.GAINGOLD + " <color=#00000000>$</color> +";
		finalGold.text = result.FINALGOLD + " <color=#00000000>$</color>";
        this.result = result;
    }

    public bool isResultExists
    {
        get { return result != null; }
    }

    public void OnStartRouletteFade()
    {
        if ( result == null)
        {
            gainGold.SetActive(false);
        }
    }

    public void DoSpin()
    {
        if (result != null)
        {
            int[] rouletteTable = new int[] { 0, 10, 20, 30, 50, 100 };

            // The bonus slot index sets the angle at 60 degrees per slot: BONUS 30 is index 3 and
            // spins to -180, while a value not in the table gives -1 and spins to +60.
            int fixedBonus = System.Array.FindIndex(rouletteTable, i => i == result.BONUS);

            roulette.DoSpin(-fixedBonus * 60f);
        }
    }
}
