// Stand-in for UnityStandardAssets.ImageEffects.ColorCorrectionCurves: a camera effect that only keeps its saturation.
namespace UnityStandardAssets.ImageEffects
{
    public class ColorCorrectionCurves : UnityEngine.MonoBehaviour
    {
        public float saturation = 1f;
    }
}
