// Stand-in for UnityEngine.Object and GameObject: a registry of live objects, null once destroyed, deep-copy Instantiate, messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		static int ids;
		internal int id = ++ids;
		internal bool destroyed;
		string _name;
		public string name { get => this is Component c && c.go != null ? c.go.name : _name; set { if (this is Component c && c.go != null) c.go.name = value; else _name = value; } }
		public override string ToString() => name + " (" + GetType().Name + ")";
		static bool Dead(Object o) => (object)o == null || o.destroyed;
		public static implicit operator bool(Object o) => !Dead(o);
		public static bool operator ==(Object a, Object b) => (object)a == null || (object)b == null ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o is Object b ? this == b : o == null && Dead(this);
		public override int GetHashCode() => id;

		public static void Destroy(Object o, float t = 0f) { if (o) EngineLoop.destroyQueue.Add((o, Time.time + t)); }
		/// <summary>
		/// A child object marks its root as kept here, so the whole tree survives scene loads;
		/// Unity instead logs a warning that DontDestroyOnLoad only works for root GameObjects or
		/// components on root GameObjects.
		/// </summary>
		public static void DontDestroyOnLoad(Object o) { var g = o as GameObject ?? (o as Component)?.go; if (g) { var t = g.transform; while (t.parent_ != null) t = t.parent_; t.go.keep = true; } }
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		public static Object[] FindObjectsOfType(Type t) => GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.comps.Cast<Object>().Prepend(g)).Where(t.IsInstanceOfType).ToArray();

		public static T Instantiate<T>(T o) where T : Object => Clone(o, null, false, null, default);
		public static T Instantiate<T>(T o, Transform parent, bool worldPositionStays = false) where T : Object => Clone(o, parent, worldPositionStays, null, default);
		public static T Instantiate<T>(T o, Vector3 pos, Quaternion rot, Transform parent = null) where T : Object => Clone(o, parent, false, pos, rot);

		static T Clone<T>(T o, Transform parent, bool stays, Vector3? pos, Quaternion rot) where T : Object
		{
			if (!o) throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var src = o as GameObject ?? (o as Component)?.go;
			if (src == null) { Object c; try { c = (Object)Activator.CreateInstance(o.GetType(), true); } catch { c = (Object)RuntimeHelpers.GetUninitializedObject(o.GetType()); c.id = ++ids; } CopyFields(o, c, map); c.name = o.name + "(Clone)"; return (T)c; }
			var root = CloneTree(src, map);
			root.name = src.name + "(Clone)";
			var t = root.transform; var st = src.transform;
			if (parent != null) t.SetParent(parent, false);
			if (pos.HasValue) { t.position = pos.Value; t.rotation = rot; }
			else if (parent != null && stays) { t.position = st.position; t.rotation = st.rotation; }
			foreach (var k in map.Keys.OfType<Component>().ToList()) CopyFields(k, map[k], map);
			EngineLoop.Activate(root);
			return (T)map[o];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			var g = new GameObject(src.name, false, src.transform.GetType()) { layer = src.layer, activeSelf = src.activeSelf };
			Transform t = g.transform, st = src.transform;
			map[src] = g; map[st] = t;
			t.lp = st.lp; t.lr = st.lr; t.ls = st.ls;
			foreach (var c in src.comps.Skip(1))
			{
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				if (c is Behaviour b) ((Behaviour)n).en = b.en;
				n.go = g; g.comps.Add(n); map[c] = n;
			}
			foreach (var ch in st.children) CloneTree(ch.go, map).transform.SetParent(t, false);
			return g;
		}

		static readonly Type[] stops = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };
		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			for (var ty = from.GetType(); !stops.Contains(ty) && ty != typeof(object); ty = ty.BaseType)
				foreach (var f in ty.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsNotSerialized && Copyable(f.FieldType)) f.SetValue(to, Map(f.GetValue(from), map));
		}
		// Unity copies only serializable fields: others keep the value the constructor gave them. A
		// string map (an Animator's clip ends) is shared, as a clip asset would be.
		static bool Deep(Type t) => t.IsClass && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && t.IsSerializable && !(t.Namespace ?? "").StartsWith("System");
		static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		static bool Copyable(Type t) => t.IsValueType || t == typeof(string) || t == typeof(Dictionary<string, string>) || t.IsInterface || typeof(Object).IsAssignableFrom(t) || Deep(t)
			|| t.IsArray && Copyable(t.GetElementType()) || IsList(t) && Copyable(t.GetGenericArguments()[0]);
		static object Map(object v, Dictionary<object, object> map)
		{
			if (v == null || v is string || v.GetType().IsValueType) return v;
			if (map.TryGetValue(v, out var m) || v is Object) return m ?? v;
			if (v is Array a) { var r = (Array)a.Clone(); map[v] = r; for (int i = 0; i < r.Length; i++) r.SetValue(Map(a.GetValue(i), map), i); return r; }
			if (IsList(v.GetType())) { var r = (IList)Activator.CreateInstance(v.GetType()); map[v] = r; foreach (var e in (IList)v) r.Add(Map(e, map)); return r; }
			if (!Deep(v.GetType())) return v;
			var n = Activator.CreateInstance(v.GetType(), true);
			map[v] = n; CopyFields(v, n, map); return n;
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal static List<GameObject> all = new List<GameObject>();
		internal static bool loadingAsset;
		internal List<Component> comps = new List<Component>();
		internal bool asset, keep;
		public Transform transform => (Transform)comps[0];
		public GameObject gameObject => this;
		public int layer { get; set; }
		public bool activeSelf { get; internal set; } = true;
		public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent_ == null || transform.parent_.go.activeInHierarchy);

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] types) : this(name, loadingAsset, typeof(Transform)) { foreach (var t in types) AddComponent(t); }
		internal GameObject(string name, bool asset, Type tt)
		{
			this.name = name; this.asset = asset;
			var t = (Transform)Activator.CreateInstance(tt, true); t.go = this; comps.Add(t);
			if (!asset) all.Add(this);
		}

		public void SetActive(bool v)
		{
			bool was = activeInHierarchy; activeSelf = v;
			if (was && !activeInHierarchy) EngineLoop.Deactivate(this);
			else if (!was && activeInHierarchy) EngineLoop.Activate(this);
		}

		// "A/B" finds B under any active A; "/A/B" starts at a root.
		public static GameObject Find(string path)
		{
			var p = path.Trim('/').Split('/', 2);
			foreach (var g in all.ToList())
				if (g.name == p[0] && g.activeInHierarchy && (path[0] != '/' || g.transform.parent_ == null))
				{
					var r = p.Length == 1 ? g.transform : g.transform.Find(p[1]);
					if (r != null && r.go.activeInHierarchy) return r.go;
				}
			return null;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type t)
		{
			if (typeof(Transform).IsAssignableFrom(t))
			{	// a RectTransform replaces the Transform
				var o = transform; if (t.IsInstanceOfType(o)) return o;
				var n = (Transform)Activator.CreateInstance(t, true);
				n.go = this; n.lp = o.lp; n.lr = o.lr; n.ls = o.ls; n.parent_ = o.parent_; n.children = o.children;
				if (o.parent_ != null) o.parent_.children[o.parent_.children.IndexOf(o)] = n;
				foreach (var ch in n.children) ch.parent_ = n;
				comps[0] = n; o.destroyed = true; return n;
			}
			var c = (Component)Activator.CreateInstance(t, true);
			c.go = this; comps.Add(c);
			foreach (RequireComponent r in c.GetType().GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var q in new[] { r.m_Type0, r.m_Type1 })
					if (q != null && !q.IsAbstract && GetComponent(q) == null) AddComponent(q);
			EngineLoop.Activate(this, c);
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type t) => GetComponents(t).FirstOrDefault();
		public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
		public Component[] GetComponents(Type t) => comps.Where(c => t.IsInstanceOfType(c) && !c.destroyed).ToArray();
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var r = new List<T>();
			void Walk(GameObject g) { if (includeInactive || g.activeInHierarchy || g.asset) { r.AddRange(g.GetComponents<T>()); foreach (var c in g.transform.children) Walk(c.go); } }
			Walk(this); return r.ToArray();
		}
		/// <summary>
		/// Parents are searched whether or not their GameObject is active; Unity's
		/// GetComponentInParent skips inactive GameObjects unless includeInactive is true.
		/// </summary>
		public T GetComponentInParent<T>() { for (var x = transform; x != null; x = x.parent_) if (x.go.GetComponent<T>() is T c) return c; return default; }

		public void SendMessage(string m, object v = null, SendMessageOptions o = 0) => Need(x => EngineLoop.SendTo(this, m, x), m, v, o);
		public void BroadcastMessage(string m, object v = null, SendMessageOptions o = 0)
		{
			bool Walk(GameObject g, object x) { bool r = EngineLoop.SendTo(g, m, x); foreach (var c in g.transform.children.ToList()) r |= Walk(c.go, x); return r; }
			Need(x => Walk(this, x), m, v, o);
		}
		public void SendMessageUpwards(string m, object v = null, SendMessageOptions o = 0)
			=> Need(x => { bool r = false; for (var t = transform; t != null; t = t.parent_) r |= EngineLoop.SendTo(t.go, m, x); return r; }, m, v, o);
		// (name, SendMessageOptions) arrives as the value.
		void Need(Func<object, bool> send, string m, object v, SendMessageOptions o)
		{
			if (v is SendMessageOptions so) { o = so; v = null; }
			if (!send(v) && o == 0 && activeInHierarchy) Debug.LogError("SendMessage " + m + " has no receiver!");
		}
	}
}
