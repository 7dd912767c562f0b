// Stand-in for the Unity player loop, Time, Debug, coroutines and attributes: one simulated frame per Frame(dt), messages by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		public static Func<bool> IsServerActive = () => false;
		internal static List<(Object o, float at)> destroyQueue = new List<(Object, float)>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<(MonoBehaviour mb, string m, float at, float rate)> invokes = new List<(MonoBehaviour, string, float, float)>();
		internal static int deferring;
		internal static bool inFrame;
		internal static event Action OnReset;
		internal static readonly object Missing = new object();
		static float fixedAcc;
		static readonly Dictionary<(Type, string), (MethodInfo, bool)> methods = new Dictionary<(Type, string), (MethodInfo, bool)>();

		// Calls message m (any visibility) on c; an IEnumerator result runs as a coroutine. Returns Missing when c has no such method.
		internal static object Call(Component c, string m, object arg = null)
		{
			var t = c.GetType();
			if (!methods.TryGetValue((t, m), out var e))
			{
				for (var x = t; x != typeof(MonoBehaviour) && x != null && e.Item1 == null; x = x.BaseType)
					e.Item1 = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(k => k.Name == m && k.GetParameters().Length < 2);
				methods[(t, m)] = e = (e.Item1, e.Item1?.GetCustomAttributes().Any(a => a.GetType().Name is "ServerCallbackAttribute" or "ServerAttribute") == true);
			}
			var (mi, server) = e;
			if (mi == null) return Missing;
			// Methods carrying an attribute named Server or ServerCallback return quietly here,
			// and none run while IsServerActive keeps its default of false; UNet and Mirror log a
			// warning when a [Server] method is called off the server.
			if (server && !IsServerActive()) return null;
			try
			{
				var ps = mi.GetParameters();
				var r = mi.Invoke(c, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
				return r is IEnumerator i && c is MonoBehaviour b ? b.StartCoroutine(i) : r;
			}
			catch (TargetInvocationException x) { Debug.LogError(x.InnerException); }
			catch (ArgumentException x) { Debug.LogError("Failed to call " + m + " on " + t.Name + ": " + x.Message); }
			return null;
		}

		internal static bool SendTo(GameObject g, string m, object v)
		{
			bool r = false;
			if (!g.asset && g.activeInHierarchy)
				foreach (var c in g.comps.OfType<MonoBehaviour>().ToList()) if (!c.destroyed && Call(c, m, v) != Missing) r = true;
			return r;
		}

		// Awake and OnEnable for what just became active (one component, or the object and its active children).
		internal static void Activate(GameObject g, Component only = null)
		{
			if (g.asset || deferring > 0 || !g.activeInHierarchy) return;
			foreach (var c in only != null ? new List<Component> { only } : g.comps.ToList())
			{
				if (!(c is MonoBehaviour b) || b.destroyed) continue;
				if (!b.awake) { b.awake = true; Call(b, "Awake"); }
				if (b.en && !b.live && g.activeInHierarchy && !b.destroyed) { b.live = true; Call(b, "OnEnable"); }
			}
			if (only == null) foreach (var t in g.transform.children.ToList()) Activate(t.go);
		}

		internal static void Deactivate(GameObject g)
		{
			foreach (var c in g.comps.ToList()) if (c.live) { c.live = false; Call(c, "OnDisable"); }
			foreach (var c in coroutines) if (c.owner.go == g) c.done = true;
			foreach (var t in g.transform.children.ToList()) Deactivate(t.go);
		}

		internal static void DestroyNow(Object o)
		{
			if (!o) return;
			if (o is Transform) Debug.LogError("Can't destroy Transform component of '" + o.name + "'.");
			else if (o is GameObject g) { g.transform.parent_?.children.Remove(g.transform); g.transform.parent_ = null; Kill(g); }
			else if (o is Component c) { Kill(c); c.go.comps.Remove(c); }
			else o.destroyed = true;
		}
		static void Kill(GameObject g)
		{
			foreach (var t in g.transform.children.ToList()) Kill(t.go);
			foreach (var c in g.comps.ToList()) Kill(c);
			g.destroyed = true; GameObject.all.Remove(g);
		}
		static void Kill(Component c)
		{
			if (c.live) { c.live = false; Call(c, "OnDisable"); }
			if (c.awake) Call(c, "OnDestroy");
			c.destroyed = true;
		}

		static void Each(string m, bool start = false)
		{
			foreach (var b in GameObject.all.ToList().SelectMany(g => g.comps.OfType<MonoBehaviour>().ToList()))
				if (b.live && !b.destroyed && b.started != start) { b.started = true; Call(b, m); }
		}

		public static void Frame(float dt = 1 / 60f)
		{
			inFrame = true;
			Time.frameCount++;
			Time.time += Time.deltaTime = dt;
			Each("Start", true);
			// Fixed steps run until the accumulated time is used up, with no cap; Unity limits
			// catch-up per frame with Time.maximumDeltaTime. Example: Frame(0.1f) with
			// fixedDeltaTime 0.02 runs FixedUpdate five times.
			for (fixedAcc += Time.deltaTime; fixedAcc >= Time.fixedDeltaTime - 1e-5f; fixedAcc -= Time.fixedDeltaTime)
			{
				Time.deltaTime = Time.fixedDeltaTime;
				// Time.time keeps the frame's value during FixedUpdate here; Unity returns
				// Time.fixedTime when it is read inside FixedUpdate.
				Each("FixedUpdate");
				Physics.Step(Time.fixedDeltaTime);
			}
			Time.deltaTime = dt;
			Each("Update");
			foreach (var c in coroutines.ToList()) c.Tick();
			coroutines.RemoveAll(c => c.done);
			foreach (var i in invokes.ToList())
				if (!i.mb) invokes.Remove(i);
				else if (Time.time >= i.at - 1e-4f && invokes.Remove(i))
				{
					if (i.rate > 0) invokes.Add((i.mb, i.m, i.at + i.rate, i.rate));
					Call(i.mb, i.m);
				}
			Each("LateUpdate");
			for (var due = Due(); due.Count > 0; due = Due()) foreach (var o in due) DestroyNow(o);
			inFrame = false;
			SceneManager.LoadPending();
			Input.EndFrame();
		}
		static List<Object> Due()
		{
			var d = destroyQueue.Where(e => Time.time >= e.at - 1e-4f).ToList();
			destroyQueue.RemoveAll(d.Contains);
			return d.Select(e => e.o).ToList();
		}

		public static void Run(float seconds, float dt = 1 / 60f) { for (float t = dt; t < seconds + dt / 2; t += dt) Frame(dt); }
		public static void SetFocus(bool focus) { foreach (var g in GameObject.all.ToList()) SendTo(g, "OnApplicationFocus", focus); }
		public static void Quit() { foreach (var g in GameObject.all.ToList()) SendTo(g, "OnApplicationQuit", null); }

		public static void Reset()
		{
			foreach (var g in GameObject.all.Where(g => g.transform.parent_ == null).ToList()) DestroyNow(g);
			GameObject.all.Clear(); destroyQueue.Clear(); coroutines.Clear(); invokes.Clear();
			deferring = 0; fixedAcc = 0; inFrame = false;
			Time.time = Time.deltaTime = 0; Time.frameCount = 0; Time.fixedDeltaTime = 0.02f;
			SceneManager.Clear(); Resources.cache.Clear();
			OnReset?.Invoke();
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction { internal float s; public WaitForSeconds(float seconds) { s = seconds; } }
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		object wait; float until; int frame;
		internal void Tick()
		{
			if (done || (done = !owner || !owner.go.activeInHierarchy && !owner.go.asset)) return;
			if (Time.frameCount > frame && (wait is Coroutine c ? c.done : !(wait is WaitForSeconds) || Time.time >= until - 1e-4f)) Step();
		}
		// Runs to the next yield; a yielded IEnumerator (a CustomYieldInstruction too) runs nested.
		internal void Step()
		{
			while (!done)
			{
				var top = stack.Peek();
				try { if (!top.MoveNext()) { stack.Pop(); if (done = stack.Count == 0) foreach (var p in EngineLoop.coroutines.ToList()) if (p.wait == this) p.Step(); continue; } }
				catch (Exception e) { Debug.LogError(e); done = true; return; }
				wait = top.Current; frame = Time.frameCount;
				if (wait is IEnumerator n) { stack.Push(n); continue; }
				if (wait is WaitForSeconds w) until = Time.time + w.s;
				return;
			}
		}
	}

	public static class Debug
	{
		/// <summary>
		/// Writes to standard output; LogWarning and LogError only add a text prefix and no stack
		/// trace, unlike Unity's log.
		/// </summary>
		public static void Log(object m) => Console.WriteLine(m);
		public static void LogFormat(string f, params object[] a) => Log(string.Format(f, a));
		public static void LogWarning(object m) => Log("Warning: " + m);
		public static void LogError(object m) => Log("Error: " + m);
		public static void LogErrorFormat(string f, params object[] a) => LogError(string.Format(f, a));
		public static void LogException(Exception e) => LogError(e);
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1;
		public RequireComponent(Type a, Type b = null) { m_Type0 = a; m_Type1 = b; }
	}
}
namespace UnityEngine.Serialization
{
	/// <summary>
	/// The name is thrown away and no oldName property exists, unlike Unity's attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)] public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string n) { } }
}
