/*
 * Decides which unit a tank shows and supplies the data its spawn request carries. On the server,
 * TankManager.Respawn calls ResetUnit, and SetupTank stores the unit id in a synced field, so a
 * client that joins later rebuilds the same model in OnStartClient. The client's spawn request
 * sends the chosen unit, its mounted equipment, the user name and at most one ticket. The
 * messaging code at the end must read fields in the same order it writes them.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;

/// <summary>
/// The tank's unit (description, mounted equipment, model) and its player. The client asks to
/// spawn once the server's setup call passes the protocol check.
/// </summary>
public class TankSetup : NetworkBehaviour
{
    const string UNIT_PREFAB_PATH = "Prefabs/Units/";

    // Kept across matches; the next spawn request sends one and clears both.
    public static string continueTicket = string.Empty;
    /// <summary>
    /// Set by TargetContinue to true when the receiving instance is not also the server.
    /// </summary>
    public static bool continueTicketIsOnline;
    /// <summary>
    /// Used by RequestSpawn only while continueTicket is empty.
    /// </summary>
    public static string reconnectTicket = string.Empty;

    /// <summary>
    /// Synced fields must be assigned through the Network properties below on the server, or the
    /// change is not marked and sent.
    /// </summary>
    [SyncVar]
    public int m_PlayerNumber;
    [SyncVar]
    public string m_PlayerName = string.Empty;
    // Lets a client that joins later build the unit it sees.
    [SyncVar]
    int m_UnitId;

    /// <summary>
    /// Not synced: each peer looks it up again from the unit id in SetupTank.
    /// </summary>
    [HideInInspector]
    public Description desc;
    // 0 fights every other tank; tanks that share another id spare each other (NPCs are 1).
    [HideInInspector]
    public int teamId;
    public Collider m_Collider;
    [HideInInspector]
    public PrefabSetup prefabSetup;
    [HideInInspector]
    public GameObject tankPrefab;

    /// <summary>
    /// Empty rather than null, so GetEquipLevel can loop before any spawn and returns 0.
    /// </summary>
    [HideInInspector]
    public int[] equips = new int[0];
    /// <summary>
    /// Only the tank that created Global.touch clears it, so destroying another tank keeps the
    /// local player's control.
    /// </summary>
    bool ownsTouch;

    /// <summary>
    /// Ids under which the static constructor registers the two handlers; each Call method writes
    /// the same id into its message.
    /// </summary>
    private static int kTargetRpcTargetSetup;
    private static int kTargetRpcTargetContinue;

    void Awake()
    {
        if (!m_Collider)
        {
            m_Collider = GetComponent<Collider>();
        }
        // Until the first spawn, so health and UI have a unit to read.
        desc = Global.desc.get(PopupSelect.INITIAL_ID);
    }

    public override void OnStartServer()
    {
        GameManager.AddTank(gameObject, m_PlayerNumber, m_PlayerName);
    }

    public override void OnStartClient()
    {
        // On a host, OnStartServer has already added the tank, so returning here avoids adding it
        // twice.
        if (isServer)
        {
            return;
        }
        // 0 means the server has not set a unit yet; only the unit id is synced, so the equipment
        // list here stays as it is.
        if (m_UnitId != 0)
        {
            SetupTank(m_UnitId);
        }
        GameManager.AddTank(gameObject, m_PlayerNumber, m_PlayerName);
    }

    public override void OnStartLocalPlayer()
    {
        Global.touch = new TouchControl();
        ownsTouch = true;
    }

    void OnDestroy()
    {
        if (ownsTouch)
        {
            Global.touch = null;
        }
    }

    // The best mounted item of the type, at least the promoter's stars (as UnitCard counts).
    public int GetEquipLevel(EQUIP_TYPE type)
    {
        // For example, with ARMOR at level 2 and a 3-star PROMOTER mounted, GetEquipLevel(ARMOR)
        // is 3; ids without a description are skipped.
        int level = 0;
        foreach (int eid in equips)
        {
            Equipment e = Global.desc.getEquipment(eid);
            if (e != null && (e.type == type || e.type == EQUIP_TYPE.PROMOTER))
            {
                level = Mathf.Max(level, e.type == type ? e.level : e.stars);
            }
        }
        return level;
    }

    public static int[] GetMountedEquips(int unitId)
    {
        return Global.userData.inventory.Where(e => e.mounted_in == unitId).Select(e => e.eid).ToArray();
    }

    public void SetupTank(int unitId)
    {
        desc = Global.desc.get(unitId);
        // Assigned through the property, so on the server the change is marked for sending.
        Networkm_UnitId = unitId;

        // The model is rebuilt only when the prefab name differs; SetupUnitView names the copy
        // after the prefab, which keeps this comparison true for the same unit.
        if (tankPrefab == null || tankPrefab.name != desc.prefab_name)
        {
            tankPrefab = SetupUnitView(desc.prefab_name, GetComponent<TankHealth>().m_TankRenderers.transform);
            prefabSetup = tankPrefab.GetComponent<PrefabSetup>();
        }
        // A wreck sinks its model, so a respawn puts it back.
        tankPrefab.transform.localPosition = Vector3.zero;

        if (SpawnManager.instance != null)
        {
            GetComponent<TankShooting>().Reset();
        }
    }

    public void ResetUnit(int unitId, int[] equips)
    {
        // A null list becomes empty, so later loops over equips need no check.
        this.equips = equips ?? new int[0];
        SetupTank(unitId);
    }

    public void SetMaterialColor(bool alive)
    {
        if (tankPrefab == null)
        {
            return;
        }
        // Renderer.material gives each renderer its own material copy, so only this tank is
        // tinted.
        Color color = alive ? Color.white : new Color(0.2f, 0.2f, 0.2f);
        foreach (Renderer r in tankPrefab.GetComponentsInChildren<Renderer>())
        {
            r.material.color = color;
        }
    }

    // Replaces the unit model under root (the tank's, or a card's 3D view).
    public static GameObject SetupUnitView(string prefabName, Transform root)
    {
        // Destroy takes effect at the end of the frame, so the old and new models both exist until
        // then.
        foreach (PrefabSetup old in root.GetComponentsInChildren<PrefabSetup>())
        {
            Destroy(old.gameObject);
        }
        GameObject prefab = Resources.Load(UNIT_PREFAB_PATH + prefabName) as GameObject;
        GameObject view = Instantiate(prefab, root, false);
        view.name = prefabName;
        return view;
    }

    void RequestSpawn()
    {
        // A lastUnitId of 0 means no unit was chosen, so the initial unit is requested.
        int unitId = Global.userData.lastUnitId == 0 ? PopupSelect.INITIAL_ID : Global.userData.lastUnitId;
        // The continue ticket wins; for example, an empty continue ticket and a reconnect ticket
        // "R" send "R". Clearing both sends a ticket at most once.
        string ticket = continueTicket.Length > 0 ? continueTicket : reconnectTicket;
        continueTicket = reconnectTicket = string.Empty;
        GetComponent<TankHealth>().CallCmdRequestSpawn(unitId, GetMountedEquips(unitId), Global.userData.lastUserName, ticket);
    }

    [TargetRpc]
    public void TargetSetup(NetworkConnection target, int header, int version)
    {
        // On any mismatch the game stops and no spawn is requested.
        if (header != T1NetworkManager.T1_HEADER || version != T1NetworkManager.T1_PROTOCOL_VER)
        {
            Debug.LogErrorFormat("protocol mismatch: header {0}, version {1}", header, version);
            App.StopGame();
            return;
        }
        RequestSpawn();
    }

    // Keeps the ticket for the next match; createUnit spends it at once on this tank.
    [TargetRpc]
    public void TargetContinue(NetworkConnection target, string key, bool createUnit)
    {
        // A null key is stored as empty so RequestSpawn's Length check holds.
        continueTicket = key ?? string.Empty;
        continueTicketIsOnline = !isServer;
        if (createUnit)
        {
            RequestSpawn();
        }
    }

	void UNetVersion () {}

	/// <summary>
	/// Each setter marks its own bit (1, 2, 4), which OnSerialize uses to pick the fields it sends.
	/// </summary>
	public int Networkm_PlayerNumber
	{
		get { return m_PlayerNumber; }
		set { SetSyncVar(value, ref m_PlayerNumber, 1u); }
	}

	public string Networkm_PlayerName
	{
		get { return m_PlayerName; }
		set { SetSyncVar(value, ref m_PlayerName, 2u); }
	}

	public int Networkm_UnitId
	{
		get { return m_UnitId; }
		set { SetSyncVar(value, ref m_UnitId, 4u); }
	}

	/// <summary>
	/// Reads the two values in the order CallTargetSetup writes them; the connection passed is this
	/// client's own.
	/// </summary>
	protected static void InvokeRpcTargetSetup(NetworkBehaviour obj, NetworkReader reader)
	{
		((TankSetup)obj).TargetSetup(ClientScene.readyConnection, (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
	}

	public void CallTargetSetup(NetworkConnection target, int header, int version)
	{
		// Only the server may send; elsewhere the call logs an error and sends nothing.
		if (!NetworkServer.active) { Debug.LogError("TargetRPC Function TargetSetup called on client."); return; }
		NetworkWriter networkWriter = TankHealth.StartMessage(2, kTargetRpcTargetSetup, this);
		networkWriter.WritePackedUInt32((uint)header);
		networkWriter.WritePackedUInt32((uint)version);
		SendTargetRPCInternal(target, networkWriter, 0, "TargetSetup");
	}

	protected static void InvokeRpcTargetContinue(NetworkBehaviour obj, NetworkReader reader)
	{
		((TankSetup)obj).TargetContinue(ClientScene.readyConnection, reader.ReadString(), reader.ReadBoolean());
	}

	public void CallTargetContinue(NetworkConnection target, string key, bool createUnit)
	{
		if (!NetworkServer.active) { Debug.LogError("TargetRPC Function TargetContinue called on client."); return; }
		NetworkWriter networkWriter = TankHealth.StartMessage(2, kTargetRpcTargetContinue, this);
		// String then bool, the order InvokeRpcTargetContinue reads them.
		networkWriter.Write(key);
		networkWriter.Write(createUnit);
		SendTargetRPCInternal(target, networkWriter, 0, "TargetContinue");
	}

	static TankSetup () {
		kTargetRpcTargetSetup = -226652087;
		NetworkBehaviour.RegisterRpcDelegate(typeof(TankSetup), kTargetRpcTargetSetup, new NetworkBehaviour.CmdDelegate(InvokeRpcTargetSetup));
		kTargetRpcTargetContinue = -1731106745;
		NetworkBehaviour.RegisterRpcDelegate(typeof(TankSetup), kTargetRpcTargetContinue, new NetworkBehaviour.CmdDelegate(InvokeRpcTargetContinue));
		NetworkCRC.RegisterBehaviour("TankSetup", 0);
	}

	public override bool OnSerialize (NetworkWriter writer, bool forceAll) {
		// A full write sends all three fields with no mask; otherwise the mask goes first. For
		// example, only a name change gives bits 2: the mask, then the name.
		uint bits = forceAll ? 7u : syncVarDirtyBits;
		if (!forceAll) writer.WritePackedUInt32(bits);
		if ((bits & 1u) != 0u) writer.WritePackedUInt32((uint)m_PlayerNumber);
		if ((bits & 2u) != 0u) writer.Write(m_PlayerName);
		if ((bits & 4u) != 0u) writer.WritePackedUInt32((uint)m_UnitId);
		return bits != 0u;
	}

	public override void OnDeserialize (NetworkReader reader, bool initialState) {
		// Fields are set directly, so no SetupTank runs here; a later unit change reaches the
		// model only through other calls.
		uint bits = initialState ? 7u : reader.ReadPackedUInt32();
		if ((bits & 1u) != 0u) m_PlayerNumber = (int)reader.ReadPackedUInt32();
		if ((bits & 2u) != 0u) m_PlayerName = reader.ReadString();
		if ((bits & 4u) != 0u) m_UnitId = (int)reader.ReadPackedUInt32();
	}
}
