// Stand-in for UnityEngine physics: rigidbodies moved each fixed step, colliders as spheres, trigger enters, layer masks.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;
        public bool isKinematic;
        public float mass = 1f;
        internal Vector3 force;

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            Vector3 d = transform.position - explosionPosition;
            float dist = d.magnitude;
            if (isKinematic || dist > explosionRadius) return;
            // A radius of 0 here gives no force at any distance above zero, since the early return
            // above fires; Unity applies the full force wherever the body is when the radius is 0.
            force += (dist > 0 ? d / dist : Vector3.up) * explosionForce * (explosionRadius > 0 ? 1 - dist / explosionRadius : 1);
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        internal virtual float LocalRadius { get { return 0.5f; } }

        internal float Radius
        {
            get {
                Vector3 s = transform.lossyScale;
                return LocalRadius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        internal bool Live { get { return this && enabled && gameObject.activeInHierarchy; } }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override float LocalRadius { get { return radius; } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        /// <summary>
        /// A box is treated as a sphere whose radius is half its largest side, so corners and flat
        /// faces do not match Unity's box shape.
        /// </summary>
        internal override float LocalRadius { get { return Math.Max(size.x, Math.Max(size.y, size.z)) / 2; } }
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        internal override float LocalRadius { get { return radius; } }
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Players" };

        public int value;

        public static implicit operator int(LayerMask m) { return m.value; }
        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }

        public static int NameToLayer(string name) { return Array.IndexOf(names, name); }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames) {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    public static class Physics
    {
        const float gravityY = -9.81f;
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static bool Overlap(Collider a, Vector3 center, float radius)
        {
            return (a.transform.position - center).magnitude < a.Radius + radius;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
        {
            var hits = new List<Collider>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
                if (c.Live && (layerMask & (1 << c.gameObject.layer)) != 0 && Overlap(c, position, radius))
                    hits.Add(c);
            return hits.ToArray();
        }

        internal static void Step(float dt)
        {
            foreach (Rigidbody b in Object.FindObjectsOfType<Rigidbody>()) {
                if (!b || !b.gameObject.activeInHierarchy) continue;
                if (b.isKinematic) { b.force = Vector3.zero; continue; }
                b.velocity += b.force * (dt / b.mass);
                b.force = Vector3.zero;
                if (b.useGravity) b.velocity.y += gravityY * dt;
                b.transform.position += b.velocity * dt;
            }

            var live = new List<Collider>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
                if (c.Live) live.Add(c);
            var now = new HashSet<(Collider, Collider)>();
            var entered = new List<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++) {
                    Collider a = live[i], b = live[j];
                    // Any two overlapping live colliders on different objects raise OnTriggerEnter
                    // here, with no isTrigger flag or rigidbody required; Unity sends trigger
                    // messages only when one collider is a trigger and a rigidbody is involved.
                    if (a.gameObject == b.gameObject || !Overlap(a, b.transform.position, b.Radius)) continue;
                    now.Add((a, b));
                    if (!touching.Contains((a, b)) && !touching.Contains((b, a))) entered.Add((a, b));
                }
            touching = now;
            foreach (var (a, b) in entered) {
                if (a && b) a.gameObject.SendMessage("OnTriggerEnter", b, SendMessageOptions.DontRequireReceiver);
                if (a && b) b.gameObject.SendMessage("OnTriggerEnter", a, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
