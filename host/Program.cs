// The start: sets up the engine stand-in, loads the first scene and runs the commands read from standard input.
using System;
using System.Globalization;
using System.IO;
using Stubs;
using UnityEngine;

public static class Program
{
	const string Usage = "usage: host [--root DIR] [--screen WxH] [--lang xx] [--country yy] [--memory N] [--version V]  (commands on standard input; save folder from GAME_SAVE_DIR)";

	public static int Main(string[] args)
	{
		int width = 0, height = 0;
		for(int i = 0; i < args.Length; i++)
		{
			string value = i + 1 < args.Length ? args[i + 1] : null;
			switch(value == null ? "" : args[i])
			{
				case "--root": Host.ContentRoot = Path.GetFullPath(value); break;
				case "--screen":
					string[] size = value.ToLowerInvariant().Split('x');
					if(size.Length != 2 || !int.TryParse(size[0], out width) || !int.TryParse(size[1], out height) || width <= 0 || height <= 0)
						return Fail("bad screen size " + value);
					break;
				case "--lang": DeviceSettings.Language = value; break;
				case "--country": DeviceSettings.Country = value; break;
				case "--memory":
					int memory;
					if(!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out memory))
						return Fail("bad memory class " + value);
					DeviceSettings.MemoryClass = memory;
					break;
				case "--version": DeviceSettings.BundleVersion = value; break;
				default: return Fail(args[i] == "--help" || args[i] == "-h" ? null : "unknown or incomplete option " + args[i]);
			}
			i++;
		}

		string save = Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
		if(string.IsNullOrEmpty(save))
			save = Path.Combine(Path.GetTempPath(), "animals-save");
		Directory.CreateDirectory(save);

		Host.Reset(save);
		Host.LogWritten += System.Console.WriteLine;
		if(width > 0)
			Host.SetScreen(width, height);
		Host.LoadScene("Menu");
		Host.Step();

		HostRunner runner = new HostRunner(System.Console.WriteLine);
		bool echo = System.Console.IsInputRedirected;
		string line;
		bool input = HasInput();
		while(input && !runner.Stopped && !Host.QuitRequested && (line = System.Console.In.ReadLine()) != null)
		{
			if(echo && line.Trim().Length > 0)
				System.Console.WriteLine("> " + line.Trim());
			runner.Execute(line);
		}
		return 0;
	}

	// With standard input closed, a pipe the runtime opened for itself takes descriptor 0 and a read would wait
	// forever: that is no input. Seen on Linux as descriptor 0 sharing its pipe with one this process writes to.
	static bool HasInput()
	{
		string pipe = Link("/proc/self/fd/0");
		if(pipe == null || !pipe.StartsWith("pipe:"))
			return true;
		foreach(string fd in Directory.GetFiles("/proc/self/fd"))
		{
			string number = Path.GetFileName(fd);
			if(number == "0" || Link(fd) != pipe)
				continue;
			try
			{
				string flags = File.ReadAllText("/proc/self/fdinfo/" + number).Split('\n')[1].Split('\t')[1];
				if((Convert.ToInt32(flags, 8) & 3) != 0)
					return false;
			}
			catch(Exception)
			{
				// closed meanwhile
			}
		}
		return true;
	}

	static string Link(string path)
	{
		try
		{
			return new FileInfo(path).LinkTarget;
		}
		catch(Exception)
		{
			return null; // not Linux, or closed meanwhile
		}
	}

	static int Fail(string message)
	{
		if(message != null)
			System.Console.Error.WriteLine(message);
		System.Console.Error.WriteLine(Usage);
		return message == null ? 0 : 2;
	}
}
