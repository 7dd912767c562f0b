using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The free box fills again FREEBOX_INTERVAL seconds after it was last taken (freebox_time). The
/// view shows the time left and allows the free draw only when it is full.
/// </summary>
public class UIFreeBox : MonoBehaviour
{
    public Text label;
    public Button button;

    public static int GetFreeboxFullRemainSeconds()
    {
        if (Global.userData == null)
            return 0;
        int full = Global.userData.resource.freebox_time + Global.userData.constants.FREEBOX_INTERVAL;
        return Mathf.Max(0, full - Util.UnixTimeNow());
    }

    void Update()
    {
        int seconds = GetFreeboxFullRemainSeconds();
        button.interactable = seconds == 0;
        label.text = seconds == 0 ? "FREE" : TimeSpan.FromSeconds(seconds).ToString(@"hh\:mm\:ss");
    }
}
