/*
 * Drives the game through GameRun's scripted commands ("wait", "tap", "press", "release", "drag",
 * "key", "alert") and checks the outcome through R.currentLevel, the labels on stage, game.Log and
 * the alert shown. The helpers read labels, find a child's screen rectangle to tap, scroll the
 * store list and check that the cards sit in a grid of two columns. A second GameRun built on
 * game.SaveDir restarts the game on the same saved data, which is how the tests check that
 * settings and trial flags persist. The tests cover the parents gate, Settings, the scrolling
 * credits in About, the store list in Extend, trying a game once, and purchase answers.
 */
using System.Globalization;
using pumpkin.display;
using pumpkin.text;
using Stubs;
using UnityEngine;
using Xunit;
using ZenmeNix;

namespace Game.Tests
{
	public class ParentsTests
	{
		// A button's label: a TextField "txt", or a clip "txt" holding one.
		static string Text(DisplayObject o)
		{
			DisplayObject txt = ((MovieClip)o).getChildByName("txt");
			// When "txt" is a clip, its own "txt" child is read. A child of any other type, or a
			// null child, throws and so fails the test.
			return ((TextField)(txt as TextField ?? ((MovieClip)txt).getChildByName("txt"))).text;
		}

		static string TitleText(GameRun game)
		{
			return ((TextField)((MovieClip)game.Find("top")).getChildByName("txt")).text;
		}

