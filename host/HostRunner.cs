// The host's command interpreter: one line of the start's little language at a time, shared by Program and the tests.
using System;
using System.Globalization;
using pumpkin.display;
using UnityEngine;

public class HostRunner
{
	/// <summary>
	/// Drag moves the pointer in this many equal steps, one frame each: from (0,0) to (100,50) it
	/// visits (10,5), (20,10) and so on up to (100,50).
	/// </summary>
	const int DragSteps = 10;

	readonly Action<string> output;

	// Set by "quit", or once the game asked to quit (Application.Quit).
	public bool Stopped { get; private set; }

	public HostRunner(Action<string> output)
	{
		// A null output becomes a no-op, so messages can be sent without checks.
		this.output = output ?? (s => { });
	}

	// Runs one command; returns false once the run should stop.
	public bool Execute(string line)
	{
		// Null separators split on any whitespace, and a null line yields no words.
		string[] words = (line ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if(words.Length == 0 || words[0].StartsWith("#"))
			return !Stopped;
		// The text after the command word, inner spacing kept; key, type and alert read it whole.
		string rest = line.Trim().Substring(words[0].Length).Trim();
		// Index of the next unread word; Point advances it, so drag reads its two points one after
		// the other.
		int i = 1;
		Vector2 from, to;
		try
		{
			switch(words[0].ToLowerInvariant())
			{
				case "wait":
					Host.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
					break;
				case "tap":
					if(Point(words, ref i, out from))
					{
						MoveTo(from);
						// One frame with the pointer moved before the button goes down, then two
						// frames held and two released.
						Host.Step();
						Host.SetMouseButton(true);
						Frames(2);
						Host.SetMouseButton(false);
						Frames(2);
					}
					break;
				case "press":
					if(Point(words, ref i, out from))
					{
						MoveTo(from);
						Host.Step();
						Host.SetMouseButton(true);
						Host.Step();
					}
					break;
				case "move":
					if(Point(words, ref i, out to))
					{
						MoveTo(to);
						Host.Step();
					}
					break;
				case "release":
					Host.SetMouseButton(false);
					Frames(2);
					break;
				case "drag":
					if(Point(words, ref i, out from) && Point(words, ref i, out to))
						Drag(from, to);
					break;
				case "key":
					KeyCode key;
					// Enum.TryParse also accepts numeric strings, so plain numbers are turned away
					// here.
					if(Enum.TryParse(rest, true, out key) && !int.TryParse(rest, out _))
					{
						Host.PressKey(key);
						Frames(2);
					}
					else
						output("unknown key " + rest);
					break;
				case "type":
					Host.TypeText(rest);
					Host.Step();
					break;
				case "alert":
					// the button's text, or its number (1 = first)
					string[] buttons = EtceteraAndroid.ShownAlert;
					int n;
					// A number counts only inside 1..buttons.Length; otherwise the text itself is
					// sent, so with buttons Yes and No, 2 answers No while 3 is sent as 3.
					bool byNumber = buttons != null && int.TryParse(rest, out n) && n >= 1 && n <= buttons.Length;
					EtceteraAndroid.AnswerAlert(byNumber ? buttons[int.Parse(rest) - 1] : rest);
					Host.Step();
					break;
				case "screen":
					output(StageInspector.Dump().TrimEnd());
					break;
				case "quit":
					Stopped = true;
					break;
				default:
					output("unknown command " + words[0]);
					break;
			}
		}
		catch(Exception e) when(e is FormatException || e is IndexOutOfRangeException)
		{
			output("bad command: " + line.Trim());
		}
		// Checked after every command that got this far, so a quit by the game stops the run too.
		if(Host.QuitRequested)
			Stopped = true;
		return !Stopped;
	}

	// Reads "X Y" (stage pixels, y down) or a visible object's NAME (its centre) at words[i].
	bool Point(string[] words, ref int i, out Vector2 point)
	{
		point = Vector2.zero;
		float x, y;
		// A numeric pair wins; with only one number the word is taken as a name.
		if(i + 1 < words.Length && Number(words[i], out x) && Number(words[i + 1], out y))
		{
			point = new Vector2(x, y);
			i += 2;
			return true;
		}
		if(i >= words.Length)
			throw new FormatException();
		string name = words[i++];
		DisplayObject found = StageInspector.FindVisible(name);
		if(found == null)
		{
			output("no visible object " + name);
			return false;
		}
		Rect r = StageInspector.ScreenRect(found);
		// Centre of the rectangle: x 10, y 20, 100 by 40 gives (60, 40).
		point = new Vector2(r.x + r.width / 2f, r.y + r.height / 2f);
		return true;
	}

	static bool Number(string word, out float value)
	{
		return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}

	// Stage y runs down, Unity's mouse y runs up.
	static void MoveTo(Vector2 stagePoint)
	{
		// On a 600-pixel screen, stage y 100 becomes mouse y 500.
		Host.SetMouse(stagePoint.x, Screen.height - stagePoint.y);
	}

	static void Frames(int count)
	{
		for(int n = 0; n < count; n++)
			Host.Step();
	}

	static void Drag(Vector2 from, Vector2 to)
	{
		MoveTo(from);
		Host.Step();
		Host.SetMouseButton(true);
		Frames(2);
		for(int step = 1; step <= DragSteps; step++)
		{
			MoveTo(from + (to - from) * (step / (float)DragSteps));
			Host.Step();
		}
		Host.SetMouseButton(false);
		Frames(2);
	}
}
