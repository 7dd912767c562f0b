/*
 * Shows the player's gold and gem balances in the LabelGold and LabelGem children. It reads them
 * again on start, on each enable and whenever OnResourceChanged is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIResourceBar : MonoBehaviour {
    
    // Use this for initialization
	void Start () {
        Refresh();
    }

    void OnEnable() {
        Refresh();
    }

    void Refresh() {
        Text coinText = transform.Find("LabelGold").gameObject.GetComponent<Text>();
        coinText.text = System.Convert.ToString(Global.userData.resource.gold_balance);

        Text gemText = transform.Find("LabelGem").gameObject.GetComponent<Text>();
        gemText.text = System.Convert.ToString(Global.userData.resource.gem_balance);
    }

	// Update is called once per frame
	void Update () {
	
	}

    public void OnResourceChanged() {
        Refresh();
    }
}
