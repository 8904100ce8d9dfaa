/*
 * Plays the Homes scene by dragging each animal's picture onto the home named by its area, and
 * reads the animals from the Homes component by field name. A full round on the default screen and
 * on a 2048 by 1536 screen must win and deal one more home. A drop on another home, or elsewhere,
 * must send the animal back.
 */
using System.Collections.Generic;
using System.Linq;
using pumpkin.display;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class HomesTests
	{
		static object Field(string name)
		{
			return MiniGame.Field<object>(GameObject.Find("MainCamera").GetComponent<Homes>(), name);
		}

		/// <summary>
		/// Each home's area with the animal that lives there.
		/// </summary>
		static Dictionary<AnimalBase.AreaENum, AnimalBase> Animals()
		{
			return (Dictionary<AnimalBase.AreaENum, AnimalBase>)Field("_dicAnimals");
		}

		static void Drag(GameRun game, AnimalBase ab, AnimalBase.AreaENum home)
		{
			game.Do("drag " + ab.picture.name + " " + home, "wait 0.1");
		}

		[Theory]
		[InlineData(0, 0)]
		[InlineData(2048, 1536)]
		public void EveryAnimalDroppedOnItsHomeWinsAndTheNextRoundHasOneHomeMore(int width, int height)
		{
			using (var game = new GameRun(scene: "Homes", width: width, height: height))
			{
				game.Do("wait 8");
				Assert.Equal(2, Animals().Count);
				Assert.NotNull(game.Find("back"));
				foreach (var pair in Animals())
				{
					Assert.NotNull(game.Find("np_" + pair.Key));
					// A correct drop places the picture's centre exactly on the home's centre.
					Drag(game, pair.Value, pair.Key);
					Rect home = StageInspector.ScreenRect(game.Find(pair.Key.ToString()));
					Assert.Equal(home.center, StageInspector.ScreenRect(pair.Value.picture).center);
				}
				game.Do("wait 1.5");
				Assert.NotNull(game.Find("Final"));

				game.Do("wait 8");
				Assert.Null(game.Find("Final"));
				// Easy has two homes. After Final, the Medium round has three, and Medium is saved
				// as the last level.
				Assert.Equal(3, Animals().Count);
				Assert.NotNull(game.Find("back"));
				Assert.Equal("Medium", GameSettings.instance.GetString("Homes_lastLevel", "Easy"));
				Assert.DoesNotContain("Error:", game.Log);
			}
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void AWrongDropSendsTheAnimalBackSadWithAFail(bool otherHome)
		{
			using (var game = new GameRun(scene: "Homes"))
			{
				game.Do("wait 8");
				var pair = Animals().First();
				Vector2 start = StageInspector.ScreenRect(pair.Value.picture).center;
				if (otherHome)
					Drag(game, pair.Value, Animals().Keys.First(a => a != pair.Key));
				else
					game.Do("drag " + pair.Value.picture.name + " 512 120", "wait 0.1");

				// In both cases the picture returns to the centre it had before the drag, shows
				// sorrow, and the fail count reaches 1.
				Assert.Equal(start, StageInspector.ScreenRect(pair.Value.picture).center);
				Assert.Equal("sorrow", pair.Value.picture.currentLabel);
				Assert.Contains("fail count : 1", game.Log);
			}
		}
	}
}
