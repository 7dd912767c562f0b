// Stand-in for UnityEngine.Component, Behaviour, MonoBehaviour and Transform: hierarchy, local/world pose, coroutines, invokes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject go;
		internal bool awake, started, live;
		public GameObject gameObject => go;
		public Transform transform => go?.transform;
		public T GetComponent<T>() => go.GetComponent<T>();
		public Component GetComponent(Type t) => go.GetComponent(t);
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
		public void SendMessage(string m, object v = null, SendMessageOptions o = 0) => go.SendMessage(m, v, o);
		public void BroadcastMessage(string m, object v = null, SendMessageOptions o = 0) => go.BroadcastMessage(m, v, o);
		public void SendMessageUpwards(string m, object v = null, SendMessageOptions o = 0) => go.SendMessageUpwards(m, v, o);
	}

	public class Behaviour : Component
	{
		internal bool en = true;
		public bool enabled
		{
			get => en;
			set
			{
				if (en == value) return;
				en = value;
				if (value && go != null) EngineLoop.Activate(go, this);
				else if (live) { live = false; EngineLoop.Call(this, "OnDisable"); }
			}
		}
		public bool isActiveAndEnabled => en && go.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator e)
		{
			if (!go.activeInHierarchy && !go.asset) { Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!"); return null; }
			var c = new Coroutine { owner = this };
			c.stack.Push(e); EngineLoop.coroutines.Add(c); c.Step(); return c;
		}
		public void StopAllCoroutines() { foreach (var c in EngineLoop.coroutines) if (c.owner == this) c.done = true; }
		public void Invoke(string m, float t) => InvokeRepeating(m, t, -1);
		public void InvokeRepeating(string m, float t, float rate) => EngineLoop.invokes.Add((this, m, Time.time + t, rate));
		public void CancelInvoke() => EngineLoop.invokes.RemoveAll(i => i.mb == this);
	}

	public class Transform : Component, IEnumerable
	{
		internal Vector3 lp, ls = Vector3.one;
		internal Quaternion lr = Quaternion.identity;
		internal Transform parent_;
		internal List<Transform> children = new List<Transform>();

		public Transform parent { get => parent_; set => SetParent(value); }
		public int childCount => children.Count;
		public Transform GetChild(int i) => children[i];
		/// <summary>
		/// Enumerates a copy taken when the loop starts, so children added or removed meanwhile are
		/// not seen; Unity's enumerator reads children by index as it goes.
		/// </summary>
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
		public void SetParent(Transform p, bool worldPositionStays = true)
		{
			for (var x = p; x != null; x = x.parent_) if (x == this) return;
			if (p == parent_) return;
			bool was = go.activeInHierarchy;
			Vector3 wp = position, s = lossyScale; Quaternion wr = rotation;
			parent_?.children.Remove(this);
			parent_ = p; p?.children.Add(this);
			if (worldPositionStays) { position = wp; rotation = wr; ls = Div(s, p == null ? Vector3.one : p.lossyScale); }
			if (was && !go.activeInHierarchy) EngineLoop.Deactivate(go);
			else if (!was) EngineLoop.Activate(go);
		}
		static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? a.x : a.x / b.x, b.y == 0 ? a.y : a.y / b.y, b.z == 0 ? a.z : a.z / b.z);
		public Transform Find(string path)
		{
			var t = this;
			foreach (var n in path.Split('/')) if ((t = t.children.FirstOrDefault(c => c.name == n)) == null) return null;
			return t;
		}

		public Vector3 localPosition { get => lp; set => lp = value; }
		public Quaternion localRotation { get => lr; set => lr = value; }
		public Vector3 localScale { get => ls; set => ls = value; }
		public Vector3 position { get => parent_ == null ? lp : parent_.TransformPoint(lp); set => lp = parent_ == null ? value : parent_.InverseTransformPoint(value); }
		public Quaternion rotation { get => parent_ == null ? lr : parent_.rotation * lr; set => lr = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value; }
		public Vector3 eulerAngles => rotation.eulerAngles;
		/// <summary>
		/// Multiplies scales axis by axis and ignores parent rotation; Unity derives lossyScale
		/// from the full matrix, so rotated parents with non-uniform scale give other values.
		/// </summary>
		public Vector3 lossyScale => parent_ == null ? ls : Vector3.Scale(parent_.lossyScale, ls);
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;
		public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
		public Vector3 InverseTransformPoint(Vector3 p) => Div(Quaternion.Inverse(rotation) * (p - position), lossyScale);
	}
}
