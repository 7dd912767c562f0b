/*
 * Displays a unit's 3D model for a UnitCard and receives its calls by message.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnitView3D : MonoBehaviour {

    Transform targetRoot;
    public float modelScale = 40.0f;
	/// <summary>
	/// Hides the card's flat image, sets the Rotater child to 1 times modelScale, and moves under
	/// TankDesk while keeping its local pose.
	/// </summary>
	public void CreateView(RawImage targetImage) {
        targetImage.enabled = false;

        this.targetRoot = transform.Find ("Rotater");
        SetScale (1);
        transform.SetParent(GameObject.Find("TankDesk").transform, false);
    }

    public void SetupView(string prefabName) {
        TankSetup.SetupUnitView(prefabName, targetRoot);
    }

    public void SetupColor(Color color) {
        Renderer[] renderers = targetRoot.GetComponentsInChildren<Renderer>();
        for (int ri = 0; ri < renderers.Length; ri++)
        {
            // Reading material gives each renderer its own copy, so only this model is tinted.
            renderers[ri].material.color = color;
        }
    }

    /// <summary>
    /// Card scales are multiplied by modelScale, so with the default of 40 the 2.4 highlight
    /// becomes 96.
    /// </summary>
    public void SetScale(float scale) {
        scale *= modelScale;
        targetRoot.localScale = new Vector3(scale, scale, scale);
    }
}
