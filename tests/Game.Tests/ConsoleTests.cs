/*
 * Types commands into the in-game console through the host's type and key commands and reads the
 * results from DebugConsole.lines and the host log. It then checks command names and aliases on
 * CommandConsoleControl directly, and the dotted-path calls of JavaBridge against a local Point
 * graph.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ConsoleTests
	{
		void Type(GameRun game, string line)
		{
			game.Do("type " + line, "key Return");
		}

		[Fact]
		public void TypedLinesRunTheirCommands()
		{
			using (var game = new GameRun())
			{
				// BackQuote is pressed before any typing, and Type ends every line with Return.
				game.Do("wait 2", "key BackQuote");
				Type(game, "ql");
				Type(game, "gq");
				Assert.Contains("[Console] Current quality level is Low", DebugConsole.lines);

				Type(game, "tp");
				game.Do("wait 1");
				Assert.False(Purchases.IsFullVersion());
				Assert.Equal(new[] { "OK" }, EtceteraAndroid.ShownAlert);

				Type(game, "nosuchcommand");
				Assert.Contains("Error: [Console] bad command", game.Log);

				Type(game, "cl");
				Type(game, "gq");
				// cl clears the lines, so of the two gq answers only the one given after it
				// remains.
				Assert.Single(DebugConsole.lines.FindAll(l => l.EndsWith("is Low")));
			}
		}

		[Fact]
		public void TheDeviceAndTheEngineReportOneLanguage()
		{
			using (var game = new GameRun(() => Stubs.DeviceSettings.Language = "ru"))
			{
				game.Do("wait 2", "key BackQuote");
				Type(game, "sl");
				Type(game, "lng");
				Assert.Contains("[Console] System language is ru", DebugConsole.lines);
				Assert.Contains("[Console] System language is Russian", DebugConsole.lines);
			}
		}

		[Fact]
		public void ResetDataWipesTheSavedLanguage()
		{
			using (var first = new GameRun(() => Stubs.DeviceSettings.Language = "es"))
			{
				R.settings.selectedLanguage = "fr";
				first.Do("wait 1", "key BackQuote");
				// rd runs before the restart, so the restart falls back to the device language es
				// instead of the saved fr.
				Type(first, "rd");
				using (new GameRun(() => Stubs.DeviceSettings.Language = "es", first.SaveDir))
				{
					Assert.Equal("es", Localization.activeLanguage.prefix);
				}
			}
		}

		[Fact]
		public void NamesAreLowerCaseAndAnAliasResolvesToItsCommand()
		{
			var control = new CommandConsoleControl(null);
			Assert.Equal("getquality", new CommandConsole("GetQuality").name);
			Assert.Equal("getquality", control.GetDetailCommand("gq").Value.attr.name);
			Assert.True(control.GetDetailCommand("gq").Value.isAlias);
			// Lookup goes by exact lowercase name: GQ finds nothing, while gq resolves as an alias
			// of getquality.
			Assert.Null(control.GetDetailCommand("GQ"));
			Assert.Contains("help", control.GetQuickNames());
		}

		class Point
		{
			public string Name { get; set; }
			public Point Next { get; set; }
			public float Size { get; set; }
			public int Add(int a, int b) { return a + b; }
		}

		[Fact]
		public void JavaBridgeResolvesADottedExpressionOnARegisteredObject()
		{
			var bridge = new JavaBridge();
			var root = new Point { Name = "root", Next = new Point { Name = "next" } };
			bridge.AddInnerPoint("root", root);

			Assert.Equal("next", bridge.Invoke<string>("root.Next.Name"));
			Assert.Equal(5, bridge.Invoke<int>("root.Next.Add(2, 3)"));
			// The right side of an assignment is text converted to the member's type: a string
			// here and a float below.
			bridge.Invoke<string>("root.Next.Name = changed");
			Assert.Equal("changed", root.Next.Name);
			bridge.Invoke<float>("root.Next.Size = 1.5");
			Assert.Equal(1.5f, root.Next.Size);
			// A first name that was never registered gives null rather than an exception.
			Assert.Null(bridge.Invoke<object>("missing.Name"));
		}
	}
}
