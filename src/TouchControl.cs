using UnityEngine;

/// <summary>
/// The local player's touch control behind Global.touch, updated by App. A drag (a touch or the
/// held mouse button that moves) draws a PathLine from the tank; on release the tank's TankAI
/// follows it. A tap (a press that does not move) near another live tank makes it the target.
/// </summary>
public class TouchControl
{
    const float TAP_PIXELS = 10f;
    const float PICK_RANGE = 5f;

    PathLine m_Drawing;
    PathLine m_Path;
    bool m_Down;
    bool m_Moved;
    bool m_Dirty;
    Vector3 m_DownPos;

    public void Update()
    {
        GameObject me = GameManager.GetMyObject();
        bool touch = Input.touchCount > 0;
        bool down = touch || Input.GetMouseButton(0);
        Vector3 screen = touch ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;
        if (me == null || Camera.main == null)
        {
            m_Down = false;
            return;
        }

        if (down && !m_Down)
        {
            m_Down = true;
            m_Moved = false;
            m_DownPos = screen;
        }
        else if (down)
        {
            if (!m_Moved && (screen - m_DownPos).magnitude > TAP_PIXELS)
            {
                m_Moved = true;
                m_Drawing = new PathLine();
                m_Drawing.Append(me.transform.position);
                m_Drawing.Append(Ground(m_DownPos));
            }
            if (m_Moved)
            {
                m_Drawing.Append(Ground(screen));
                m_Dirty = true;
            }
        }
        else if (m_Down)
        {
            m_Down = false;
            if (m_Moved)
            {
                EndPath(me);
            }
            else
            {
                Pick(me, Ground(screen));
            }
        }
    }

    public void FixedUpdate()
    {
        if (m_Dirty && m_Drawing != null)
        {
            m_Drawing.UpdateLine();
            m_Dirty = false;
        }
    }

    void EndPath(GameObject me)
    {
        PathLine old = m_Path;
        if (m_Drawing.linePoints.Count < 2)
        {
            m_Drawing.DestroyLine();
            m_Drawing = null;
            return;
        }
        m_Drawing.UpdateLine();
        m_Path = m_Drawing;
        m_Drawing = null;
        m_Dirty = false;
        me.GetComponent<TankAI>().SetPath(m_Path);
        if (old != null)
        {
            old.DestroyLine();
        }
    }

    void Pick(GameObject me, Vector3 ground)
    {
        GameObject best = GameManager.NearestTank(ground, PICK_RANGE, t => t.m_Instance != me);
        if (best)
        {
            me.GetComponent<TankAI>().SetTarget(best);
        }
    }

    static Vector3 Ground(Vector3 screen)
    {
        Vector3 p = Camera.main.ScreenToWorldPoint(screen);
        p.y = 0;
        return p;
    }
}
