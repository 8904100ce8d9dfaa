/*
 * One console object is created by Init and kept across scene loads. Each frame Update toggles it,
 * gathers typed characters into _line, and on a line end hands the line to Run. Run splits the
 * line into words for CommandConsoleControl and echoes it through DebugConsole. Open and Close can
 * pause the game by setting Time.timeScale, and options are stored as 0 or 1 under the prefix.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Debug console: BackQuote opens and closes it, typed text is a command line that Return runs
/// through CommandConsoleControl. Options are kept in PlayerPrefs under "Console/".
/// </summary>
public class Console : MonoBehaviour
{
	public enum VirtualKeyboardState
	{
		Mini,
		Max
	}

	const string OPT_PREFIX = "Console/";

	/// <summary>
	/// Set in Awake; Init checks it, so a second call does nothing, and IsOpen is false until the
	/// object exists.
	/// </summary>
	static Console _instance;

	CommandConsoleControl _control;
	VirtualKeyboardState _keyboardState = VirtualKeyboardState.Mini;
	string _line = string.Empty;
	bool _isOpen;
	/// <summary>
	/// Holds the time scale from before Open paused the game, so that Close can put it back.
	/// </summary>
	float _timeScale = 1f;

	public static bool IsOpen { get { return _instance != null && _instance._isOpen; } }

	/// <summary>
	/// Creates the console once per process when enabled.
	/// </summary>
	public static void Init(bool isEnabled)
	{
		if (!isEnabled || _instance != null)
			return;

		GameObject go = ZenmeNix.Helpers.CreateGameObject("Console", typeof(Console));
		DontDestroyOnLoad(go);
	}

	void Awake()
	{
		_instance = this;
		_control = new CommandConsoleControl(this);
		// The state is stored as an int and starts as Mini when nothing is saved.
		_keyboardState = (VirtualKeyboardState)PlayerPrefs.GetInt(OPT_PREFIX + "VirtualKey", (int)VirtualKeyboardState.Mini);
		if (GetOptKey("StartOnLoad"))
			Open();
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.BackQuote))
		{
			if (_isOpen)
				Close();
			else
				Open();
			// The frame of the toggle is not read as text.
			return;
		}
		if (!_isOpen)
			return;

		// A backspace on an empty line leaves it empty.
		foreach (char c in Input.inputString)
		{
			if (c == '\b')
			{
				if (_line.Length > 0)
					_line = _line.Substring(0, _line.Length - 1);
			}
			else if (c == '\n' || c == '\r')
			{
				RunLine();
			}
			else if (c != '`')
			{
				_line += c;
			}
		}
		// If the same frame also brought '\r', the second run gets an empty line, which Run
		// ignores.
		if (Input.GetKeyDown(KeyCode.Return))
			RunLine();
	}

	void RunLine()
	{
		Run(_line);
		_line = string.Empty;
	}

	void Run(string line)
	{
		// The line is split on spaces only, with empty entries dropped, so "  give  10 " becomes
		// give and 10.
		string[] command = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (command.Length == 0)
			return;

		DebugConsole.LogConsole("> " + line.Trim());
		try
		{
			_control.DoCommand(command);
		}
		catch (Exception e)
		{
			// The inner exception's message is shown when there is one.
			Debug.LogError("[Console] " + (e.InnerException ?? e).Message);
		}
	}

	void Open()
	{
		_isOpen = true;
		Debug.Log("[Console] opened");
		if (GetOptKey("IsPaused"))
		{
			_timeScale = Time.timeScale;
			Time.timeScale = 0f;
		}
	}

	public void Close()
	{
		// Closing an already closed console does nothing, so the time scale is not restored twice.
		if (!_isOpen)
			return;
		_isOpen = false;
		_line = string.Empty;
		if (GetOptKey("IsPaused"))
			Time.timeScale = _timeScale;
		Debug.Log("[Console] closed");
	}

	public void SetKeyBoardState(VirtualKeyboardState state)
	{
		_keyboardState = state;
		PlayerPrefs.SetInt(OPT_PREFIX + "VirtualKey", (int)state);
		DebugConsole.LogConsole("[Console] virtual keyboard " + state);
	}

	public VirtualKeyboardState GetKeyBoardState()
	{
		return _keyboardState;
	}

	public void SetOptKey(string key, bool value)
	{
		PlayerPrefs.SetInt(OPT_PREFIX + key, value ? 1 : 0);
		// Unlike SetKeyBoardState, this writes PlayerPrefs to storage at once.
		PlayerPrefs.Save();
	}

	bool GetOptKey(string key)
	{
		// A key that was never set counts as off.
		return PlayerPrefs.GetInt(OPT_PREFIX + key, 0) != 0;
	}
}

/// <summary>
/// The console's output: kept lines, each also written to the log.
/// </summary>
public static class DebugConsole
{
	/// <summary>
	/// Grows with every LogConsole until Clear.
	/// </summary>
	public static readonly List<string> lines = new List<string>();

	public static void LogConsole(object message)
	{
		// A null message is kept as the text "null".
		string line = message == null ? "null" : message.ToString();
		lines.Add(line);
		Debug.Log(line);
	}

	public static void Clear()
	{
		lines.Clear();
	}
}
