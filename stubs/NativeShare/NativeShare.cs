// Stand-in for the NativeShare plugin: SaveScreenshot writes a blank placeholder PNG under Application.persistentDataPath.
using System;
using System.IO;
using UnityEngine;

public class NativeShare : MonoBehaviour
{
    const string BlankPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==";

    public void SaveScreenshot()
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        string path = Path.Combine(Application.persistentDataPath, "screenshot_" + Time.frameCount + ".png");
        File.WriteAllBytes(path, Convert.FromBase64String(BlankPng));
        Debug.Log("[share] screenshot saved to " + path);
    }
}
