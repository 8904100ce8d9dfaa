/*
 * Tests the Arials habitat game: animals start on two sides, each matched to a habitat, and
 * dragging a misplaced one to its own half must move it there, add an "ok" mark and, once all are
 * home, win and raise the level. Field reads the ArialsNew component's private state; Areas and
 * Placed turn it into habitats by side and animal-to-side pairs; Bullets counts marks in the stage
 * dump; DragHome drags an animal by press, move and release.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using pumpkin.display;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ArialsTests
	{
		static object Field(string name)
		{
			return MiniGame.Field<object>(GameObject.Find("MainCamera").GetComponent<ArialsNew>(), name);
		}

		/// <summary>
		/// The two habitats, left first.
		/// </summary>
		static List<AnimalBase.AreaENum> Areas()
		{
			return (List<AnimalBase.AreaENum>)Field("_lstAreas");
		}

		/// <summary>
		/// Every animal with the habitat whose side it stands on now.
		/// </summary>
		static List<KeyValuePair<AnimalBase, AnimalBase.AreaENum>> Placed()
		{
			var list = new List<KeyValuePair<AnimalBase, AnimalBase.AreaENum>>();
			foreach (var pair in (Dictionary<AnimalBase.AreaENum, List<AnimalBase>>)Field("_dicAreaAndAnimals"))
				list.AddRange(pair.Value.Select(ab => new KeyValuePair<AnimalBase, AnimalBase.AreaENum>(ab, pair.Key)));
			return list;
		}

		static int Bullets(GameRun game, string name)
		{
			// Counts dump lines whose path ends in "/" + name followed by the Arials swf, i.e.
			// marks of that name on the stage.
			return StageInspector.Dump().Split('\n').Count(l => l.Contains("/" + name + " Flash/Games/Arials/ArialsNew.swf"));
		}

		/// <summary>
		/// Drags the animal from its centre into the middle of its own habitat's half.
		/// </summary>
		static void DragHome(GameRun game, AnimalBase ab)
		{
			Rect from = StageInspector.ScreenRect(ab.picture);
			// Index 0 in _lstAreas is the left half, so x is a quarter of the width; otherwise
			// three quarters. With a width of 2048 that is 512 or 1536.
			float x = Screen.width * (Areas().IndexOf(ab.area) == 0 ? 0.25f : 0.75f);
			game.Do(string.Format(CultureInfo.InvariantCulture, "press {0} {1}", from.center.x, from.center.y),
				string.Format(CultureInfo.InvariantCulture, "move {0} {1}", x, Screen.height * 0.6f),
				"release", "wait 1");
		}

		/// <summary>
		/// Runs at the two screen sizes given to GameRun.
		/// </summary>
		[Theory]
		[InlineData(0, 0)]
		[InlineData(2048, 1536)]
		public void AMisplacedAnimalDroppedOnTheOtherHalfGoesHomeAndCounts(int width, int height)
		{
			using (var game = new GameRun(scene: "Arials", width: width, height: height))
			{
				game.Do("wait 16");
				Assert.Equal(4, Placed().Count);
				// Each of the four animals has exactly one mark, ok or bug.
				Assert.Equal(4, Bullets(game, "ok") + Bullets(game, "bug"));
				int ok = Bullets(game, "ok");
				AnimalBase misplaced = Placed().First(p => p.Key.area != p.Value).Key;

				DragHome(game, misplaced);

				Assert.Contains(new KeyValuePair<AnimalBase, AnimalBase.AreaENum>(misplaced, misplaced.area), Placed());
				Assert.Equal(ok + 1, Bullets(game, "ok"));
				// The habitat's half of the screen: index 0 starts at x 0, index 1 at half the
				// width (1024 for 2048 wide).
				Rect half = new Rect(Areas().IndexOf(misplaced.area) * Screen.width / 2f, 0, Screen.width / 2f, Screen.height);
				Assert.True(half.Contains(StageInspector.ScreenRect(misplaced.picture).center));
				Assert.DoesNotContain("Error:", game.Log);
			}
		}

		[Fact]
		public void ARoundIsWonOnceEveryAnimalIsHomeAndTheNextStartsOneLevelUp()
		{
			using (var game = new GameRun(scene: "Arials"))
			{
				game.Do("wait 16");
				var misplaced = Placed().Where(p => p.Key.area != p.Value).Select(p => p.Key).ToList();
				// All but the last misplaced animal go home first, so the round must not be won
				// yet.
				foreach (AnimalBase ab in misplaced.Take(misplaced.Count - 1))
					DragHome(game, ab);
				Assert.Null(game.Find("Final"));

				DragHome(game, misplaced.Last());
				Assert.Equal(4, Bullets(game, "ok"));
				Assert.NotNull(game.Find("Final"));
				Assert.All(Placed(), p => Assert.Equal("joy", p.Key.picture.currentLabel));

				// Free game, so the level goes up: 3 animals a side.
				game.Do("wait 20");
				Assert.Equal("Medium", GameSettings.instance.GetString("Arials_lastLevel", "Easy"));
				Assert.Null(game.Find("Final"));
				Assert.Equal(6, Placed().Count);
				Assert.NotNull(game.Find("lvlMedium"));
			}
		}
	}
}
