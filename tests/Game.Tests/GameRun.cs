using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using pumpkin.display;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// Starts the game as the host does, from fresh static state, and drives it with the host's own
	/// commands. A second run on the same save folder is a restart.
	/// </summary>
	public class GameRun : IDisposable
	{
		public readonly string SaveDir;
		public readonly HostRunner Runner;
		public readonly List<string> Output = new List<string>();

		public GameRun(Action device = null, string saveDir = null, string scene = "Menu", int width = 0, int height = 0)
		{
			SaveDir = saveDir ?? Path.Combine(Path.GetTempPath(), "animals-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(SaveDir);
			ResetStatics();
			if (device != null)
				device();
			Host.ContentRoot = ContentRoot;
			Host.Reset(SaveDir);
			if (width > 0)
				Host.SetScreen(width, height);
			Runner = new HostRunner(Output.Add);
			Host.LoadScene(scene);
			Host.Step();
		}

		/// <summary>
		/// The checkout's folder, wherever the build put the test binary.
		/// </summary>
		public static string ContentRoot
		{
			get
			{
				foreach (AssemblyMetadataAttribute a in typeof(GameRun).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>())
				{
					if (a.Key == "ContentRoot")
						return a.Value;
				}
				return null;
			}
		}

		static List<KeyValuePair<FieldInfo, object>> _initial;
		static HashSet<FieldInfo> _emptyAtStart = new HashSet<FieldInfo>();

		/// <summary>
		/// Every static of the game and its plug-ins goes back to the value it had before the first
		/// run, as in a new process; collections that started empty are emptied.
		/// </summary>
		public static void ResetStatics()
		{
			if (_initial == null)
			{
				_initial = new List<KeyValuePair<FieldInfo, object>>();
				foreach (Assembly asm in new[] { typeof(GameReferences).Assembly, typeof(Stubs.DeviceSettings).Assembly, typeof(MovieClip).Assembly })
				{
					foreach (Type type in asm.GetTypes())
					{
						if (type.IsGenericTypeDefinition)
							continue;
						RuntimeHelpers.RunClassConstructor(type.TypeHandle);
						foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						{
							if (f.IsLiteral)
								continue;
							object value = f.GetValue(null);
							_initial.Add(new KeyValuePair<FieldInfo, object>(f, value));
							if ((value is ICollection c && c.Count == 0) && !(value is Array))
								_emptyAtStart.Add(f);
						}
					}
				}
			}
			foreach (var pair in _initial)
			{
				if (!pair.Key.IsInitOnly)
					pair.Key.SetValue(null, pair.Value);
				if (!_emptyAtStart.Contains(pair.Key))
					continue;
				if (pair.Value is IList list)
					list.Clear();
				else if (pair.Value is IDictionary dictionary)
					dictionary.Clear();
			}
			StageInspector.Reset();
		}

		public void Do(params string[] commands)
		{
			foreach (string c in commands)
				Runner.Execute(c);
		}

		public string Log { get { return string.Join("\n", Host.Log); } }

		public DisplayObject Find(string name)
		{
			return StageInspector.FindVisible(name);
		}

		public T Component<T>(string objectName) where T : Component
		{
			GameObject go = GameObject.Find(objectName);
			return go == null ? null : go.GetComponent<T>();
		}

		public void Dispose()
		{
			try { Directory.Delete(SaveDir, true); } catch (IOException) { }
		}
	}
}
