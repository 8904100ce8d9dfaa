// Stand-in for the uniSWF Flash player: reading the placeholder swf files (Resources/<swf>.json), the loader cache and TextureManager
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace pumpkin.swf
{
	/// <summary>One parsed placeholder swf: its frame rate and symbols.</summary>
	internal class SwfDocument
	{
		public string path;
		public float fps = 24f;
		public Dictionary<string, SymbolDef> symbols = new Dictionary<string, SymbolDef>();
	}

	internal class SymbolDef
	{
		public string name;
		public Rect? bounds;
		public int frames = 1;
		public Dictionary<string, int> labels = new Dictionary<string, int>();
		public List<ChildDef> children = new List<ChildDef>();
	}

	internal class ChildDef
	{
		public string name, symbol, text, font, align;
		public Rect? bounds;
		public float x, y, scaleX = 1f, scaleY = 1f, rotation, size = 12f;
		public bool visible = true, bold, italic;
		public Color color = Color.black;
	}

	internal static class SwfParser
	{
		public static SwfDocument Parse(string path, string json)
		{
			var doc = new SwfDocument { path = path };
			using (var jd = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
			{
				var root = jd.RootElement;
				if (root.TryGetProperty("fps", out var fps))
					doc.fps = fps.GetSingle();
				if (root.TryGetProperty("symbols", out var symbols))
					foreach (var s in symbols.EnumerateObject())
						doc.symbols[s.Name] = ParseSymbol(s.Name, s.Value);
			}
			return doc;
		}

		static SymbolDef ParseSymbol(string name, JsonElement e)
		{
			var def = new SymbolDef { name = name, bounds = ReadRect(e, "bounds") };
			if (e.TryGetProperty("frames", out var f))
				def.frames = Math.Max(1, f.GetInt32());
			if (e.TryGetProperty("labels", out var labels))
				foreach (var l in labels.EnumerateObject())
					def.labels[l.Name] = Math.Clamp(l.Value.GetInt32(), 1, def.frames);
			if (e.TryGetProperty("children", out var children))
				foreach (var c in children.EnumerateArray())
					def.children.Add(ParseChild(c));
			return def;
		}

		static ChildDef ParseChild(JsonElement e)
		{
			var c = new ChildDef
			{
				name = ReadString(e, "name"),
				symbol = ReadString(e, "symbol"),
				text = ReadString(e, "text"),
				font = ReadString(e, "font"),
				align = ReadString(e, "align"),
				bounds = ReadRect(e, "bounds"),
				x = ReadFloat(e, "x", 0f),
				y = ReadFloat(e, "y", 0f),
				scaleX = ReadFloat(e, "scaleX", 1f),
				scaleY = ReadFloat(e, "scaleY", 1f),
				rotation = ReadFloat(e, "rotation", 0f),
				size = ReadFloat(e, "size", 12f),
			};
			if (e.TryGetProperty("visible", out var v) && v.ValueKind == JsonValueKind.False)
				c.visible = false;
			c.bold = e.TryGetProperty("bold", out var b) && b.ValueKind == JsonValueKind.True;
			c.italic = e.TryGetProperty("italic", out var i) && i.ValueKind == JsonValueKind.True;
			if (e.TryGetProperty("color", out var col))
				c.color = ReadColor(col);
			return c;
		}

		static string ReadString(JsonElement e, string key)
		{
			return e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
		}

		static float ReadFloat(JsonElement e, string key, float def)
		{
			return e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : def;
		}

		static Rect? ReadRect(JsonElement e, string key)
		{
			if (!e.TryGetProperty(key, out var v) || v.ValueKind != JsonValueKind.Array || v.GetArrayLength() != 4)
				return null;
			return new Rect(v[0].GetSingle(), v[1].GetSingle(), v[2].GetSingle(), v[3].GetSingle());
		}

		/// <summary>"#rrggbb", "#rrggbbaa" or [r, g, b(, a)] in 0..1.</summary>
		static Color ReadColor(JsonElement v)
		{
			if (v.ValueKind == JsonValueKind.Array)
				return new Color(v[0].GetSingle(), v[1].GetSingle(), v[2].GetSingle(), v.GetArrayLength() > 3 ? v[3].GetSingle() : 1f);
			string s = v.GetString()?.TrimStart('#') ?? "";
			if (s.Length != 6 && s.Length != 8)
				return Color.black;
			float Part(int i) => Convert.ToInt32(s.Substring(i, 2), 16) / 255f;
			return new Color(Part(0), Part(2), Part(4), s.Length == 8 ? Part(6) : 1f);
		}
	}

	/// <summary>The raw swf data cache (MovieClipPlayer.rootResourceLoader): file text by swf path.</summary>
	public class SwfResourceLoader
	{
		readonly Dictionary<string, string> _loaded = new Dictionary<string, string>();

		/// <summary>Loads Resources/&lt;swf&gt;.json under Host.ContentRoot; null (and an error in the log) when absent.</summary>
		public string loadSWF(string swf)
		{
			if (string.IsNullOrEmpty(swf))
				return null;
			if (_loaded.TryGetValue(swf, out var text))
				return text;
			// This stub reads JSON text straight from disk with File.ReadAllText, unlike uniSWF,
			// which loads its exported swf data as a Unity resource.
			string file = Path.Combine(Host.ContentRoot, "Resources", swf + ".json");
			if (!File.Exists(file))
			{
				Debug.LogError("uniSWF: swf not found: " + swf);
				return null;
			}
			return _loaded[swf] = File.ReadAllText(file);
		}

		public void unloadSWF(string swf)
		{
			if (swf != null)
				_loaded.Remove(swf);
		}

		public IEnumerable<string> loadedSwfs => _loaded.Keys;

		internal void Clear() { _loaded.Clear(); }
	}

	/// <summary>Textures of the loaded swfs, by name "&lt;swf&gt;/atlas". Nothing is drawn, so only the names are kept.</summary>
	public class TextureManager
	{
		public static readonly TextureManager instance = new TextureManager();

		readonly HashSet<string> _textures = new HashSet<string>();

		internal void Register(string swf)
		{
			_textures.Add(swf + "/atlas");
		}

		public void clearTextureMatchingPrefix(string prefix)
		{
			if (prefix != null)
				_textures.RemoveWhere(t => t.StartsWith(prefix, StringComparison.Ordinal));
		}

		public IEnumerable<string> textureNames => _textures;

		internal void Clear() { _textures.Clear(); }
	}
}
