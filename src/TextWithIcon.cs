using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A label beside an icon: text goes to the Text in its children.
/// </summary>
public class TextWithIcon : MonoBehaviour
{
    public string text
    {
        get { return GetComponentInChildren<Text>().text; }
        set { GetComponentInChildren<Text>().text = value; }
    }
}
