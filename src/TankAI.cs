/*
 * Runs each frame only where the tank is controlled: on the server for AI_Move bots, on the owning
 * client for the player's tank. Update first picks a target, preferring a live enemy set through
 * SetTarget over the nearest enemy within desc.sight. It then drives the hull with Hunt or
 * FollowPath, and turns the hull toward the target only when it is not driving. Last, AimAndFire
 * rotates the turret and fires. The shots counter, cleared by Stop, tells IsReloaded where the
 * tank is within its clip.
 */
using UnityEngine;

/// <summary>
/// Drives a tank where it is controlled: bots (AI_Move) on the server hunt the nearest enemy in
/// sight or wander; the player's tank, on its client, follows the touch control's path. Both turn
/// the turret to the target and fire when it is in range and the gun is reloaded.
/// </summary>
public class TankAI : MonoBehaviour
{
    /// <summary>
    /// Horizontal distance at which a wander waypoint or a path sample counts as reached.
    /// </summary>
    const float ARRIVE_DISTANCE = 1f;
    const float PATH_STEP = 0.5f;
    /// <summary>
    /// Drive moves forward only once the heading is within this many degrees of the point, so the
    /// tank can advance while it is still turning.
    /// </summary>
    const float DRIVE_ANGLE = 45f;
    const float FIRE_ANGLE = 5f;
    const float WANDER_RANGE = 20f;

    public bool AI_Move;

    TankSetup m_Setup;
    TankHealth m_Health;
    TankShooting m_Shooting;

    PathLine path;
    /// <summary>
    /// Distance along the path already passed, in the same units as PATH_STEP; SetPath resets it to
    /// 0.
    /// </summary>
    float pathDistance;
    GameObject manualTarget;
    GameObject target;
    Vector3? waypoint;
    int shots;

    void Awake()
    {
        m_Setup = GetComponent<TankSetup>();
        m_Health = GetComponent<TankHealth>();
        m_Shooting = GetComponent<TankShooting>();
    }

    public GameObject GetTarget()
    {
        return target;
    }

    public void SetPath(PathLine line)
    {
        path = line;
        pathDistance = 0;
    }

    public void SetTarget(GameObject go)
    {
        manualTarget = go;
    }

    public void Stop()
    {
        path = null;
        manualTarget = null;
        target = null;
        waypoint = null;
        shots = 0;
    }

    // Radians from the fire point up to the target (negative below).
    public float GetAngleOfElevation()
    {
        if (target == null || m_Setup.prefabSetup == null)
        {
            return 0;
        }
        Vector3 diff = target.transform.position - m_Setup.prefabSetup.dummyFire.position;
        // Atan2 of height over horizontal distance. For example, a target 1 higher and 1 away
        // horizontally gives about 0.785.
        return Mathf.Atan2(diff.y, Flat(diff).magnitude);
    }

    void Update()
    {
        bool controlled = AI_Move ? m_Setup.isServer : m_Setup.isLocalPlayer;
        if (!controlled || !m_Health.IsAlive)
        {
            return;
        }
        Description desc = m_Setup.desc;
        // The target is picked again every frame, so an enemy that dies or leaves sight drops out
        // at once.
        target = PickTarget(desc);

        bool driving = AI_Move ? Hunt(desc) : FollowPath(desc);
        if (!driving && target)
        {
            Turn(target.transform.position, desc);
        }
        AimAndFire(desc);
    }

    GameObject PickTarget(Description desc)
    {
        // A manual target is kept only while it is an enemy and alive; otherwise it is cleared and
        // the automatic choice takes over.
        if (manualTarget && IsEnemy(manualTarget.GetComponent<TankSetup>()) && manualTarget.GetComponent<TankHealth>().IsAlive)
        {
            return manualTarget;
        }
        manualTarget = null;
        // With auto-target off, the player's tank aims only at a manual target.
        if (!AI_Move && !Global.userData.settingAutoTarget)
        {
            return null;
        }

        return GameManager.NearestTank(transform.position, desc.sight, t => IsEnemy(t.m_Setup));
    }

    bool IsEnemy(TankSetup other)
    {
        // A teamId of 0 on this tank makes every other tank an enemy; otherwise only tanks of
        // other teams are.
        return other != null && other != m_Setup && (m_Setup.teamId == 0 || other.teamId != m_Setup.teamId);
    }

