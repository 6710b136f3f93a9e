// Stand-in for Unity's PlayerPrefs (UnityEngine): kept in <Application.persistentDataPath>/PlayerPrefs.json, read on
// first use and written on Save() and on EngineLoop.Quit().
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> data;
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
		static Dictionary<string, object> Data
		{
			get
			{
				if (data != null) return data;
				data = new Dictionary<string, object>();
				try
				{
					if (File.Exists(FilePath))
						using (var doc = JsonDocument.Parse(File.ReadAllText(FilePath)))
							foreach (var p in doc.RootElement.EnumerateObject())
								data[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.TryGetInt32(out var i) ? i : (object)p.Value.GetSingle();
				}
				catch (JsonException) { }
				return data;
			}
		}
		public static int GetInt(string key, int defaultValue = 0) => Data.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
		public static void SetInt(string key, int value) => Data[key] = value;
		public static string GetString(string key, string defaultValue = "") => Data.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
		public static void SetString(string key, string value) => Data[key] = value;
		public static void Save() { if (data != null) File.WriteAllText(FilePath, JsonSerializer.Serialize(data)); }
		/// <summary>
		/// Drops the cached keys without saving, so the next access reads the file again; Unity's
		/// PlayerPrefs has no such member.
		/// </summary>
		internal static void Forget() => data = null;
	}
}
