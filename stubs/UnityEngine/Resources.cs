// Stand-in for the Unity engine: Resources (assets read from <ContentRoot>/Resources) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal byte[] data;
		public string text => data == null ? "" : StripBom(Encoding.UTF8.GetString(data));
		public byte[] bytes => data;
		public override string ToString() => text;

		static string StripBom(string s) => s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
	}

	public static class Resources
	{
		// Extension -> kind of asset, in the order Load tries them.
		static readonly (string ext, Type type)[] kinds =
		{
			(".prefab.json", typeof(GameObject)),
			(".png", typeof(Texture2D)),
			(".mat.json", typeof(Material)),
			(".xml", typeof(TextAsset)), (".txt", typeof(TextAsset)), (".json", typeof(TextAsset)), (".bytes", typeof(TextAsset)),
			(".wav", typeof(AudioClip)), (".ogg", typeof(AudioClip)), (".mp3", typeof(AudioClip)),
		};

		// Loaded assets, so loading the same path again gives the same object (until unloaded or destroyed).
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static Object Load(string path) => Load(path, typeof(Object));

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (string.IsNullOrEmpty(path)) return null;
			string root = Path.Combine(Host.ContentRoot, "Resources");
			foreach (var (ext, type) in kinds)
			{
				if (!systemTypeInstance.IsAssignableFrom(type)) continue;
				string file = Path.Combine(root, path + ext);
				string key = file + "|" + type.Name;
				if (cache.TryGetValue(key, out Object cached) && cached != null) return cached;
				if (!File.Exists(file)) continue;
				Object asset = LoadFile(file, type, path);
				if (asset == null) continue;
				cache[key] = asset;
				return asset;
			}
			return null;
		}

		static Object LoadFile(string file, Type type, string path)
		{
			string name = Path.GetFileName(path);
			if (type == typeof(GameObject)) return SceneLoader.LoadPrefab(file, name);
			if (type == typeof(Texture2D))
			{
				var tex = new Texture2D(2, 2);
				if (!tex.LoadImage(File.ReadAllBytes(file))) return null;
				tex.name = name;
				return tex;
			}
			if (type == typeof(TextAsset)) return new TextAsset { name = name, data = File.ReadAllBytes(file) };
			if (type == typeof(Material)) return LoadMaterial(file, name);
			if (type == typeof(AudioClip)) return AudioClip.FromFile(file, name);
			return null;
		}

		// A material file: {"shader": "Unlit/Transparent", "color": [r, g, b, a]}; the colour is optional.
		static Material LoadMaterial(string file, string name)
		{
			using var doc = System.Text.Json.JsonDocument.Parse(File.ReadAllText(file));
			var root = doc.RootElement;
			var mat = new Material(Shader.Find(root.TryGetProperty("shader", out var sh) ? sh.GetString() : null)) { name = name };
			if (root.TryGetProperty("color", out var c))
			{
				var a = c.EnumerateArray().Select(e => e.GetSingle()).ToArray();
				mat.color = new Color(a[0], a[1], a[2], a.Length > 3 ? a[3] : 1f);
			}
			return mat;
		}

		public static Object[] FindObjectsOfTypeAll(Type type) =>
			Object.AllLiveObjects().Where(type.IsInstanceOfType).ToArray();

		// Drops the loaded-asset table; assets still referenced stay alive, later loads read the files again.
		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			op.onComplete = () =>
			{
				cache.Clear();
				GC.Collect();
			};
			Engine.AddAsync(op);
			return op;
		}

		internal static void ClearCache() => cache.Clear();
	}
}
