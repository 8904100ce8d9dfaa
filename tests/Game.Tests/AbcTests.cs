/*
 * Drives the ABC letter-card game through a scripted GameRun ("wait", "tap", "drag" commands) and
 * checks the game's private state by reflection. MiniGame gathers what several mini-game tests
 * use: reflective field reads, screen-centre points for commands, and setup of a paid game at a
 * saved level. The ABC tests find the card and slot lists, drag cards onto slots by their letters,
 * and assert card labels and positions, the win message, the "tried" flag and the scene that
 * follows.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using pumpkin.display;
using pumpkin.text;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// What the ABC, Digits and Searching tests share: reading a game's own state, and the way to a
	/// bought game at a chosen level.
	/// </summary>
	static class MiniGame
	{
		/// <summary>
		/// Reads a non-public instance field by name, searching from the runtime type up through
		/// every base class, because GetField with these flags does not return private fields
		/// declared on a base type; throws MissingFieldException when no class has it, and the cast
		/// fails if T does not match.
		/// </summary>
		public static T Field<T>(object o, string name)
		{
			for (System.Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
				if (f != null)
					return (T)f.GetValue(o);
			}
			throw new System.MissingFieldException(name);
		}

		/// <summary>
		/// Formats the centre of o's screen rect as "x y" for a drag command; the invariant culture
		/// keeps a dot as decimal mark (e.g. "120.5 300"), and dx shifts only x.
		/// </summary>
		public static string Centre(DisplayObject o, float dx = 0)
		{
			Rect r = StageInspector.ScreenRect(o);
			return string.Format(CultureInfo.InvariantCulture, "{0} {1}", r.center.x + dx, r.center.y);
		}

		/// <summary>
		/// The store answers the full game paid on the menu; the saved level unlocks the level
		/// buttons, and the one for the level is tapped while no hint blocks the screen.
		/// </summary>
		public static GameRun Bought(string scene, string level, string button, float tapAfter = 8)
		{
			var game = new GameRun();
			game.Do("wait 2");
			// The paid answer and the saved level are both set before the scene loads, so the
			// scene reads them at start.
			ZenmeNix.StorePlugin.Instance.AnswerPaidForTest(Purchases.GetPurchaseItemFullKey(Purchases.FULL_GAME));
			GameSettings.instance.SetString(scene + "_lastLevel", level);
			Host.LoadScene(scene);
			game.Do("wait " + tapAfter.ToString(CultureInfo.InvariantCulture), "tap " + button);
			// Confirms the tapped level button switched the game to the requested level.
			Assert.Equal(level, Field<object>(game.Component<GameSceneBase>("MainCamera"), "_levelType").ToString());
			return game;
		}

		/// <summary>
		/// A per-scene flag under "try_" + scene, false when never stored; the free win sets it,
		/// the bought win does not.
		/// </summary>
		public static bool Tried(string scene)
		{
			return R.settings.GetBoolean("try_" + scene, false);
		}
	}

	public class AbcTests
	{
		static T Field<T>(object o, string name) { return MiniGame.Field<T>(o, name); }

		// Held right of its centre: with a long word the first card lies under the level buttons.
		static void Drag(GameRun game, MovieClip card, MovieClip slot)
		{
			// The same 30% width offset is added to both ends, so the card is dropped at the same
			// offset from the slot's centre as it was grabbed.
			float dx = StageInspector.ScreenRect(card).width * 0.3f;
			game.Do("drag " + MiniGame.Centre(card, dx) + " " + MiniGame.Centre(slot, dx));
		}

		static void PlaceEveryCard(GameRun game, ABC abc)
		{
			var cards = Field<List<MovieClip>>(abc, "_activeLetters");
			var slots = Field<List<MovieClip>>(abc, "_placeHolderLetters");
			// Iterates over a copy because each placed card leaves _activeLetters, which is empty
			// at the end.
			foreach (MovieClip card in cards.ToList())
			{
				// A card belongs to the slot whose userData holds the same letter string.
				MovieClip slot = slots.First(s => (string)s.userData == (string)card.userData);
				Assert.Equal("button", card.currentLabel);
				Drag(game, card, slot);
				// Gives the card time to settle before its label and position are checked.
				game.Do("wait 0.5");
				Assert.Equal("static", card.currentLabel);
				Assert.Equal(new Vector2(slot.x, slot.y), new Vector2(card.x, card.y));
			}
			Assert.Empty(cards);
		}

		// The cards have risen and the first hint has run.
		static ABC Start(GameRun game)
		{
			game.Do("wait 8");
			return game.Component<ABC>("MainCamera");
		}

		[Fact]
		public void PlacingEveryCardInItsSlotWinsAndLeadsToTheStoreList()
		{
			using (var game = new GameRun(scene: "ABC"))
			{
				PlaceEveryCard(game, Start(game));

				game.Do("wait 2");
				Assert.Equal("win".Localize(), ((TextField)((MovieClip)game.Find("message_box")).getChildByName("txt")).text);
				Assert.True(MiniGame.Tried("abc"));
				game.Do("wait 4");
				Assert.Equal("Extend", Application.loadedLevelName);
			}
		}

		[Fact]
		public void ACardDroppedOnAnotherLettersSlotGoesBack()
		{
			using (var game = new GameRun(scene: "ABC"))
			{
				ABC abc = Start(game);
				var cards = Field<List<MovieClip>>(abc, "_activeLetters");
				var slots = Field<List<MovieClip>>(abc, "_placeHolderLetters");
				// Picks a card for which some slot has a different letter, then such a slot, so
				// the drop is always on a wrong slot.
				MovieClip card = cards.First(c => slots.Any(s => (string)s.userData != (string)c.userData));
				MovieClip slot = slots.First(s => (string)s.userData != (string)card.userData);
				Vector2 start = new Vector2(card.x, card.y);

				Drag(game, card, slot);
				game.Do("wait 0.1");

				Assert.Equal(start, new Vector2(card.x, card.y));
				Assert.Contains(card, cards);
				Assert.Equal("sorrow", Field<AnimalBase>(abc, "_animal").picture.currentLabel);
			}
		}

		[Theory]
		[InlineData("en")]
		[InlineData("ru")]
		public void TheEasyWordIsTheNamesLastWordOfAtMostFourLetters(string language)
		{
			using (var game = new GameRun(() => Stubs.DeviceSettings.Language = language, scene: "ABC"))
			{
				ABC abc = Start(game);
				string name = Field<AnimalBase>(abc, "_animal").Name.Localize().ToLower();
				string word = name.Split(' ').Last();
				var slots = Field<List<MovieClip>>(abc, "_placeHolderLetters");
				var cards = Field<List<MovieClip>>(abc, "_activeLetters");

				// Holds for each language row: the slots spell the word in order, and the cards
				// hold the same letters in any order.
				Assert.True(word.Length <= 4, name);
				Assert.Equal(word, string.Concat(slots.Select(s => (string)s.userData)));
				Assert.Equal(word.OrderBy(c => c), cards.SelectMany(c => (string)c.userData).OrderBy(c => c));
			}
		}

		[Fact]
		public void ABoughtWinOnHardStaysOnHard()
		{
			using (var game = MiniGame.Bought("ABC", "Hard", "abclvlHard"))
			{
				ABC abc = Start(game);
				PlaceEveryCard(game, abc);
				game.Do("wait 8");

				Assert.Equal("Hard", Field<object>(abc, "_levelType").ToString());
				Assert.NotEmpty(Field<List<MovieClip>>(abc, "_activeLetters"));
				Assert.False(MiniGame.Tried("abc"));
			}
		}
	}
}
