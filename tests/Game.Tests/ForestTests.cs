/*
 * Goes from the menu's Play button into the forest of locations. It checks which Forest form the
 * device's memory class builds, the food bubble of a tapped animal, the locations listed with and
 * without the full version, which animals appear, how paging wraps and the buy gate that opens on
 * a hold. ToForest returns a running GameRun that the caller disposes. The active location is
 * found from the backgrounds on screen.
 */
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.text;
using Stubs;
using UnityEngine;
using Xunit;
using ZenmeNix;

namespace Game.Tests
{
	public class ForestTests
	{
		static GameRun ToForest(int memoryClass = 256)
		{
			var game = new GameRun(() => DeviceSettings.MemoryClass = memoryClass);
			game.Do("wait 6", "tap btnPlay", "wait 8");
			return game;
		}

		static Forest TheForest()
		{
			// The full and lite forms are cloned under different names, so both names are tried.
			GameObject go = GameObject.Find("Forest(Clone)") ?? GameObject.Find("ForestLite(Clone)");
			return go.GetComponent<Forest>();
		}

		static List<string> BackList()
		{
			return MiniGame.Field<List<string>>(TheForest(), "_backList");
		}

		/// <summary>
		/// The location whose background sits at the screen's left edge.
		/// </summary>
		static string ActiveScene(GameRun game)
		{
			foreach (string scene in BackList())
			{
				DisplayObject back = game.Find(scene);
				if (back != null && StageInspector.ScreenRect(back).x == 0)
					return scene;
			}
			return null;
		}

		/// <summary>
		/// A memory class of 64 builds ForestLite and 256 builds the full Forest; the hidden
		/// animal_Wolf is checked only for the full form.
		/// </summary>
		[Theory]
		[InlineData(256, typeof(Forest))]
		[InlineData(64, typeof(ForestLite))]
		public void PlayLeadsThroughTheLoadingScreenToTheForestWhereATappedAnimalShowsItsFood(int memoryClass, System.Type form)
		{
			using (var game = ToForest(memoryClass))
			{
				Assert.Equal(form, TheForest().GetType());
				Assert.Null(GameObject.Find("MainCameraLoading"));
				Assert.Equal("wood_1", ActiveScene(game));
				if (form == typeof(Forest))
					Assert.Null(game.Find("animal_Wolf"));
				Assert.NotNull(game.Find("home"));
				Assert.NotNull(game.Find("tips"));

				game.Do("tap Panda", "wait 3");

				MovieClip bubble = (MovieClip)game.Find("bublePanda");
				Assert.NotNull(bubble);
				Assert.NotNull(((MovieClip)bubble.parent).getChildByName<MovieClip>("cont").getChildByName("Bamboo"));
				Rect panda = StageInspector.ScreenRect(game.Find("Panda"));
				// Every y value of the bubble's rect is below the panda's centre y.
				Assert.True(StageInspector.ScreenRect(bubble).yMax < panda.center.y);

				game.Do("tap Wolf", "wait 3");
				Assert.Null(game.Find("bublePanda"));
				Assert.NotNull(game.Find("bubleWolf"));
			}
		}

		/// <summary>
		/// Without the full version, wood_2, farm_2 and tropic_2 are left out, giving six locations
		/// against nine.
		/// </summary>
		[Theory]
		[InlineData(false, new[] { "wood_1", "farm_1", "tropic_1", "polar", "xmas_playground_1", "xmas_playground_2" })]
		[InlineData(true, new[] { "wood_1", "wood_2", "farm_1", "farm_2", "tropic_1", "tropic_2", "polar", "xmas_playground_1", "xmas_playground_2" })]
		public void PaidSecondScenesAreLeftOutWithoutTheFullVersion(bool paid, string[] scenes)
		{
			using (var game = ToForest())
			{
				if (paid)
				{
					// The full-game key is answered as paid, and the wait lets the forest take it
					// up before the list is read.
					StorePlugin.Instance.AnswerPaidForTest(Purchases.GetPurchaseItemFullKey("unlock_full_game"));
					game.Do("wait 2");
				}

				Assert.Equal(scenes, BackList());
				Assert.Equal(!paid, game.Find("addanimals") != null);
				Assert.Equal(paid, game.Find("pageb") != null);
			}
		}

