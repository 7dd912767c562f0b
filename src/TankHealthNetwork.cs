/*
 * Carries TankHealth's networked state and remote calls over UNet. Each Network property setter
 * marks one dirty bit through SetSyncVar: 1 health, 2 zero-health flag, 4 score, 8 state. For
 * health and state, the setter first runs the change hook on a host with an active local client.
 * CallCmd methods send message type 5 to the server, and CallRpc and CallTarget methods send type
 * 2 from it. On the receiving side, the static Invoke method must read arguments in exactly the
 * order the matching Call wrote them.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// TankHealth's UNet members: SyncVar setters, command, RPC and target RPC senders and receivers,
/// and the serialization of its SyncVars.
/// </summary>
public partial class TankHealth
{
	/// <summary>
	/// The wire keys for each command and RPC. The static constructor assigns them; StartMessage
	/// writes them, and the registered delegates are looked up by them.
	/// </summary>
	private static int kCmdCmdRequestSpawn;
	private static int kCmdCmdRequestUpgrade;
	private static int kCmdCmdRequestContinue;
	private static int kRpcRpcOnZeroHealth;
	private static int kRpcRpcHitEffect;
	private static int kRpcRpcOnUpgrade;
	private static int kRpcRpcOnRespawn;
	private static int kTargetRpcTargetOnAchievement;
	private static int kTargetRpcTargetOnDestroy;

	void UNetVersion () {}

	public float Networkm_CurrentHealth
	{
		get { return m_CurrentHealth; }
		set
		{
			// syncVarHookGuard stops re-entry if the hook itself sets this property again. The
			// hook sees the new value before SetSyncVar stores it.
			if (NetworkServer.localClientActive && !syncVarHookGuard)
			{
				syncVarHookGuard = true;
				OnCurrentHealthChanged(value);
				syncVarHookGuard = false;
			}
			SetSyncVar(value, ref m_CurrentHealth, 1u);
		}
	}

	public bool Networkm_ZeroHealthHappened
	{
		get { return m_ZeroHealthHappened; }
		// There is no hook here; on clients the new value is simply assigned in OnDeserialize.
		set { SetSyncVar(value, ref m_ZeroHealthHappened, 2u); }
	}

	public int Networkm_nScore
	{
		get { return m_nScore; }
		set { SetSyncVar(value, ref m_nScore, 4u); }
	}

	public STATE Networkstate
	{
		get { return state; }
		set
		{
			if (NetworkServer.localClientActive && !syncVarHookGuard)
			{
				syncVarHookGuard = true;
				OnCurrentStateChanged(value);
				syncVarHookGuard = false;
			}
			SetSyncVar(value, ref state, 8u);
		}
	}

	/// <summary>
	/// The count goes out as a ushort, then each value is packed. A null array goes out as an empty
	/// one, so ReadInts never returns null. Negative values come back intact through the uint cast.
	/// </summary>
	static void WriteInts(NetworkWriter writer, int[] value)
	{
		writer.Write((ushort)(value == null ? 0 : value.Length));
		for (int i = 0; value != null && i < value.Length; i++) writer.WritePackedUInt32((uint)value[i]);
	}

	static int[] ReadInts(NetworkReader reader)
	{
		int[] array = new int[reader.ReadUInt16()];
		for (int i = 0; i < array.Length; i++) array[i] = (int)reader.ReadPackedUInt32();
		return array;
	}

	// The header of a command (5) or an RPC (2) message to obj's object.
	internal static NetworkWriter StartMessage(short msgType, int hash, NetworkBehaviour obj)
	{
		// The layout is a leading short 0, then the message type, the hash and obj's netId, so the
		// receiver can find both the object and the handler.
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write(msgType);
		networkWriter.WritePackedUInt32((uint)hash);
		networkWriter.Write(obj.GetComponent<NetworkIdentity>().netId);
		return networkWriter;
	}

	protected static void InvokeCmdCmdRequestSpawn(NetworkBehaviour obj, NetworkReader reader)
	{
		((TankHealth)obj).CmdRequestSpawn((int)reader.ReadPackedUInt32(), ReadInts(reader), reader.ReadString(), reader.ReadString());
	}

	public void CallCmdRequestSpawn(int unitId, int[] equips, string playerName, string ticket)
	{
		// Only a client can send a command. On a host, isServer holds, and the command runs
		// directly without being written.
		if (!NetworkClient.active) { Debug.LogError("Command function CmdRequestSpawn called on server."); return; }
		if (isServer) { CmdRequestSpawn(unitId, equips, playerName, ticket); return; }
		NetworkWriter networkWriter = StartMessage(5, kCmdCmdRequestSpawn, this);
		// The order must match InvokeCmdCmdRequestSpawn: unitId, equips, playerName, then ticket.
		networkWriter.WritePackedUInt32((uint)unitId);
		WriteInts(networkWriter, equips);
		networkWriter.Write(playerName);
		networkWriter.Write(ticket);
		SendCommandInternal(networkWriter, 0, "CmdRequestSpawn");
	}

	protected static void InvokeCmdCmdRequestUpgrade(NetworkBehaviour obj, NetworkReader reader)
	{
		((TankHealth)obj).CmdRequestUpgrade((int)reader.ReadPackedUInt32(), ReadInts(reader));
	}

	public void CallCmdRequestUpgrade(int unitId, int[] equips)
	{
		if (!NetworkClient.active) { Debug.LogError("Command function CmdRequestUpgrade called on server."); return; }
		if (isServer) { CmdRequestUpgrade(unitId, equips); return; }
		NetworkWriter networkWriter = StartMessage(5, kCmdCmdRequestUpgrade, this);
		networkWriter.WritePackedUInt32((uint)unitId);
		WriteInts(networkWriter, equips);
		SendCommandInternal(networkWriter, 0, "CmdRequestUpgrade");
	}

	protected static void InvokeCmdCmdRequestContinue(NetworkBehaviour obj, NetworkReader reader)
	{
		((TankHealth)obj).CmdRequestContinue(reader.ReadBoolean());
	}

	/// <summary>
	/// start4 is one boolean, read back with ReadBoolean in InvokeCmdCmdRequestContinue.
	/// </summary>
	public void CallCmdRequestContinue(bool start4)
	{
		if (!NetworkClient.active) { Debug.LogError("Command function CmdRequestContinue called on server."); return; }
		if (isServer) { CmdRequestContinue(start4); return; }
		NetworkWriter networkWriter = StartMessage(5, kCmdCmdRequestContinue, this);
		networkWriter.Write(start4);
		SendCommandInternal(networkWriter, 0, "CmdRequestContinue");
	}

	protected static void InvokeRpcRpcOnZeroHealth(NetworkBehaviour obj, NetworkReader reader)
	{
		((TankHealth)obj).RpcOnZeroHealth(reader.ReadGameObject());
	}

	public void CallRpcOnZeroHealth(GameObject owner)
	{
		// RPCs can only be sent from an active server; a client call logs an error and does
		// nothing.
		if (!NetworkServer.active) { Debug.LogError("RPC Function RpcOnZeroHealth called on client."); return; }
		NetworkWriter networkWriter = StartMessage(2, kRpcRpcOnZeroHealth, this);
		// The owner goes out as an object reference and is resolved back on clients by
		// ReadGameObject.
		networkWriter.Write(owner);
		SendRPCInternal(networkWriter, 0, "RpcOnZeroHealth");
	}

	protected static void InvokeRpcRpcHitEffect(NetworkBehaviour obj, NetworkReader reader)
	{
		((TankHealth)obj).RpcHitEffect(reader.ReadVector3(), (int)reader.ReadPackedUInt32(), reader.ReadString());
	}

	public void CallRpcHitEffect(Vector3 position, int descId, string effectName)
	{
		if (!NetworkServer.active) { Debug.LogError("RPC Function RpcHitEffect called on client."); return; }
		NetworkWriter networkWriter = StartMessage(2, kRpcRpcHitEffect, this);
		networkWriter.Write(position);
		networkWriter.WritePackedUInt32((uint)descId);
		networkWriter.Write(effectName);
		SendRPCInternal(networkWriter, 0, "RpcHitEffect");
	}

	protected static void InvokeRpcRpcOnUpgrade(NetworkBehaviour obj, NetworkReader reader)
	{
		((TankHealth)obj).RpcOnUpgrade((int)reader.ReadPackedUInt32(), ReadInts(reader));
	}

	public void CallRpcOnUpgrade(int unitId, int[] equips)
	{
		if (!NetworkServer.active) { Debug.LogError("RPC Function RpcOnUpgrade called on client."); return; }
		NetworkWriter networkWriter = StartMessage(2, kRpcRpcOnUpgrade, this);
		networkWriter.WritePackedUInt32((uint)unitId);
		WriteInts(networkWriter, equips);
		SendRPCInternal(networkWriter, 0, "RpcOnUpgrade");
	}

	protected static void InvokeRpcRpcOnRespawn(NetworkBehaviour obj, NetworkReader reader)
	{
		((TankHealth)obj).RpcOnRespawn((int)reader.ReadPackedUInt32(), ReadInts(reader), reader.ReadVector3(), reader.ReadQuaternion(), reader.ReadBoolean(), reader.ReadString(), reader.ReadSingle());
	}

	/// <summary>
	/// Seven values go out in this order, and InvokeRpcRpcOnRespawn reads them in the same order.
	/// </summary>
	public void CallRpcOnRespawn(int unitId, int[] equips, Vector3 spawnPosition, Quaternion spawnRotation, bool showEffect, string playerName, float hp)
	{
		if (!NetworkServer.active) { Debug.LogError("RPC Function RpcOnRespawn called on client."); return; }
		NetworkWriter networkWriter = StartMessage(2, kRpcRpcOnRespawn, this);
		networkWriter.WritePackedUInt32((uint)unitId);
		WriteInts(networkWriter, equips);
		networkWriter.Write(spawnPosition);
		networkWriter.Write(spawnRotation);
		networkWriter.Write(showEffect);
		networkWriter.Write(playerName);
		networkWriter.Write(hp);
		SendRPCInternal(networkWriter, 0, "RpcOnRespawn");
	}

	protected static void InvokeRpcTargetOnAchievement(NetworkBehaviour obj, NetworkReader reader)
	{
		((TankHealth)obj).TargetOnAchievement(ClientScene.readyConnection, reader.ReadString());
	}

	public void CallTargetOnAchievement(NetworkConnection target, string name)
	{
		if (!NetworkServer.active) { Debug.LogError("TargetRPC Function TargetOnAchievement called on client."); return; }
		NetworkWriter networkWriter = StartMessage(2, kTargetRpcTargetOnAchievement, this);
		networkWriter.Write(name);
		// A target RPC goes to the one given connection rather than to all clients.
		SendTargetRPCInternal(target, networkWriter, 0, "TargetOnAchievement");
	}

	protected static void InvokeRpcTargetOnDestroy(NetworkBehaviour obj, NetworkReader reader)
	{
		((TankHealth)obj).TargetOnDestroy(ClientScene.readyConnection, reader.ReadString());
	}

	public void CallTargetOnDestroy(NetworkConnection target, string resultInfo)
	{
		if (!NetworkServer.active) { Debug.LogError("TargetRPC Function TargetOnDestroy called on client."); return; }
		NetworkWriter networkWriter = StartMessage(2, kTargetRpcTargetOnDestroy, this);
		networkWriter.Write(resultInfo);
		SendTargetRPCInternal(target, networkWriter, 0, "TargetOnDestroy");
	}

	/// <summary>
	/// Binds each hash to its Invoke delegate before the type is first used, so incoming commands
	/// and RPCs can be dispatched.
	/// </summary>
	static TankHealth () {
		kCmdCmdRequestSpawn = -376309812;
		NetworkBehaviour.RegisterCommandDelegate(typeof(TankHealth), kCmdCmdRequestSpawn, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdRequestSpawn));
		kCmdCmdRequestUpgrade = -384546702;
		NetworkBehaviour.RegisterCommandDelegate(typeof(TankHealth), kCmdCmdRequestUpgrade, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdRequestUpgrade));
		kCmdCmdRequestContinue = 1356116361;
		NetworkBehaviour.RegisterCommandDelegate(typeof(TankHealth), kCmdCmdRequestContinue, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdRequestContinue));
		kRpcRpcOnZeroHealth = -1154336477;
		NetworkBehaviour.RegisterRpcDelegate(typeof(TankHealth), kRpcRpcOnZeroHealth, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcOnZeroHealth));
		kRpcRpcHitEffect = -576703316;
		NetworkBehaviour.RegisterRpcDelegate(typeof(TankHealth), kRpcRpcHitEffect, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcHitEffect));
		kRpcRpcOnUpgrade = 1318716379;
		NetworkBehaviour.RegisterRpcDelegate(typeof(TankHealth), kRpcRpcOnUpgrade, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcOnUpgrade));
		kRpcRpcOnRespawn = 292736942;
		NetworkBehaviour.RegisterRpcDelegate(typeof(TankHealth), kRpcRpcOnRespawn, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcOnRespawn));
		kTargetRpcTargetOnAchievement = -1290847444;
		NetworkBehaviour.RegisterRpcDelegate(typeof(TankHealth), kTargetRpcTargetOnAchievement, new NetworkBehaviour.CmdDelegate(InvokeRpcTargetOnAchievement));
		kTargetRpcTargetOnDestroy = 1886822911;
		NetworkBehaviour.RegisterRpcDelegate(typeof(TankHealth), kTargetRpcTargetOnDestroy, new NetworkBehaviour.CmdDelegate(InvokeRpcTargetOnDestroy));
		NetworkCRC.RegisterBehaviour("TankHealth", 0);
	}

	public override bool OnSerialize (NetworkWriter writer, bool forceAll) {
		// forceAll uses 15, all four bits, and writes no bits header. Otherwise the dirty bits go
		// first; if only the score changed, that is bits 4 followed by the packed score.
		uint bits = forceAll ? 15u : syncVarDirtyBits;
		if (!forceAll) writer.WritePackedUInt32(bits);
		// Fields are written in bit order 1, 2, 4, 8, and OnDeserialize must read them in the same
		// order.
		if ((bits & 1u) != 0u) writer.Write(m_CurrentHealth);
		if ((bits & 2u) != 0u) writer.Write(m_ZeroHealthHappened);
		if ((bits & 4u) != 0u) writer.WritePackedUInt32((uint)m_nScore);
		if ((bits & 8u) != 0u) writer.WritePackedUInt32((uint)state);
		return bits != 0u;
	}

	// The initial state is assigned; later changes go through the hooks, as UNet does.
	public override void OnDeserialize (NetworkReader reader, bool initialState) {
		if (initialState)
		{
			// A full state has no bits header, so all four fields are read in order.
			m_CurrentHealth = reader.ReadSingle();
			m_ZeroHealthHappened = reader.ReadBoolean();
			m_nScore = (int)reader.ReadPackedUInt32();
			state = (STATE)reader.ReadPackedUInt32();
			return;
		}
		uint bits = reader.ReadPackedUInt32();
		if ((bits & 1u) != 0u) OnCurrentHealthChanged(reader.ReadSingle());
		// The zero-health flag and the score have no hooks and are assigned directly.
		if ((bits & 2u) != 0u) m_ZeroHealthHappened = reader.ReadBoolean();
		if ((bits & 4u) != 0u) m_nScore = (int)reader.ReadPackedUInt32();
		if ((bits & 8u) != 0u) OnCurrentStateChanged((STATE)reader.ReadPackedUInt32());
	}
}
