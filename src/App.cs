using UnityEngine;
using UnityEngine.Networking.Match;
using UnityEngine.Networking;
using GoogleMobileAds.Api;
using UnityEngine.Networking.Types;
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.Advertisements;

/// <summary>
/// Persistent singleton that boots global state, signs the player in, applies mixer settings and
/// plays ads. Most members are static, so they work through `instance` or static fields.
/// </summary>
public class App : MonoBehaviour {
	public static App instance = null;
	public UnityEngine.Audio.AudioMixer mixer;
	static float lastAdPlayedTime;
	const float AD_TIME_INTERVAL = 300f;
	const string interstitialAdUnitId = "ca-app-pub-0000000000000000/0000000000";
	const string bannerAdUnitId = "ca-app-pub-0000000000000000/1111111111";
	
	static InterstitialAd interstitial;
	static BannerView bannerView;
	static public bool isLogin {
		get {
            if(Social.localUser.authenticated) {
                return true;
            }
            return false;
		}
	}
    delegate void GameCenterCallback();
    [System.Runtime.InteropServices.DllImport("__Internal", EntryPoint = "_GameCenterSetup")]
	static extern bool _GameCenterSetup(GameCenterCallback callback);
	static public void Login() {        
        if (isLogin) {
            return;
        }
        Social.localUser.Authenticate((bool loginSuccess) => {
            if (loginSuccess) {
                AchievementManager.Sync();

                UICommon.BroadcastMessage("OnLoginSuccess");
#if UNITY_IOS
                _GameCenterSetup(gameCenterLoginCallback);
#else
                // The backend login runs only after a successful sign-in and a successful server
                // auth code request.
                PlayGamesPlatform.Instance.GetServerAuthCode((authStatus, code) => {
                    if (authStatus == CommonStatusCodes.Success) {
                        T1NetworkManager.instance.LoginAndroid(
                            PlayGamesPlatform.Instance.GetUserId(),
                            Social.localUser.userName,
                            code);
                    }
                });
#endif
            }

        }); 
	}

    [AOT.MonoPInvokeCallback(typeof(GameCenterCallback))]
	public static void gameCenterLoginCallback(){
		T1NetworkManager.instance.LoginIOS();
	}
    public void ApplySettings() {
        // Values are mixer levels in decibels, and -80 stands for off. Driving and music sit below
        // effects.
        mixer.SetFloat("VolumeSFX", Global.userData.settingSound ? 0 : -80);
        mixer.SetFloat("VolumeDriving", Global.userData.settingSound ? -10 : -80);
        mixer.SetFloat("VolumeMusic", Global.userData.settingMusic ? -12 : -80);
    }
    void Start () {
        // Global must exist before ApplySettings and the delayed calls read Global.userData.
        Global.Initialize();
		ApplySettings();
        Invoke("StartBGM", 0.1f);
        Invoke("CheckAttendance", 1);

        Login();
	}
    void Awake() {
        // A second App, for example from reloading the starting scene, destroys itself, so only
        // the first object is kept by DontDestroyOnLoad.
        if(instance != null && instance.gameObject != gameObject) {
            Destroy(gameObject);
            return;
        }
        instance = this;

        Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID");

		Application.targetFrameRate = 60;
        InitializeGooglePlayService();
		Screen.sleepTimeout = -1;
		DontDestroyOnLoad(gameObject);
    }
    void InitializeGooglePlayService() {
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration
            .Builder()
            .Build();

        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();
    }
    void CheckAttendance() {
        var lastTime = Util.DateTimeFromUnixTime(Global.userData.lastAttendance);

        // A new local calendar date since the stored attendance time counts as a new visit.
        if (DateTime.Now.Date != lastTime.Date) {
            Global.userData.lastAttendance = Util.UnixTimeNow();

            var id_attendance = "achievement_attendance_i";
            var id_attendance2 = "achievement_attendance_ii";
            // Unlock states are read before DoAchievement, so Notify reflects the state before
            // this visit. The first tier is announced until it is unlocked, then the second.
            var attendance = AchievementManager.IsUnlocked(id_attendance);
            var attendance2 = AchievementManager.IsUnlocked(id_attendance2);

            AchievementManager.DoAchievement(id_attendance);
            AchievementManager.DoAchievement(id_attendance2);
            if (!attendance) {
                AchievementManager.Notify(id_attendance);
            } else if (!attendance2) {
                AchievementManager.Notify(id_attendance2);
            }
        }
    }
	void StartBGM() {
		GetComponent<AudioSource>().Play();
	}
	void Update() {
		if (Global.touch != null)
			Global.touch.Update ();
		UICommon.Update ();
	}
	void FixedUpdate() {
		if (Global.touch != null)
			Global.touch.FixedUpdate ();
	}
	public static void SetFaderActive() {
		var ui = GameObject.Find ("UI");
		var fader = ui.transform.Find ("Fader");
		if (fader)
			fader.gameObject.SetActive (true);
	}
	public static void PlayAdAndBackToLobby(){
            SetFaderActive();
			if (IAP.purchasedRemoveAd) {
				instance.OnBackToLobby ();
			} else {
				// Ads run at most once every 300 seconds of Time.time. lastAdPlayedTime starts at
				// 0, so a call at Time.time 120 skips the ad and goes straight to the lobby.
				bool canPlayAd = Time.time >= lastAdPlayedTime + AD_TIME_INTERVAL;
				if (canPlayAd == false) {
                    instance.OnBackToLobby();
                }
                else {
                    // The timestamp is set before the ad is shown, so a repeat call while the ad
                    // is up does not start a second one.
                    lastAdPlayedTime = Time.time;
                    instance.PlayAd();
                }
            }
	}
	public void OnBackToLobby(){
		StopGame();
	}
	public static void StopGame(){	
		// The server is stopped before the client, then game state is cleared.
		if (NetworkServer.active){
			NetworkManager.singleton.StopServer();
		}
		if (NetworkClient.active){
			NetworkManager.singleton.StopClient();
		}

        GameManager.Clear ();
	}


