// Stand-in for UnityEngine.Camera: a top-down view; ground (x,0,z) <-> screen point at `scale` px per unit.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float scale = 10f;

        public static Camera main
        {
            get {
                Camera first = null;
                foreach (Camera c in Object.FindObjectsOfType<Camera>()) {
                    if (!c || !c.enabled || !c.gameObject.activeInHierarchy) continue;
                    // Matches the name 'Main Camera', else any active camera; Unity needs the
                    // MainCamera tag and otherwise gives null.
                    if (c.gameObject.name == "Main Camera") return c;
                    if (first == null) first = c;
                }
                return first;
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) * scale + Screen.width / 2f, (p.z - c.z) * scale + Screen.height / 2f, c.y - p.y);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            Vector3 c = transform.position;
            return new Vector3((s.x - Screen.width / 2f) / scale + c.x, 0, (s.y - Screen.height / 2f) / scale + c.z);
        }
    }
}
