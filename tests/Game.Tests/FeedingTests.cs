/*
 * Plays the Feeding scene by dragging foods onto animals and reads the Feeding component's private
 * fields by name. The first test wins an Easy round on the default screen and on a 2048 by 1536
 * screen. The second restarts on a save set to Medium and checks that an emptied dish cannot score
 * again.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using pumpkin.display;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class FeedingTests
	{
		static object Field(string name)
		{
			return MiniGame.Field<object>(GameObject.Find("MainCamera").GetComponent<Feeding>(), name);
		}

		static List<AnimalBase> Animals()
		{
			return (List<AnimalBase>)Field("_lstAnimals");
		}

		static void Feed(GameRun game, AnimalBase ab)
		{
			// The food's enum name and the picture's name serve as the host's drag endpoints.
			game.Do("drag " + ab.food + " " + ab.picture.name, "wait 0.1");
		}

		[Theory]
		[InlineData(0, 0)]
		[InlineData(2048, 1536)]
		public void TheRightFoodIsEatenAndTheRoundIsWonWhenAllHaveEaten(int width, int height)
		{
			// A width of 0 leaves the host's screen as it is, because GameRun calls SetScreen only
			// for a width above zero.
			using (var game = new GameRun(scene: "Feeding", width: width, height: height))
			{
				game.Do("wait 7");
				AnimalBase ab = Animals().Single();
				Assert.Equal(3, ((Dictionary<AnimalBase.FoodENum, MovieClip>)Field("_dicFoods")).Count);

				Feed(game, ab);
				Assert.Equal("eat", ab.picture.currentLabel);
				Assert.Null(game.Find(ab.food.ToString()));
				Assert.Null(game.Find("Final"));
				game.Do("wait 2.5");
				Assert.NotNull(game.Find("Final"));

				game.Do("wait 5");
				Assert.Equal(2, Animals().Count);
				Assert.Equal("Medium", GameSettings.instance.GetString("Feeding_lastLevel", "Easy"));
				Assert.DoesNotContain("Error:", game.Log);
			}
		}

		[Fact]
		public void AnEatenFoodsEmptyDishStaysEmpty()
		{
			using (var first = new GameRun(scene: "Feeding"))
			{
				GameSettings.instance.SetString("Feeding_lastLevel", "Medium");
				GameSettings.instance.Save();

				using (var game = new GameRun(saveDir: first.SaveDir, scene: "Feeding"))
				{
					game.Do("wait 7", "tap lvlMedium", "wait 7");
					AnimalBase ab = Animals()[0];
					// The dish's centre is taken before feeding, while the food is still shown
					// there.
					Vector2 dish = StageInspector.ScreenRect(game.Find(ab.food.ToString())).center;
					Feed(game, ab);
					game.Do("wait 2.5");

					// The eaten food kept its spot on the animal, so a short drag from its dish would
					// drop it there again.
					game.Do(string.Format(CultureInfo.InvariantCulture, "press {0} {1}", dish.x, dish.y),
						string.Format(CultureInfo.InvariantCulture, "move {0} {1}", dish.x + 20, dish.y - 20), "release", "wait 3");

					// Only the first feeding counted, so the round is not won.
					Assert.Equal(1, (int)Field("_countOfSuccess"));
					Assert.Null(game.Find("Final"));
				}
			}
		}
	}
}
