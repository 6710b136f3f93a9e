// Stand-in for the Unity player loop (UnityEngine): EngineLoop is the host's API (scene loading, prefabs, resources,
// frames, pausing, quitting, input); it sends the messages by reflection to the scripts' private or public methods of
// that name, runs the coroutines and the deferred Destroy. Also Time, Input, Application, RuntimePlatform and
// UnityEngine.SceneManagement. An exception thrown by a script is written to the log and the loop goes on, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	public static class EngineLoop
	{
		/// <summary>
		/// Each Step moves the clock forward by exactly this many seconds, however much real time
		/// passes. In Unity, a frame's length follows the real time it took.
		/// </summary>
		public static float FrameTime { get; set; } = 1f / 30;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly List<GameObject> prefabs = new List<GameObject>();
		static readonly List<MonoBehaviour> updaters = new List<MonoBehaviour>(), fixers = new List<MonoBehaviour>(), laters = new List<MonoBehaviour>();
		static List<MonoBehaviour> starts = new List<MonoBehaviour>(), loadQueue;
		static List<Coroutine> onFrame = new List<Coroutine>(), onFixed = new List<Coroutine>(), onEnd = new List<Coroutine>();
		internal static double time, fixedTime;
		internal static int frame;
		internal static float delta;
		static bool inFixed;
		static int stale;
		static Vector2 pointer;
		static GameObject over;

		public static void LoadScene(Action build)
		{
			foreach (var g in objects.ToArray()) if (!g.destroyed && !g.asset && g.transform.p is null && !g.keep) DestroyNow(g);
			var q = loadQueue = new List<MonoBehaviour>();
			try { build(); }
			finally { loadQueue = null; }
			foreach (var mb in q) { mb.queued = false; Refresh1(mb); }
		}

		public static GameObject NewPrefab(string name) { var g = new GameObject(name, 0); prefabs.Add(g); return g; }
		public static void AddResource(string path, Object asset) => resources[path] = asset;

		public static void Step()
		{
			frame++;
			double target = time + FrameTime;
			while (fixedTime + Time.fixedDeltaTime <= target + 1e-7)
			{
				fixedTime += Time.fixedDeltaTime;
				Time.now = fixedTime; delta = Time.fixedDeltaTime; inFixed = true;
				RunStarts();
				Each(fixers, "FixedUpdate");
				Physics.Simulate();
				var l = onFixed; onFixed = new List<Coroutine>();
				foreach (var c in l) if (!c.done) Advance(c);
				inFixed = false;
			}
			Time.now = time = target; delta = FrameTime;
			RunStarts();
			Each(updaters, "Update");
			var f = onFrame; onFrame = new List<Coroutine>();
			foreach (var c in f)
				if (!c.done) { if (frame > c.mark && Time.now >= c.until && (c.wait == null || c.wait.done) && (c.custom == null || !c.custom.keepWaiting)) Advance(c); else onFrame.Add(c); }
			RunStarts();
			Each(laters, "LateUpdate");
			var e = onEnd; onEnd = new List<Coroutine>();
			foreach (var c in e) if (!c.done) Advance(c);
			while (destroyQueue.Count > 0) { var d = destroyQueue.ToArray(); destroyQueue.Clear(); foreach (var o in d) DestroyNow(o); }
			if (stale > 0)
			{
				stale = 0;
				objects.RemoveAll(g => g.destroyed || g.asset);
				foreach (var u in new[] { updaters, fixers, laters }) u.RemoveAll(m => m.destroyed);
			}
		}

		public static void Run(float seconds)
		{
			double end = time + seconds - 1e-6;
			while (time < end) Step();
		}

		public static void Quit()
		{
			SendToActive("OnApplicationQuit");
			PlayerPrefs.Save();
		}

		// The app goes to the background (true) or comes back (false).
		public static void Pause(bool paused) => SendToActive("OnApplicationPause", paused);

		static void SendToActive(string message, object arg = null)
		{
			foreach (var g in objects.ToArray())
				if (!g.destroyed && g.activeInHierarchy) foreach (var c in g.comps.ToArray()) if (c is MonoBehaviour mb) Send(mb, message, arg);
		}

		public static void Reset()
		{
			foreach (var g in objects.Concat(prefabs).Concat(resources.Values.OfType<GameObject>()).ToArray())
				foreach (var s in Subtree(g)) { s.destroyed = true; foreach (var c in s.comps) { c.destroyed = true; (c as MonoBehaviour)?.StopAllCoroutines(); } }
			foreach (var r in resources.Values) if (!(r is null)) r.destroyed = true;
			objects.Clear(); prefabs.Clear(); resources.Clear(); destroyQueue.Clear(); axes.Clear();
			updaters.Clear(); fixers.Clear(); laters.Clear(); starts.Clear(); loadQueue = null;
			onFrame.Clear(); onFixed.Clear(); onEnd.Clear();
			time = fixedTime = Time.now = 0; frame = 0; delta = 0; stale = 0;
			FrameTime = 1f / 30; Time.fixedDeltaTime = 0.02f;
			pointer = default;
			over = null;
			Physics.Clear();
			PlayerPrefs.Forget();
		}

		// Input from the host: reaches the enabled handlers of the first object, from this one up, that has some.
		public static void Click(GameObject go)
		{
			PointerDown(go);
			PointerUp(go);
			Fire<IPointerClickHandler>(go, (h, d) => h.OnPointerClick(d));
		}
		public static void PointerDown(GameObject go)
		{
			if (go is null) return;
			pointer = go.transform.position;
			// The pointer comes onto the object before it presses it.
			if (!ReferenceEquals(over, go)) PointerEnter(go);
			Fire<IPointerDownHandler>(go, (h, d) => h.OnPointerDown(d));
		}
		public static void PointerUp(GameObject go)
		{
			Fire<IPointerUpHandler>(go, (h, d) => h.OnPointerUp(d));
		}
		public static void PointerEnter(GameObject go) { over = go; Fire<IPointerEnterHandler>(go, (h, d) => h.OnPointerEnter(d)); }
		public static void PointerExit(GameObject go) { over = null; Fire<IPointerExitHandler>(go, (h, d) => h.OnPointerExit(d)); }
		public static void Drag(GameObject go, Vector2 screenPos)
		{
			pointer = screenPos;
			Fire<IDragHandler>(go, (h, d) => h.OnDrag(d));
		}
		public static void Type(GameObject go, string text)
		{
			var f = go?.GetComponent<InputField>();
			if (f == null || !f.live) return;
			f.text = text;
		}
		public static void SetAxis(string name, float value) => axes[name] = value;

		static void Fire<T>(GameObject go, Action<T, PointerEventData> call) where T : class
		{
			if (go is null || !go.activeInHierarchy) return;
			var data = new PointerEventData { position = pointer };
			for (var t = go.transform; !(t is null); t = t.p)
			{
				var hs = t.gameObject.comps.Where(c => c is T && c is MonoBehaviour mb && mb.live).ToArray();
				if (hs.Length == 0) continue;
				foreach (var h in hs) Catch(() => call(h as T, data));
				return;
			}
		}
		static void Catch(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }

		// Scene bookkeeping and the life-cycle messages.
		internal static List<GameObject> Subtree(GameObject go)
		{
			var l = new List<GameObject> { go };
			for (int i = 0; i < l.Count; i++) foreach (var k in l[i].transform.kids) l.Add(k.gameObject);
			return l;
		}
		internal static void Enter(GameObject go)
		{
			foreach (var g in Subtree(go)) if (g.asset) { g.asset = false; objects.Add(g); }
			Refresh(go);
		}
		internal static void Leave(GameObject go) { foreach (var g in Subtree(go)) g.asset = true; stale++; }
		internal static void Refresh(GameObject go)
		{
			if (go.asset) return;
			foreach (var g in Subtree(go)) for (int i = 0; i < g.comps.Count; i++) Refresh1(g.comps[i]);
		}
		internal static void Refresh1(Component c)
		{
			var go = c.gameObject;
			if (c.destroyed || go.asset) return;
			bool act = go.activeInHierarchy;
			if (c is Collider col) { Physics.Update(col); return; }
			if (c is Rigidbody rb && act) Physics.Body(rb);
			if (!(c is MonoBehaviour mb)) return;
			if (!mb.awoken && act)
			{
				if (loadQueue != null) { if (!mb.queued) { mb.queued = true; loadQueue.Add(mb); } return; }
				mb.awoken = true;
				var t = mb.GetType();
				if (Method(t, "Update") != null) updaters.Add(mb);
				if (Method(t, "FixedUpdate") != null) fixers.Add(mb);
				if (Method(t, "LateUpdate") != null) laters.Add(mb);
				Send(mb, "Awake");
				act = go.activeInHierarchy && !mb.destroyed;
			}
			if (!mb.awoken) return;
			bool live = act && mb.enabled;
			if (live && !mb.live)
			{
				mb.live = true;
				Send(mb, "OnEnable");
				if (!mb.started && !mb.startQueued) { mb.startQueued = true; starts.Add(mb); }
			}
			else if (!live && mb.live) { mb.live = false; Send(mb, "OnDisable"); }
			if (!act) mb.StopAllCoroutines();
		}

		internal static void DestroyNow(Object o)
		{
			if (o is null || o.destroyed) return;
			if (o is GameObject go)
			{
				var all = Subtree(go);
				foreach (var g in all) foreach (var mb in g.comps.OfType<MonoBehaviour>().ToArray()) if (mb.live) { mb.live = false; Send(mb, "OnDisable"); }
				foreach (var g in all) foreach (var mb in g.comps.OfType<MonoBehaviour>().ToArray()) if (mb.awoken) Send(mb, "OnDestroy");
				foreach (var g in all) foreach (var c in g.comps) { c.destroyed = true; (c as MonoBehaviour)?.StopAllCoroutines(); if (c is Collider col) Physics.Remove(col); }
				foreach (var g in all) g.destroyed = true;
				go.transform.Link(null);
				stale++;
			}
			else if (o is Component c)
			{
				// This stub leaves a Transform in place and logs nothing. Unity also refuses to
				// destroy it, but it logs an error.
				if (c is Transform) return;
				if (c is MonoBehaviour mb)
				{
					if (mb.live) { mb.live = false; Send(mb, "OnDisable"); }
					if (mb.awoken) Send(mb, "OnDestroy");
					mb.StopAllCoroutines();
				}
				c.destroyed = true;
				if (c is Collider col) Physics.Remove(col);
				c.gameObject.comps.Remove(c);
				stale++;
			}
			else o.destroyed = true;
		}

		internal static IEnumerable<T> Live<T>() where T : Object
		{
			for (int i = 0; i < objects.Count; i++)
			{
				var g = objects[i];
				if (g.destroyed || !g.activeInHierarchy) continue;
				if (g is T gt) yield return gt;
				foreach (var c in g.comps) if (c is T t && !c.destroyed) yield return t;
			}
		}

		internal static GameObject Find(string path)
		{
			var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0) return null;
			var rest = string.Join("/", parts.Skip(1));
			foreach (bool roots in new[] { true, false })
			{
				if (!roots && path.StartsWith("/")) break;
				foreach (var g in objects)
					if (!g.destroyed && g.name == parts[0] && (g.transform.p is null) == roots && g.activeInHierarchy)
					{
						var t = rest.Length == 0 ? g.transform : g.transform.Find(rest);
						if (!(t is null) && t.gameObject.activeInHierarchy) return t.gameObject;
					}
			}
			return null;
		}

		internal static void Message(GameObject go, string message, object arg)
		{
			if (!go.activeInHierarchy) return;
			var l = go.comps;
			for (int i = 0, n = l.Count; i < n && i < l.Count; i++) if (l[i] is MonoBehaviour mb && mb.awoken && !mb.destroyed) Send(mb, message, arg);
		}

		sealed class Msg { internal MethodInfo m; internal bool arg; }
		static readonly Dictionary<(Type, string), Msg> methods = new Dictionary<(Type, string), Msg>();
		static Msg Method(Type t, string name)
		{
			if (methods.TryGetValue((t, name), out var r)) return r;
			for (var b = t; r == null && b != null && b != typeof(MonoBehaviour); b = b.BaseType)
				foreach (var m in b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					var ps = m.GetParameters();
					// Only methods with no parameter, or with one Collider or bool parameter, are
					// found. So a method taking a Collision, such as OnCollisionEnter, is never
					// called here, though Unity sends it.
					if (m.Name == name && (ps.Length == 0 || (ps.Length == 1 && (ps[0].ParameterType == typeof(Collider) || ps[0].ParameterType == typeof(bool))))) { r = new Msg { m = m, arg = ps.Length == 1 }; break; }
				}
			return methods[(t, name)] = r;
		}
		internal static void Send(MonoBehaviour mb, string name, object arg = null)
		{
			var msg = Method(mb.GetType(), name);
			if (msg == null) return;
			try { if (msg.m.Invoke(mb, msg.arg ? new[] { arg } : null) is IEnumerator e) mb.StartCoroutine(e); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}
		static void Each(List<MonoBehaviour> list, string name)
		{
			for (int i = 0, n = list.Count; i < n; i++) { var mb = list[i]; if (mb.live && mb.started && !mb.destroyed) Send(mb, name); }
		}
		static void RunStarts()
		{
			while (starts.Count > 0)
			{
				var l = starts; starts = new List<MonoBehaviour>();
				foreach (var mb in l)
				{
					mb.startQueued = false;
					if (mb.live && !mb.started && !mb.destroyed) { mb.started = true; Send(mb, "Start"); }
				}
			}
		}

		// Coroutines: a stack of enumerators (a yielded IEnumerator runs at once) that waits on what the top one yields;
		// null, WaitForSeconds and WaitUntil/WaitWhile are checked each frame after Update, from the next frame on.
		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!mb.gameObject.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!"); return null; }
			var c = new Coroutine { owner = mb };
			c.stack.Push(routine);
			(mb.routines ??= new HashSet<Coroutine>()).Add(c);
			Advance(c);
			return c;
		}
		internal static void Finish(Coroutine c) { c.done = true; c.owner.routines?.Remove(c); }
		static void Advance(Coroutine c)
		{
			while (!c.done)
			{
				if (c.stack.Count == 0) { Finish(c); return; }
				var top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Finish(c); return; }
				if (c.done) return;
				if (!more) { c.stack.Pop(); continue; }
				var y = top.Current;
				if (y is IEnumerator n && !(y is CustomYieldInstruction)) { c.stack.Push(n); continue; }
				if (y is WaitForFixedUpdate) onFixed.Add(c);
				else if (y is WaitForEndOfFrame) onEnd.Add(c);
				else
				{
					c.mark = inFixed ? frame - 1 : frame;
					c.until = y is WaitForSeconds w ? Time.now + w.seconds : 0;
					c.wait = y as Coroutine;
					c.custom = y as CustomYieldInstruction;
					onFrame.Add(c);
				}
				return;
			}
		}
	}

	public static class Time
	{
		internal static double now;
		public static float time => (float)now;
		public static float deltaTime => EngineLoop.delta;
		/// <summary>
		/// It always equals deltaTime, since this stub has no time scale to leave out.
		/// </summary>
		public static float unscaledDeltaTime => EngineLoop.delta;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		/// <summary>
		/// This is the simulated clock since Reset, not the wall-clock time Unity reports.
		/// </summary>
		public static float realtimeSinceStartup => (float)now;
		public static int frameCount => EngineLoop.frame;
	}

	public static class Input
	{
		/// <summary>
		/// An axis that was never set gives 0 in this stub, whereas Unity throws for an axis not
		/// set up in the Input Manager. Values stay as SetAxis left them, with no smoothing or
		/// gravity.
		/// </summary>
		public static float GetAxis(string axisName) => EngineLoop.axes.TryGetValue(axisName, out var v) ? v : 0;
	}

	public enum RuntimePlatform { OSXPlayer, WindowsPlayer, IPhonePlayer, LinuxPlayer }

	public static class Application
	{
		public static string persistentDataPath
		{
			get
			{
				// The path comes from an environment variable, falling back to a folder under
				// local application data, and is created if absent. Unity builds it from the
				// company and product names.
				var p = Environment.GetEnvironmentVariable("SNAKE_DATA_PATH");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SnakeGame");
				Directory.CreateDirectory(p);
				return p;
			}
		}
		/// <summary>
		/// It never gives IPhonePlayer, and any system other than Windows or macOS counts as Linux.
		/// Unity reports the platform the player actually runs on.
		/// </summary>
		public static RuntimePlatform platform =>
			OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
	}
}

namespace UnityEngine.SceneManagement
{
	// The scripts import this namespace but call none of its members; scenes are loaded by EngineLoop.LoadScene.
	public static class SceneManager { }
}
