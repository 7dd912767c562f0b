using UnityEngine.UI;

/// <summary>
/// Simple empty graphic for raycasting without drawing anything
/// </summary>
public class NonDrawingGraphic : Graphic
{
    /// <summary>
    /// No-ops, so changes never trigger a rebuild. The graphic stays invisible but still receives
    /// raycasts.
    /// </summary>
    public override void SetMaterialDirty() { }

    public override void SetVerticesDirty() { }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // Emits no vertices, so nothing is drawn.
        vh.Clear();
    }
}
