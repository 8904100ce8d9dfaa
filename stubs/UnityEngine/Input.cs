// Stand-in for the Unity engine: Input (mouse, touches made from the mouse, keys, typed text), fed by the Host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; internal set; }
		public Vector2 position { get; internal set; }
		public Vector2 deltaPosition { get; internal set; }
		public float deltaTime { get; internal set; }
		public int tapCount { get; internal set; }
		public TouchPhase phase { get; internal set; }
	}

	public static class Input
	{
		// What the host has set, applied at the start of the next frame.
		static Vector2 hostMouse;
		static readonly Queue<bool> buttonChanges = new Queue<bool>();
		static bool hostButton;
		static readonly List<KeyCode> pressedKeys = new List<KeyCode>();
		static string typedText = "";

		// This frame's state.
		static Vector3 mouse;
		static Vector2 lastMouse;
		static bool button, buttonDown, buttonUp;
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
		static Touch[] currentTouches = new Touch[0];

		public static bool multiTouchEnabled { get; set; } = true;
		public static Vector3 mousePosition => mouse;
		public static string inputString { get; private set; } = "";

		/// <summary>
		/// Only button 0 is tracked, so buttons 1 and 2 always read false here, unlike Unity, which
		/// reports the right and middle buttons.
		/// </summary>
		public static bool GetMouseButton(int button) => button == 0 && Input.button;
		public static bool GetMouseButtonDown(int button) => button == 0 && buttonDown;
		public static bool GetMouseButtonUp(int button) => button == 0 && buttonUp;

		/// <summary>
		/// A key sent through PressKey is held for the next frame only, so GetKey and GetKeyDown
		/// agree here, unlike Unity, where GetKey stays true while the key is held.
		/// </summary>
		public static bool GetKey(KeyCode key) => key == KeyCode.Mouse0 ? button : keysDown.Contains(key);
		public static bool GetKeyDown(KeyCode key) => key == KeyCode.Mouse0 ? buttonDown : keysDown.Contains(key);
		public static bool GetKeyUp(KeyCode key) => key == KeyCode.Mouse0 ? buttonUp : keysUp.Contains(key);

		public static bool GetKey(string name) => GetKey(KeyFromName(name));
		public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
		public static bool GetKeyUp(string name) => GetKeyUp(KeyFromName(name));

		// Unity's key names: "mouse 0", "a", "1", "escape", "left shift", "up", ...
		static KeyCode KeyFromName(string name)
		{
			string n = (name ?? "").Trim().ToLowerInvariant();
			if (n.StartsWith("mouse ") && int.TryParse(n.Substring(6), out int b) && b >= 0 && b <= 2) return KeyCode.Mouse0 + b;
			if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z') return KeyCode.A + (n[0] - 'a');
			if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
			switch (n)
			{
				case "`": return KeyCode.BackQuote;
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
			}
			if (Enum.TryParse(n.Replace(" ", ""), true, out KeyCode k)) return k;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		public static int touchCount => currentTouches.Length;
		public static Touch[] touches => (Touch[])currentTouches.Clone();

		internal static void SetMouse(float x, float yUp) => hostMouse = new Vector2(x, yUp);

		internal static void SetButton(bool down)
		{
			bool last = buttonChanges.Count > 0 ? LastQueued() : hostButton;
			if (last != down) buttonChanges.Enqueue(down);
		}

		static bool LastQueued()
		{
			bool v = false;
			foreach (var b in buttonChanges) v = b;
			return v;
		}

		internal static void PressKey(KeyCode key) => pressedKeys.Add(key);
		internal static void TypeText(string text) => typedText += text;

		// One button change per frame, so a press and a release set between two frames both show.
		internal static void BeginFrame()
		{
			bool wasDown = button;
			if (buttonChanges.Count > 0) hostButton = buttonChanges.Dequeue();
			button = hostButton;
			buttonDown = button && !wasDown;
			buttonUp = !button && wasDown;

			lastMouse = mouse;
			mouse = new Vector3(hostMouse.x, hostMouse.y, 0f);

			keysUp.Clear();
			keysUp.UnionWith(keysDown);
			keysDown.Clear();
			foreach (var k in pressedKeys) keysDown.Add(k);
			keysUp.ExceptWith(keysDown);
			pressedKeys.Clear();

			inputString = typedText;
			typedText = "";

			if (button || buttonUp)
			{
				Vector2 pos = mouse;
				Vector2 delta = buttonDown ? Vector2.zero : pos - lastMouse;
				TouchPhase phase = buttonDown ? TouchPhase.Began
					: buttonUp ? TouchPhase.Ended
					: delta != Vector2.zero ? TouchPhase.Moved : TouchPhase.Stationary;
				// The mouse becomes one touch with tapCount fixed at 1, unlike Unity, which
				// reports no touches for a desktop mouse and counts repeated taps.
				currentTouches = new[]
				{
					new Touch { fingerId = 0, position = pos, deltaPosition = delta, deltaTime = Time.deltaTime, tapCount = 1, phase = phase }
				};
			}
			else currentTouches = new Touch[0];
		}

		internal static void Reset()
		{
			hostMouse = Vector2.zero;
			buttonChanges.Clear();
			hostButton = false;
			pressedKeys.Clear();
			typedText = "";
			mouse = Vector3.zero;
			lastMouse = Vector2.zero;
			button = buttonDown = buttonUp = false;
			keysDown.Clear();
			keysUp.Clear();
			currentTouches = new Touch[0];
			inputString = "";
			multiTouchEnabled = true;
		}
	}
}
