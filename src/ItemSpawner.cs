/*
 * Server-side respawner for one pooled item near this object, checked once per second.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ItemSpawner : NetworkBehaviour
{
    GameObject itemInstance;
    public int itemId;
    public int interval = 120;
    const float CHECK_INTERVAL = 1f;
    
    /// <summary>
    /// Starting at float.MaxValue makes the first check spawn at once; after that, coolTime counts
    /// only checks where the item is missing or inactive, so with interval 120 the item returns
    /// about 121 seconds after pickup.
    /// </summary>
    float coolTime = float.MaxValue;

    [ServerCallback]
    void Start()
    {
        InvokeRepeating("RespawnItem", CHECK_INTERVAL, CHECK_INTERVAL);
    }

    void RespawnItem()
    {
        if (coolTime > interval)
        {
            SpawnItem();
            coolTime = 0;
        }

        if (itemInstance == null || itemInstance.activeSelf == false)
        {
            coolTime ++;
        }
    }

    void SpawnItem()
    {
        var pool = SpawnManager.instance.GetPool("Item");

        // Position and setup happen only at creation; later respawns reuse the same instance at
        // its old position.
        if (itemInstance == null)
        {
            itemInstance = pool.Instantiate();

            itemInstance.transform.position = GameManager.RandomPoint(transform.position, 40);
            itemInstance.GetComponent<Item>().Setup(itemId);
            itemInstance.name = this.gameObject.name + "_instance";
        }

        itemInstance.SetActive(true);

        NetworkServer.Spawn(itemInstance, pool.assetId);
    }
}
