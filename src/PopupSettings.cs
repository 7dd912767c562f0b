/*
 * Shows sound, music and auto-target toggles and the login state. Start copies the saved settings
 * into the toggles. Each toggle handler writes its value back to Global.userData, saves it and has
 * App apply the settings. The login button opens the achievements UI when logged in and starts a
 * login otherwise, and OnLoginSuccess updates its label.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupSettings : UIPopup
{
    public Toggle toggleSound;
    public Toggle toggleMusic;
    public Toggle toggleAutoTarget;
    public Button Login;
    public Text PlayerId;

    private void Start()
    {
        toggleSound.isOn = Global.userData.settingSound;
        toggleMusic.isOn = Global.userData.settingMusic;
        toggleAutoTarget.isOn = Global.userData.settingAutoTarget;
        RefreshLoginButton();
    }

    private void RefreshLoginButton()
    {
        PlayerId.text = "Player Id : " + Global.userData.lastUserName;

        // The Label and On children must exist under Login, because the Find results are used
        // without checks.
        if (App.isLogin)
        {
            Login.transform.Find("Label").GetComponent<Text>().text = "Connected";
            Login.transform.Find("On").gameObject.SetActive(true);
        }
        else
        {
            Login.transform.Find("Label").GetComponent<Text>().text = "Login";
            Login.transform.Find("On").gameObject.SetActive(false);
        }
    }

    public void OnLoginSuccess()
    {
        RefreshLoginButton();
    }

    public void OnToggleSound()
    {
        Global.userData.settingSound = toggleSound.isOn;
        Global.userData.Save();
        App.instance.ApplySettings();
    }

    public void OnToggleMusic()
    {
        Global.userData.settingMusic = toggleMusic.isOn;
        Global.userData.Save();
        App.instance.ApplySettings();
    }

    public void OnToggleAutoTarget()
    {
        Global.userData.settingAutoTarget = toggleAutoTarget.isOn;
        Global.userData.Save();
        App.instance.ApplySettings();
    }

    public void OnRateThis()
    {
        UIMainMenu.OpenRateThisUrl();
    }

    public void OnLogin()
    {
        if (App.isLogin)
        {
            UnityEngine.Social.ShowAchievementsUI();
        }
        else
        {
            App.Login();
        }
    }

    public void OnRestorePurchase()
    {
        IAP.RestorePurchases();
    }

}
