using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using pumpkin.display;

/// <summary>
/// Extension helpers used across the game. Screen positions are stage pixels, y down; the position
/// of a clip on screen is the centre of its bounds.
/// </summary>
public static class Ext
{
	#region Strings

	/// <summary>
	/// Ids are stored lower-cased, so the key is lower-cased too. A missing key returns the key.
	/// </summary>
	public static string Localize(this string key)
	{
		Localization.LocalString ls;
		if (Localization.activeLanguage == null || string.IsNullOrEmpty(key) || !Localization.activeLanguage.strings.TryGetValue(key.ToLower(), out ls))
		{
			return key;
		}
		return ls.text;
	}

	public static string UppercaseFirst(this string s)
	{
		if (string.IsNullOrEmpty(s))
			return s;
		return char.ToUpper(s[0]) + s.Substring(1);
	}

	public static string LowercaseFirst(this string s)
	{
		if (string.IsNullOrEmpty(s))
			return s;
		return char.ToLower(s[0]) + s.Substring(1);
	}

	public static string ToLowerString(this AnimalBase.AreaENum area)
	{
		return area.ToString().ToLower();
	}

	public static string ToLowerString(this char c)
	{
		return char.ToLower(c).ToString();
	}

	#endregion Strings

	#region Collections

	public static void ClearAndTrim<T>(this List<T> list)
	{
		if (list == null)
			return;
		list.Clear();
		list.TrimExcess();
	}

	public static void SafetyClear<K, V>(this Dictionary<K, V> dic)
	{
		if (dic != null)
			dic.Clear();
	}

	public static T GetRandomItem<T>(this List<T> list)
	{
		return list[UnityEngine.Random.Range(0, list.Count)];
	}

	public static KeyValuePair<K, V> First<K, V>(this Dictionary<K, V> dic)
	{
		foreach (var pair in dic)
			return pair;
		throw new InvalidOperationException("dictionary is empty");
	}

	public static T Max<T>(T[] items) where T : IComparable<T>
	{
		T max = items[0];
		foreach (T item in items)
		{
			if (item.CompareTo(max) > 0)
				max = item;
		}
		return max;
	}

	public static string ToDebugString(this Dictionary<string, string> dic)
	{
		var parts = new List<string>();
		foreach (var pair in dic)
			parts.Add(pair.Key + "=" + pair.Value);
		return "{" + string.Join(", ", parts.ToArray()) + "}";
	}

	#endregion Collections

	#region MovieClips

	/// <summary>
	/// With multiply the new scale compounds the current one, otherwise it replaces it.
	/// </summary>
	public static void SetScale(this MovieClip mc, float scale, bool multiply = true)
	{
		if (multiply)
		{
			mc.scaleX *= scale;
			mc.scaleY *= scale;
		}
		else
		{
			mc.scaleX = scale;
			mc.scaleY = scale;
		}
	}

	static Vector2 GlobalScale(DisplayObject o)
	{
		Vector2 s = Vector2.one;
		for (; o != null; o = o.parent)
		{
			s.x *= o.scaleX;
			s.y *= o.scaleY;
		}
		return s;
	}

	/// <summary>
	/// Pixels relative to the parent's origin: the parent's scale counts, its position does not.
	/// </summary>
	static Vector2 ToParentPixels(MovieClip mc, Vector2 p)
	{
		Vector2 s = GlobalScale(mc.parent);
		return new Vector2((p.x * mc.scaleX + mc.x) * s.x, (p.y * mc.scaleY + mc.y) * s.y);
	}

	static Rect ScreenBounds(MovieClip mc)
	{
		Rect local = mc.getBounds(mc).rect;
		Vector2 min = ToParentPixels(mc, new Vector2(local.xMin, local.yMin));
		Vector2 max = ToParentPixels(mc, new Vector2(local.xMax, local.yMax));
		return Rect.MinMaxRect(Mathf.Min(min.x, max.x), Mathf.Min(min.y, max.y), Mathf.Max(min.x, max.x), Mathf.Max(min.y, max.y));
	}

