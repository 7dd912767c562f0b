using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

/// <summary>
/// Experience of a tank in the match. Reaching the line of its tier offers the next units of its
/// tree: a bot upgrades itself at once, the player picks one in PopupUpgrade.
/// </summary>
public class TankExp : NetworkBehaviour
{
    [SyncVar(hook = "OnExpChanged")]
    public int Exp;

    public Slider m_ExpSlider;

    private static int kTargetRpcTargetGainKill;

    // The experience at which a tank of this tier reaches the next one: 40, 120, 240, 400...
    public static int GetTierExp(int tier)
    {
        return 20 * tier * (tier + 1);
    }

    // Starts a tank with the experience its tier needs, offering no upgrade.
    public void SetTierExp(int tier)
    {
        NetworkExp = GetTierExp(tier - 1);
    }

    [Server]
    public void GainExp(int n)
    {
        NetworkExp = Exp + n;

        TankSetup setup = GetComponent<TankSetup>();
        if (GetComponent<TankAI>().AI_Move && Exp >= GetTierExp(setup.desc.tier))
        {
            Description[] next = PopupUpgrade.GetNextIds(setup.desc.id);
            if (next.Length > 0)
            {
                GetComponent<TankHealth>().m_Manager.Upgrade(next[Random.Range(0, next.Length)].id, setup.equips);
            }
        }
    }

    void OnExpChanged(int value)
    {
        NetworkExp = value;
        RefreshUI();
    }

    // Shows the progress within the tier, and offers the upgrade on the local player's live tank.
    public void RefreshUI()
    {
        Description desc = GetComponent<TankSetup>().desc;
        if (m_ExpSlider)
        {
            float low = GetTierExp(desc.tier - 1);
            m_ExpSlider.value = Mathf.Clamp01((Exp - low) / Mathf.Max(1f, GetTierExp(desc.tier) - low));
        }
        if (GameManager.GetMyObject() == gameObject && GetComponent<TankHealth>().IsAlive && Exp >= GetTierExp(desc.tier))
        {
            PopupUpgrade.Offer(desc.id);
        }
    }

    [TargetRpc]
    public void TargetGainKill(NetworkConnection target)
    {
        Global.userData.AddKill(GetComponent<TankSetup>().desc.id);
    }

	void UNetVersion () {}

	public int NetworkExp
	{
		get { return Exp; }
		set
		{
			if (NetworkServer.localClientActive && !syncVarHookGuard)
			{
				syncVarHookGuard = true;
				OnExpChanged(value);
				syncVarHookGuard = false;
			}
			SetSyncVar(value, ref Exp, 1u);
		}
	}

	protected static void InvokeRpcTargetGainKill(NetworkBehaviour obj, NetworkReader reader)
	{
		((TankExp)obj).TargetGainKill(ClientScene.readyConnection);
	}

	public void CallTargetGainKill(NetworkConnection target)
	{
		if (!NetworkServer.active) { Debug.LogError("TargetRPC Function TargetGainKill called on client."); return; }
		NetworkWriter networkWriter = TankHealth.StartMessage(2, kTargetRpcTargetGainKill, this);
		SendTargetRPCInternal(target, networkWriter, 0, "TargetGainKill");
	}

	static TankExp () {
		kTargetRpcTargetGainKill = -1772502281;
		NetworkBehaviour.RegisterRpcDelegate(typeof(TankExp), kTargetRpcTargetGainKill, new NetworkBehaviour.CmdDelegate(InvokeRpcTargetGainKill));
		NetworkCRC.RegisterBehaviour("TankExp", 0);
	}

	public override bool OnSerialize (NetworkWriter writer, bool forceAll) {
		uint bits = forceAll ? 1u : syncVarDirtyBits;
		if (!forceAll) writer.WritePackedUInt32(bits);
		if ((bits & 1u) != 0u) writer.WritePackedUInt32((uint)Exp);
		return bits != 0u;
	}

	public override void OnDeserialize (NetworkReader reader, bool initialState) {
		if (initialState)
		{
			Exp = (int)reader.ReadPackedUInt32();
		}
		else if ((reader.ReadPackedUInt32() & 1u) != 0u)
		{
			OnExpChanged((int)reader.ReadPackedUInt32());
		}
	}
}
