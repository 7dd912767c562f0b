using UnityEngine;

/// <summary>
/// Keeps the camera at its starting offset from the local tank. TankHealth turns it off when the
/// player's tank is destroyed.
/// </summary>
public class CameraControl : MonoBehaviour
{
    public static CameraControl sInstance;

    Vector3 m_Offset;

    void Awake()
    {
        sInstance = this;
        m_Offset = transform.position;
    }

    void LateUpdate()
    {
        GameObject me = GameManager.GetMyObject();
        if (me)
        {
            Vector3 pos = me.transform.position;
            pos.y = 0;
            transform.position = pos + m_Offset;
        }
    }
}
