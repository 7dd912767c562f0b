/*
 * Keeps server-side AI tank populations at their configured counts. A coroutine started on the
 * server runs every frame. It passes each tier set in AISpawnIds and each fixed-unit set in
 * NPCSpawnIds to ManageTanks, which drops dead AI tanks from the set's list and spawns
 * replacements through SpawnAI until the list reaches its target count. RemoveTank destroys
 * dropped tanks and removes them from GameManager six seconds later. The first pass spawns without
 * an effect; later passes show it.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using System.Linq;

public class AISpawner : NetworkBehaviour
{
    /// <summary>
    /// A tier-based set: each spawn picks a random unit of this tier.
    /// </summary>
    [System.Serializable]
    public struct AI_SPAWN_SET
    {
        public int tier;
        public int count;
        public int countMulti;
        [HideInInspector]
        public List<TankManager> tanks;
    }

    /// <summary>
    /// A fixed-unit set: every spawn uses unit id.
    /// </summary>
    [System.Serializable]
    public struct NPC_SPAWN_SET
    {
        public int id;
        public int count;
        [HideInInspector]
        public List<TankManager> tanks;
    }

    public GameObject prefabAI;
    // 確保したい通常AIの配列
    public List<NPC_SPAWN_SET> NPCSpawnIds;

    // 確保したいAIの配列
    public List<AI_SPAWN_SET> AISpawnIds;

    

    bool firstSpawn = true;
    readonly string[] dummyNames = { "hiatalleveret", "humblevapour", "strider_91", "gravetonic", "smallmove", "SniperLyfe", "Nightmare", "NAPK1NS", "MaNgOlOvE", "IronMAN77", "BloodyAssault", "SniperPrincess", "SaltyMeatBalls", "GlitterGunner", "biffcondemned", "beakstaff", "rolexinBoard", "shrewdsinge", "designerboy", "seekNDstroy", "PervertPeewee", "Bulletz4Breakfast", "DOORcause", "filecrass", "Granny4theWIN" };

    [ServerCallback]
    void Start()
    {
        lastSpawnTime = 0;
        StartCoroutine(Playing());
    }

    /// <summary>
    /// Tries up to 20 random picks from dummyNames and returns the first one not already used by a
    /// tank in GameManager.m_Tanks; after 20 collisions it falls back to a guest name from
    /// UserData.
    /// </summary>
    string RandomName()
    {
        for (int i = 0; i < 20; i++)
        {
            string newName = dummyNames[UnityEngine.Random.Range(0, dummyNames.Length)];
            var s = GameManager.m_Tanks.Where(t => t.m_Setup.m_PlayerName == newName);
            if (s.Count() == 0)
            {
                return newName;
            }
        }

        return UserData.RandomName;
    }
    
    /// <summary>
    /// Spawns the prefab on the network at a random point within range of randomPosCenter,
    /// configures the unit, and appends its TankManager to list; NPC units join team 1 with an
    /// empty name, and others get a random name.
    /// </summary>
    public void SpawnAI(ref List<TankManager> list, int unitId, bool showEffect, Vector3 randomPosCenter, float range)
    {
        var spawnPosition = GameManager.RandomPoint(randomPosCenter, range);
        var spawnRotation = GameManager.RandomRotation();

        var instance = Instantiate(prefabAI, spawnPosition, spawnRotation);

        NetworkServer.Spawn(instance);

        TankSetup setup = instance.GetComponent<TankSetup>();
        setup.SetupTank(unitId);
        if (setup.desc.isNPC)
        {
            setup.teamId = 1;
        }

        setup.Networkm_PlayerNumber = T1NetworkManager.newPlayerId;

        string name = setup.desc.isNPC ? string.Empty : RandomName();

        // テスト用(通常敵AIを敵Aiのように動作させる)
        instance.GetComponent<TankAI>().AI_Move = true;
        instance.GetComponent<TankExp>().SetTierExp(setup.desc.tier);
        var t = Enumerable.Empty<int>().ToArray();
        instance.GetComponent<TankHealth>().m_Manager.Respawn(unitId, t, spawnPosition, spawnRotation, showEffect, name, setup.desc.HP);

        list.Add(instance.GetComponent<TankHealth>().m_Manager);
    }

    /// <summary>
    /// Static, so every AISpawner shares the five-second throttle in ManageTanks; Start resets it
    /// to 0.
    /// </summary>
    static float lastSpawnTime = 0;
    
    IEnumerator Playing()
    {
        yield return new WaitForSeconds(0.1f);

        while (true)
        {
            yield return null;

            {
                for (int i = 0; i < AISpawnIds.Count; i++)
                {
                    var set = AISpawnIds[i];
                    // リストの数が確保したいAIの数より少ない場合
                    ManageTanks(set.count, set.tier, 0, ref set.tanks);
                }
            }

            {
                for (int i = 0; i < NPCSpawnIds.Count; i++)
                {
                    var set = NPCSpawnIds[i];
                    ManageTanks(set.count, 0, set.id, ref set.tanks);
                }
            }

            // From here on, replacement spawns pass showEffect as true.
            firstSpawn = false;
        }
    }

    void ManageTanks(int targetCount, int tier, int unitId, ref List<TankManager> tanks)
    {
        // 途中撃墜された敵AIは除外
        for (int i = 0; i < tanks.Count; )
        {
            var m = tanks[i];
            // The index advances only when nothing was removed, so the element shifted into slot i
            // is also checked.
            if (!m.m_Health.IsAlive && m.m_AI.AI_Move)
            {
                tanks.RemoveAt(i);
                StartCoroutine(RemoveTank(m));
            }
            else
            {
                i++;
            }
        }

        bool showEffect = !firstSpawn;
        
        // Spawns only the deficit: a target of 5 with 3 live tanks spawns 2, and a list already at
        // or above its target spawns none.
        var spawnCount = System.Math.Max(0, targetCount - tanks.Count);
        for (int i = 0; i < spawnCount; i++)
        {
            var pos = transform.position;
            float range = 100f;
            int u = unitId;
            if (tier > 0)
            {
                var units = PopupSelect.GetUnitsByTier(tier);
                u = units[UnityEngine.Random.Range(0, units.Length)].id;
                // On a host, tier spawns are limited and placed around the host's own tank; a
                // skipped spawn is retried next frame because the deficit remains.
                if (isServer && isClient)
                {
                    int myTier = GameManager.s_Instance.GetMyTier();
                    // With myTier 2, tier 3 still spawns but tier 4 is skipped.
                    if (myTier + 1 < tier)
                    {
                        // 出てこないでね
                        continue;
                    }

                    if (lastSpawnTime + 5f > Time.time)
                    {
                        // 直近に出現したユニットが5秒以内
                        continue;
                    }

                    lastSpawnTime = Time.time;
                    pos = GameManager.GetMyObject().transform.position;
                    // The spawn radius grows with the host's tier: 60 + 8 * 2 = 76 for tier 2.
                    range = 60f + 8f * myTier;
                }
            }

            SpawnAI(ref tanks, u, showEffect, pos, range);
        }
    }

    /// <summary>
    /// Takes the tank out of the list immediately but destroys it 6 seconds later. This keeps the
    /// wreck and its leaderboard entry in sync.
    /// </summary>
    IEnumerator RemoveTank(TankManager tank)
    {
        yield return new WaitForSeconds(6f);
            
        // モデルが消えた状態でランキング表示に載ると気持ち悪いのでリスト削除は遅延
        NetworkServer.Destroy(tank.m_Instance);
        GameManager.RemoveTank(tank.m_Instance);
    }
}
