/*
 * Fires pooled shells from a networked tank. Fire works out a launch speed and direction; a host
 * then runs ServerFire directly, while a client sends the CmdFire command to the server.
 * ServerFire spawns the shell on the server and broadcasts RpcFire, which spawns the shell on pure
 * clients and plays the muzzle effect where a client is active. Reset must run before firing so
 * that the pools exist.
 */
using UnityEngine;
using UnityEngine.Networking;

public class TankShooting : NetworkBehaviour {
    public int m_PlayerNumber = 1;
    private SpawnManager.Pool m_BulletPool;
    private SpawnManager.Pool m_MuzzleEffectPool;
    private TankSetup m_Setup;
    float fireTime;
    private static int kCmdCmdFire;
    private static int kRpcRpcFire;

    public float LastFireTime {
        get {
            return fireTime;
        }
    }

    void Awake() {
        m_Setup = GetComponent<TankSetup>();
    }

    private void Start() {
    }

    /// <summary>
    /// Fire and CreateShell read the bullet pool with no null check, so this has to run first.
    /// </summary>
    public void Reset() {
        m_BulletPool = SpawnManager.instance.GetPool(m_Setup.desc.bullet_prefab);
        m_MuzzleEffectPool = SpawnManager.instance.GetPool(m_Setup.desc.muzzle_effect);
    }

    public void Fire() {
        fireTime = Time.time;
        TankSetup ts = gameObject.GetComponent<TankSetup>();
        Transform dummyFire = ts.prefabSetup.dummyFire;
        float speed = ts.desc.bullet_speed;
        // A gravity-affected shell needs the speed that lands it on the target at the barrel's
        // pitch, from the range formula distance = speed² · sin(2θ) / 9.8. For example, 40 units
        // at 45° gives feed 392 and a speed of about 19.8.
        if (m_BulletPool.m_Prefab.GetComponent<Rigidbody>().useGravity) {
            float distance = (GetComponent<TankAI>().GetTarget().transform.position - dummyFire.position).magnitude;
            float degree = dummyFire.rotation.eulerAngles.x;

            float feed = (distance * 9.8f) / (Mathf.Sin(2 * degree * Mathf.Deg2Rad));
            // eulerAngles.x lies between 0 and 360, so an upward pitch reads like 315°. Its
            // sin(630°) is −1, which makes feed negative, and Abs keeps the root real.
            speed = Mathf.Sqrt(Mathf.Abs(feed));
        }
        float aoe = Mathf.Rad2Deg * GetComponent<TankAI>().GetAngleOfElevation();
        // Tilts the barrel's forward axis upward by the AI's elevation angle, converted from
        // radians, about the barrel's local right axis. The result stays unit length.
        Vector3 forward = dummyFire.rotation * Quaternion.AngleAxis(-aoe, Vector3.right) * Vector3.forward;
        if (isServer) {
            // Tell the clients to Fire
            ServerFire(speed, forward, dummyFire.position, dummyFire.rotation);
        } else {
            // Tell the server to Fire
            CallCmdFire(speed, forward, dummyFire.position, dummyFire.rotation);
        }
    }

    [Command]
    void CmdFire(float launchForce, Vector3 forward, Vector3 position, Quaternion rotation) {
        ServerFire(launchForce, forward, position, rotation);
    }

    [Server]
    void ServerFire(float launchForce, Vector3 forward, Vector3 position, Quaternion rotation) {
        if (!NetworkServer.active) {
            Debug.LogWarning("[Server] function 'System.Void TankShooting::ServerFire(System.Single,UnityEngine.Vector3,UnityEngine.Vector3,UnityEngine.Quaternion)' called on client");
            return;
        }

        CreateShell(launchForce, forward, position, rotation);
        CallRpcFire(launchForce, forward, position, rotation);
    }

