/*
 * Offers static helpers for making GameObjects, keeping the name of the quality level, telling the
 * store channel and checking a web link, plus a runner for the coroutines of plain classes.
 * OpenWebUrl is a coroutine, so a MonoBehaviour or Coroutiner has to drive it. It reports only
 * through TryOpenWebUrlEvent, whose arguments carry the url and whether its host resolved in time.
 * Coroutiner builds its runner once with CreateGameObject and keeps it across scene loads, so a
 * routine started through it is not stopped by a level change.
 */
using System;
using System.Collections;
using System.Net;
using System.Threading.Tasks;
using UnityEngine;

namespace ZenmeNix
{
	public class TryOpenWebUrlEventArgs : EventArgs
	{
		public string url;
		public bool canOpenUrl;
	}

	/// <summary>
	/// Object creation, quality level, store channel and web links.
	/// </summary>
	public static class Helpers
	{
		public static event EventHandler<TryOpenWebUrlEventArgs> TryOpenWebUrlEvent;

		/// <summary>
		/// Holds the normal quality level until SetQuality replaces it; GetQuality only reads this
		/// field back.
		/// </summary>
		static string _quality = Labels.normalQuality;

		public static bool IsGoogleApp { get { return AppManager.ChannelType == Labels.googleStore; } }

		public static bool IsAmazonApp { get { return AppManager.ChannelType == Labels.amazonStore; } }

		public static GameObject CreateGameObject(string name, params Type[] components)
		{
			GameObject go = new GameObject(name);
			foreach (Type type in components)
			{
				go.AddComponent(type);
			}
			return go;
		}

		/// <summary>
		/// The copy keeps the prefab's name.
		/// </summary>
		public static GameObject InstantiateFromResources(string path)
		{
			GameObject prefab = Resources.Load(path) as GameObject;
			if (prefab == null)
			{
				Debug.LogError("[Helpers] prefab not found: " + path);
				return null;
			}
			GameObject go = UnityEngine.Object.Instantiate(prefab) as GameObject;
			go.name = prefab.name;
			Debug.Log("[Helpers] " + go.name + " instantiated");
			return go;
		}

		public static void SetQuality(string name, bool applyExpensiveChanges)
		{
			_quality = name;
			Debug.Log("[Helpers] quality set to " + name);
		}

		public static string GetQuality()
		{
			return _quality;
		}

		/// <summary>
		/// Screen height over width, e.g. 0.75 on a 4:3 screen.
		/// </summary>
		public static float ReverseAspect()
		{
			return (float)Screen.height / Screen.width;
		}

		/// <summary>
		/// Checks within timeout seconds that the url's host resolves, then raises TryOpenWebUrlEvent.
		/// </summary>
		public static IEnumerator OpenWebUrl(MonoBehaviour sender, string url, float timeout)
		{
			// Stays false when the url is not absolute, has no host or the device has no network,
			// and also when the lookup fails, times out or finds no address.
			bool canOpen = false;
			Uri uri;
			if (Uri.TryCreate(url, UriKind.Absolute, out uri) && !string.IsNullOrEmpty(uri.Host)
				&& Application.internetReachability != NetworkReachability.NotReachable)
			{
				Task<IPAddress[]> lookup = Dns.GetHostAddressesAsync(uri.Host);
				float start = Time.realtimeSinceStartup;
				// Real time is used, so a scaled game clock does not stretch the timeout; a lookup
				// still unfinished when the wait ends is left running, and its result is never
				// read.
				while (!lookup.IsCompleted && Time.realtimeSinceStartup - start < timeout)
				{
					yield return null;
				}
				canOpen = lookup.Status == TaskStatus.RanToCompletion && lookup.Result.Length > 0;
			}

			if (TryOpenWebUrlEvent != null)
			{
				TryOpenWebUrlEvent(sender, new TryOpenWebUrlEventArgs { url = url, canOpenUrl = canOpen });
			}
		}
	}

	/// <summary>
	/// Runs coroutines for plain classes on an object kept across scene loads.
	/// </summary>
	public static class Coroutiner
	{
		class CoroutinerBehaviour : MonoBehaviour {}

		static CoroutinerBehaviour _runner;

		public static Coroutine StartCoroutine(IEnumerator routine)
		{
			if (_runner == null)
			{
				GameObject go = Helpers.CreateGameObject("Coroutiner", typeof(CoroutinerBehaviour));
				UnityEngine.Object.DontDestroyOnLoad(go);
				_runner = go.GetComponent<CoroutinerBehaviour>();
			}
			return _runner.StartCoroutine(routine);
		}
	}
}
