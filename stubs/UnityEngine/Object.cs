// Stand-in for Unity's Object, ScriptableObject, Debug and the inspector attributes (UnityEngine,
// UnityEngine.Serialization). A destroyed object compares equal to null, as in Unity. Instantiate makes a deep
// copy of a hierarchy: new component instances (field initializers run), the serialized fields copied (public or
// [SerializeField], not [NonSerialized]; [Serializable] classes, arrays and lists deep-copied) and the references
// to objects inside the copied hierarchy pointed at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		internal readonly int id = ++lastId;
		internal bool destroyed;
		string m_Name = "";

		public virtual string name { get => m_Name; set => m_Name = value; }
		public override string ToString() => name + " (" + GetType().Name + ")";
		public override bool Equals(object other) => ReferenceEquals(this, other) || (other is null && destroyed);
		public override int GetHashCode() => id;
		public static bool operator ==(Object a, Object b) => a is null ? b is null || b.destroyed : b is null ? a.destroyed : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);

		public static void Destroy(Object obj) { if (!(obj is null)) EngineLoop.destroyQueue.Add(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (!(go is null)) go.transform.root.gameObject.keep = true;
		}
		public static T FindObjectOfType<T>() where T : Object => EngineLoop.Live<T>().FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => EngineLoop.Live<T>().ToArray();

		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, null, default);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, null, default);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, position, rotation);
	}

	public class ScriptableObject : Object
	{
		/// <summary>
		/// Only the constructor runs here. Unity's CreateInstance also calls the new object's Awake
		/// and OnEnable.
		/// </summary>
		public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } }
	public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	public sealed class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; public int order; }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute { internal readonly Type type; public RequireComponent(Type requiredComponent) { type = requiredComponent; } }

	public static class Debug
	{
		public static void Log(object message) => Write("", message);
		public static void LogWarning(object message) => Write("warning: ", message);
		public static void LogError(object message) => Write("error: ", message);
		/// <summary>
		/// Only the exception's type, message and first stack frame are written. Unity logs the
		/// whole exception with its full stack trace.
		/// </summary>
		public static void LogException(Exception e) => Write("error: ", e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n')[0].Trim());
		/// <summary>
		/// Each message becomes one line on standard output, with line breaks turned into spaces.
		/// Unity's console keeps multi-line messages and their stack traces.
		/// </summary>
		static void Write(string kind, object m) => Console.Out.WriteLine("[log] " + kind + (m?.ToString() ?? "Null").Replace("\r", "").Replace('\n', ' '));
	}

	// Unity's serialization rules, shared by Instantiate and the JSON assets of Resources.
	static class Ser
	{
		static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<Type, bool> plain = new Dictionary<Type, bool>();

		internal static FieldInfo[] Fields(Type t)
		{
			if (fields.TryGetValue(t, out var r)) return r;
			var l = new List<FieldInfo>();
			for (var b = t; b != null && b != typeof(object); b = b.BaseType)
				foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly && Ok(f.FieldType)) l.Add(f);
			return fields[t] = l.ToArray();
		}
		internal static Type Item(Type t) => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
		static bool Ok(Type t) => Item(t) is Type e ? (t.IsArray ? t.GetArrayRank() == 1 : true) && Item(e) == null && Leaf(e) : Leaf(t);
		static bool Leaf(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
			|| (t.IsSerializable && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly);
		internal static bool Plain(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (!t.IsValueType) return false;
			if (plain.TryGetValue(t, out var p)) return p;
			plain[t] = false;
			return plain[t] = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).All(f => Plain(f.FieldType));
		}
		internal static object New(Type t) => t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
			? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
	}

	static class Cloner
	{
		internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion rotation)
		{
			if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
			var src = original as GameObject ?? (original as Component)?.gameObject;
			if (src is null)
			{
				var o = (Object)Activator.CreateInstance(original.GetType(), true);
				Copy(original, o, null);
				o.name = original.name + "(Clone)";
				return o;
			}
			var map = new Dictionary<Object, Object>();
			var root = Tree(src, map);
			foreach (var kv in map) if (kv.Key is Component c && !(c is Transform)) Copy(c, kv.Value, map);
			root.name = src.name + "(Clone)";
			Transform t = root.transform, st = src.transform;
			if (parent is null) { t.lp = st.position; t.lr = st.rotation; }
			else t.Link(parent);
			if (position.HasValue) { t.lp = position.Value; t.lr = rotation; }
			if (parent is null || !parent.gameObject.asset) EngineLoop.Enter(root);
			return original is GameObject ? root : map[original];
		}

		static GameObject Tree(GameObject s, Dictionary<Object, Object> map)
		{
			var g = new GameObject(s.name, 0) { tag = s.tag, layer = s.layer, self = s.self };
			map[s] = g;
			map[s.transform] = g.transform;
			g.transform.lp = s.transform.lp; g.transform.lr = s.transform.lr; g.transform.ls = s.transform.ls;
			foreach (var c in s.comps)
				if (!(c is Transform)) { var n = (Component)Activator.CreateInstance(c.GetType(), true); g.Attach(n); map[c] = n; }
			foreach (var k in s.transform.kids) Tree(k.gameObject, map).transform.Link(g.transform);
			return g;
		}

		static void Copy(object s, object d, Dictionary<Object, Object> map)
		{
			foreach (var f in Ser.Fields(s.GetType())) f.SetValue(d, Val(f.GetValue(s), f.FieldType, map, 0));
		}

		static object Val(object v, Type t, Dictionary<Object, Object> map, int depth)
		{
			if (typeof(Object).IsAssignableFrom(t)) return v is Object o && o != null ? (map != null && map.TryGetValue(o, out var m) ? m : o) : null;
			if (Ser.Plain(t)) return v;
			// A UnityEvent field comes out empty in the copy. Unity's Instantiate keeps the
			// persistent listeners set in the inspector, though not listeners added at run time
			// with AddListener.
			if (typeof(UnityEventBase).IsAssignableFrom(t)) return Activator.CreateInstance(t);
			if (depth > 7) return null;
			var e = Ser.Item(t);
			if (t.IsArray)
			{
				var a = (Array)v;
				var r = Array.CreateInstance(e, a?.Length ?? 0);
				for (int i = 0; i < r.Length; i++) r.SetValue(Val(a.GetValue(i), e, map, depth + 1), i);
				return r;
			}
			if (e != null)
			{
				var r = (IList)Activator.CreateInstance(t);
				if (v != null) foreach (var x in (IList)v) r.Add(Val(x, e, map, depth + 1));
				return r;
			}
			var n = Ser.New(t);
			if (v != null) foreach (var f in Ser.Fields(t)) f.SetValue(n, Val(f.GetValue(v), f.FieldType, map, depth + 1));
			return n;
		}
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class FormerlySerializedAsAttribute : Attribute { }
}
