// Stand-in for Vectrosity.VectorLine: keeps its (shared) point list; length and points along the polyline are computed for real.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous }
    public enum Joins { None }

    public class VectorLine
    {
        public List<Vector3> points3;
        public bool active = true;
        public Color32 color;
        public List<Color32> colors = new List<Color32>();

        /// <summary>
        /// Vectrosity uses name, width, line type and joins; this stub ignores them.
        /// </summary>
        public VectorLine(string name, List<Vector3> points, float width, LineType lineType, Joins joins) { points3 = points; }

        public static void Destroy(ref VectorLine line) { line = null; }
        public void SetColor(Color32 color) { this.color = color; }
        public void SetColors(List<Color32> lineColors) { colors = new List<Color32>(lineColors); }
        /// <summary>
        /// Vectrosity draws the line here; this stub only sets active.
        /// </summary>
        public void Draw3D() { active = true; }

        public float GetLength()
        {
            float length = 0;
            for (int i = 1; i < points3.Count; i++) length += Vector3.Distance(points3[i - 1], points3[i]);
            return length;
        }

        // The point `distance` along the line, clamped to its ends.
        public Vector3 GetPoint3D(float distance)
        {
            if (points3.Count == 0) return Vector3.zero;
            for (int i = 1; i < points3.Count; i++)
            {
                float segment = Vector3.Distance(points3[i - 1], points3[i]);
                if (distance <= segment && segment > 0) return Vector3.Lerp(points3[i - 1], points3[i], Mathf.Max(0, distance) / segment);
                distance -= segment;
            }
            return points3[points3.Count - 1];
        }
    }
}
