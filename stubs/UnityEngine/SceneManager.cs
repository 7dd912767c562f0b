// Stand-in for UnityEngine.SceneManagement: scenes are builders registered by the host; loading replaces all unkept objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }
	public struct Scene
	{
		public string name { get; internal set; }
		public bool isLoaded => name != null;
		public override string ToString() => name;
	}

	public static class SceneManager
	{
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static Scene active;
		static string pending;
		internal static float loadTime;
		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		public static void Register(string name, Action build) => builders[name] = build;
		public static Scene GetActiveScene() => active;
		/// <summary>
		/// Outside a frame the scene loads at once, before LoadScene returns; Unity always loads it
		/// on the next frame.
		/// </summary>
		public static void LoadScene(string name) { pending = name; if (!EngineLoop.inFrame) LoadPending(); }
		internal static void LoadPending()
		{
			var name = pending; pending = null;
			if (name == null) return;
			if (!builders.TryGetValue(name, out var build)) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered."); return; }
			foreach (var g in GameObject.all.Where(g => g.transform.parent == null && !g.keep).ToList()) EngineLoop.DestroyNow(g);
			EngineLoop.destroyQueue.RemoveAll(e => !e.o);
			active = new Scene { name = name }; loadTime = Time.time;
			Console.WriteLine("[scene] " + name);
			EngineLoop.deferring++;
			try { build(); }
			finally { EngineLoop.deferring--; }
			foreach (var g in GameObject.all.Where(g => g.transform.parent == null).ToList()) EngineLoop.Activate(g);
			sceneLoaded?.Invoke(active, LoadSceneMode.Single);
		}
		internal static void Clear() { builders.Clear(); active = default; pending = null; loadTime = 0; sceneLoaded = null; }
	}
}
