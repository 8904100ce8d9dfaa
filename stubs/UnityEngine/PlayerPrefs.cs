// Stand-in for the Unity engine: PlayerPrefs, kept in <persistentDataPath>/PlayerPrefs.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		// Each value is an int, a float or a string; the file keeps the kind: {"key": {"int": 1}}.
		static Dictionary<string, object> values;

		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null) Load();
				return values;
			}
		}

		internal static void Load()
		{
			values = new Dictionary<string, object>();
			string file = FilePath;
			if (!File.Exists(file)) return;
			try
			{
				using var doc = JsonDocument.Parse(File.ReadAllText(file));
				foreach (JsonProperty p in doc.RootElement.EnumerateObject())
				{
					foreach (JsonProperty kind in p.Value.EnumerateObject())
					{
						switch (kind.Name)
						{
							case "int": values[p.Name] = kind.Value.GetInt32(); break;
							case "float": values[p.Name] = kind.Value.GetSingle(); break;
							case "string": values[p.Name] = kind.Value.GetString(); break;
						}
					}
				}
			}
			catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is FormatException)
			{
				Debug.LogWarning("PlayerPrefs file unreadable, starting empty: " + e.Message);
			}
		}

		public static void Save()
		{
			var doc = new Dictionary<string, Dictionary<string, object>>();
			foreach (var kv in Values)
			{
				string kind = kv.Value is int ? "int" : kv.Value is float ? "float" : "string";
				doc[kv.Key] = new Dictionary<string, object> { [kind] = kv.Value };
			}
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, JsonSerializer.Serialize(doc, new JsonSerializerOptions { WriteIndented = true }));
		}

		static void Set(string key, object value)
		{
			Values[key] = value;
			// Every write here rewrites the whole file at once, and so do DeleteKey and DeleteAll.
			// Unity keeps changes in memory and writes them to disk on quit or on an explicit
			// Save.
			Save();
		}

		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value ?? "");

		// A value stored as another kind reads as the default, as in Unity.
		public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		public static int GetInt(string key) => GetInt(key, 0);
		public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
		public static float GetFloat(string key) => GetFloat(key, 0f);
		public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		public static string GetString(string key) => GetString(key, "");

		public static bool HasKey(string key) => Values.ContainsKey(key);

		public static void DeleteKey(string key)
		{
			if (Values.Remove(key)) Save();
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}
	}
}
