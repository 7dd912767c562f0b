using UnityEngine;

/// <summary>
/// Timed effects that items give a tank; read by TankHealth on the server.
/// </summary>
public class TankBuf : MonoBehaviour
{
    public enum Buf
    {
        armoured = 0,
        damage = 1,
    }

    float[] m_EndTime;

    void Awake()
    {
        m_EndTime = new float[2];
    }

    public bool isBufExists(Buf buf)
    {
        return m_EndTime != null && Time.time < m_EndTime[(int)buf];
    }

    /// <summary>
    /// A buf that is still on lasts until the later of its two ends.
    /// </summary>
    public void AddBuf(Buf buf, float seconds)
    {
        m_EndTime[(int)buf] = Mathf.Max(m_EndTime[(int)buf], Time.time + seconds);
    }
}
