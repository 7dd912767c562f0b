using UnityEngine;

/// <summary>
/// Empty popup type. PopupInventory looks for it on top of the popup stack and closes it there.
/// </summary>
public class PopupResponseEquip : UIPopup {

	// Use this for initialization
	void Start () {
	
	}
}
