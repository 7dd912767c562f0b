/*
 * Tracks every tank of a match in a static list that AddTank fills once per object and that
 * RemoveTank and Clear prune; GetMyObject, NearestTank and the leaderboard all read that list.
 * Effects come from SpawnManager pools, either shown locally through ShowEffect or sent by the
 * server through CallRpcEffect, which each client culls for itself. On the server a one-second
 * timer calls CallRpcUpdateLeaderBoardUI, and each client then ranks its own list. Continue and
 * reconnect states are kept in a static dictionary under one-use tickets: GetReconnectedKey writes
 * one and GetReconnectInfo reads and removes it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Scene object of a match: keeps the list of tanks, shows pooled effects, the kill message and
/// the leaderboard, and keeps the saved states that continue and reconnect tickets restore.
/// </summary>
public class GameManager : NetworkBehaviour
{
    /// <summary>
    /// Set in Awake, so it points at the last GameManager to wake.
    /// </summary>
    public static GameManager s_Instance;
    /// <summary>
    /// Static, so it outlives the scene; Clear empties it.
    /// </summary>
    public static List<TankManager> m_Tanks = new List<TankManager>();

    /// <summary>
    /// Distance on the ground plane, in world units, within which IsInCullingDistance lets effects
    /// show.
    /// </summary>
    const float CULLING_DISTANCE = 60f;
    /// <summary>
    /// Seconds a kill message stays up before Update hides it.
    /// </summary>
    const float KILL_MESSAGE_TIME = 3f;

    public PopupResult popupResult;
    public PopupContinue popupContinue;
    public Text killMessage;
    // One Text a row, best score first.
    public Text[] leaderBoardRows;
    /// <summary>
    /// The Time.time at which Update hides the kill message.
    /// </summary>
    float m_KillMessageEnd;

    /// <summary>
    /// What a ticket restores: the description id, the equips, the position with yaw only, and the
    /// health, score and experience.
    /// </summary>
    public class ReconnectInfo
    {
        public int id;
        public int[] equips;
        public float posx, posy, posz, roty;
        public float health;
        public int score;
        public int exp;
    }

    // Static, so a ticket outlives App.StopGame and the scene that made it.
    static Dictionary<string, ReconnectInfo> s_Reconnects = new Dictionary<string, ReconnectInfo>();
    /// <summary>
    /// Incremented before each new ticket, so the trailing hex digits of a key differ from one
    /// ticket to the next.
    /// </summary>
    static int s_TicketSeq;

    private static int kRpcRpcEffect;
    private static int kRpcRpcUpdateLeaderBoardUI;

    void Awake()
    {
        s_Instance = this;
    }

    /// <summary>
    /// ServerCallback skips Start on clients, so only the server runs the timer, which first
    /// refreshes after one second and then every second.
    /// </summary>
    [ServerCallback]
    void Start()
    {
        InvokeRepeating("RefreshLeaderBoard", 1f, 1f);
    }

    void RefreshLeaderBoard()
    {
        if (NetworkServer.active)
        {
            CallRpcUpdateLeaderBoardUI();
        }
    }

    /// <summary>
    /// Once per tank: a second call for the same object returns the manager it already has.
    /// </summary>
    public static TankManager AddTank(GameObject go, int playerNumber, string name)
    {
        // Matches on the object, so a repeated add keeps the spawn position and rotation that were
        // recorded the first time.
        TankManager manager = m_Tanks.FirstOrDefault(t => t.m_Instance == go);
        if (manager != null)
        {
            return manager;
        }
        manager = new TankManager();
        manager.m_Instance = go;
        manager.m_Setup = go.GetComponent<TankSetup>();
        manager.m_Health = go.GetComponent<TankHealth>();
        manager.m_AI = go.GetComponent<TankAI>();
        manager.m_SpawnPosition = go.transform.position;
        manager.m_SpawnRotation = go.transform.rotation;
        // Links TankHealth back to its manager.
        manager.m_Health.m_Manager = manager;
        m_Tanks.Add(manager);
        return manager;
    }

    public static void RemoveTank(GameObject go)
    {
        // Also drops entries whose object has been destroyed, since a destroyed Unity object
        // compares as false.
        m_Tanks.RemoveAll(t => t.m_Instance == go || !t.m_Instance);
    }

    public static void Clear()
    {
        m_Tanks.Clear();
        // Also drops the touch control, which is set only during a match.
        Global.touch = null;
    }

    public static GameObject GetMyObject()
    {
        // Returns the first entry with a live object that is the local player; the result is null
        // before the player's tank is added.
        foreach (TankManager t in m_Tanks)
        {
            if (t.m_Instance && t.m_Setup.isLocalPlayer)
            {
                return t.m_Instance;
            }
        }
        return null;
    }

    /// <summary>
    /// The live tank that accepts is true for, nearest to pos on the ground within range; null
    /// when there is none.
    /// </summary>
    public static GameObject NearestTank(Vector3 pos, float range, System.Predicate<TankManager> accepts)
    {
        GameObject best = null;
        foreach (TankManager t in m_Tanks)
        {
            if (!t.m_Instance || !t.m_Health.IsAlive || !accepts(t))
            {
                continue;
            }
            Vector3 diff = t.m_Instance.transform.position - pos;
            diff.y = 0;
            // The distance ignores height. range then shrinks to the best distance, so a later
            // tank must be as near or nearer: with range 10 and tanks at 8 then 5, the result is
            // the one at 5, and a tie goes to the later tank.
            if (diff.magnitude <= range)
            {
                range = diff.magnitude;
                best = t.m_Instance;
            }
        }
        return best;
    }

    public static Vector3 RandomPoint(Vector3 center, float range)
    {
        // Uniform over a square of side 2 × range around center, at center's height.
        return center + new Vector3(Random.Range(-range, range), 0, Random.Range(-range, range));
    }

    public static Quaternion RandomRotation()
    {
        // Turns about the vertical axis only.
        return Quaternion.Euler(0, Random.Range(0f, 360f), 0);
    }

    /// <summary>
    /// Near the local tank, or near the camera while there is none; never on a dedicated server.
    /// </summary>
    public static bool IsInCullingDistance(Vector3 pos)
    {
        // A server without a client shows nothing, so no point counts as in range.
        if (!NetworkClient.active)
        {
            return false;
        }
        GameObject me = GetMyObject();
        // Falls back to the camera when there is no local tank, and returns false when neither
        // exists.
        Transform center = me ? me.transform : (Camera.main ? Camera.main.transform : null);
        if (center == null)
        {
            return false;
        }
        Vector3 diff = pos - center.position;
        diff.y = 0;
        return diff.magnitude < CULLING_DISTANCE;
    }

    public static GameObject ShowEffect(Vector3 pos, string name, bool cull)
    {
        // Returns null when nothing can show: no client, a culled position, no SpawnManager, or no
        // pool under that name.
        if (!NetworkClient.active || (cull && !IsInCullingDistance(pos)) || SpawnManager.instance == null)
        {
            return null;
        }
        SpawnManager.Pool pool = SpawnManager.instance.GetPool(name);
        return pool == null ? null : pool.GetFromPool(pos);
    }

    public static int GetBaseId(int id)
    {
        // Walks parent_id up until a description has none or no description is found. If 30's
        // parent is 20 and 20 has no parent, 30 gives 20; an unknown id comes back unchanged.
        Description desc = Global.desc.get(id);
        while (desc != null && desc.parent_id > 0)
        {
            id = desc.parent_id;
            desc = Global.desc.get(id);
        }
        return id;
    }

    public void ShowContinue()
    {
        if (popupContinue)
        {
            popupContinue.Show(true);
        }
    }

    public void KillMessage(GameObject owner, GameObject target)
    {
        // Logged even when killMessage is unset.
        string text = string.Format("{0} destroyed {1}", TankName(owner), TankName(target));
        Debug.Log("[kill] " + text);
        if (killMessage)
        {
            killMessage.text = text;
            killMessage.gameObject.SetActive(true);
            m_KillMessageEnd = Time.time + KILL_MESSAGE_TIME;
        }
    }

    void Update()
    {
        if (killMessage && killMessage.gameObject.activeSelf && Time.time >= m_KillMessageEnd)
        {
            killMessage.gameObject.SetActive(false);
        }
    }

    static string TankName(GameObject go)
    {
        if (!go)
        {
            return "?";
        }
        TankSetup setup = go.GetComponent<TankSetup>();
        // Shows the player's name, or the description's name when the player's name is empty.
        return string.IsNullOrEmpty(setup.m_PlayerName) ? setup.desc.name : setup.m_PlayerName;
    }

    /// <summary>
    /// -1 without a local tank, so no tier of bots is brought near a player who is not there.
    /// </summary>
    public int GetMyTier()
    {
        GameObject me = GetMyObject();
        return me ? me.GetComponent<TankSetup>().desc.tier : -1;
    }

    /// <summary>
    /// A ticket is used once.
    /// </summary>
    public ReconnectInfo GetReconnectInfo(string ticket)
    {
        ReconnectInfo info;
        // Returns null for an empty or unknown ticket, including one already used.
        if (string.IsNullOrEmpty(ticket) || !s_Reconnects.TryGetValue(ticket, out info))
        {
            return null;
        }
        s_Reconnects.Remove(ticket);
        return info;
    }

    /// <summary>
    /// Saves the tank's state under a new ticket. A continue comes back at full health; start4
    /// comes back as a tier 4 unit of the same tree with tier 4's experience and no score.
    /// </summary>
    public string GetReconnectedKey(TankManager manager, bool isContinue, bool start4)
    {
        TankSetup setup = manager.m_Setup;
        Transform t = manager.m_Instance.transform;
        var info = new ReconnectInfo
        {
            id = setup.desc.id,
            equips = setup.equips,
            posx = t.position.x,
            posy = t.position.y,
            posz = t.position.z,
            roty = t.rotation.eulerAngles.y,
            health = manager.m_Health.m_CurrentHealth,
            score = manager.m_Health.m_nScore,
            exp = manager.m_Instance.GetComponent<TankExp>().Exp,
        };
        if (start4)
        {
            // Collects the tier 4 units whose parent chain ends at the same base as the current
            // tank. One is picked at random; when there are none, the id stays as it is.
            int baseId = GetBaseId(info.id);
            Description[] units = Global.desc.stat.Where(d => d.tier == 4 && GetBaseId(d.id) == baseId).ToArray();
            if (units.Length > 0)
            {
                info.id = units[Random.Range(0, units.Length)].id;
            }
            info.exp = TankExp.GetTierExp(3);
            info.score = 0;
        }
        if (isContinue || start4)
        {
            // Recomputes health for info.id, which may be the new tier 4 unit, using the current
            // setup's armor equip level; otherwise the saved health stays.
            info.health = Global.desc.get(info.id).RealHP(setup.GetEquipLevel(EQUIP_TYPE.ARMOR));
        }
        // Six hex digits of a random number below 0xffffff, followed by at least four of the
        // sequence: a random 0xab12 with sequence 1 gives 00ab120001.
        string key = string.Format("{0:x6}{1:x4}", Random.Range(0, 0xffffff), ++s_TicketSeq);
        s_Reconnects[key] = info;
        return key;
    }

    [ClientRpc]
    void RpcEffect(string name, Vector3 pos)
    {
        // Each client culls on its own, so only clients near pos spawn the effect.
        ShowEffect(pos, name, true);
    }

    /// <summary>
    /// Tanks by score, best first, NPCs left out; the local tank's row is in
    /// LeaderBoardSetting's colour and takes the last row when it is not in the top rows.
    /// </summary>
    [ClientRpc]
    void RpcUpdateLeaderBoardUI()
    {
        if (leaderBoardRows == null || leaderBoardRows.Length == 0)
        {
            return;
        }
        // Leaves out NPCs and tanks without a description or object. OrderByDescending is stable,
        // so equal scores keep their list order.
        List<TankManager> ranked = m_Tanks
            .Where(t => t.m_Instance && t.m_Setup.desc != null && !t.m_Setup.desc.isNPC)
            .OrderByDescending(t => t.m_Health.m_nScore)
            .ToList();
        GameObject me = GetMyObject();
        // Set to -1 when the local tank is not among the ranked tanks.
        int mine = ranked.FindIndex(t => t.m_Instance == me);
        for (int i = 0; i < leaderBoardRows.Length; i++)
        {
            // The last row shows the local tank when it ranks below the rows: with 5 rows and mine
            // 7, row 4 shows rank 8. Otherwise row i shows rank i + 1.
            int index = (i == leaderBoardRows.Length - 1 && mine >= leaderBoardRows.Length) ? mine : i;
            Text row = leaderBoardRows[i];
            // Rows beyond the number of ranked tanks are hidden.
            row.gameObject.SetActive(index < ranked.Count);
            if (index >= ranked.Count)
            {
                continue;
            }
            TankManager t = ranked[index];
            row.text = string.Format("{0}. {1} {2}", index + 1, TankName(t.m_Instance), t.m_Health.m_nScore);
            // The local tank's colour needs LeaderBoardSetting's instance; without it every row is
            // white.
            row.color = (index == mine && LeaderBoardSetting.s_Instance) ? LeaderBoardSetting.s_Instance.LeaderBoardMine : Color.white;
        }
    }

	void UNetVersion () {}
	/// <summary>
	/// Reads the string and then the Vector3, in the order CallRpcEffect writes them; reordering
	/// either side breaks the call.
	/// </summary>
	protected static void InvokeRpcRpcEffect(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcEffect called on server.");
			return;
		}
		((GameManager)obj).RpcEffect(reader.ReadString(), reader.ReadVector3());
	}

	protected static void InvokeRpcRpcUpdateLeaderBoardUI(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcUpdateLeaderBoardUI called on server.");
			return;
		}
		((GameManager)obj).RpcUpdateLeaderBoardUI();
	}

	/// <summary>
	/// Server only: builds the message under kRpcRpcEffect and sends it to clients, whose
	/// registered delegate reads it back.
	/// </summary>
	public void CallRpcEffect(string name, Vector3 pos)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcEffect called on client.");
			return;
		}

		NetworkWriter networkWriter = TankHealth.StartMessage(2, kRpcRpcEffect, this);
		networkWriter.Write(name);
		networkWriter.Write(pos);
		SendRPCInternal(networkWriter, 0, "RpcEffect");
	}

	public void CallRpcUpdateLeaderBoardUI()
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcUpdateLeaderBoardUI called on client.");
			return;
		}

		NetworkWriter networkWriter = TankHealth.StartMessage(2, kRpcRpcUpdateLeaderBoardUI, this);
		SendRPCInternal(networkWriter, 0, "RpcUpdateLeaderBoardUI");
	}

	/// <summary>
	/// Registers the handlers under the same keys the Call methods write, so a received message
	/// finds its method.
	/// </summary>
	static GameManager () {
		kRpcRpcEffect = 1470281553;
		NetworkBehaviour.RegisterRpcDelegate(typeof(GameManager), kRpcRpcEffect, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcEffect));
		kRpcRpcUpdateLeaderBoardUI = -1218377942;
		NetworkBehaviour.RegisterRpcDelegate(typeof(GameManager), kRpcRpcUpdateLeaderBoardUI, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcUpdateLeaderBoardUI));
		NetworkCRC.RegisterBehaviour("GameManager", 0);
	}
	/// <summary>
	/// No state is synchronised: nothing is written here and OnDeserialize reads nothing.
	/// </summary>
	public override bool OnSerialize (NetworkWriter writer, bool forceAll) {
		return false;
	}
	public override void OnDeserialize (NetworkReader reader, bool initialState) {}
}
