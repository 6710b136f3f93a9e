// Stand-in for Unity's Resources and TextAsset (UnityEngine): Load returns an asset the host registered with
// EngineLoop.AddResource, else reads <app folder>/Resources/<path>.json as a TextAsset or as a ScriptableObject filled
// from the JSON: serialized fields by name, nested [Serializable] classes, arrays, lists, enums (name or number),
// Color as {"r","g","b","a"} (a defaults to 1); an Object reference is a string loaded by that name (a missing Sprite,
// Material or AudioClip becomes a blank one named so), or a JSON object for an inline ScriptableObject.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
	}

	public static class Resources
	{
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static void UnloadUnusedAssets() { }

		static Object Load(string path, Type type)
		{
			if (EngineLoop.resources.TryGetValue(path, out var o) && type.IsInstanceOfType(o) && o != null) return o;
			var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
			if (!File.Exists(file)) return null;
			var text = File.ReadAllText(file);
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				var so = ScriptableObject.CreateInstance(type);
				so.name = Path.GetFileName(path);
				EngineLoop.resources[path] = so;
				using (var doc = JsonDocument.Parse(text)) Fill(so, doc.RootElement);
				return so;
			}
			if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
			return EngineLoop.resources[path] = new TextAsset(text) { name = Path.GetFileName(path) };
		}

		static void Fill(object target, JsonElement json)
		{
			foreach (var f in Ser.Fields(target.GetType()))
				if (json.TryGetProperty(f.Name, out var v)) f.SetValue(target, Read(v, f.FieldType));
		}

		static object Read(JsonElement v, Type t)
		{
			if (v.ValueKind == JsonValueKind.Null) return null;
			if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
			if (t == typeof(bool)) return v.GetBoolean();
			if (t.IsPrimitive) return Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
			if (typeof(Object).IsAssignableFrom(t))
			{
				if (v.ValueKind == JsonValueKind.Object && typeof(ScriptableObject).IsAssignableFrom(t)) { var so = ScriptableObject.CreateInstance(t); Fill(so, v); return so; }
				var name = v.GetString();
				var o = Load(name, t);
				if (o is null && (t == typeof(Sprite) || t == typeof(Material) || t == typeof(AudioClip)))
				{
					o = (Object)Activator.CreateInstance(t);
					o.name = name;
					EngineLoop.resources[name] = o;
				}
				return o;
			}
			var e = Ser.Item(t);
			if (t.IsArray)
			{
				var a = Array.CreateInstance(e, v.GetArrayLength());
				int i = 0;
				foreach (var x in v.EnumerateArray()) a.SetValue(Read(x, e), i++);
				return a;
			}
			if (e != null)
			{
				var l = (IList)Activator.CreateInstance(t);
				foreach (var x in v.EnumerateArray()) l.Add(Read(x, e));
				return l;
			}
			var n = t == typeof(Color) ? new Color(0, 0, 0) : Ser.New(t);
			Fill(n, v);
			return n;
		}
	}
}
