/*
 * Schedules a local Android notification for when the free supply box is full. Losing focus or
 * quitting cancels pending notifications and schedules one for UIFreeBox's remaining seconds,
 * while regaining focus cancels them all.
 */
using UnityEngine;
using Assets.SimpleAndroidNotifications;

// Androidのみサポート
class Notification : MonoBehaviour
{
    void Start()
    {
        Init_Notification();
    }

	public void Init_Notification ()
	{
	}

	//通知の登録
    // second 何秒後に通知されるか
	public static void SetNotification (string ticker, string title, string body, int second)
	{
        NotificationManager.SendWithAppIcon(System.TimeSpan.FromSeconds(second), title, body, Color.red, NotificationIcon.Heart);
    }
	//すべての通知をキャンセルする場合
	public static void CancelAllNotification ()
	{
        NotificationManager.CancelAll();
    }

    void OnApplicationFocus(bool focusStatus)
    {
        if (!focusStatus)
        {
            // フォーカスロスト
            ResetNotification();
        }
        else{
            // フォーカスイン
            CancelAllNotification();
        }
    }

    void OnApplicationQuit()
    {
        ResetNotification();
    }

    public static void ResetNotification(){
        CancelAllNotification();

        int second = UIFreeBox.GetFreeboxFullRemainSeconds();
        // Zero remaining seconds means nothing is scheduled; any other value becomes the delay.
        if (second == 0) return;
        SetNotification(string.Empty, "FreeBox arrived", "Free supply box has arrived", second);
    }
}