    bool Hunt(Description desc)
    {
        if (target)
        {
            Vector3 pos = target.transform.position;
            // A hunting bot stops at 80% of its range so that the target stays inside firing
            // range; with range 10 it halts at 8.
            if (Flat(pos - transform.position).magnitude <= desc.range * 0.8f)
            {
                return false;
            }
            Drive(pos, desc);
            return true;
        }
        // A new random point within WANDER_RANGE is chosen when there is none yet or the current
        // one is reached.
        if (waypoint == null || Flat(waypoint.Value - transform.position).magnitude < ARRIVE_DISTANCE)
        {
            waypoint = GameManager.RandomPoint(transform.position, WANDER_RANGE);
        }
        Drive(waypoint.Value, desc);
        return true;
    }

    // Steers to the first sample (every PATH_STEP) farther than ARRIVE_DISTANCE; done past the end.
    bool FollowPath(Description desc)
    {
        if (path == null || path.line == null || path.linePoints.Count < 2)
        {
            path = null;
            return false;
        }
        float length = path.line.GetLength();
        Vector3 point = path.GetPoint(pathDistance);
        // This steps forward in PATH_STEP samples, clamped to the path's end. For a path of length
        // 3 with every sample within reach, pathDistance climbs 0, 0.5, … 3.5 and the path is
        // dropped.
        while (pathDistance <= length && Flat(point - transform.position).magnitude < ARRIVE_DISTANCE)
        {
            pathDistance += PATH_STEP;
            point = path.GetPoint(Mathf.Min(pathDistance, length));
        }
        if (pathDistance > length)
        {
            path = null;
            return false;
        }
        Drive(point, desc);
        return true;
    }

    bool Turn(Vector3 point, Description desc)
    {
        Vector3 dir = Flat(point - transform.position);
        if (dir.sqrMagnitude < 0.0001f)
        {
            return false;
        }
        Quaternion look = Quaternion.LookRotation(dir);
        // rotation_speed is degrees per second, scaled by the frame time.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, look, desc.rotation_speed * Time.deltaTime);
        return Quaternion.Angle(transform.rotation, look) < DRIVE_ANGLE;
    }

    void Drive(Vector3 point, Description desc)
    {
        if (!Turn(point, desc))
        {
            return;
        }
        // The step is capped at the remaining distance and taken along the current heading, so the
        // tank does not overshoot the point.
        float step = Mathf.Min(desc.max_speed * Time.deltaTime, Flat(point - transform.position).magnitude);
        transform.position += transform.rotation * Vector3.forward * step;
    }

    void AimAndFire(Description desc)
    {
        PrefabSetup model = m_Setup.prefabSetup;
        if (model == null || model.turretObject == null)
        {
            return;
        }
        Transform turret = model.turretObject.transform;
        // A turret_speed of 0 or less turns the turret at 360 degrees per second.
        float turn = (desc.turret_speed > 0 ? desc.turret_speed : 360f) * Time.deltaTime;
        if (target == null)
        {
            // With no target, the turret eases back to face the hull's forward direction.
            turret.localRotation = Quaternion.RotateTowards(turret.localRotation, Quaternion.identity, turn);
            return;
        }
        Vector3 dir = Flat(target.transform.position - turret.position);
        if (dir.sqrMagnitude < 0.0001f)
        {
            return;
        }
        Quaternion look = Quaternion.LookRotation(dir);
        turret.rotation = Quaternion.RotateTowards(turret.rotation, look, turn);

        // Range is measured horizontally from the turret. Firing needs alignment within
        // FIRE_ANGLE, range and reload all at once.
        if (Quaternion.Angle(turret.rotation, look) < FIRE_ANGLE && dir.magnitude <= desc.range && IsReloaded(desc))
        {
            m_Shooting.Fire();
            shots++;
        }
    }

    // clip_size shots clip_reload apart, then reload_speed for the next clip; the reloader cuts both.
    bool IsReloaded(Description desc)
    {
        int level = m_Setup.GetEquipLevel(EQUIP_TYPE.RELOADER);
        // With clip_size 3, shots 0, 3, 6 wait RealReload, and shots 1, 2, 4, 5 wait
        // RealClipReload, both counted from LastFireTime. A clip_size of 0 or less counts as 1.
        float wait = shots % Mathf.Max(1, desc.clip_size) == 0 ? desc.RealReload(level) : desc.RealClipReload(level);
        return Time.time >= m_Shooting.LastFireTime + wait;
    }

    static Vector3 Flat(Vector3 v)
    {
        v.y = 0;
        return v;
    }
}
