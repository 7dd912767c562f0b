/*
 * Offers two options for the player's tank, a plain continue and a "start 4" continue. Each option
 * has its own cooldown, measured in seconds of Time.time and kept in static fields so it carries
 * across popup instances. Start runs a coroutine that fills the cooldown sliders, decides which
 * button to show, and then counts down from 5 to 0. The button handlers send the request through
 * the tank's TankHealth component and record the cooldown start.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class PopupContinue : UIPopup {
    public Text Countdown;
    public Button ContinueButton;
    public Slider ContinueCooltime;
    public Button Start4Button;
    public Slider Start4Cooltime;

    const int CONTINUE_COOL_TIME = 600;
    const int START4_COOL_TIME = 180;
    /// <summary>
    /// Starting at minus 600 makes continue count as cooled immediately; start 4 starts at 0, so it
    /// is unavailable until Time.time passes 180.
    /// </summary>
    static float lastContinueTime = -CONTINUE_COOL_TIME;
    static float lastStart4Time = 0;

    // Countdown is scene entering time.
    public void Start() {
        StartCoroutine(ContinueCountdown());
    }

    IEnumerator ContinueCountdown() {
        // Slider shows elapsed cooldown as a fraction; for example, 300 seconds elapsed gives 300
        // / 600 = 0.5, clamped to the range 0 to 1.
        ContinueCooltime.value = Mathf.Clamp((Time.time - lastContinueTime) / CONTINUE_COOL_TIME, 0.0f, 1.0f);
        bool isContinueCooled = Time.time > (lastContinueTime + CONTINUE_COOL_TIME);
        ContinueCooltime.interactable = isContinueCooled;      
        
        Start4Cooltime.value = Mathf.Clamp((Time.time - lastStart4Time) / START4_COOL_TIME, 0.0f, 1.0f);
        bool isStart4Cooled = Time.time > (lastStart4Time + START4_COOL_TIME);

        // Stays true when no tank object is found, and that alone keeps the continue button
        // hidden.
        bool isUnder4 = true;
        GameObject go = GameManager.GetMyObject();
        if(go) {
            int baseId = GameManager.GetBaseId(go.GetComponent<TankSetup>().desc.id);
            bool hasNext = PopupUpgrade.GetNextIds(baseId).Length > 0;
            // Under 4 means the tank's experience has not reached the tier 3 threshold.
            isUnder4 = go.GetComponent<TankExp>().Exp < TankExp.GetTierExp(3);

            if(hasNext && isUnder4 && isStart4Cooled) {
                Start4Button.gameObject.SetActive(true);
                Start4Button.interactable = true;
                Start4Cooltime.interactable = true;
            } else {
                Start4Button.gameObject.SetActive(false);
                Start4Button.interactable = false;
                Start4Cooltime.interactable = false;
            }
        }

        // Continue appears only when it is cooled, start 4 is not on offer, and the tank has
        // reached tier 3 experience; if no tank was found, Start4Button keeps whatever
        // interactable state it already had.
        if (isContinueCooled && !Start4Button.interactable && !isUnder4) {
            ContinueButton.gameObject.SetActive(true);
            ContinueButton.interactable = true;
            ContinueCooltime.interactable = true;
        } else {
            ContinueButton.gameObject.SetActive(false);
            ContinueButton.interactable = false;
            ContinueCooltime.interactable = false;
        }
        
        Countdown.gameObject.SetActive(ContinueButton.gameObject.activeSelf || Start4Button.gameObject.activeSelf);

        // Six ticks one second apart, from 5 down to 0; the coroutine then ends without closing
        // the popup.
        for (int t=5; t>=0; t--) {
            Countdown.text = t.ToString();
            yield return new WaitForSeconds(1.0f);
        }
    }
    
    public void OnContinueAdButton() {
        GameObject go = GameManager.GetMyObject();
        if (go) {
            // The flag passed here is false, and true in OnStart4AdButton; it is the only
            // difference between the two requests.
            go.GetComponent<TankHealth>().CallCmdRequestContinue(false);
            lastContinueTime = Time.time;
        }
    }

    public void OnStart4AdButton() {
        GameObject go = GameManager.GetMyObject();
        if(go) {
            go.GetComponent<TankHealth>().CallCmdRequestContinue(true);
            lastStart4Time = Time.time;
        }
    }

}
