/*
 * Copies the scale of the object named UI onto this object once, at start.
 */
using UnityEngine;

public class UIScaleFollower : MonoBehaviour {

    // Use this for initialization
	void Start () {
        RectTransform ui_rect = GameObject.Find("UI").GetComponent<RectTransform>();
        transform.localScale = ui_rect.transform.localScale;
	}
}
