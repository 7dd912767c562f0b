using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

/// <summary>
/// Scene object holding one pool a prefab name (bullets, muzzle and hit effects, items, damage
/// popups). A prefab is loaded from Resources "Prefabs/" + name the first time it is asked for.
/// </summary>
public class SpawnManager : MonoBehaviour
{
    public static SpawnManager instance;

    Dictionary<string, Pool> m_Pools;

    public class Pool
    {
        public GameObject m_Prefab;
        public NetworkHash128 assetId;
        List<GameObject> m_Objects = new List<GameObject>();

        /// <summary>
        /// Reuses an inactive instance or makes a new one, and activates it at pos.
        /// </summary>
        public GameObject GetFromPool(Vector3 pos)
        {
            m_Objects.RemoveAll(o => o == null);
            GameObject go = m_Objects.Find(o => !o.activeSelf);
            if (go == null)
            {
                go = Instantiate();
                m_Objects.Add(go);
            }
            go.transform.position = pos;
            go.SetActive(true);
            return go;
        }

        /// <summary>
        /// A new instance that the pool does not hand out again (ItemSpawner keeps its own).
        /// </summary>
        public GameObject Instantiate()
        {
            GameObject go = Object.Instantiate(m_Prefab, m_Prefab.transform.position, m_Prefab.transform.rotation);
            go.name = m_Prefab.name;
            return go;
        }
    }

    void Awake()
    {
        instance = this;
        m_Pools = new Dictionary<string, Pool>();
    }

    /// <summary>
    /// Null for an empty name or a prefab that does not exist.
    /// </summary>
    public Pool GetPool(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        Pool pool;
        if (!m_Pools.TryGetValue(name, out pool))
        {
            GameObject prefab = Resources.Load("Prefabs/" + name) as GameObject;
            if (prefab == null)
            {
                Debug.LogWarning("no prefab Prefabs/" + name);
            }
            else
            {
                pool = new Pool { m_Prefab = prefab };
                NetworkIdentity identity = prefab.GetComponent<NetworkIdentity>();
                if (identity)
                {
                    pool.assetId = identity.assetId;
                }
            }
            m_Pools[name] = pool;
        }
        return pool;
    }

    public void UnSpawnObject(GameObject go)
    {
        go.SetActive(false);
    }
}
