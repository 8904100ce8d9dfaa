/*
 * Plays the Searching mini-game and checks its inner state, which is read by name through
 * MiniGame.Field: the task card, the small card, the object to find, the object list and the play
 * area. WaitForTarget waits for the task card, checks that its label names the object to find, and
 * taps the card so it shrinks into the small card. The tests then check a wrong tap and a right
 * tap, a tap made while the card is still growing, object replacement from the fourth bought
 * round, and the layout of objects on the Hard level.
 */
using System.Collections.Generic;
using System.Linq;
using pumpkin.display;
using pumpkin.geom;
using pumpkin.text;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class SearchingTests
	{
		static T Field<T>(object o, string name) { return MiniGame.Field<T>(o, name); }

		static string Named(Searching searching)
		{
			MovieClip card = Field<MovieClip>(searching, "_mission");
			// The name shown on the card is read from _mission, then its "text" clip, then the
			// "animal_name" field.
			return card.getChildByName<MovieClip>("text").getChildByName<TextField>("animal_name").text;
		}

		// The field has grown and the "Find" card is up; a tap on it sends it to the small card,
		// and the first hint runs there.
		static MovieClip WaitForTarget(GameRun game, Searching searching)
		{
			game.Do("wait 3");
			// After the first 3 s, this polls every 0.25 s for up to 10 s until the big card or
			// the small card exists.
			for (int i = 0; i < 40 && Field<MovieClip>(searching, "_mission") == null && Field<MovieClip>(searching, "_missionMini") == null; i++)
				game.Do("wait 0.25");
			// After 5 s the card has flown up already: a tap on the small card opens it again.
			if (Field<MovieClip>(searching, "_mission") == null)
				game.Do("tap " + MiniGame.Centre(Field<MovieClip>(searching, "_missionMini")), "wait 1");
			MovieClip target = Field<MovieClip>(searching, "_findingObj");
			// The card must show the target's symbol name, lower-cased and passed through
			// Localize.
			Assert.Equal(target.getSymbolName().ToLower().Localize(), Named(searching));
			game.Do("tap " + MiniGame.Centre(Field<MovieClip>(searching, "_mission")), "wait 4");
			Assert.NotNull(Field<MovieClip>(searching, "_missionMini"));
			return target;
		}

		[Fact]
		public void TappingTheNamedObjectWinsAndLeadsToTheStoreList()
		{
			using (var game = new GameRun(scene: "Searching"))
			{
				Searching searching = game.Component<Searching>("MainCamera");
				MovieClip target = WaitForTarget(game, searching);
				MovieClip other = Field<List<MovieClip>>(searching, "_lstObjects").First(o => o != target);

				// A wrong tap leaves that object in the list and keeps the same target.
				game.Do("tap " + MiniGame.Centre(other), "wait 1.5");
				Assert.Contains(other, Field<List<MovieClip>>(searching, "_lstObjects"));
				Assert.Equal(target, Field<MovieClip>(searching, "_findingObj"));

				// A right tap scales the target to 0 and marks the game as tried. After 4 more
				// seconds, Extend is loaded.
				game.Do("tap " + MiniGame.Centre(target), "wait 2");
				Assert.Equal(0f, target.scaleX);
				Assert.True(MiniGame.Tried("searching"));
				game.Do("wait 4");
				Assert.Equal("Extend", Application.loadedLevelName);
			}
		}

		// A tap on the task card in the last moment of its grow sends it up once, to one small card.
		[Fact]
		public void TheTaskCardTappedBeforeItsGrowEndsMakesOneSmallCard()
		{
			using (var game = new GameRun(scene: "Searching"))
			{
				Searching searching = game.Component<Searching>("MainCamera");
				// This polls every 0.1 s, for up to 4 s, until the task card appears.
				for (int i = 0; i < 40 && Field<MovieClip>(searching, "_mission") == null; i++)
					game.Do("wait 0.1");
				MovieClip card = Field<MovieClip>(searching, "_mission");
				game.Do("wait 1");
				// Host.Step advances one frame at a time until scaleX passes 0.51, or 600 steps go
				// by.
				for (int i = 0; i < 600 && card.scaleX <= 0.51f; i++)
					Host.Step();
				game.Do("tap " + MiniGame.Centre(card), "wait 8");

				// Only children of _gameLayer with the "mission_small" symbol are counted. Exactly
				// one must exist.
				Layer layer = Field<Layer>(searching, "_gameLayer");
				int small = 0;
				for (int i = 0; i < layer.numChildren; i++)
				{
					MovieClip child = layer.getChildAt(i) as MovieClip;
					if (child != null && child.getSymbolName() == "mission_small")
						small++;
				}
				Assert.Equal(1, small);
				Assert.DoesNotContain("Error:", game.Log);
			}
		}

		[Fact]
		public void FromTheFourthBoughtRoundAFoundObjectIsReplacedAndTheNextOneNamed()
		{
			using (var game = MiniGame.Bought("Searching", "Easy", "lvlEasy", 1))
			{
				Searching searching = game.Component<Searching>("MainCamera");
				for (int round = 1; round <= 3; round++)
				{
					// Each of the first three rounds is won by tapping its target, and the level
					// type stays Easy throughout.
					game.Do("tap " + MiniGame.Centre(WaitForTarget(game, searching)), "wait 8");
					Assert.Equal("Easy", Field<object>(searching, "_levelType").ToString());
				}
				// After three rounds, _countObjectsForWin is 2.
				Assert.Equal(2, Field<int>(searching, "_countObjectsForWin"));
				game.Do("wait 3");
				MovieClip target = Field<MovieClip>(searching, "_findingObj");
				game.Do("tap " + MiniGame.Centre(Field<MovieClip>(searching, "_mission")), "wait 1");

				game.Do("tap " + MiniGame.Centre(target), "wait 4");

				List<MovieClip> objects = Field<List<MovieClip>>(searching, "_lstObjects");
				// The found object leaves the list and a replacement brings it back to 8. The last
				// entry, the replacement, matches the found one in whether it is an animal.
				Assert.DoesNotContain(target, objects);
				Assert.Equal(8, objects.Count);
				Assert.Equal(R.animals.GetAnimalByName(target.name) != null, R.animals.GetAnimalByName(objects.Last().name) != null);
				Assert.NotEqual(target, Field<MovieClip>(searching, "_findingObj"));
				Assert.Equal(Field<MovieClip>(searching, "_findingObj").name.ToLower().Localize(), Named(searching));
			}
		}

		[Theory]
		[InlineData("Hard", 22)]
		public void TheObjectsLieInsideThePlayAreaWithoutOverlap(string level, int count)
		{
			using (var game = MiniGame.Bought("Searching", level, "lvl" + level, 1))
			{
				game.Do("wait 4");
				Searching searching = game.Component<Searching>("MainCamera");
				Layer layer = Field<Layer>(searching, "_gameLayer");
				List<MovieClip> objects = Field<List<MovieClip>>(searching, "_lstObjects");
				// MinMaxRect receives _width and _height as the maximum x and y of the area.
				Rect area = Rect.MinMaxRect(Field<float>(searching, "_startX"), Field<float>(searching, "_startY"),
					Field<float>(searching, "_width"), Field<float>(searching, "_height"));
				Assert.Equal(count, objects.Select(o => o.name).Distinct().Count());

				List<Rect> boxes = objects.Select(o => o.getBounds(layer).rect).ToList();
				foreach (Rect box in boxes)
				{
					Assert.True(box.width > 0 && box.xMin >= area.xMin - 0.01f && box.xMax <= area.xMax + 0.01f
						&& box.yMin >= area.yMin - 0.01f && box.yMax <= area.yMax + 0.01f, box + " outside " + area);
					// Assert.Single passes only when the box overlaps itself and nothing else, so
					// two identical boxes also fail. The width > 0 check guards the self-overlap,
					// because Rect.Overlaps needs positive size.
					Assert.Single(boxes, b => b.Overlaps(box));
				}
			}
		}
	}
}
