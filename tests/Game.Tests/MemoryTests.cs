/*
 * Plays the Memory card scene through the host and reads its _matrix field to learn which animal
 * each remaining card hides. The tests cover a won round and the bigger board that follows, the
 * level buttons unlocked by a saved level, three ways the helping hand returns, and Escape while
 * the help tip is open. They also cover the store list after the first win of a game not bought,
 * and the next-game invite. Scene returns null once MainCamera is gone.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using pumpkin.display;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class MemoryTests
	{
		static Memory Scene()
		{
			GameObject cam = GameObject.Find("MainCamera");
			return cam == null ? null : cam.GetComponent<Memory>();
		}

		/// <summary>
		/// The cards still on the board, with the name of the animal each one hides.
		/// </summary>
		static List<KeyValuePair<MovieClip, string>> Cards()
		{
			var list = new List<KeyValuePair<MovieClip, string>>();
			foreach (object card in MiniGame.Field<System.Array>(Scene(), "_matrix"))
			{
				// Null slots are cards already removed. Each remaining card's Animal is read by
				// reflection, and that clip's name is the pairing key.
				if (card != null)
					list.Add(new KeyValuePair<MovieClip, string>((MovieClip)card, ((MovieClip)card.GetType().GetProperty("Animal").GetValue(card)).name));
			}
			return list;
		}

		static void Tap(GameRun game, DisplayObject o)
		{
			Rect r = StageInspector.ScreenRect(o);
			game.Do(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", r.center.x, r.center.y));
		}

		/// <summary>
		/// Turns every pair, one pair at a time.
		/// </summary>
		static void MatchAll(GameRun game)
		{
			// ToList fixes the groups before any tap removes cards, and each group must be exactly
			// one pair.
			foreach (var pair in Cards().GroupBy(c => c.Value).ToList())
			{
				Assert.Equal(2, pair.Count());
				Tap(game, pair.First().Key);
				game.Do("wait 0.3");
				Tap(game, pair.Last().Key);
				game.Do("wait 2");
			}
		}

		[Fact]
		public void MatchingEveryPairWinsAndDealsABiggerBoardOneLevelUp()
		{
			using (var game = new GameRun(scene: "Memory"))
			{
				game.Do("wait 5");
				var cards = Cards();
				Assert.Equal(6, cards.Count);
				Assert.Equal(3, cards.Select(c => c.Value).Distinct().Count());
				Assert.NotNull(game.Find("lvlEasy"));
				Assert.NotNull(game.Find("lvlMediumLock"));

				// Two different animals turn back.
				var a = cards.First();
				var b = cards.First(c => c.Value != a.Value);
				Tap(game, a.Key);
				game.Do("wait 0.3");
				Tap(game, b.Key);
				game.Do("wait 3");
				Assert.Equal(6, Cards().Count);
				// The first card of the mismatch is back on its tap label, and both cards stay on
				// the board.
				Assert.Equal("tap", a.Key.currentLabel);
				Assert.Contains("fail count : 1", game.Log);

				MatchAll(game);
				Assert.Empty(Cards());
				game.Do("wait 1");
				Assert.NotNull(game.Find("Final"));
				game.Do("wait 4");

				// Easy deals 6 cards of 3 animals, and Medium deals 12.
				Assert.Equal(12, Cards().Count);
				Assert.Null(game.Find("Final"));
				Assert.NotNull(game.Find("background"));
				Assert.Equal("Medium", GameSettings.instance.GetString("Memory_lastLevel", "Easy"));
				Assert.NotNull(game.Find("lvlMedium"));
				Assert.DoesNotContain("Error:", game.Log);
			}
		}
		[Theory]
		[InlineData("Easy", 6)]
		[InlineData("Hard", 20)]
		public void TheSavedLevelUnlocksItsButtonsOnTheNextVisit(string saved, int cards)
		{
			using (var first = new GameRun(scene: "Memory"))
			{
				GameSettings.instance.SetString("Memory_lastLevel", saved);
				GameSettings.instance.Save();

				using (var game = new GameRun(saveDir: first.SaveDir, scene: "Memory"))
				{
					game.Do("wait 5");
					Assert.Equal(6, Cards().Count);
					// With Easy saved (index 0), only lvlEasy is open, and Medium and Hard show
					// their Lock. With Hard saved (index 2), all three are open and none is
					// locked.
					int savedIndex = System.Array.IndexOf(new[] { "Easy", "Medium", "Hard" }, saved);
					for (int i = 0; i < 3; i++)
					{
						string level = new[] { "Easy", "Medium", "Hard" }[i];
						Assert.Equal(i <= savedIndex, game.Find("lvl" + level) != null);
						Assert.Equal(i > savedIndex, game.Find("lvl" + level + "Lock") != null);
					}

					game.Do("tap lvl" + saved, "wait 5");
					Assert.Equal(cards, Cards().Count);
					// Every board holds each animal twice, so Hard's 20 cards show 10 animals.
					Assert.Equal(cards / 2, Cards().Select(c => c.Value).Distinct().Count());
				}
			}
		}

		[Theory]
		[InlineData("idle")]
		[InlineData("fails")]
		[InlineData("tips")]
		public void TheHelpingHandComesBack(string how)
		{
			using (var game = new GameRun(scene: "Memory"))
			{
				game.Do("wait 5");
				Assert.Null(game.Find("hand"));
				if (how == "idle")
				{
					// Thirteen idle seconds bring the hand back without any tap.
					game.Do("wait 13");
				}
				else if (how == "fails")
				{
					for (int i = 0; i < 5; i++)
					{
						var cards = Cards();
						Tap(game, cards[0].Key);
						game.Do("wait 0.3");
						// The second tap always picks a card of another animal, so each of the
						// five rounds is a fail.
						Tap(game, cards.First(c => c.Value != cards[0].Value).Key);
						game.Do("wait 1.5");
					}
					Assert.Contains("fail count : 5", game.Log);
				}
				else
				{
					game.Do("tap tips", "wait 2");
					Assert.NotNull(game.Find("helpMc"));
					game.Do("tap 960 700", "wait 1.5");
					Assert.Null(game.Find("helpMc"));
				}
				Assert.NotNull(game.Find("hand"));
			}
		}

		// The help tip pauses without the pause menu: back opens the menu over it, back again closes
		// the menu, and the game plays on once the tip is closed.
		[Fact]
		public void BackWithTheHelpTipOpenOpensThePauseMenuAndBackAgainClosesIt()
		{
			using (var game = new GameRun(scene: "Memory"))
			{
				game.Do("wait 5", "tap tips", "wait 2", "key Escape", "wait 1");
				Assert.DoesNotContain("Error:", game.Log);
				Assert.Null(game.Find("pause"));
				Assert.NotNull(game.Find("play"));

				game.Do("key Escape", "wait 1");
				Assert.NotNull(game.Find("pause"));
				Assert.NotNull(game.Find("helpMc"));
				game.Do("tap 960 700", "wait 1.5");
				Assert.Null(game.Find("helpMc"));
				Assert.False(MiniGame.Field<bool>(Scene(), "_isGamePaused"));
			}
		}

		[Fact]
		public void ANotBoughtGameGoesToTheStoreListAfterItsFirstWinAndIsMarkedTried()
		{
			// Memory is free; here its item is made a paid one that was not bought.
			using (var game = new GameRun(() => Purchases.GetItemByName("memory").defaultInst = false, scene: "Memory"))
			{
				game.Do("wait 5");
				MatchAll(game);
				game.Do("wait 5");

				Assert.Equal("Extend", R.nextLoadLevel);
				Assert.True(R.settings.GetBoolean("try_memory", false));
				// The first win of an unbought game leaves the saved level at Easy and goes to
				// Extend.
				Assert.Equal("Easy", GameSettings.instance.GetString("Memory_lastLevel", "Easy"));
				Assert.Null(Scene());
			}
		}

		static string OfferedGame(GameRun game)
		{
			MovieClip icon = ((MovieClip)game.Find("next")).getChildByName<MovieClip>("icon");
			// The icon's first child is named i_ plus the game, so i_homes gives homes.
			return icon.getChildAt(0).name.Replace("i_", string.Empty);
		}

		[Fact]
		public void TheNextGameInviteOffersAnotherUnlockedGameAndLoadsIt()
		{
			using (var game = new GameRun(scene: "Memory"))
			{
				var offered = new HashSet<string>();
				for (int i = 0; i < 3; i++)
				{
					// Each 300 s wait brings up the invite, and close removes it before the next
					// wait.
					game.Do("wait 300");
					offered.Add(OfferedGame(game));
					game.Do("tap close", "wait 1");
					Assert.Null(game.Find("next"));
				}
				game.Do("wait 300");
				string next = OfferedGame(game);
				offered.Add(next);
				// Subset takes the superset first: every game offered across the four invites must
				// be one of these four, so memory itself is never offered.
				Assert.Subset(new HashSet<string> { "arials", "homes", "feeding", "coloring" }, offered);

				game.Do("tap play", "wait 1");
				Assert.Equal(next, R.nextLoadLevel);
			}
		}
	}
}
