// Stand-in for UnityEngine.Resources and plain assets: text files and JSON prefab views read from <app>/Resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
		public override string ToString() => text;
	}
	/// <summary>
	/// An empty Sprite, unlike Unity's, which carries a texture, rect and pivot.
	/// </summary>
	public class Sprite : Object { }

	public static class Resources
	{
		internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		public static Object Load(string path) => Load(path, typeof(Object));
		public static Object Load(string path, Type type)
		{
			if (!cache.TryGetValue(path, out var o))
			{
				// Only .prefab.json, .json and .txt files are found here, while Unity's Resources
				// holds any imported asset type.
				var f = Path.Combine(AppContext.BaseDirectory, "Resources", path);
				if (File.Exists(f + ".prefab.json")) { cache[path] = null; o = LoadView(JObject.Parse(File.ReadAllText(f + ".prefab.json")), Path.GetFileName(path)); }
				else if (File.Exists(f + ".json")) o = new TextAsset(File.ReadAllText(f + ".json"));
				else if (File.Exists(f + ".txt")) o = new TextAsset(File.ReadAllText(f + ".txt"));
				if (o != null) o.name = Path.GetFileName(path);
				cache[path] = o;
			}
			return o != null && type.IsInstanceOfType(o) ? o : null;
		}

		// A prefab view: an asset outside the scene, built from its JSON tree.
		static GameObject LoadView(JObject j, string name = "View")
		{
			var sets = new List<(Component, JObject)>();
			bool was = GameObject.loadingAsset; GameObject.loadingAsset = true;
			try { var root = Build(j, null, sets, name); foreach (var (c, jo) in sets) Assign(c, jo, root); return root; }
			finally { GameObject.loadingAsset = was; }
		}

		static GameObject Build(JObject j, Transform parent, List<(Component, JObject)> sets, string name)
		{
			var go = new GameObject((string)j["name"] ?? name) { layer = (int?)j["layer"] ?? 0, activeSelf = (bool?)j["active"] ?? true };
			var t = go.transform;
			if (parent != null) t.SetParent(parent, false);
			foreach (JObject c in j["components"] ?? new JArray())
			{
				var ty = TypeOf((string)c["type"]);
				if (ty == null || !typeof(Component).IsAssignableFrom(ty)) { Debug.LogWarning("Prefab view " + go.name + ": unknown component " + c["type"]); continue; }
				sets.Add((go.GetComponent(ty) ?? go.AddComponent(ty), c));
			}
			t = go.transform;
			if (j["pos"] != null) t.localPosition = (Vector3)Conv(j["pos"], typeof(Vector3), null);
			if (j["rot"] != null) t.localRotation = (Quaternion)Conv(j["rot"], typeof(Quaternion), null);
			if (j["scale"] != null) t.localScale = (Vector3)Conv(j["scale"], typeof(Vector3), null);
			foreach (JObject ch in j["children"] ?? new JArray()) Build(ch, t, sets, "Child");
			return go;
		}

		// A type by full name, or a component or GameObject by short name, in any loaded assembly
		// (also the views' persistent UnityEvent calls).
		internal static Type TypeOf(string n)
		{
			if (!types.TryGetValue(n, out var t))
			{
				try { AppDomain.CurrentDomain.Load("Assembly-CSharp"); } catch { }
				types[n] = t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null); } })
					.FirstOrDefault(x => x.FullName == n || x.Name == n && (typeof(Component).IsAssignableFrom(x) || x == typeof(GameObject)));
			}
			return t;
		}

		static void Assign(Component c, JObject jo, GameObject root)
		{
			foreach (var p in jo.Properties())
			{
				if (p.Name == "type") continue;
				FieldInfo f = null; PropertyInfo pr = null;
				for (var x = c.GetType(); x != null && f == null && pr == null; x = x.BaseType)
				{ f = x.GetField(p.Name, All | BindingFlags.DeclaredOnly); pr = f == null ? x.GetProperty(p.Name, All | BindingFlags.DeclaredOnly) : null; }
				var mt = f?.FieldType ?? pr?.PropertyType;
				if (mt == null) { Debug.LogWarning("Prefab view: " + c.GetType().Name + " has no member " + p.Name); continue; }
				var add = mt.GetMethod("AddPersistent", new[] { typeof(string) });
				if (add != null)
				{
					var ev = f != null ? f.GetValue(c) : pr.GetValue(c);
					if (ev == null) { ev = Activator.CreateInstance(mt); if (f != null) f.SetValue(c, ev); else pr.SetValue(c, ev); }
					foreach (var s in p.Value is JArray a ? a.Select(v => (string)v) : new[] { (string)p.Value }) add.Invoke(ev, new object[] { s });
					continue;
				}
				var val = Conv(p.Value, mt, root);
				if (f != null) f.SetValue(c, val); else pr.SetValue(c, val);
			}
		}

		static float F(JToken a, int i, float d = 0) => a.Count() > i ? (float)a[i] : d;
		static object Conv(JToken v, Type t, GameObject root)
		{
			if (v.Type == JTokenType.Null) return null;
			if (t == typeof(Vector2)) return new Vector2(F(v, 0), F(v, 1));
			if (t == typeof(Vector3)) return new Vector3(F(v, 0), F(v, 1), F(v, 2));
			if (t == typeof(Quaternion)) return Quaternion.Euler(F(v, 0), F(v, 1), F(v, 2));
			if (t == typeof(Color)) return new Color(F(v, 0), F(v, 1), F(v, 2), F(v, 3, 1));
			if (t == typeof(Color32)) return new Color32((byte)F(v, 0), (byte)F(v, 1), (byte)F(v, 2), (byte)F(v, 3, 255));
			if (typeof(Object).IsAssignableFrom(t) && v.Type == JTokenType.String)
			{
				var s = (string)v;
				if (s.StartsWith("res:")) return Load(s.Substring(4), t);
				var x = s == "" ? root.transform : root.transform.Find(s);
				if (x == null) { Debug.LogWarning("Prefab view " + root.name + ": no path " + s); return null; }
				return t == typeof(GameObject) ? x.gameObject : x.GetComponent(t);
			}
			if (v is JArray arr && (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
			{
				var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				var items = arr.Select(e => Conv(e, et, root)).ToArray();
				if (t.IsArray) { var r = Array.CreateInstance(et, items.Length); for (int i = 0; i < items.Length; i++) r.SetValue(items[i], i); return r; }
				var l = (IList)Activator.CreateInstance(t); foreach (var i in items) l.Add(i); return l;
			}
			return v.ToObject(t);
		}
	}
}