		[Fact]
		public void TheFreeForestShowsTheAnimalsThatTheMiniGamesOffer()
		{
			using (var game = ToForest())
			{
				var shown = new SortedSet<string>();
				// One next per location visits each location once, since paging wraps. Visible
				// animals are gathered on every page before it turns.
				for (int i = 0; i < BackList().Count; i++)
				{
					foreach (AnimalBase animal in R.animals.animals)
					{
						if (game.Find(animal.Name) != null)
							shown.Add(animal.Name);
					}
					game.Do("tap next", "wait 2");
				}

				var offered = new SortedSet<string>();
				foreach (AnimalBase.AreaENum area in System.Enum.GetValues(typeof(AnimalBase.AreaENum)))
				{
					foreach (AnimalBase animal in R.animals.GetAllAnimalsInArea(area))
						offered.Add(animal.Name);
				}
				// Sorted sets compare as ordered sequences, so only the names count, not the order
				// of pages or areas.
				Assert.Equal(offered, shown);
			}
		}

		/// <summary>
		/// From wood_1, prev wraps to the last location and next goes to farm_1. A drag to x 100
		/// acts as next, and a drag to x 924 acts as prev.
		/// </summary>
		[Theory]
		[InlineData("tap prev", "xmas_playground_2", "Playground")]
		[InlineData("tap next", "farm_1", "Farm")]
		[InlineData("drag wood_1 100 384", "farm_1", "Farm")]
		[InlineData("drag wood_1 924 384", "xmas_playground_2", "Playground")]
		public void LocationsWrapRoundAndTheNamePlateFollows(string move, string scene, string plate)
		{
			using (var game = ToForest())
			{
				game.Do(move, "wait 2");

				Assert.Equal(scene, ActiveScene(game));
				MovieClip back = (MovieClip)game.Find(scene);
				// The name plate is the second child of the background's parent.
				MovieClip namePlate = ((MovieClip)back.parent).getChildAt<MovieClip>(1);
				Assert.Equal(plate, namePlate.getChildByName<TextField>("txt").text);
			}
		}

		// A flick whose move and release come in one frame, before the forest's Update has counted the
		// move, leaves the forest in place; the next drag turns the page.
		[Fact]
		public void AFlickReleasedInTheFrameOfItsMoveLeavesTheForestInPlace()
		{
			using (var game = ToForest())
			{
				game.Do("press 900 300");
				// No step runs between the move and the release. Screen.height - 300 is the
				// press's row in Unity's bottom-up mouse coordinates.
				Host.SetMouse(100, Screen.height - 300);
				Host.SetMouseButton(false);
				game.Do("wait 2");

				Assert.DoesNotContain("Error:", game.Log);
				Assert.Equal("wood_1", ActiveScene(game));
				game.Do("drag wood_1 100 384", "wait 2");
				Assert.Equal("farm_1", ActiveScene(game));
			}
		}

		/// <summary>
		/// A 2.5 s hold leaves the gate shut and a 3.2 s hold opens it. The buy button inside takes
		/// the same 3.2 s hold.
		/// </summary>
		[Theory]
		[InlineData(2.5f, false)]
		[InlineData(3.2f, true)]
		public void TheBuyButtonsGateOpensOnlyAfterTheFullHold(float hold, bool opened)
		{
			using (var game = ToForest())
			{
				game.Do("press addanimals", "wait " + hold.ToString(System.Globalization.CultureInfo.InvariantCulture), "release", "wait 1");

				Assert.Equal(opened, game.Find("modal_banner") != null);
				if (opened)
				{
					game.Do("press buy_button", "wait 3.2", "release", "wait 1");
					// The purchase ends with the store's failure message in the log.
					Assert.Contains("The purchase could not be completed", game.Log);
				}
			}
		}
	}
}
