// Stand-in for UnityEngine.UI Graphic, MaskableGraphic, Text, Image, RawImage, VertexHelper: state only, nothing drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        public void Clear() { }
    }

    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;

        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public int fontSize = 14;

        // Width estimate: half the font size per character.
        public float preferredWidth => (text ?? "").Length * fontSize * 0.5f;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    public class RawImage : MaskableGraphic
    {
    }
}
