/*
 * Popup type adding nothing to UIPopup; its behaviour is all inherited.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageBox : UIPopup {

}
