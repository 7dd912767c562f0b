using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

/// <summary>
/// One tank of the match as GameManager lists it: its components, where it spawns, and whether
/// it may drive and shoot. Respawn and Upgrade run on the server and reach clients by RPC.
/// </summary>
public class TankManager
{
    public GameObject m_Instance;
    public TankSetup m_Setup;
    public TankHealth m_Health;
    public TankAI m_AI;
    public Vector3 m_SpawnPosition;
    public Quaternion m_SpawnRotation;

    bool resultSent;

    public void Reset()
    {
        m_Instance.transform.position = m_SpawnPosition;
        m_Instance.transform.rotation = m_SpawnRotation;
        m_Instance.GetComponent<TankShooting>().SetDefaults();
        m_AI.Stop();
        m_Health.SetDefaults();
        resultSent = false;
    }

    /// <summary>
    /// Sets the server's own state at once (a bot is counted alive from this call), then tells the
    /// clients, which repeat it in RpcOnRespawn.
    /// </summary>
    public void Respawn(int unitId, int[] equips, Vector3 position, Quaternion rotation, bool showEffect, string playerName, float hp)
    {
        m_SpawnPosition = position;
        m_SpawnRotation = rotation;
        Reset();
        m_Setup.Networkm_PlayerName = playerName;
        m_Setup.ResetUnit(unitId, equips);
        m_Health.Networkstate = TankHealth.STATE.alive;
        m_Health.Networkm_CurrentHealth = hp;
        m_Health.SetSpawnTime();
        m_Health.CallRpcOnRespawn(unitId, equips, position, rotation, showEffect, playerName, hp);
    }

    /// <summary>
    /// Only to a next unit of the current one, once the tank has the experience of its tier.
    /// </summary>
    public void Upgrade(int unitId, int[] equips)
    {
        Description next = Global.desc.get(unitId);
        if (next == null || next.parent_id != m_Setup.desc.id || !m_Health.IsAlive
            || m_Instance.GetComponent<TankExp>().Exp < TankExp.GetTierExp(m_Setup.desc.tier))
        {
            return;
        }
        m_Health.UpgradeTo(unitId, equips);
        m_Setup.ResetUnit(unitId, equips);
    }

    public void EnableControl()
    {
        m_AI.enabled = true;
    }

    /// <summary>
    /// On the server, a player's tank that lost its health also gets its result, once per life.
    /// </summary>
    public void DisableControl()
    {
        m_AI.enabled = false;

        NetworkConnection conn = m_Instance.GetComponent<NetworkIdentity>().connectionToClient;
        if (NetworkServer.active && conn != null && !m_Health.IsAlive && !resultSent)
        {
            resultSent = true;
            string result = JsonConvert.SerializeObject(new
            {
                nickname = m_Setup.m_PlayerName,
                unitname = m_Setup.desc.name,
                score = m_Health.m_nScore,
            });
            m_Health.CallTargetOnDestroy(conn, result);
        }
    }
}