		// Taps the centre of a card's child, e.g. the "abc" card's btn_try_once.
		static void TapCardChild(GameRun game, string card, string child)
		{
			// ScreenRect gives the child's rectangle in screen coordinates, so its centre can go
			// straight into a "tap" command.
			Rect r = StageInspector.ScreenRect(((MovieClip)game.Find(card)).getChildByName(child));
			// The invariant culture keeps a dot as the decimal separator, whatever the machine's
			// culture is.
			game.Do(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", r.center.x, r.center.y));
		}

		static GameRun OpenParents()
		{
			// The setup action sets the device language to "en" before the run starts, so the
			// English labels checked later are the ones shown.
			var game = new GameRun(() => DeviceSettings.Language = "en");
			// The 3.5 s hold opens the gate, while the 2 s hold in
			// ReleasingBeforeTheGateOpensNothing does not.
			game.Do("wait 6", "press parents_button", "wait 3.5", "release", "wait 3");
			return game;
		}

		[Fact]
		public void TheGateOpensParentsWhoseButtonsLeadToTheirPages()
		{
			using (var game = OpenParents())
			{
				Assert.Equal("Parents", R.currentLevel);
				Assert.Equal("For parents", TitleText(game));
				// The Parents page shows no btn_extend.
				Assert.Null(game.Find("btn_extend"));

				// Share and rate are checked only through the lines they write to game.Log.
				game.Do("tap btn_share", "tap btn_rate");
				Assert.Contains("Share: Animals: a game for kids about animals, what they eat and where they live. store.example/app", game.Log);
				Assert.Contains("Review: Do you like the game?", game.Log);

				game.Do("tap btn_settings", "wait 3");
				Assert.Equal("Settings", R.currentLevel);
				// Settings returns through btn_back, while About is left with the Escape key
				// below. Both lead back to Parents.
				game.Do("tap btn_back", "wait 3", "tap btn_about", "wait 3");
				Assert.Equal("About", R.currentLevel);
				game.Do("key Escape", "wait 3");
				Assert.Equal("Parents", R.currentLevel);

				// Escape on Parents goes back to Menu, and no alert was shown on any of these
				// screens.
				game.Do("key Escape", "wait 3");
				Assert.Equal("Menu", R.currentLevel);
				Assert.Null(EtceteraAndroid.ShownAlert);
			}
		}

		[Fact]
		public void ReleasingBeforeTheGateOpensNothing()
		{
			using (var game = new GameRun())
			{
				// "wait 6" lets the menu come up. Releasing after 2 s leaves the menu in place
				// with btnPlay still on stage.
				game.Do("wait 6", "press parents_button", "wait 2", "release", "wait 3");
				Assert.Equal("Menu", R.currentLevel);
				Assert.NotNull(game.Find("btnPlay"));
			}
		}

		[Fact]
		public void SettingsSavesAndAppliesTheLanguageAndTheMusicSwitch()
		{
			// The named scene is the one the run starts in, so the test skips the gate.
			using (var game = new GameRun(() => DeviceSettings.Language = "en", scene: "Settings"))
			{
				// Tapping btn_ru relabels the title and the music button at once, and logs the
				// change with language=Ru.
				game.Do("wait 2", "tap btn_ru", "wait 1");
				Assert.Equal("Настройки", TitleText(game));
				Assert.Equal("Музыка", Text(game.Find("btn_music")));
				Assert.Contains("settings_langChanged {language=Ru}", game.Log);

				game.Do("tap btn_music", "wait 1");
				Assert.Contains("settings_musicChanged {value=false}", game.Log);

				// The restart keeps the device language "en", so the "ru" checked below must come
				// from the saved settings. Both checks run before any wait, so the saved values
				// are loaded while the run is being built.
				using (var restarted = new GameRun(() => DeviceSettings.Language = "en", game.SaveDir))
				{
					Assert.Equal("ru", Localization.activeLanguage.prefix);
					Assert.False(R.settings.isMusic);
					restarted.Do("wait 6");
					Assert.Equal("Для родителей", Text(restarted.Find("parents_button")));
				}
			}
		}

		// The credits scroll by themselves: waits until the line is between the title and the advert.
		static void WaitOnScreen(GameRun game, string name)
		{
			// The loop checks up to 60 times, 0.25 s apart, which is 15 s of game time. If the
			// object never comes into the band it returns anyway, and the tap that follows is what
			// fails.
			for (int i = 0; i < 60; i++)
			{
				UnityEngine.Rect r = StageInspector.ScreenRect(game.Find(name));
				if (r.yMin > 100 && r.yMax < 500)
					return;
				game.Do("wait 0.25");
			}
		}

		[Fact]
		public void AboutDrawsTheCreditsScrollsThemAndOpensTheirLinks()
		{
			using (var game = new GameRun(() => DeviceSettings.Language = "en", scene: "About"))
			{
				game.Do("wait 1");
				Assert.Equal("About", TitleText(game));
				Assert.Equal("Programming", Text(game.Find("credits_programming")));
				Assert.Equal("Mark Levin", Text(game.Find("credit_name_mark")));
				Assert.Equal("Emily Carter", Text(game.Find("credit_voice_en")));

				// The eula link only works once it has scrolled into the band. The alert message
				// it brings up is checked, then "alert OK" dismisses the alert.
				WaitOnScreen(game, "eula");
				game.Do("tap eula", "wait 4");
				Assert.Contains("about_eulaClicked", game.Log);
				Assert.Equal("Cannot open https://animals.example/eula. Please check your internet connection.", EtceteraAndroid.ShownAlertMessage);
				game.Do("alert OK");

				// Over 3 s, email_us must move more than 150 toward smaller y, which shows the
				// credits scroll without any input.
				float y = StageInspector.ScreenRect(game.Find("email_us")).y;
				game.Do("wait 3");
				Assert.True(StageInspector.ScreenRect(game.Find("email_us")).y < y - 150);
				WaitOnScreen(game, "email_us");
				game.Do("tap email_us", "wait 4");
				Assert.Contains("OpenURL: mailto:support@animals.example", game.Log);
			}
		}

		[Fact]
		public void ExtendListsTheItemsAndTryOnceLoadsThatGameOnce()
		{
			using (var game = new GameRun(() => DeviceSettings.Language = "en", scene: "Extend"))
			{
				game.Do("wait 2");
				// The full-game entry has no card of its own. An installed-by-default item uses
				// the "installed_game" symbol, and any other uses "for_buy" with btn_try_once on
				// "button" or "unactive" according to isCanTry.
				foreach (Purchases.PurchaseItem item in Purchases.items)
				{
					var card = (MovieClip)game.Find(item.name);
					if (item.name == "unlock_full_game")
					{
						Assert.Null(card);
						continue;
					}
					Assert.Equal(item.defaultInst ? "installed_game" : "for_buy", card.getSymbolName());
					if (!item.defaultInst)
						Assert.Equal(item.isCanTry ? "button" : "unactive", ((MovieClip)card.getChildByName("btn_try_once")).currentLabel);
				}
				Assert.Equal("Installed", Text(((MovieClip)game.Find("memory")).getChildByName("installed")));
				AssertCardsInTwoColumns(game);

				// Scrolling brings the lower cards into view before the puzzle card is tapped. One
				// trial loads the puzzle level.
				ScrollToEnd(game);
				TapCardChild(game, "puzzle", "btn_try_once");
				game.Do("wait 4");
				Assert.Equal("puzzle", Application.loadedLevelName);
				Assert.Equal("Puzzle", R.currentLevel);

				// This sets the flag a finished trial leaves behind, then restarts on the same
				// save directory with Extend as the third argument, the scene.
				R.settings.SetBoolean("try_puzzle", true);
				using (var again = new GameRun(() => DeviceSettings.Language = "en", game.SaveDir, "Extend"))
				{
					again.Do("wait 2");
					ScrollToEnd(again);
					var tryBtn = (MovieClip)((MovieClip)again.Find("puzzle")).getChildByName("btn_try_once");
					// With the trial used, the try button is "unactive" and tapping it keeps the
					// game on Extend. Buy only sends a request, so the puzzle stays uninstalled.
					Assert.Equal("unactive", tryBtn.currentLabel);
					TapCardChild(again, "puzzle", "btn_try_once");
					again.Do("wait 2");
					Assert.Equal("Extend", R.currentLevel);
					TapCardChild(again, "puzzle", "btn_buy");
					again.Do("wait 1");
					Assert.Contains("StorePlugin: purchase of com.example.animals.puzzle requested", again.Log);
					Assert.False(Purchases.GetItemByName("puzzle").isInstalled);
				}
			}
		}

		// The forest sorts the list (installed first) before the store shows it.
		[Theory]
		[InlineData(null)]
		[InlineData("abc")]
		[InlineData("unlock_full_game")]
		public void TheStoreListPairsItsCardsInEverySortedOrder(string bought)
		{
			using (var game = new GameRun(() => DeviceSettings.Language = "en", scene: "Extend"))
			{
				// The item's name is its settings key, so setting it to true marks that item as
				// bought. A null means nothing is bought.
				if (bought != null)
					R.settings.SetBoolean(bought, true);
				Purchases.SortItems();
				// Reloading Extend after SortItems builds the cards from the newly sorted list.
				Application.LoadLevel("Extend");
				game.Do("wait 2");
				AssertCardsInTwoColumns(game);
			}
		}

		// The full game's entry, which has no card, first, second, second to last, or alone. Each
		// card keeps its own place in two columns, and a drag scrolls the last one clear of the
		// advert.
		[Theory]
		[InlineData("first")]
		[InlineData("second")]
		[InlineData("secondToLast")]
		[InlineData("alone")]
		public void AnyStoreListKeepsItsCardsApartAndScrollsToTheLast(string fullGameAt)
		{
			using (var game = new GameRun(() => DeviceSettings.Language = "en", scene: "Extend"))
			{
				// This edits Purchases.items in place. The full-game entry is taken out, the list
				// is emptied for "alone", and the entry is put back at index 0 for first or alone,
				// 1 for second, or Count-1 otherwise. For example, with 7 other items it goes in
				// at 6, just before the last one.
				var items = Purchases.items;
				Purchases.PurchaseItem full = items.Find(i => i.name == Purchases.FULL_GAME);
				items.Remove(full);
				if (fullGameAt == "alone")
					items.Clear();
				items.Insert(fullGameAt == "first" || fullGameAt == "alone" ? 0 : fullGameAt == "second" ? 1 : items.Count - 1, full);
				Application.LoadLevel("Extend");
				game.Do("wait 2");

				// With no cards ("alone"), both the distinct-places and the column checks pass on
				// an empty list.
				var cards = items.FindAll(i => i != full).ConvertAll(i => StageInspector.ScreenRect(game.Find(i.name)));
				Assert.Equal(cards.Count, new System.Collections.Generic.HashSet<Vector2>(cards.ConvertAll(r => r.position)).Count);
				Assert.True(new System.Collections.Generic.HashSet<float>(cards.ConvertAll(r => r.x)).Count <= 2);
				ScrollToEnd(game);
				Assert.DoesNotContain("Error:", game.Log);
				if (cards.Count > 0)
				{
					// The advert's top is Extend's private _bottomYOffset times R.scale. After
					// scrolling, the last card's bottom must lie between 0 and that value.
					float advertTop = MiniGame.Field<float>(game.Component<Extend>("MainCamera"), "_bottomYOffset") * R.scale;
					Assert.InRange(StageInspector.ScreenRect(game.Find(items.FindLast(i => i != full).name)).yMax, 0f, advertTop);
				}
			}
		}

		// Every card but the full game's in its own place, two columns, two cards a row.
		static void AssertCardsInTwoColumns(GameRun game)
		{
			var places = new System.Collections.Generic.HashSet<Vector2>();
			var columns = new System.Collections.Generic.HashSet<float>();
			var rows = new System.Collections.Generic.Dictionary<float, int>();
			foreach (Purchases.PurchaseItem item in Purchases.items)
			{
				if (item.name == Purchases.FULL_GAME)
					continue;
				Rect r = StageInspector.ScreenRect(game.Find(item.name));
				// HashSet.Add returns false when the place is already in the set, so two cards at
				// the same position fail here.
				Assert.True(places.Add(r.position), item.name + " shares a place");
				columns.Add(r.x);
				rows[r.y] = rows.TryGetValue(r.y, out int n) ? n + 1 : 1;
			}
			Assert.Equal(2, columns.Count);
			// Each row must hold exactly two cards, so any odd number of cards fails. With 5
			// cards, one row would hold a single card.
			Assert.All(rows.Values, n => Assert.Equal(2, n));
		}

		// Drags the list up until it stops.
		static void ScrollToEnd(GameRun game)
		{
			// This is a fixed three drags from y 450 to y 50 with 2 s pauses. Nothing checks
			// whether the list has actually stopped.
			for (int i = 0; i < 3; i++)
				game.Do("drag 512 450 512 50", "wait 2");
		}

		[Theory]
		[InlineData("Parents", null)]
		[InlineData("Extend", "abc")]
		public void AFailedPurchaseUnlocksNothing(string scene, string card)
		{
			using (var game = new GameRun(() => DeviceSettings.Language = "en", scene: scene))
			{
				game.Do("wait 2");
				// A null card buys the full game through the Parents page's btnBuy. Otherwise the
				// card's own btn_buy is tapped on Extend.
				if (card == null)
					game.Do("tap btnBuy");
				else
					TapCardChild(game, card, "btn_buy");
				game.Do("wait 1");

				// The product id is the common prefix plus the card name, or unlock_full_game when
				// no card is given. The checks that follow require that no progress is logged,
				// that the failure alert is shown, that nothing is unlocked, that the UI is not
				// left blocked, and that btnBuy is still on stage.
				Assert.Contains("StorePlugin: purchase of com.example.animals." + (card ?? "unlock_full_game") + " requested", game.Log);
				Assert.DoesNotContain("Progress:", game.Log);
				Assert.Equal("The purchase could not be completed. Please check your Google Play account and try again.", EtceteraAndroid.ShownAlertMessage);
				Assert.False(Purchases.IsFullVersion());
				Assert.False(Purchases.GetItemByName("abc").isInstalled);
				Assert.False(R.settings.isUIBlocked);
				Assert.NotNull(game.Find("btnBuy"));
			}
		}

		[Fact]
		public void APaidAnswerUnlocksTheGameAndTheParentsPageDropsTheAdvert()
		{
			using (var game = new GameRun(() => DeviceSettings.Language = "en", scene: "Parents"))
			{
				game.Do("wait 2");
				Assert.NotNull(game.Find("btnBuy"));
				// AnswerPaidForTest delivers a paid answer for the full-game key without any tap.
				// After 1 s, btnBuy is gone while the title and btn_about stay.
				StorePlugin.Instance.AnswerPaidForTest(Purchases.GetPurchaseItemFullKey("unlock_full_game"));
				game.Do("wait 1");

				Assert.True(Purchases.IsFullVersion());
				Assert.Null(game.Find("btnBuy"));
				Assert.Equal("For parents", TitleText(game));
				Assert.NotNull(game.Find("btn_about"));
				Assert.False(R.settings.isUIBlocked);
			}
		}
	}
}
