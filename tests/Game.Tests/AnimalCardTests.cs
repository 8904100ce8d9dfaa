using pumpkin.display;
using Stubs;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class AnimalCardTests
	{
		/// <summary>
		/// From the menu to the farm, then the cow's bubble opens its card.
		/// </summary>
		static GameRun ToCowCard(int memoryClass = 256)
		{
			var game = new GameRun(() => DeviceSettings.MemoryClass = memoryClass);
			game.Do("wait 6", "tap btnPlay", "wait 8", "tap next", "wait 3", "tap Cow", "wait 3", "tap bubleCow", "wait 4");
			return game;
		}

		static MovieClip Cow()
		{
			return R.animals.GetAnimalByName("Cow").picture;
		}

		[Fact]
		public void FoodDroppedOnTheAnimalIsEatenAndTheDishIsRefilled()
		{
			using (var game = ToCowCard())
			{
				Assert.Equal("AnimalDetails", R.currentLevel);
				DisplayObject food = game.Find("Grass");
				Rect inDish = StageInspector.ScreenRect(food);

				game.Do("drag Grass Cow");

				Assert.Equal("eat", Cow().currentLabel);
				Assert.NotNull(Cow().getChildByName<MovieClip>("crumbs").getChildByName("crumbs"));
				Assert.Null(game.Find("Grass"));
				Assert.Contains("animalDetails_animalFed {animal=Cow", game.Log);

				game.Do("wait 8");
				DisplayObject newFood = game.Find("Grass");
				Assert.NotNull(newFood);
				Assert.NotSame(food, newFood);
				Assert.Equal(inDish, StageInspector.ScreenRect(newFood));
			}
		}

		[Fact]
		public void FoodDroppedBesideTheAnimalGoesBackAndTheAnimalIsSad()
		{
			using (var game = ToCowCard())
			{
				Rect inDish = StageInspector.ScreenRect(game.Find("Grass"));

				game.Do("drag Grass 900 200");

				Assert.Equal("sorrow", Cow().currentLabel);
				Assert.Equal(inDish, StageInspector.ScreenRect(game.Find("Grass")));
			}
		}

		[Theory]
		[InlineData(256, "tap back")]
		[InlineData(64, "key Escape")]
		public void BackReturnsToTheLocationTheAnimalCameFrom(int memoryClass, string back)
		{
			using (var game = ToCowCard(memoryClass))
			{
				game.Do(back, "wait 5");

				Assert.Equal("Forest", R.currentLevel);
				Assert.Equal(0, StageInspector.ScreenRect(game.Find("farm_1")).x);
				Assert.NotNull(game.Find("Cow"));
			}
		}
	}
}