	static readonly ConditionalWeakTable<MovieClip, StrongBox<Vector2>> _zeroPoints = new ConditionalWeakTable<MovieClip, StrongBox<Vector2>>();

	static Vector2 ZeroPoint(MovieClip mc)
	{
		StrongBox<Vector2> zero;
		return _zeroPoints.TryGetValue(mc, out zero) ? zero.Value : Vector2.zero;
	}

	/// <summary>
	/// Where the clip's zero point is, in pixels from the parent's origin.
	/// </summary>
	public static Vector2 GetPositionOnScreen(this MovieClip mc)
	{
		Vector2 s = GlobalScale(mc.parent);
		return new Vector2(mc.x * s.x, mc.y * s.y) - ZeroPoint(mc);
	}

	/// <summary>
	/// Puts the clip's zero point at the given point, in pixels from the parent's origin. The zero
	/// point is the registration point unless SetZeroPointOnScreen moved it.
	/// </summary>
	public static void SetPositionOnScreen(this MovieClip mc, float x, float y)
	{
		Vector2 s = GlobalScale(mc.parent);
		Vector2 zero = ZeroPoint(mc);
		mc.x = (x + zero.x) / s.x;
		mc.y = (y + zero.y) / s.y;
	}

	/// <summary>
	/// Sets where the registration point lies from the zero point, in pixels: (-w/2, -h/2) makes a
	/// clip registered at its top-left corner be placed by its centre.
	/// </summary>
	public static void SetZeroPointOnScreen(this MovieClip mc, float x, float y)
	{
		_zeroPoints.AddOrUpdate(mc, new StrongBox<Vector2>(new Vector2(x, y)));
	}

	/// <summary>
	/// Screen size of the clip, or of the given source size drawn at the clip's scale.
	/// </summary>
	public static Vector2 GetSizeOnScreen(this MovieClip mc, Vector2? sourceSize = null)
	{
		if (sourceSize.HasValue)
		{
			Vector2 s = GlobalScale(mc);
			return new Vector2(sourceSize.Value.x * Mathf.Abs(s.x), sourceSize.Value.y * Mathf.Abs(s.y));
		}
		Rect r = ScreenBounds(mc);
		return new Vector2(r.width, r.height);
	}

	/// <summary>
	/// Size of the clip's art and children without any scale.
	/// </summary>
	public static Vector2 GetSourceSize(this MovieClip mc)
	{
		Rect local = mc.getBounds(mc).rect;
		return new Vector2(local.width, local.height);
	}

	/// <summary>
	/// Position of the clip inside its parent as a share of the given design resolution.
	/// </summary>
	public static Vector2 GetPercentPositionOnScene(this MovieClip mc, Vector2 resolution)
	{
		return new Vector2(mc.x / resolution.x, mc.y / resolution.y);
	}

	/// <summary>
	/// The clip takes the mouse itself, so events target it rather than its inner parts.
	/// </summary>
	public static void FixMouseEvents(this MovieClip mc)
	{
		mc.mouseEnabled = true;
		mc.mouseChildrenEnabled = false;
	}

	/// <summary>
	/// Centres the clip in cell index of a rows x columns grid over the screen, moved by the offsets.
	/// </summary>
	public static void PlaceInGridPosition(MovieClip mc, int rows, int columns, int index, float offsetX, float offsetY)
	{
		float cellWidth = (float)Screen.width / columns;
		float cellHeight = (float)Screen.height / rows;
		int column = index % columns;
		int row = (index / columns) % rows;
		SetPositionOnScreen(mc, cellWidth * (column + 0.5f) + offsetX, cellHeight * (row + 0.5f) + offsetY);
	}

	public static void RemoveChildByName(this MovieClip mc, string name)
	{
		mc.removeChild(mc.getChildByName(name));
	}

	#endregion MovieClips
}
