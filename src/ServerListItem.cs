using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The zone dropdown's caption: the zone and its mean ping, refreshed as samples arrive. AUTO also
/// names the best zone.
/// </summary>
public class ServerListItem : MonoBehaviour
{
    // Same order as UIMainMenu.SERVER_SELECT.
    static readonly string[] zones = { "AUTO", "AP", "EU", "US" };

    public Text label;
    int zoneIndex;

    public void SetZoneIndex(int index)
    {
        zoneIndex = Mathf.Clamp(index, 0, zones.Length - 1);
        Refresh();
    }

    void Update()
    {
        Refresh();
    }

    void Refresh()
    {
        int zone = zoneIndex == 0 ? UIMainMenu.bestZone : zoneIndex;
        bool known = zone > 0 && zone < zones.Length;
        string text = zones[zoneIndex];
        if (zoneIndex == 0 && known)
            text += " (" + zones[zone] + ")";
        int ping = known ? UIMainMenu.GetPing(zone) : -1;
        if (ping >= 0)
            text += " " + ping + " ms";
        label.text = text;
    }
}
