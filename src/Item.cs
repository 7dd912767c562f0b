using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A pooled pickup. On the server, the first live tank that touches it gets what data/item.json
/// says: "health" heals amount, "buf" gives buf_effect for amount seconds, "exp" gives amount
/// experience. A dropped item goes back to the pool after life_time.
/// </summary>
public class Item : MonoBehaviour
{
    ItemDescription desc;
    float expireTime;

    public void Setup(int itemId)
    {
        desc = Global.desc.getItem(itemId);
        if (desc.scale > 0)
        {
            transform.localScale = Vector3.one * desc.scale;
        }
        expireTime = desc.drop ? Time.time + desc.life_time : 0;
    }

    void Update()
    {
        if (NetworkServer.active && expireTime > 0 && Time.time >= expireTime)
        {
            Remove();
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active || desc == null)
        {
            return;
        }
        TankHealth health = other.GetComponentInParent<TankHealth>();
        if (health == null || !health.IsAlive)
        {
            return;
        }
        switch (desc.type)
        {
            case "health":
                health.Gain(desc.amount);
                break;
            case "buf":
                TankBuf.Buf buf = (TankBuf.Buf)System.Enum.Parse(typeof(TankBuf.Buf), desc.buf_effect);
                health.GetComponent<TankBuf>().AddBuf(buf, desc.amount);
                break;
            case "exp":
                health.GetComponent<TankExp>().GainExp((int)desc.amount);
                break;
        }
        if (!string.IsNullOrEmpty(desc.effect))
        {
            GameManager.s_Instance.CallRpcEffect(desc.effect, transform.position);
        }
        Remove();
    }

    void Remove()
    {
        expireTime = 0;
        NetworkServer.UnSpawn(gameObject);
        SpawnManager.instance.UnSpawnObject(gameObject);
    }
}
