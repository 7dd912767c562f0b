/*
 * Keeps a lifted 3D path as points spaced roughly 0.5 apart and draws it through Vectrosity.
 * Append grows linePoints, which is the list the VectorLine was built with. UpdateLine redraws and
 * recolours the line, and GetPoint and GetLastDirection read positions along its drawn length.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Vectrosity;

public class PathLine
{
    public VectorLine line;
    public static Color32 ColorDefault = new Color(1f, 0.5f, 0.5f, 0.8f);

    public List<Vector3> linePoints = new List<Vector3>();

    public PathLine()
    {
        // Width scales with screen density: at 160 dpi it is 20 * 160 * 0.01 = 32.
        float lineWidth = 20 * Screen.dpi * 0.01f;
        line = new VectorLine("PathLine", linePoints, lineWidth, LineType.Continuous, Joins.None);
        line.SetColor(ColorDefault);
        line.active = false;
    }

    public void HideLine()
    {
        line.active = false;
    }

    public void DestroyLine()
    {
        VectorLine.Destroy(ref line);
    }

    void Add(Vector3 pos)
    {
        linePoints.Add(pos);
    }

    public void UpdateLine()
    {
        line.Draw3D();
        // A continuous line over N points has N - 1 segments, so one colour is made per segment.
        var colors = Enumerable
            .Repeat(ColorDefault, linePoints.Count - 1)
            .ToList();
        line.SetColors(colors);
    }

    public void Append(Vector3 pos)
    {
        const float lifted = 0.3f;
        const float minThreshold = 0.2f;

        pos.y += lifted;

        float pathGap = 0.5f;

        if (linePoints.Count == 0)
        {
            Add(pos);
            return;
        }

        Vector3 lastPos = linePoints[linePoints.Count - 1];
        
        float distance = (lastPos - pos).magnitude;
        if (distance < minThreshold)
        {
            return;
        }

        if (distance < pathGap)
        {
            Add(pos);
        }
        else
        {
            // Long moves are split into evenly spaced points. A move of 1.3 gives count 2 and
            // points at 0.5 and 1.0 along it; the leftover 0.3 is not stored, so the next call
            // measures from the last inserted point.
            int count = (int)(distance / pathGap);
            for (int i = 0; i < count; i++)
            {
                Vector3 interPoint = Vector3.Lerp(lastPos, pos, pathGap / distance * (i + 1));
                Add(interPoint);
            }
        }
    }

    public Vector3 GetPoint(float distance)
    {
        // Past the drawn length, the point is extrapolated 3 units beyond the last point along the
        // last segment, which needs at least two points.
        if (distance > line.GetLength())
        {
            Vector3 last = linePoints[linePoints.Count - 1];
            Vector3 secondLast = linePoints[linePoints.Count - 2];
            Vector3 offset = last - secondLast;

            return last + offset.normalized * 3f;
        }
        else
        {
            return line.GetPoint3D(distance);
        }
    }

    public Vector3 GetLastDirection()
    {
        var a = line.GetPoint3D(line.GetLength());
        var b = line.GetPoint3D(Mathf.Max(0, line.GetLength() - 1f));

        return (a - b).normalized;
    }
}
