/*
 * Runs a pooled shell. Whenever it starts or is re-enabled, it clears its trail, restores its
 * collider, physics and renderer, and schedules its return to SpawnManager after maxLifeTime
 * seconds. On a trigger hit it ignores its owner, and the server applies either direct damage or
 * splash damage over desc.splash. When no client is active in this process, nearby bodies it has
 * authority over are pushed. The shell then disables its collider, freezes and hides until it is
 * pooled. SetOwner must run before any hit, because owner and desc come from it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;

public class ShellExplosion : MonoBehaviour
{
    public ParticleSystem m_ExplosionParticles;
    public const float m_ExplosionForce = 1000f;
    public const float m_ExplosionRadius = 5f;

	public float maxLifeTime = 2f;

	private GameObject owner;
	private int m_TankMask;

    void Start()
    {
        m_TankMask = LayerMask.GetMask("Players");

        Reset();
    }

    void OnEnable()
    {
        Reset();
    }

    void Reset()
    {
        // trail
        Transform trail = transform.Find("trail");
        if (trail != null)
        {
            TrailRenderer tr = trail.GetComponent<TrailRenderer>();
            if (tr != null)
            {
                tr.Clear();
            }
        }

        GetComponent<Collider>().enabled = true;
        GetComponent<Rigidbody>().isKinematic = false;
        if (GetComponent<Renderer>() != null)
        {
            GetComponent<Renderer>().enabled = true;
        }

        // The pending return targets this shell's own GameObject; if that object is destroyed in
        // the meantime, the null check skips it.
        StartCoroutine(Destroy(gameObject, maxLifeTime));
    }

    public IEnumerator Destroy(GameObject go, float timer)
    {
        yield return new WaitForSeconds(timer);
        if (go != null)
        {
            DestroyBullet(go);
        }
    }

    static void DestroyBullet(GameObject go)
    {
        SpawnManager.instance.UnSpawnObject(go);
    }

    Description desc;

    void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<Rigidbody>() != null && owner == other.GetComponent<Rigidbody>().gameObject)
        {
			return;
		}

        if (NetworkServer.active)
        {
            // A splash of zero damages only the touched collider. Any other value is the splash
            // radius, so 3 damages each Players-layer collider within 3 units.
            if (desc.splash == 0)
            {
                ApplyDamage(owner, other, transform.position, desc, true);
            }
            else
            {
                ApplySplashDamage(owner, transform.position, desc);
            }
        }

		// Explosion forces run only where no client is active, that is, on a server that is not
		// also a client.
		if(!NetworkClient.active) {
            PhysicForces();
		}

		// Disabling the collider and making the body kinematic stops further hits and movement
		// while the shell waits for its scheduled return.
		GetComponent<Collider>().enabled = false;
        GetComponent<Rigidbody>().isKinematic = true;
        if (GetComponent<Renderer>() != null)
        {
            GetComponent<Renderer>().enabled = false;
        }
    }

    void ApplyDamage(GameObject owner, Collider collider, Vector3 position, Description desc, bool showHitEffect)
    {
        Rigidbody targetRigidbody = collider.GetComponent<Rigidbody>();

        // Targets without a rigidbody or a TankHealth get at most the generic effect and take no
        // damage.
        if (!targetRigidbody)
        {
            if (showHitEffect)
            {
                GameManager.s_Instance.CallRpcEffect(m_ExplosionParticles.name, position);
            }
            return;
        }

        TankHealth targetHealth = targetRigidbody.GetComponent<TankHealth>();

        if (!targetHealth )
        {
            if (showHitEffect)
            {
                GameManager.s_Instance.CallRpcEffect(m_ExplosionParticles.name, position);
            }
            return;
        }

        if (showHitEffect)
        {
            targetHealth.CallRpcHitEffect(position, desc.id, m_ExplosionParticles.name);
        }

        // Damage comes from the shell's forward axis. The damage itself runs as a coroutine on the
        // owner's TankHealth, so a null owner deals none.
        Vector3 fromDirection = transform.rotation * Vector3.forward;

        if (owner != null)
        {
            TankHealth health = owner.GetComponent<TankHealth>();

            health.StartCoroutine(health.ApplyDamageCoroutine(fromDirection, position, targetHealth, desc, m_ExplosionParticles));
        }
    }

	public void SetOwner(GameObject gameObject) {
		this.owner = gameObject;
        this.desc = owner.GetComponent<TankSetup>().desc;
	}

    public void ApplySplashDamage(GameObject owner, Vector3 position, Description desc)
    {
        float range = desc.splash;

        GameManager.s_Instance.CallRpcEffect(m_ExplosionParticles.name, position);

        // Per-target hit effects are shown only when the explosion particle object carries an
        // ObjectConstraint. The general explosion effect above is sent in either case.
        var showHitEffect = m_ExplosionParticles.GetComponent<ObjectConstraint>() != null;

        Collider[] colliders = Physics.OverlapSphere(position, range, TankMask);
        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i].gameObject == owner)
            {
                continue;
            }

            ApplyDamage(owner, colliders[i], position, desc, showHitEffect);
        }
    }

    public static int TankMask
    {
        get
        {
            return LayerMask.GetMask("Players");
        }
    }

	private void ExplodeShell() {
        m_ExplosionParticles.Play();

        AudioSource audioSource = m_ExplosionParticles.GetComponent<AudioSource>();

        if (audioSource != null)
        {
            audioSource.Play();
        }

        PhysicForces();
    }

    void PhysicForces()
    {
        // Collect all the colliders in a sphere from the shell's current position to a radius of the explosion radius.
        Collider[] colliders = Physics.OverlapSphere(transform.position, m_ExplosionRadius, m_TankMask);

        // Go through all the colliders...
        for (int i = 0; i < colliders.Length; i++)
        {
            // ... and find their rigidbody.
            Rigidbody targetRigidbody = colliders[i].GetComponent<Rigidbody>();

            // If they don't have a rigidbody, go on to the next collider.
            if (!targetRigidbody)
                continue;

            // Bodies that this process lacks authority over are skipped.
            if (!targetRigidbody.GetComponent<NetworkIdentity>().hasAuthority)
            {
                continue;
            }

            // Add an explosion force.
            targetRigidbody.AddExplosionForce(m_ExplosionForce, transform.position, m_ExplosionRadius);
        }
    }
}
