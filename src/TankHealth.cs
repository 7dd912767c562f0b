/*
 * Keeps a networked tank's health, score and life state and turns them into damage, kills,
 * rewards, respawns, upgrades and the health bar. The server lowers health through Damage,
 * sometimes spread over time by ApplyDamageCoroutine. The first drop to zero runs OnZeroHealth,
 * which pays the killer, marks the tank dead, tells clients through RpcOnZeroHealth and drops
 * items. Clients react to synced health and state through hooks that refresh the bar, show damage
 * popups and play spawn effects. Spawning, continuing and upgrading start as client commands and
 * reach clients again through RpcOnRespawn and RpcOnUpgrade.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Networking = UnityEngine.Networking;
using UnityStandardAssets.ImageEffects;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class TankHealth : NetworkBehaviour
{
    /// <summary>
    /// Seconds after SetSpawnTime during which a non-NPC tank ignores damage.
    /// </summary>
    const float INVINCIBLE_TIME = 5;

    public Slider m_Slider;
    public Image m_FillImage;
    public Color m_FullHealthColor = Color.green;
    public Color m_ZeroHealthColor = Color.red;
    public ParticleSystem m_FumeParticles;
    public GameObject m_TankRenderers;
    public GameObject m_HealthCanvas;
    public GameObject m_LeftDustTrail;
    public GameObject m_RightDustTrail;


    [HideInInspector]
    public TankSetup m_Setup;
    [HideInInspector]
    public TankManager m_Manager;
    [SyncVar(hook = "OnCurrentHealthChanged")]
    [HideInInspector]
    public float m_CurrentHealth;
    /// <summary>
    /// Guards OnZeroHealth so a tank that is already at or below zero is not killed and rewarded
    /// twice; SetDefaults clears it.
    /// </summary>
    [SyncVar]
    bool m_ZeroHealthHappened;
    [SyncVar]
    [HideInInspector]
    public int m_nScore;
    [SyncVar(hook = "OnCurrentStateChanged")]
    [HideInInspector]
    public STATE state;

    /// <summary>
    /// Time.time at the last SetSpawnTime call, read by isInvincibleTime.
    /// </summary>
    float spawnTime;

    public enum STATE
    {
        dead = 0,
        ready = 1,
        alive = 2,
    }

    public bool IsAlive
    {
        // Health alone decides this, not state, so a tank can be alive here while state is still
        // ready.
        get { return m_CurrentHealth > 0; }
    }
    float MaxHP
    {
        // Max health comes from the unit description scaled by the armor equipment level, so it
        // changes whenever ResetUnit changes the unit or equipment.
        get { return m_Setup.desc.RealHP(m_Setup.GetEquipLevel(EQUIP_TYPE.ARMOR)); }
    }


    void Awake ()
    {
        m_Setup = GetComponent<TankSetup> ();
        // Every tank starts in ready; only CmdRequestSpawn or RpcOnRespawn moves it to alive.
        Networkstate = STATE.ready;
        SetSpawnTime ();
    }
    void Start()
    {
    }

    public override void OnStartClient ()
    {
        // A client joining late sees the current state; a tank still in ready is left as it is.
        if (state == STATE.alive)
        {
            SetTankActive (true);
        }
        else if (STATE.dead == state)
        {
            SetTankActive (false);
        }
        SetHealthUI();
    }

    void DamagePopup(float amount)
    {
        Vector3 pos = transform.position;
        // Popups are skipped for tanks outside the culling distance.
        if (!GameManager.IsInCullingDistance(pos))
        {
            return;
        }
        // The local player's own tank uses a separate popup pool, but only for damage; heals on it
        // use the normal pool.
        bool isPlayer = (GameManager.GetMyObject() == gameObject && amount > 0);
        var pool = isPlayer ? SpawnManager.instance.GetPool("DamagePopupPlayer") : SpawnManager.instance.GetPool("DamagePopup");
        GameObject popup = pool.GetFromPool(pos);
        Transform canvas = popup.transform.Find("DamagePopupCanvas/TextDisplay");
        Text text = canvas.GetComponent<Text>();
        // A negative amount is a heal and is shown with a plus sign, e.g. -12.4 shows "+12"; the
        // "0." format rounds to a whole number.
        if (amount < 0)
        {
            text.text = string.Format("+{0:0.}", -amount);
        }
        else
        {
            text.text = string.Format("{0:0.}", amount);
        }
    }
    
    public void Damage (GameObject owner, float amount)
    {
        // During the spawn window the hit is dropped completely, so no health change and no kill
        // can happen.
        if (isInvincibleTime())
        {
            return;
        }

        if (GetComponent<TankBuf>().isBufExists(TankBuf.Buf.armoured))
        {
            // The armoured buff keeps 20% of the hit, e.g. 50 becomes 10.
            amount *= 0.2f;
        }

        Networkm_CurrentHealth = m_CurrentHealth - amount;
        // Health can go below zero; the flag makes only the first crossing count as a kill.
        if (m_CurrentHealth <= 0 && !m_ZeroHealthHappened)
        {
            OnZeroHealth (owner);
        }
    }


    public void Gain (float amount)
    {
        // Score grows by a tenth of the amount, truncated, so healing 25 adds 2 points even when
        // health is already full.
        Networkm_nScore = m_nScore + (int)(amount/10);
        // Health is capped at MaxHP, and it is only written when it changes, so a full tank sends
        // no health update.
        float valueToSet = Mathf.Min (m_CurrentHealth + amount, MaxHP);
        if (m_CurrentHealth != valueToSet)
        {
            Networkm_CurrentHealth = valueToSet;
        }
    }


    void SetHealthUI ()
    {
        // Bars grow with max health, at least 1 unit wide. For MaxHP 350 the canvas is 3.5 wide,
        // the clamped scale is 5 and the slider x scale 5/3.5 ≈ 1.43. For MaxHP 1200 the canvas is
        // 12 wide and the slider x scale is 10/12 ≈ 0.83.
        float healthBarScale = Mathf.Max(100, MaxHP)/100;
        var rect = m_HealthCanvas.GetComponent<RectTransform> ();
        rect.sizeDelta = new Vector2 (healthBarScale, 1f);

        float scale = Mathf.Clamp(healthBarScale, 5f, 10f);
        m_Slider.gameObject.transform.localScale = new Vector3(scale/healthBarScale, 1f, 1f);
        m_Slider.maxValue = MaxHP;
        m_Slider.value = m_CurrentHealth;
        // Colour moves from the zero-health to the full-health colour as the health fraction goes
        // from 0 to 1.
        m_FillImage.color = Color.Lerp (m_ZeroHealthColor, m_FullHealthColor, m_CurrentHealth / MaxHP);
    }


    void OnCurrentHealthChanged (float value)
    {
        // Inside the hook the field still holds the old value, so diff is old minus new: positive
        // for damage, negative for healing. Changes of 1 or less, and changes on a tank that was
        // already at zero, show no popup.
        if (m_CurrentHealth > 0)
        {
            float diff = m_CurrentHealth - value;
            if (diff > 1 || diff < -1)
            {
                DamagePopup (diff);
            }
        }
        // The new value is stored here before the bar is redrawn, because the bar reads the field.
        Networkm_CurrentHealth = value;
        SetHealthUI ();
    }

    void OnCurrentStateChanged(STATE state)
    {
        // Only non-NPC tanks get the newborn effect, and it is tied to the tank so it moves with
        // it.
        if (state == STATE.alive && !m_Setup.desc.isNPC)
        {
            var effect = GameManager.ShowEffect(transform.position, "newborn", false);
            if (effect)
            {
                effect.GetComponent<ObjectConstraint>().target = gameObject.transform;
            }
        }
    }

    string AchievementNameByCountry(string country)
    {
        switch (country)
        {
            case "UK":
                return "achievement_hunter__uk";
            case "USA":
                return "achievement_hunter__usa";
            case "USSR":
                return "achievement_hunter__ussr";
            case "GER":
                return "achievement_hunter__germany";
        }
        // Other countries give an empty name, which OnZeroHealth treats as no achievement.
        return string.Empty;
    }

    void OnZeroHealth (GameObject owner)
    {
        // The killer's connection is null for objects with no owning client, such as NPCs; every
        // targeted call below is skipped then.
        NetworkConnection connection = owner.GetComponent<Networking.NetworkIdentity>().connectionToClient;

        // The killer gains 8 exp per victim tier plus 20% of the victim's exp. For a tier 5 victim
        // with 100 exp that is 40 + 20 = 60.
        int expBonus = m_Setup.desc.tier*8 + (int)(GetComponent<TankExp>().Exp * 0.2f);
        owner.GetComponent<TankExp>().GainExp(expBonus);

        // Killing a higher tier pays more. A tier 5 victim and tier 3 killer give tierDiff 2; a
        // tier 3 victim and tier 6 killer give 1.
        int tierDiff = Mathf.Max(1, m_Setup.desc.tier - owner.GetComponent<TankSetup>().desc.tier);
        
        // With tier 5, tierDiff 2 and a victim score of 30 this is 5*2 + 15 = 25, halved to 12
        // when the victim is an NPC.
        int scoreBonus = Mathf.Max(1, m_Setup.desc.tier) * tierDiff + (int)(m_nScore * 0.5f);

        if (m_Setup.desc.isNPC)
        {
            scoreBonus /= 2;
        }

        TankHealth health = owner.GetComponent<TankHealth>();
        health.Networkm_nScore = health.m_nScore + scoreBonus;

        // Achievements are only awarded for killing non-NPC tanks.
        if (!m_Setup.desc.isNPC)
        {
            if (connection != null)
            {
                owner.GetComponent<TankExp>().CallTargetGainKill(connection);
            }
            if (connection != null && owner.GetComponent<TankSetup>().desc.on_kill.Length > 0)
            {
                owner.GetComponent<TankHealth>().CallTargetOnAchievement(connection, owner.GetComponent<TankSetup>().desc.on_kill);
            }
            // The online kill achievement is sent only when this code runs on a server that is not
            // also a client.
            if (connection != null && owner.GetComponent<TankSetup>().desc.on_online_kill.Length > 0 && !isClient)
            {
                owner.GetComponent<TankHealth>().CallTargetOnAchievement(connection, owner.GetComponent<TankSetup>().desc.on_online_kill);
            }
            string achievementName = AchievementNameByCountry(m_Setup.desc.country);
            if (connection != null && achievementName.Length > 0)
            {
                owner.GetComponent<TankHealth>().CallTargetOnAchievement(connection, achievementName);
            }
        }
        // The flag is set before the RPC and the state change, so later Damage calls on this dead
        // tank cannot start a second kill.
        Networkm_ZeroHealthHappened = true;

        CallRpcOnZeroHealth(owner);
        InternalOnZeroHealth ();
        Networkstate = STATE.dead;
        // Items drop only on the server, where this method runs, and are then network-spawned.
        SpawnItems ();

        GameManager.s_Instance.CallRpcUpdateLeaderBoardUI ();
    }

    [Networking.TargetRpc]
    public void TargetOnDestroy (NetworkConnection target, string resultInfo)
    {
        // The result is posted only when T1NetworkManager reports a login; no response callback is
        // given.
        if (T1NetworkManager.t1logined)
        {
            T1NetworkManager.PostCommand("/user/result.php", new ResultForm<string>(resultInfo), null);
        }
    }

    [Networking.TargetRpc]
    public void TargetOnAchievement(NetworkConnection target, string name)
    {
        // A targeted RPC can reach a client through any object it sees, so only the local player's
        // own tank awards the achievement.
        if (GameManager.GetMyObject() == gameObject)
        {
            AchievementManager.DoAchievement(name);
        }
    }

    void SpawnItems ()
    {
        int itemCount = 3;
        // Droppable items whose tier range holds this tank's tier. Random.Range with ints leaves
        // out the upper bound, so any index into drops is valid.
        var drops = global::Global.desc.item.Where((i) => i.tier_min <= m_Setup.desc.tier && m_Setup.desc.tier <= i.tier_max && i.drop).ToArray();
        for (int i = 0; i < itemCount; ++i)
        {
            ItemDescription desc = drops[Random.Range (0, drops.Length)];

            // Three items spread 120° apart on a circle of radius 2, 2 units up. For i = 1 the
            // angle is 2π/3, giving the offset (-1, 2, 1.73).
            float angle = (float)i / itemCount * 2.0f * Mathf.PI;
            Vector3 pos = transform.position + 2.0f * new Vector3 (Mathf.Cos(angle), 0, Mathf.Sin(angle)) + new Vector3 (0, 2.0f, 0);

            SpawnManager.Pool pool = SpawnManager.instance.GetPool ("Item");
            GameObject itemObj = pool.GetFromPool (pos);
            itemObj.GetComponent<Item> ().Setup (desc.id);
            
            Networking.NetworkServer.Spawn (itemObj, pool.assetId);
        }
    }

    void InternalOnZeroHealth ()
    {
        SetTankActive (false);
    }

    [Networking.ClientRpc]
    public void RpcOnSelect ()
    {
    }

    [Networking.Command]
    public void CmdRequestSpawn (int unitId, int[] equips, string playerName, string ticket)
    {
        if (playerName != null)
        {
            // A null name keeps the current player name.
            m_Manager.m_Setup.Networkm_PlayerName = playerName;
        }
        Networkstate = STATE.alive;
        // A reconnect ticket with saved info replaces the requested unit, equipment, pose, health,
        // score and exp, so a returning player resumes where they left off.
        GameManager.ReconnectInfo info = GameManager.s_Instance.GetReconnectInfo(ticket);

        if (info != null)
        {
            unitId = info.id;
            equips = info.equips;
            transform.position = new Vector3(info.posx, info.posy, info.posz);
            transform.rotation = Quaternion.Euler(0, info.roty, 0);
        }
        m_Setup.ResetUnit(unitId, equips);
        // Max health is worked out after ResetUnit so the armor level of the new equipment is
        // used. A fresh spawn starts at full health.
        float hp = Global.desc.get(unitId).RealHP(m_Setup.GetEquipLevel(EQUIP_TYPE.ARMOR));
        float setHp = info == null ? hp : info.health;
        m_Manager.Respawn (unitId, equips, transform.position, transform.rotation, true, playerName, setHp);
        if (info != null)
        {
            Networkm_nScore = info.score;
            GetComponent<TankExp>().GainExp(info.exp);
        }
    }

    [Networking.Command]
    public void CmdRequestUpgrade(int unitId, int[] equips)
    {
        m_Manager.Upgrade(unitId, equips);
    }

    [Networking.Command]
    public void CmdRequestContinue (bool start4)
    {
        // The key is always sent back with createUnit set to false.
        string reconnectKey = GameManager.s_Instance.GetReconnectedKey(m_Manager, true, start4);
        bool createUnit = false;
        NetworkIdentity identity = GetComponent<NetworkIdentity>();
        m_Setup.CallTargetContinue(identity.connectionToClient, reconnectKey, createUnit);
    }
    
    [Networking.ClientRpc]
    void RpcOnZeroHealth (GameObject owner)
    {
        if (GameManager.s_Instance != null)
        {
            GameManager.s_Instance.KillMessage (owner, gameObject);
        }

        // Clients set health to zero locally as well, so the bar and IsAlive agree at once.
        Networkm_CurrentHealth = 0;
        StartCoroutine (DestroyTank (m_Manager));
        InternalOnZeroHealth ();
    }

    IEnumerator DestroyTank (TankManager tank)
    {
        if (GameManager.s_Instance == null)
        {
            yield break;
        }

        // Effects that end the session (death record, result popup, desaturation, return to lobby)
        // apply only to the local player's tank.
        bool ending = GameManager.GetMyObject () == this.gameObject; //if tank is player
        ColorCorrectionCurves colorCorrection = null;
        if (ending)
        {
            Global.userData.AddDeath(m_Setup.desc.id);
        }
        if (ending)
        {
            if (GameManager.s_Instance)
            {
                GameManager.s_Instance.popupResult.gameObject.SetActive(true);
            }
            
            if (Camera.main)
            {
                colorCorrection = Camera.main.gameObject.GetComponent<ColorCorrectionCurves>();
            }
            if (colorCorrection)
            {
                colorCorrection.enabled = true;
            }
            if (CameraControl.sInstance)
            {
                CameraControl.sInstance.enabled = false;
            }
        }

        if (tank != null && tank.m_Instance)
        {
            tank.m_Instance.GetComponent<TankExp> ().RefreshUI ();
            GameManager.ShowEffect(tank.m_Instance.transform.position, "ef_expolsion_die", true);
            Vector3 start = tank.m_Instance.transform.position;
            CanvasGroup canvasGroup = tank.m_Instance.GetComponentInChildren<CanvasGroup> ();
            // During the fade the tank prefab sinks 5 units per unit of t, and the health canvas
            // and (for the local player) screen saturation fade from 1 toward 0.
            yield return StartCoroutine (Util.DoFade (2, (float t) => 
            {                                             
                if (tank.m_Instance && tank.m_Setup.tankPrefab != null)
                {
                    tank.m_Setup.tankPrefab.transform.position = start - Vector3.up * t * 5;  
                }
                    if (canvasGroup)
                    {
                        canvasGroup.alpha = Mathf.Lerp(1, 0, t);
                    }
                    if (ending && colorCorrection)
                    {
                        colorCorrection.saturation = Mathf.Lerp(1, 0, t);
                    }
            }));
        }
        if (tank != null && tank.m_Instance && tank.m_Health)
        {
            tank.m_Health.m_FumeParticles.Stop ();
                        
        }

        if (GameManager.s_Instance)
        {
            // When a result popup is showing, the continue prompt waits 4 more seconds.
            if (GameManager.s_Instance.popupResult.isResultExists)
            {
                yield return new WaitForSeconds(4);
            }
            if (ending)
            {
                GameManager.s_Instance.ShowContinue ();
            }
        }

        // After 6 more seconds the local player watches an ad and returns to the lobby, unless
        // something has left the game first.
        yield return new WaitForSeconds(6);
        if (ending)
        {
            App.PlayAdAndBackToLobby();
        }
    }

    public void SetSpawnTime()
    {
        spawnTime = Time.time;
    }

    public bool isInvincibleTime()
    {
        // NPCs are never invincible. A player spawned at time 10.0 ignores damage until 15.0.
        return !m_Setup.desc.isNPC && Time.time < spawnTime + INVINCIBLE_TIME;
    }

    [Networking.ClientRpc]
    public void RpcOnRespawn (int unitId, int[] equips, Vector3 spawnPosition, Quaternion spawnRotation, bool showEffect, string playerName, float hp)
    {
        // Each client moves the tank to the spawn pose, resets the manager, applies the unit and
        // equipment, and takes the health the server chose.
        Networkstate = STATE.alive;
        m_Manager.m_SpawnPosition = spawnPosition;
        m_Manager.m_SpawnRotation = spawnRotation;
        m_Manager.Reset();

        m_Setup.Networkm_PlayerName = playerName;
        m_Setup.ResetUnit(unitId, equips);
        Networkm_CurrentHealth = hp;

        if (showEffect)
        {
            SpawnEffect ();
        }
    }

    void SpawnEffect ()
    {
        GameManager.ShowEffect(transform.position, "levelup_smoke", true);
    }

    public void UpgradeTo(int unitId, int[] equips)
    {
        // The health fraction is read before the upgrade, and the unit is healed by 30% of max, up
        // to full. 50% becomes 80%; 90% becomes 100%.
        float hpRate = (m_CurrentHealth / MaxHP);
        CallRpcOnUpgrade(unitId, equips);
        float healRate = Mathf.Min(1f, hpRate + 0.3f);
        Networkm_CurrentHealth = MaxHP * healRate;

    }

    [Networking.ClientRpc]
    public void RpcOnUpgrade(int unitId, int[] equips)
    {
        m_Setup.ResetUnit(unitId, equips);
        GetComponent<TankExp>().RefreshUI();
        SetHealthUI();
        SpawnEffect();

        if (GameManager.GetMyObject() == gameObject)
        {
            if (m_Setup.desc.on_upgrade.Length > 0)
            {
                AchievementManager.DoAchievement (m_Setup.desc.on_upgrade);
            }
        }
    }

    void SetTankActive (bool active)
    {
        // Turns collision, health bar, dust trails and input on or off together, and switches the
        // fume smoke and material colour the other way, so a dead tank is an inert smoking wreck.
        m_Setup.m_Collider.enabled = active;
        if (!active)
        {
            m_FumeParticles.Play ();
            m_Setup.SetMaterialColor(false);
        }
        else
        {
            m_FumeParticles.Stop ();
            m_FumeParticles.Clear ();
            m_Setup.SetMaterialColor(true);
        }
        m_HealthCanvas.SetActive (active);

        m_LeftDustTrail.SetActive (active);
        m_RightDustTrail.SetActive (active);

        if (active)
        {
            m_Manager.EnableControl ();
        }
        else
        {
            m_Manager.DisableControl ();
        }

    }

    public void SetDefaults ()
    {
        // Full health for the current unit and a cleared kill flag, so the next drop to zero
        // counts again.
        Networkm_CurrentHealth = MaxHP;
        Networkm_ZeroHealthHappened = false;
        SetTankActive (true);
    }

    public IEnumerator ApplyDamageCoroutine (Vector3 shotDirection, Vector3 position, TankHealth targetHealth, Description desc, ParticleSystem effect)
    {
        var owner = gameObject;
        var target = targetHealth.gameObject;
        // The impact offset is taken once, so every hit in the burst uses the offset at fire time
        // even if the target moves.
        var diff = position - target.transform.position;

        for (int i = 0; i < desc.damage_count; i++)
        {
            // A destroyed target compares equal to null in Unity; the rest of the burst is skipped
            // but still waits out the reload delays.
            if (target == null || targetHealth == null)
            {
                continue;
            }
            float damage;
            if(desc.splash > 0)
            {
                // Splash falls off linearly after the first 3 units. With splash 6 and an offset
                // of 5, distance is 2 and rate is 0.67. Mathf.Lerp clamps rate, so beyond splash +
                // 3 damage stays at damage_min.
                float distance = Mathf.Max(0, diff.magnitude-3);
                float maxSplash = desc.splash;
                float rate = (maxSplash - distance) / maxSplash;

                damage = Mathf.Lerp(desc.damage_min, desc.damage_max, rate);
            }
            else
            {
                Description targetDesc = targetHealth.GetComponent<TankSetup>().desc;
                Vector3 targetDir = target.transform.rotation * Vector3.forward;

                // A small angle means the shot travels the way the target faces, so the target is
                // hit from behind. Non-NPC targets then take 1.5 to 2 times damage_max.
                float angle = Mathf.Acos(Vector3.Dot(targetDir, shotDirection)) * Mathf.Rad2Deg;
                if (angle < 45 && !targetDesc.isNPC)
                {
                    damage = Random.Range(desc.damage_max * 1.5f, desc.damage_max * 2f);
                }
                else
                {
                    damage = Random.Range(desc.damage_min, desc.damage_max);
                }
                if (GetComponent<TankBuf>().isBufExists(TankBuf.Buf.damage))
                {
                    // The damage buff adds 100 split over the larger of clip size and hit count.
                    // With a clip of 4 and 2 hits that is +25 per hit.
                    damage += (100f / Mathf.Max(desc.clip_size, desc.damage_count));
                }
            }
            damage = Mathf.Max(0, damage);
            targetHealth.Damage(owner, damage);
            yield return new WaitForSeconds(desc.clip_reload);
        }
    }

    [Networking.ClientRpc]
    public void RpcHitEffect (Vector3 position, int descId, string effectName)
    {
        var targetDesc = Global.desc.get(descId);
        StartCoroutine(ApplyHitEffectCoroutine(position, targetDesc, effectName));
    }

    public IEnumerator ApplyHitEffectCoroutine(Vector3 position, Description desc, string effectName)
    {
        // Mirrors ApplyDamageCoroutine on clients: one effect per hit, at the same offset and with
        // the same reload spacing. Each effect is tied to this tank so it follows it.
        var diff = position - transform.position;

        for (int i = 0; i < desc.damage_count; i++)
        {
            var e = GameManager.ShowEffect(transform.position + diff, effectName, true);
            if (e)
            {
                var c = e.GetComponent<ObjectConstraint>();
                if (c)
                {
                    c.target = gameObject.transform;
                }
            }

            yield return new WaitForSeconds(desc.clip_reload);
        }
    }
}
