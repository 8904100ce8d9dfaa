// Stand-in for the uniSWF Flash player: Tweener (property tweens over time with easing, Caurina style)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace pumpkin.tweener
{
	public class TweenerObj
	{
		public delegate void Callback();

		internal object target;
		internal float time, delay, elapsed;
		internal Func<float, float> ease;
		internal readonly Dictionary<string, float> to = new Dictionary<string, float>();
		internal readonly Dictionary<string, float> from = new Dictionary<string, float>();
		internal bool started;
		internal Callback onComplete;

		/// <summary>Runs cb when the tween ends; null means nothing.</summary>
		public TweenerObj OnComplete(Callback cb)
		{
			onComplete = cb;
			return this;
		}
	}

	public static class Tweener
	{
		static readonly List<TweenerObj> _tweens = new List<TweenerObj>();

		/// <summary>Pairs of key and value: Hash("time", 0.5f, "y", 100, "transition", "linear").</summary>
		public static Hashtable Hash(params object[] args)
		{
			var h = new Hashtable();
			for (int i = 0; i + 1 < args.Length; i += 2)
				h[args[i]] = args[i + 1];
			return h;
		}

		/// <summary>Animates the float properties named in args from their values when the delay ends to the given
		/// values over "time" seconds, with "transition" easing. A property already tweened on the same object is
		/// taken over by the new tween.</summary>
		public static TweenerObj addTween(object target, Hashtable args)
		{
			var t = new TweenerObj { target = target, ease = Easing.Get(null) };
			if (target == null || args == null)
				return t;
			foreach (DictionaryEntry kv in args)
			{
				string key = kv.Key as string;
				switch (key)
				{
					case "time": t.time = Convert.ToSingle(kv.Value); break;
					case "delay": t.delay = Convert.ToSingle(kv.Value); break;
					case "transition": t.ease = Easing.Get(kv.Value as string); break;
					case "onComplete": t.onComplete = kv.Value as TweenerObj.Callback; break;
					default:
						if (key != null && Accessor.Find(target.GetType(), key) != null)
							t.to[key] = Convert.ToSingle(kv.Value);
						else
							Debug.LogWarning($"Tweener: {target.GetType().Name} has no float property '{key}'");
						break;
				}
			}
			foreach (var other in _tweens)
				if (other.target == target)
					foreach (var key in t.to.Keys)
						other.to.Remove(key);
			_tweens.Add(t);
			return t;
		}

		public static void removeTweens(object target)
		{
			_tweens.RemoveAll(t => t.target == target);
		}

		internal static void Clear() { _tweens.Clear(); }

		/// <summary>Moves every tween on by dt seconds; finished tweens are dropped before their callbacks run.</summary>
		internal static void Tick(float dt)
		{
			foreach (var t in _tweens.ToArray())
			{
				if (!_tweens.Contains(t))
					continue;
				t.elapsed += dt;
				if (t.elapsed < t.delay)
					continue;
				if (!t.started)
				{
					t.started = true;
					foreach (var key in t.to.Keys)
						t.from[key] = Accessor.Find(t.target.GetType(), key).get(t.target);
				}
				float k = t.time <= 0f ? 1f : Mathf.Clamp01((t.elapsed - t.delay) / t.time);
				float e = k >= 1f ? 1f : t.ease(k);
				foreach (var kv in t.to)
					Accessor.Find(t.target.GetType(), kv.Key).set(t.target, t.from[kv.Key] + (kv.Value - t.from[kv.Key]) * e);
				if (k < 1f)
					continue;
				_tweens.Remove(t);
				try
				{
					t.onComplete?.Invoke();
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
				}
			}
		}

		/// <summary>Get and set of a public float property or field, by name.</summary>
		class Accessor
		{
			public Func<object, float> get;
			public Action<object, float> set;
			static readonly Dictionary<(Type, string), Accessor> _cache = new Dictionary<(Type, string), Accessor>();

			public static Accessor Find(Type type, string name)
			{
				if (_cache.TryGetValue((type, name), out var a))
					return a;
				var p = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
				var f = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
				if (p != null && p.PropertyType == typeof(float) && p.CanRead && p.CanWrite)
					a = new Accessor { get = o => (float)p.GetValue(o), set = (o, v) => p.SetValue(o, v) };
				else if (f != null && f.FieldType == typeof(float))
					a = new Accessor { get = o => (float)f.GetValue(o), set = (o, v) => f.SetValue(o, v) };
				return _cache[(type, name)] = a;
			}
		}
	}

	/// <summary>Robert Penner's easing equations on 0..1, by Tweener's transition names.</summary>
	internal static class Easing
	{
		const float S = 1.70158f;

		static float OutBounce(float t)
		{
			if (t < 1f / 2.75f) return 7.5625f * t * t;
			if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
			if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
			t -= 2.625f / 2.75f;
			return 7.5625f * t * t + 0.984375f;
		}

		static Func<float, float> InOut(Func<float, float> easeIn)
		{
			return t => t < 0.5f ? easeIn(2f * t) / 2f : 1f - easeIn(2f - 2f * t) / 2f;
		}

		static Func<float, float> Out(Func<float, float> easeIn)
		{
			return t => 1f - easeIn(1f - t);
		}

		static readonly Dictionary<string, Func<float, float>> _in = new Dictionary<string, Func<float, float>>
		{
			{ "quad", t => t * t },
			{ "cubic", t => t * t * t },
			{ "quart", t => t * t * t * t },
			{ "quint", t => t * t * t * t * t },
			{ "sine", t => 1f - Mathf.Cos(t * Mathf.PI / 2f) },
			{ "expo", t => t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f)) },
			{ "circ", t => 1f - Mathf.Sqrt(1f - t * t) },
			{ "back", t => t * t * ((S + 1f) * t - S) },
			{ "bounce", t => 1f - OutBounce(1f - t) },
			{ "elastic", t => t <= 0f || t >= 1f ? t : -Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin((t - 1.075f) * 2f * Mathf.PI / 0.3f) },
		};

		/// <summary>"linear", "easeIn&lt;X&gt;", "easeOut&lt;X&gt;", "easeInOut&lt;X&gt;" for X in Quad, Cubic, Quart, Quint,
		/// Sine, Expo, Circ, Back, Bounce, Elastic (case-insensitive). Unknown or missing: easeOutExpo, Tweener's default.</summary>
		public static Func<float, float> Get(string name)
		{
			string n = (name ?? "easeOutExpo").ToLowerInvariant();
			if (n == "linear")
				return t => t;
			foreach (var prefix in new[] { "easeinout", "easeout", "easein" })
				if (n.StartsWith(prefix) && _in.TryGetValue(n.Substring(prefix.Length), out var f))
					return prefix == "easein" ? f : prefix == "easeout" ? Out(f) : InOut(f);
			if (name != null)
				Debug.LogWarning($"Tweener: unknown transition '{name}', using easeOutExpo");
			return Out(_in["expo"]);
		}
	}
}
