// Stand-in for the Android Java classes reached through AndroidJavaClass: each answers from Stubs.DeviceSettings or prints what it was given.
using System;
using UnityEngine;

namespace Stubs.Java
{
	[JavaClass("com.unity3d.player.UnityPlayer")]
	public static class UnityPlayer
	{
		/// <summary>
		/// Gives a new Activity on every read, unlike Android's UnityPlayer, which returns the one
		/// running activity; the only thing it answers is the package name, taken from
		/// DeviceSettings.BundleId.
		/// </summary>
		public static Activity currentActivity { get { return new Activity(); } }
	}

	public class Activity
	{
		public string getPackageName() { return DeviceSettings.BundleId; }
	}

	[JavaClass("android.os.Build$VERSION")]
	public static class BuildVersion
	{
		/// <summary>
		/// Read from DeviceSettings on every access, so a test can change it between calls, whereas
		/// on a device this value stays the same.
		/// </summary>
		public static string RELEASE { get { return DeviceSettings.SystemVersion; } }
	}

	[JavaClass("android.os.Build")]
	public static class Build
	{
		public static string MANUFACTURER { get { return DeviceSettings.Manufacturer; } }
		public static string BRAND { get { return DeviceSettings.Brand; } }
		public static string PRODUCT { get { return DeviceSettings.Product; } }
		public static string MODEL { get { return DeviceSettings.Model; } }
		public static string ID { get { return DeviceSettings.BuildId; } }
	}

	[JavaClass("ru.zenmenix.DeviceTools")]
	public static class DeviceTools
	{
		public static string getBundleVersion() { return DeviceSettings.BundleVersion; }
		public static string getSystemLanguage() { Debug.Log("Device: system language " + DeviceSettings.Language); return DeviceSettings.Language; }
		public static string getSystemCountry() { Debug.Log("Device: system country " + DeviceSettings.Country); return DeviceSettings.Country; }

		public static void share(string text)
		{
			Debug.Log("Share: " + text);
		}

		public static void share(string text, string pictureUri, object chooser)
		{
			Debug.Log("Share: " + text + " | " + pictureUri);
		}

		public static ScreenSize getScreenSize()
		{
			return new ScreenSize { x = Screen.width, y = Screen.height };
		}

		// Sizes in megabytes from this process (used = managed heap, total = working set); the heap limit is the memory class.
		public static MemoryInfo getMemoryInfo()
		{
			float mb = 1024f * 1024f;
			float used = GC.GetTotalMemory(false) / mb;
			float total = Math.Max(used, Environment.WorkingSet / mb);
			return new MemoryInfo { usedSize = used, freeSize = total - used, totalSize = total, maxSize = DeviceSettings.MemoryClass, memoryClass = DeviceSettings.MemoryClass };
		}
	}

	public class ScreenSize
	{
		public int x;
		public int y;
	}

	public class MemoryInfo
	{
		public float usedSize;
		public float freeSize;
		public float totalSize;
		public float maxSize;
		public int memoryClass;
	}

	// The game's Java wrapper around the Flurry agent: prints the session and events it gets.
	[JavaClass("ru.zenmenix.FlurryPlugin")]
	public class FlurryPlugin
	{
		static FlurryPlugin instance;
		public static FlurryPlugin getInstance() { return instance ?? (instance = new FlurryPlugin()); }

		public void startFlurrySession(string apiKey) { Debug.Log("Flurry: session started with key " + apiKey); }
		public void endFlurrySession() { Debug.Log("Flurry: session ended"); }
		public void setCaptureUncaughtExceptions(bool enabled) { Debug.Log("Flurry: capture uncaught exceptions " + enabled); }
		public void logFlurryEvent(string eventName, bool timed) { Debug.Log("Flurry: event " + eventName + (timed ? " (timed)" : "")); }

		// parameters come flattened as "key##value|||key2##value2"
		public void logFlurryEvent(string eventName, string parameters, bool timed)
		{
			Debug.Log("Flurry: event " + eventName + (timed ? " (timed)" : "") + " {" + parameters.Replace("|||", ", ").Replace("##", "=") + "}");
		}

		public void endFlurryTimedEvent(string eventName) { Debug.Log("Flurry: timed event ended " + eventName); }
	}
}
