// Stand-in for UnityEngine's Animator, AudioSource, ParticleSystem and renderers: they keep state and show nothing.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Animator : MonoBehaviour
    {
        public Dictionary<string, string> clipEnd;
        public float clipLength = 0.25f;
        public float speed = 1f;
        string pending;
        float left;

        // Enabling enters the default state: its clip is the one mapped to "enable".
        void OnEnable() { SetTrigger("enable"); }

        public void SetTrigger(string name)
        {
            string msgs = null;
            if (clipEnd != null) clipEnd.TryGetValue(name, out msgs);
            pending = msgs;
            left = clipLength;
        }

        void Update()
        {
            if (pending == null || (left -= Time.deltaTime * speed) > 0) return;
            string msgs = pending;
            pending = null;
            foreach (string m in msgs.Split(','))
                if (m.Trim().Length > 0) gameObject.SendMessage(m.Trim(), SendMessageOptions.DontRequireReceiver);
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public void Play() { }
        public void PlayOneShot(AudioClip clip) { }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Clear() { }
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material mat;
        int matOwner;

        // Like Unity, each renderer gets its own material the first time it is asked for it, so copies share none.
        public Material material
        {
            get {
                int me = RuntimeHelpers.GetHashCode(this);
                if (mat == null || matOwner != me) {
                    mat = new Material { color = mat == null ? Color.white : mat.color };
                    matOwner = me;
                }
                return mat;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public void Clear() { }
    }
}
