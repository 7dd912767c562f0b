/*
 * Screenshot button handler that asks the NativeShare component on App.instance to save a
 * screenshot.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class CaptureButton : MonoBehaviour
{


    [DllImport("__Internal")]
    private static extern void _PlaySystemShutterSound();

    public void CaptureScreenShot()
    {
        App.instance.GetComponent<NativeShare>().SaveScreenshot();

    }

}
