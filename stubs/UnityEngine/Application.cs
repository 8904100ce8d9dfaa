// Stand-in for the Unity engine: Application (levels, quit, URLs, paths, platform facts) on an Android-like player.
using System;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
		Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
		Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
		Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown
	}

	public static class Application
	{
		static string persistentPath;
		internal static string loadedLevelNameValue = "";

		public static bool isEditor => false;
		public static bool isPlaying => true;
		/// <summary>
		/// Fixed to Android on any machine, whereas Unity reports the platform the player actually
		/// runs on.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static string loadedLevelName => loadedLevelNameValue;
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

		public static string persistentDataPath
		{
			get
			{
				// The first read picks a folder under the system temp directory, unlike Unity's
				// app storage folder.
				if (persistentPath == null) Reset(Path.Combine(Path.GetTempPath(), "unity-persistent"));
				return persistentPath;
			}
		}

		public static string temporaryCachePath
		{
			get
			{
				string p = Path.Combine(persistentDataPath, "cache");
				Directory.CreateDirectory(p);
				return p;
			}
		}

		public static string dataPath => Host.ContentRoot;
		public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

		/// <summary>
		/// Never reports a carrier data network; any network counts as local, unlike Unity.
		/// </summary>
		public static NetworkReachability internetReachability =>
			NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

		// The device language, from the host's device or else this machine's culture (English when none is set).
		public static SystemLanguage systemLanguage
		{
			get
			{
				string code = Host.DeviceLanguage?.Invoke();
				CultureInfo c = code == null ? CultureInfo.CurrentUICulture : new CultureInfo(code);
				if (c.Equals(CultureInfo.InvariantCulture)) return SystemLanguage.English;
				while (!c.IsNeutralCulture && !c.Parent.Equals(CultureInfo.InvariantCulture)) c = c.Parent;
				string english = c.EnglishName.Split(' ')[0];
				if (english == "Hungarian") return SystemLanguage.Hugarian;
				if (english == "Serbian" || english == "Croatian") return SystemLanguage.SerboCroatian;
				if (english == "Norwegian" || c.TwoLetterISOLanguageName == "nb" || c.TwoLetterISOLanguageName == "nn") return SystemLanguage.Norwegian;
				return Enum.TryParse(english, out SystemLanguage lang) ? lang : SystemLanguage.Unknown;
			}
		}

		public static void LoadLevel(string name) => Engine.RequestLevel(name);

		public static AsyncOperation LoadLevelAdditiveAsync(string levelName) => Engine.LoadLevelAdditiveAsync(levelName);

		public static void Quit()
		{
			Host.QuitRequested = true;
			Host.Write("Application.Quit");
		}

		/// <summary>
		/// Only logs the URL, where Unity opens it in the browser.
		/// </summary>
		public static void OpenURL(string url) => Host.Write("OpenURL: " + url);

		internal static void Reset(string persistentDataPath)
		{
			persistentPath = Path.GetFullPath(persistentDataPath);
			Directory.CreateDirectory(persistentPath);
			loadedLevelNameValue = "";
			targetFrameRate = -1;
			backgroundLoadingPriority = ThreadPriority.BelowNormal;
		}
	}
}