    [ClientRpc]
    void RpcFire(float launchForce, Vector3 forward, Vector3 position, Quaternion rotation) {
        // On a host, ServerFire already spawned the shell, so only pure clients create it here;
        // this avoids a duplicate shell.
        if (!NetworkServer.active) {
            CreateShell(launchForce, forward, position, rotation);
        }

        if (NetworkClient.active && m_MuzzleEffectPool != null) {
            TankSetup ts = gameObject.GetComponent<TankSetup>();
            Transform dummyFire = ts.prefabSetup.dummyFire;
            GameObject muzzleEffect = m_MuzzleEffectPool.GetFromPool(dummyFire.position);
            if (muzzleEffect) {
                ObjectConstraint oc = muzzleEffect.GetComponent<ObjectConstraint>();
                if (oc) {
                    oc.target = dummyFire;
                }
            }
        }

        fireTime = Time.time;
    }

    void CreateShell(float launchForce, Vector3 forward, Vector3 position, Quaternion rotation) {
        GameObject go = m_BulletPool.GetFromPool(position);

        go.transform.rotation = rotation;
        Rigidbody shellInstance = go.GetComponent<Rigidbody>();
        Vector3 force = launchForce * forward;
        // forward is unit length, so the shell's speed equals launchForce.
        shellInstance.velocity = force;

        ShellExplosion se = go.GetComponent<ShellExplosion>();
        se.SetOwner(gameObject);
    }

    public void SetDefaults() {
        fireTime = 0;
    }

	void UNetVersion () {}
	/// <summary>
	/// Reads the arguments in the order CallCmdFire writes them: a float, two vectors, then a
	/// quaternion.
	/// </summary>
	protected static void InvokeCmdCmdFire(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdFire called on client.");
			return;
		}
		((TankShooting)obj).CmdFire(reader.ReadSingle(), reader.ReadVector3(), reader.ReadVector3(), reader.ReadQuaternion());
	}

	public void CallCmdFire(float launchForce, Vector3 forward, Vector3 position, Quaternion rotation)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("Command function CmdFire called on server.");
			return;
		}
		// A host is both client and server, so it runs the command locally instead of sending a
		// message.
		if (isServer)
		{
			CmdFire(launchForce, forward, position, rotation);
			return;
		}

		NetworkWriter networkWriter = new NetworkWriter();
		// After the header come the registered command id and this object's network id, which let
		// the receiver find the right instance, followed by the arguments.
		networkWriter.Write((short)0);
		networkWriter.Write((short)5);
		networkWriter.WritePackedUInt32((uint)kCmdCmdFire);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		networkWriter.Write(launchForce);
		networkWriter.Write(forward);
		networkWriter.Write(position);
		networkWriter.Write(rotation);
		SendCommandInternal(networkWriter, 0, "CmdFire");
	}
	protected static void InvokeRpcRpcFire(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcFire called on server.");
			return;
		}
		((TankShooting)obj).RpcFire(reader.ReadSingle(), reader.ReadVector3(), reader.ReadVector3(), reader.ReadQuaternion());
	}

	public void CallRpcFire(float launchForce, Vector3 forward, Vector3 position, Quaternion rotation)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcFire called on client.");
			return;
		}

		// Same layout as the command message but with the RPC id; the arguments must stay in the
		// order InvokeRpcRpcFire reads them.
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcFire);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		networkWriter.Write(launchForce);
		networkWriter.Write(forward);
		networkWriter.Write(position);
		networkWriter.Write(rotation);
		SendRPCInternal(networkWriter, 0, "RpcFire");
	}

	/// <summary>
	/// Maps each id to the static Invoke method that decodes a message and calls the instance
	/// method.
	/// </summary>
	static TankShooting () {
		kCmdCmdFire = -1804997981;
		NetworkBehaviour.RegisterCommandDelegate(typeof(TankShooting), kCmdCmdFire, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdFire));
		kRpcRpcFire = -1258933383;
		NetworkBehaviour.RegisterRpcDelegate(typeof(TankShooting), kRpcRpcFire, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcFire));
		NetworkCRC.RegisterBehaviour("TankShooting", 0);
	}
	/// <summary>
	/// No synced state is written, so this returns false.
	/// </summary>
	public override bool OnSerialize (NetworkWriter writer, bool forceAll) {
		return false;
	}
	public override void OnDeserialize (NetworkReader reader, bool initialState) {}
}
