/*
 * Checks the animal card reached from the farm: food dragged onto the cow is eaten and refilled,
 * food dropped elsewhere returns and saddens it, and back (button or Escape, at two memory
 * classes) returns to the forest. Two further tests drive an animal's looped play and the
 * MovieClipTransformer directly. ToCowCard runs the fixed path from the menu to the cow's card;
 * the memory class is set in the setup callback before the game starts.
 */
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

				// "drag Grass Cow" drags from the food's centre onto the cow by name.
				game.Do("drag Grass Cow");

				Assert.Equal("eat", Cow().currentLabel);
				Assert.NotNull(Cow().getChildByName<MovieClip>("crumbs").getChildByName("crumbs"));
				Assert.Null(game.Find("Grass"));
				Assert.Contains("animalDetails_animalFed {animal=Cow", game.Log);

				// After the wait a new Grass object stands where the old one started, at the same
				// screen rect.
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

				// A point off the cow, given in screen coordinates.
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

		[Fact]
		public void BackLeavesACardOpenedWithoutAnAnimal()
		{
			using (var game = new GameRun(scene: "AnimalDetails"))
			{
				game.Do("key Escape", "wait 5");

				Assert.DoesNotContain("Error:", game.Log);
				Assert.Equal("Forest", R.currentLevel);
			}
		}

		[Fact]
		public void AnAnimalPlayedInALoopCallsBackOnceAfterItsLastPass()
		{
			using (var game = new GameRun())
			{
				game.Do("wait 2");
				AnimalBase cow = R.animals.GetAnimalByName("Cow");
				MovieClipOverlayCameraBehaviour.instance.stage.addChild(cow.GetMovieClip());
				int calls = 0;
				// Plays the tap state twice with a callback; the assertion expects the callback to
				// run exactly once.
				cow.Play(cow.states.Tap, 2, () => calls++);
				game.Do("wait 5");

				Assert.Equal(1, calls);
			}
		}

		// The card's dish and table move through the transformer; a move that an ending one adds
		// under its own key still runs.
		[Fact]
		public void AMoveAddedUnderItsKeyByAnEndingMoveStillRuns()
		{
			using (var game = new GameRun())
			{
				MovieClipTransformer transformer = Utils.instance.MovieClips.movieClipTransformer;
				MovieClip clip = Utils.instance.MovieClips.CreateEmpty();
				MCTransform up = new MCTransform(clip, MCTransform.MCTransformType.CoordY, 0.1f);
				up.AddTarget(50);
				// When right ends, its callback adds up under the same key "dish" that right
				// itself used.
				MCTransform right = new MCTransform(clip, MCTransform.MCTransformType.CoordX, 0.1f, MCTransform.IntervalType.Timer, () => transformer.AddTransform("dish", up));
				right.AddTarget(100);
				transformer.AddTransform("dish", right);
				// Ten steps of 0.05 s give 0.5 s, more than both 0.1 s moves together, so x
				// reaches 100 and then y reaches 50.
				for (int i = 0; i < 10; i++)
					transformer.Do(0.05f);

				Assert.Equal(new Vector2(100, 50), new Vector2(clip.x, clip.y));
			}
		}
	}
}