	public void PlayRewardedAd() {
		if (Advertisement.IsReady ("rewardedVideoZone")) {
			ShowOptions options = new ShowOptions ();
			options.resultCallback = HandleRewardedResult;
			Advertisement.Show ("rewardedVideoZone", options);
		} else {
			Debug.Log ("rewarded fallback");
			ShowInterstitialAd ();
		}
	}
	private void HandleRewardedResult(ShowResult result) {
		// Every ShowResult, whether finished, skipped or failed, resets the ad timer and sends
		// OnContinueAdPlayed.
		lastAdPlayedTime = Time.time;
		CallbackAdPlayed();
	}
	

	public void PlayAd() {
		// The match is left before any ad is shown, whichever ad ends up playing.
		OnBackToLobby ();
		// Half the calls try the Unity video first and fall back to the interstitial. The other
		// half try them in the reverse order.
		if (UnityEngine.Random.Range (0, 100) < 50) {
			if (Advertisement.IsReady ("video")) {
				ShowOptions options = new ShowOptions ();
				options.resultCallback = HandleShowResultVideo;
				Advertisement.Show ("video", options);
			} else if (ShowInterstitialAd () == false) {
				Debug.LogError ("ads not ready");
			}
		} else {
			if (ShowInterstitialAd () == false) {
				if (Advertisement.IsReady ("video")) {
					ShowOptions options = new ShowOptions ();
					options.resultCallback = HandleShowResultVideo;
					Advertisement.Show ("video", options);
				} else {
					Debug.LogError ("ads not ready");
				}
			}
		}
	}
	
	void HandleShowResultVideo(ShowResult result)
    {
		lastAdPlayedTime = Time.time;
	}
	public static void HandleOnAdClosed (object sender, EventArgs args)
	{
		lastAdPlayedTime = Time.time;
		// A shown interstitial has to be loaded again before IsLoaded reports true for the next
		// ShowInterstitialAd.
		RequestInterstitial ();
		CallbackAdPlayed ();
	}
	static void CallbackAdPlayed(){
		UICommon.BroadcastMessage ("OnContinueAdPlayed");
	}
	public static void InitAd() {
		
		bannerView = new BannerView(bannerAdUnitId, AdSize.Banner, AdPosition.Top);
		AdRequest requestBanner = new AdRequest.Builder().Build();
		bannerView.LoadAd(requestBanner);
		// The banner is loaded hidden and only appears through ShowBannerAd.
		HideBannerAd ();

		
		interstitial = new InterstitialAd(interstitialAdUnitId);
		interstitial.OnAdClosed += HandleOnAdClosed;
		RequestInterstitial ();
	}
	static void RequestInterstitial(){
		AdRequest request = new AdRequest.Builder().Build();
		interstitial.LoadAd(request);
	}

	public static void ShowBannerAd() {
		if (bannerView != null)
			bannerView.Show ();
	}
	public static void HideBannerAd() {
		if (bannerView != null)
			bannerView.Hide ();
	}
	public static bool ShowInterstitialAd() {
		if (interstitial != null && interstitial.IsLoaded()) {
			interstitial.Show();
			return true;
		}
		return false;
	}
	
}
