/*
 * Shows the app version followed by the first two space-separated words of the buildNumber text
 * resource, as ver. <app version>.<first> <second>.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionLabel : MonoBehaviour {
    public const string versionFile = "buildNumber";
    public const string versionFilePath = "Assets/Resources/buildNumber.txt";

    void Start() {
        System.Object obj = Resources.Load(versionFile, typeof(TextAsset));
        string[] tokens = obj.ToString().Split(' ');

        Text text = GetComponent<Text>();
        text.text = "ver. " + Application.version + "." + tokens[0] + " " + tokens[1];
    }
}
