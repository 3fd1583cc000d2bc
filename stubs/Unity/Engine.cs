// Stands in for Unity's player loop: the host API `Engine` (frames, scenes, input), Time, Input, Application, Debug, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		internal class SceneData { public string name; public bool loaded = true; }

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<Object> dying = new List<Object>();
		internal static List<Action> animEvents = new List<Action>();
		internal static List<SceneData> scenes = new List<SceneData>();
		static List<(string name, LoadSceneMode mode)> loads = new List<(string, LoadSceneMode)>();
		internal static SceneData active, keep = new SceneData { name = "DontDestroyOnLoad" };
		internal static int frame;
		internal static HashSet<KeyCode> keys = new HashSet<KeyCode>(), nextKeys = new HashSet<KeyCode>();
		internal static bool mouse, nextMouse;

		public static bool quitRequested;

		/// <summary>The scenes that hold objects: DontDestroyOnLoad first, then the loaded scenes in load order.</summary>
		public static IEnumerable<Scene> Scenes
		{
			get { return new[] { keep }.Concat(scenes).Select(s => new Scene(s)).Where(s => s.GetRootGameObjects().Length > 0).ToList(); }
		}

		public static void Reset(string persistentDataPath)
		{
			for (int i = 0; i < 5; i++) foreach (GameObject g in objects.Where(g => g.transform.parentT == null).ToList()) DestroyNow(g);
			foreach (GameObject g in objects) g.destroyed = true;
			objects.Clear(); behaviours.Clear(); coroutines.Clear(); dying.Clear(); animEvents.Clear();
			scenes.Clear(); loads.Clear(); active = null;
			keys.Clear(); nextKeys.Clear(); mouse = nextMouse = false;
			Resources.cache.Clear();
			EventSystems.EventSystem.current = new EventSystems.EventSystem();
			Time.time = 0; frame = 0; quitRequested = false;
			Random.rng = new System.Random(1);
			Application.persistentDataPath = persistentDataPath;
		}

		public static void PressKey(KeyCode k) { nextKeys.Add(k); }
		/// <summary>The mouse button 0 is down (pressed and released) during the next frame.</summary>
		public static void Click() { nextMouse = true; }

		public static void Run(float seconds)
		{
			for (int n = (int)Math.Ceiling(seconds * 60 - 0.001); n > 0; n--) Frame();
		}

		public static void RunUntilIdle()
		{
			// Until one simulated second has passed with no web request pending.
			float end = Time.time + 600, idle = Time.time;
			while (Time.time < end && Time.time - idle < 1 - 1e-4f)
			{
				WWW.Wait();
				Frame();
				if (WWW.pending.Count > 0) idle = Time.time;
			}
		}

		public static void Frame()
		{
			frame++;
			Time.time += Time.deltaTime;
			keys = nextKeys; nextKeys = new HashSet<KeyCode>();
			mouse = nextMouse; nextMouse = false;
			// Destroys from between frames (a Player command, Unity's input of the last frame) end before the loads, as in Unity.
			foreach (Object o in dying.ToList()) { dying.Remove(o); DestroyNow(o); }
			foreach (var l in loads.ToList()) { loads.Remove(l); Guard(() => Build(l.name, l.mode)); }
			Starts();
			foreach (MonoBehaviour b in behaviours.ToList())
				if (b.started && b.on && b.Live) Call(b, "Update");
			foreach (Coroutine c in coroutines.ToList())
				if (!c.done && c.Ready()) c.Step();
			foreach (Action a in animEvents.ToList()) { animEvents.Remove(a); Guard(a); }
			// A coroutine waiting for the end of the frame resumes after the Starts of the behaviours enabled before it.
			if (coroutines.Any(c => !c.done && c.endOfFrame)) Starts();
			foreach (Coroutine c in coroutines.ToList())
				if (!c.done && c.endOfFrame) { c.endOfFrame = false; c.Step(); }
			for (int i = 0; i < 10 && dying.Count > 0; i++)
			{
				List<Object> now = dying.ToList();
				dying.Clear();
				foreach (Object o in now) DestroyNow(o);
			}
			coroutines.RemoveAll(c => c.done);
			keys.Clear(); mouse = false;
		}

		static void Starts()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				List<MonoBehaviour> due = behaviours.Where(b => !b.started && b.on && b.Live).ToList();
				if (due.Count == 0) break;
				foreach (MonoBehaviour b in due)
					if (!b.started && b.on && b.Live)
					{
						b.started = true;
						if (Call(b, "Start") is IEnumerator e) b.StartCoroutine(e);
					}
			}
		}

		internal static void Guard(Action a)
		{
			try { a(); }
			catch (Exception e) { Debug.LogException(e is TargetInvocationException t ? t.InnerException : e); }
		}

		// Unity's messages: the most-derived declared method of that name, private ones too.
		static Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		internal static MethodInfo Method(Type type, string name, int args)
		{
			if (methods.TryGetValue((type, name, args), out MethodInfo m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.FirstOrDefault(x => x.Name == name && (args < 0 || x.GetParameters().Length == args));
			return methods[(type, name, args)] = m;
		}
		internal static object Call(Behaviour b, string name, params object[] args)
		{
			MethodInfo m = Method(b.GetType(), name, args.Length);
			object r = null;
			if (m != null) Guard(() => r = m.Invoke(b, args.Length == 0 ? null : args));
			return r;
		}

		internal static void Destroy(Object o)
		{
			if (o is null || o.destroyed || o.dying) return;
			o.dying = true;
			dying.Add(o);
		}
		internal static void DestroyNow(Object o)
		{
			if (o is null || o.destroyed) return;
			if (o is Component c && !(o is Transform))
			{
				Gone(c);
				c.go.comps.Remove(c);
				return;
			}
			GameObject g = o as GameObject ?? (o as Transform)?.go;
			if (g == null) { o.destroyed = true; return; }
			List<GameObject> tree = g.Tree().ToList();
			foreach (GameObject x in tree) foreach (Component k in x.comps.ToList()) Gone(k);
			foreach (GameObject x in tree) { x.destroyed = true; objects.Remove(x); }
			Transform.Move(null, g.transform, 0);
		}
		static void Gone(Component c)
		{
			if (c.destroyed) return;
			if (c is Behaviour b)
			{
				if (b.Live && b.on) Call(b, "OnDisable");
				if (b.awake) Call(b, "OnDestroy");
				if (b is MonoBehaviour m) { m.StopAllCoroutines(); behaviours.Remove(m); }
			}
			c.destroyed = true;
		}

		internal static void KeepOnLoad(Object o)
		{
			GameObject g = o as GameObject ?? (o as Component)?.go;
			if (g != null) g.Root().sceneData = keep;
		}

		internal static void Activate(GameObject g)
		{
			foreach (GameObject x in g.Tree().ToList())
				if (x.activeInHierarchy) foreach (Behaviour b in x.comps.OfType<Behaviour>().ToList()) if (!b.destroyed) b.Wake();
		}

		// Coroutines
		internal static Coroutine StartCo(MonoBehaviour owner, IEnumerator e, string method)
		{
			if (e == null) return null;
			if (!owner.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner, root = e, method = method };
			c.stack.Push(e);
			coroutines.Add(c);
			c.Step();
			return c;
		}
		internal static void StopCo(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (Coroutine c in coroutines) if (c.owner == (object)owner && which(c)) c.done = true;
		}

		// Scenes
		internal static SceneData ActiveSceneData()
		{
			if (active == null || !active.loaded) { active = new SceneData { name = "Untitled" }; scenes.Add(active); }
			return active;
		}
		internal static void Load(string name, LoadSceneMode mode) { loads.Add((name, mode)); }
		internal static void Unload(SceneData s)
		{
			foreach (GameObject g in objects.Where(g => g.transform.parentT == null && g.sceneData == s).ToList()) DestroyNow(g);
			s.loaded = false;
			scenes.Remove(s);
			if (active == s) active = scenes.FirstOrDefault();
		}
		static void Build(string name, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single) foreach (SceneData s in scenes.ToList()) Unload(s);
			SceneData sd = new SceneData { name = name };
			scenes.Add(sd);
			if (mode == LoadSceneMode.Single || active == null) active = sd;
			// No scene file is read. The stub finds the game's MonoBehaviour named after the scene
			// and puts it on one open root object, which then fills its fields with placeholders,
			// whereas Unity loads the scene's saved objects.
			Type t = Placeholders.Script(name);
			GameObject root = new GameObject(name) { open = true, sceneData = sd };
			if (t == null) Debug.LogError("Scene '" + name + "': no script named " + name);
			else root.AddComponent(t);
		}
	}

	public class YieldInstruction { }
	public class WaitForEndOfFrame : YieldInstruction { }
	public class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal string method;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done, endOfFrame;
		internal int frame;
		internal object wait;
		internal float until;

		internal bool Ready()
		{
			if (endOfFrame) return false;
			if (wait is WWW w) return w.isDone;
			if (wait is Coroutine c) return c.done;
			if (wait is WaitForSeconds) return Time.time >= until - 1e-4f;
			return frame < Engine.frame;
		}

		internal void Step()
		{
			frame = Engine.frame;
			wait = null;
			while (!done)
			{
				if (owner.destroyed || !owner.go.activeInHierarchy) { done = true; return; }
				IEnumerator top = stack.Peek();
				bool more = false;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); done = true; return; }
				if (!more)
				{
					stack.Pop();
					if (stack.Count == 0) done = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator sub) { stack.Push(sub); continue; }
				wait = y;
				if (y is WaitForSeconds s) until = Time.time + s.seconds;
				endOfFrame = y is WaitForEndOfFrame;
				return;
			}
		}
	}

	public static class Time
	{
		/// <summary>
		/// deltaTime is fixed at one sixtieth of a second, whereas Unity's varies with the time
		/// each frame really took.
		/// </summary>
		public static float deltaTime { get { return 1f / 60; } }
		public static float time { get; internal set; }
		/// <summary>
		/// This is the simulated game time, unlike Unity, where it counts real seconds since the
		/// player started.
		/// </summary>
		public static float realtimeSinceStartup { get { return time; } }
	}

	public static class Input
	{
		/// <summary>
		/// A key given to Engine.PressKey reads as both down and up in the same single frame,
		/// whereas Unity reports a key's down and its up in separate frames.
		/// </summary>
		public static bool GetKeyUp(KeyCode key) { return Engine.keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return Engine.keys.Contains(key); }
		/// <summary>
		/// Only button 0 is tracked; any other button always reads as not held, unlike Unity.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && Engine.mouse; }
	}

	public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32 }

	public static class Application
	{
		public static string persistentDataPath { get; internal set; } = "";
		/// <summary>
		/// The version is fixed here, while Unity returns the one set in the project's player
		/// settings.
		/// </summary>
		public static string version { get { return "1.0"; } }
		/// <summary>
		/// Quit only raises Engine.quitRequested for the host to check, whereas Unity's Quit ends
		/// the player.
		/// </summary>
		public static void Quit() { Engine.quitRequested = true; }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		public static void LogException(Exception e) { Console.Error.WriteLine("Exception: " + e); }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal Engine.SceneData data;
		internal Scene(Engine.SceneData d) { data = d; }
		public string name { get { return data?.name; } }
		public GameObject[] GetRootGameObjects()
		{
			Engine.SceneData d = data;
			return Engine.objects.Where(g => g.transform.parentT == null && g.sceneData == d && !g.destroyed).ToArray();
		}
	}

	public static class SceneManager
	{
		/// <summary>The scene is built at the start of the next frame, as in Unity.</summary>
		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.Load(sceneName, mode); }
	}
}
