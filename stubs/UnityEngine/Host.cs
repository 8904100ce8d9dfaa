// Stand-in for the Unity engine: Host, the host-side API (not Unity's) shared by the console start and the tests.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Host
	{
		static string contentRoot;

		// The folder holding Resources/ and Scenes/.
		public static string ContentRoot
		{
			get => contentRoot ??= FindContentRoot();
			set => contentRoot = value;
		}

		// Seconds per frame (Time.deltaTime at time scale 1).
		public static float FixedStep { get; set; } = 1f / 30f;

		public static List<string> Log { get; } = new List<string>();
		public static event Action<string> LogWritten;

		// Raised at the start of each frame, after the input state is set and before any Start/Update.
		public static event Action BeforeUpdate;

		// The device's language code, which Application.systemLanguage follows; unset, this machine's culture.
		public static Func<string> DeviceLanguage { get; set; }

		public static bool QuitRequested { get; internal set; }
		public static int FrameCount => Time.frameCount;

		static string FindContentRoot()
		{
			for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
				if (Directory.Exists(Path.Combine(dir.FullName, "Resources")) && Directory.Exists(Path.Combine(dir.FullName, "Scenes")))
					return dir.FullName;
			return Directory.GetCurrentDirectory();
		}

		// Destroys every object and clears all engine state; PlayerPrefs are reloaded from the new data folder.
		public static void Reset(string persistentDataPath)
		{
			Engine.Reset();
			Resources.ClearCache();
			Time.Reset();
			Input.Reset();
			Screen.Set(1024, 768);
			Log.Clear();
			QuitRequested = false;
			Application.Reset(persistentDataPath);
			PlayerPrefs.Load();
		}

		public static void LoadScene(string name) => Engine.RequestLevel(name);

		public static void Step() => Engine.Step(FixedStep);

		public static void Run(float seconds)
		{
			int frames = (int)Math.Round(seconds / FixedStep);
			for (int i = 0; i < frames; i++) Step();
		}

		public static void SetMouse(float x, float yUp) => Input.SetMouse(x, yUp);
		public static void SetMouseButton(bool down) => Input.SetButton(down);
		public static void PressKey(KeyCode key) => Input.PressKey(key);
		public static void TypeText(string text) => Input.TypeText(text);
		public static void SetScreen(int width, int height) => Screen.Set(width, height);

		internal static void Write(string line)
		{
			Log.Add(line);
			LogWritten?.Invoke(line);
		}

		internal static void RaiseBeforeUpdate()
		{
			if (BeforeUpdate == null) return;
			foreach (Action a in BeforeUpdate.GetInvocationList())
			{
				try { a(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}
	}
}
