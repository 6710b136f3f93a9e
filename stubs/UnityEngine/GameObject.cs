// Stand-in for Unity's GameObject, Component, Behaviour and MonoBehaviour with its coroutines and yield
// instructions (UnityEngine). EngineLoop sends the messages and runs the coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> comps = new List<Component>();
		internal bool asset, keep, self = true;

		public GameObject(string name = "New Game Object") : this(name, 0) { EngineLoop.Enter(this); }
		internal GameObject(string name, int limbo) { base.name = name; asset = true; transform = new Transform(); Attach(transform); }

		public Transform transform { get; }
		public GameObject gameObject => this;
		/// <summary>
		/// Any string is taken as a tag here, and any int as a layer. Unity throws when a tag is
		/// not defined in the project, and rejects layers outside 0 to 31 with an error.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf => self;
		public bool activeInHierarchy
		{
			get { for (var t = transform; !(t is null); t = t.p) if (!t.gameObject.self) return false; return !asset; }
		}
		public void SetActive(bool value)
		{
			if (self == value) return;
			bool was = activeInHierarchy;
			self = value;
			if (was != activeInHierarchy) EngineLoop.Refresh(this);
		}
		public static GameObject Find(string name) => EngineLoop.Find(name);

		internal void Attach(Component c) { c.go = this; c.tr = transform; comps.Add(c); }
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.type) is null) AddComponent(r.type);
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			EngineLoop.Refresh1(c);
			return c;
		}
		public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
		public T GetComponent<T>() { foreach (var c in comps) if (c is T t) return t; return default; }
		public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
			EngineLoop.Subtree(this).Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.comps.OfType<T>()).ToArray();
	}

	public class Component : Object
	{
		internal GameObject go;
		internal Transform tr;
		public GameObject gameObject => go;
		public Transform transform => tr;
		public override string name { get => go?.name; set => go.name = value; }
		public string tag { get => go.tag; set => go.tag = value; }
		public bool CompareTag(string tag) => go.tag == tag;
		public T GetComponent<T>() => go.GetComponent<T>();
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool enabled
		{
			get => m_Enabled;
			set { if (m_Enabled == value) return; m_Enabled = value; if (!(go is null)) EngineLoop.Refresh1(this); }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, live, started, startQueued, queued;
		internal HashSet<Coroutine> routines;

		public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);
		public void StopCoroutine(Coroutine routine) { if (routine?.owner == this) EngineLoop.Finish(routine); }
		public void StopAllCoroutines()
		{
			if (routines == null) return;
			foreach (var c in routines) c.done = true;
			routines.Clear();
		}
	}

	public class YieldInstruction { }
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal long mark;
		internal double until;
		internal Coroutine wait;
		internal CustomYieldInstruction custom;
	}
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => !predicate();
	}
}
