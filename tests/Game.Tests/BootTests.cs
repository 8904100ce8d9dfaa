/*
 * Starts the game through GameRun and checks the boot path: the menu scene and its visible clips,
 * the language taken from the device or from saved settings, what a restart on the same save
 * folder keeps, the version-upgrade record, the review prompt, the text-format lookup and the
 * Escape quit dialog. GameRun runs each device action right after resetting statics, so the reset
 * does not undo the values it sets. A nested run on the first run's SaveDir acts as a restart.
 */
using pumpkin.display;
using pumpkin.text;
using Stubs;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class BootTests
	{
		[Fact]
		public void BootsToTheMenuWithItsAnimalsButtonsAndTexts()
		{
			using (var game = new GameRun())
			{
				game.Do("wait 6");

				Assert.Equal("Menu", R.currentLevel);
				foreach (string animal in new[] { "Panda", "Raccoon", "Cheetah", "Monky", "Giraffe" })
					Assert.NotNull(game.Find(animal));
				Assert.NotNull(game.Find("btnPlay"));
				Assert.NotNull(game.Find("game"));
				// The label is nested: parents_button holds a clip named txt, and that clip's own
				// child txt is the TextField.
				Assert.Equal("For parents", ((TextField)((MovieClip)game.Find("parents_button")).getChildByName<MovieClip>("txt").getChildByName("txt")).text);
				Assert.NotNull(game.Find("btnBuy"));
				Assert.Contains("[Intro] finished", game.Log);
				Assert.Contains("StorePlugin: service started", game.Log);
			}
		}

		/// <summary>
		/// Only the en rows depend on the country here: GB gives en-gb and US gives plain en.
		/// </summary>
		[Theory]
		[InlineData("en", "US", "en")]
		[InlineData("en", "GB", "en-gb")]
		[InlineData("uk", "UA", "ru")]
		[InlineData("de", "DE", "en")]
		public void PicksTheLanguageFromTheDevice(string language, string country, string expected)
		{
			using (new GameRun(() => { DeviceSettings.Language = language; DeviceSettings.Country = country; }))
			{
				Assert.Equal(expected, Localization.activeLanguage.prefix);
			}
		}

		[Fact]
		public void ASavedLanguageWinsOverTheDeviceAndSettingsSurviveARestart()
		{
			using (var first = new GameRun(() => DeviceSettings.Language = "en"))
			{
				R.settings.selectedLanguage = "fr";
				R.settings.SetBoolean("Ribbons/ABC", true);
				R.settings.Save();

				// The inner run is disposed first and deletes the shared folder. The outer Dispose
				// then finds no folder; DirectoryNotFoundException is an IOException, so it is
				// caught.
				using (new GameRun(() => DeviceSettings.Language = "en", first.SaveDir))
				{
					Assert.Equal("fr", Localization.activeLanguage.prefix);
					Assert.True(R.settings.GetBoolean("Ribbons/ABC", false));
				}
			}
		}

		[Fact]
		public void AnUpgradeIsRecordedOnlyWhenTheVersionChanges()
		{
			using (var first = new GameRun(() => DeviceSettings.BundleVersion = "1.2.4"))
			{
				first.Do("wait 1");
				Assert.Equal("1.2.4", PlayerPrefs.GetString("Update/currentVersion"));
				Assert.DoesNotContain("upgradePerformed", first.Log);

				using (var second = new GameRun(() => DeviceSettings.BundleVersion = "1.2.6", first.SaveDir))
				{
					second.Do("wait 1");
					// The restart with 1.2.6 moves the stored 1.2.4 into previousVersion. The
					// first run wrote only currentVersion.
					Assert.Equal("1.2.4", PlayerPrefs.GetString("Update/previousVersion"));
					Assert.Equal("1.2.6", PlayerPrefs.GetString("Update/currentVersion"));
					Assert.Contains("upgradePerformed", second.Log);
					Assert.True(R.settings.GetBoolean("Ribbons/Digits", false));
				}
			}
		}

		[Theory]
		[InlineData(1, false)]
		[InlineData(2, true)]
		public void AsksForAReviewAfterTwoDifferentGames(int games, bool asked)
		{
			using (var first = new GameRun())
			{
				string[] names = { "Memory", "ABC" };
				// Marks the first one or both of Memory and ABC as opened, with the value 3,
				// during the first run; the restart reads these values.
				for (int i = 0; i < games; i++)
					PlayerPrefs.SetInt("game_was_opened_" + names[i], 3);

				using (var second = new GameRun(null, first.SaveDir))
				{
					second.Do("wait 1");
					Assert.DoesNotContain("Review:", second.Log);
					// The first second never brings the prompt, so the second wait decides whether
					// it appears.
					second.Do("wait 1");
					Assert.Equal(asked, second.Log.Contains("Review:"));
				}
			}
		}

		// A text field whose color and size match no stored format gets a copy of the nearest one in
		// its own color; the stored format keeps its color for the fields that match it exactly.
		[Fact]
		public void ATextInAnotherColorLeavesTheStoredFontFormatAsItWas()
		{
			using (var game = new GameRun())
			{
				game.Do("wait 6");
				// Takes the first stored format for the font that the parents button's label uses.
				TextFormat stored = FontManager.Instance.fontsAndFormates[((TextField)((MovieClip)game.Find("parents_button")).getChildByName<MovieClip>("txt").getChildByName("txt")).textFormat.font][0];
				Color color = stored.color;
				// Adding 0.1 to the size keeps the request from matching the stored format
				// exactly, so Find has to derive a format.
				TextFormat request = new TextFormat { font = stored.font, size = stored.size + 0.1f, bold = stored.bold, italic = stored.italic, color = new Color(0.3f, 0.6f, 0.9f) };

				Assert.Equal(request.color, FontManager.Instance.Find(request).color);
				Assert.Equal(color, stored.color);
			}
		}

		// The developers' symbol logger lists the language's letters and leaves the saved data.
		[Fact]
		public void LoggingTheLanguagesLettersKeepsTheSavedSettings()
		{
			using (var game = new GameRun(() => DeviceSettings.Language = "en"))
			{
				game.Do("wait 2");
				R.settings.SetBoolean("Ribbons/ABC", true);
				R.settings.Save();
				new GameObject("symbols").AddComponent<GetAllSymbolFromLocale>();
				game.Do("wait 0.1");

				// All runs over the characters of the string. It asks that one log line holds
				// every letter of "For parents" in any order, not the phrase itself.
				Assert.Contains(game.Log.Split('\n'), line => System.Linq.Enumerable.All("For parents", line.Contains));
				Assert.True(R.settings.GetBoolean("Ribbons/ABC", false));
			}
		}

		[Fact]
		public void EscapeAsksToQuitAndOnlyYesQuits()
		{
			using (var game = new GameRun())
			{
				game.Do("wait 2", "key Escape");
				Assert.Equal(new[] { "Yes", "No" }, EtceteraAndroid.ShownAlert);

				game.Do("alert No");
				Assert.False(Host.QuitRequested);
				Assert.NotNull(game.Find("btnPlay"));

				// A second Escape brings the dialog back, and only its Yes sets QuitRequested.
				game.Do("key Escape", "alert Yes");
				Assert.True(Host.QuitRequested);
			}
		}
	}
}
