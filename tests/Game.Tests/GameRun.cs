using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// Starts the game as the host does, from a fresh save folder and fresh static state, and drives
	/// it with the host's own commands.
	/// </summary>
	public class GameRun : IDisposable
	{
		public readonly string SaveDir;
		public readonly HostRunner Runner;

		public GameRun(Action<Stubs.DeviceSettings> device = null, string saveDir = null)
		{
			SaveDir = saveDir ?? Path.Combine(Path.GetTempPath(), "animals-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(SaveDir);
			ResetStatics();
			Host.Reset(SaveDir);
			Runner = new HostRunner();
		}

		/// <summary>
		/// The game keeps its state in statics: every static of the game and its plug-ins goes back
		/// to its initial value, as in a new process.
		/// </summary>
		public static void ResetStatics()
		{
			foreach (Assembly asm in new[] { typeof(GameReferences).Assembly, typeof(Stubs.DeviceSettings).Assembly, typeof(pumpkin.display.MovieClip).Assembly })
			{
				foreach (Type type in asm.GetTypes())
				{
					if (type.IsGenericTypeDefinition)
						continue;
					foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (!f.IsLiteral && !f.IsInitOnly)
							f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
					}
					if (type.TypeInitializer != null)
						type.TypeInitializer.Invoke(null, null);
				}
			}
		}

		public void Dispose()
		{
			try { Directory.Delete(SaveDir, true); } catch (IOException) { }
		}
	}
}
