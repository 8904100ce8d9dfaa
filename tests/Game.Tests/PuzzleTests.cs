using System.Globalization;
using pumpkin.display;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class PuzzleTests
	{
		// From the area menu, the tropic carousel opens on the Monky: a tap on its card starts the
		// puzzle, and the hint moves a piece first.
		static void OpenMonkyPuzzle(GameRun game)
		{
			game.Do("wait 2", "tap btn_tropic", "wait 4", "tap 512 384", "wait 10");
			Assert.Equal("PuzzleDo", R.currentLevel);
		}

		static string F(float v)
		{
			return v.ToString(CultureInfo.InvariantCulture);
		}

		// Drags piece i (2 columns by 3 rows of the animal) from its cell's centre so that the piece
		// ends at offset (dx, dy) from its place, in world units (y up).
		static void DragPiece(GameRun game, int i, float dx, float dy)
		{
			GameObject piece = GameObject.Find("fragment_" + i);
			MovieClip mc = piece.GetComponent<StaticMovieClipBehaviour>().movieClip;
			Rect art = mc.getBounds(mc).rect;
			float cellX = art.x + (i % 2 + 0.5f) * art.width / 2f;
			float cellY = art.y + (i / 2 + 0.5f) * art.height / 3f;
			Vector3 p = piece.transform.position;
			float x = Screen.width / 2f + p.x + cellX;
			float y = Screen.height / 2f - p.y + cellY;
			game.Do("drag " + F(x) + " " + F(y) + " " + F(x - p.x + dx) + " " + F(y + p.y - dy));
		}

		[Fact]
		public void PlacingEveryPieceWinsAndSendsTheTrialToTheStore()
		{
			using (var game = new GameRun(scene: "Puzzle"))
			{
				OpenMonkyPuzzle(game);
				for (int i = 0; i < 6; i++)
				{
					DragPiece(game, i, 0f, 0f);
					if (i < 5)
						Assert.Equal(new Vector3(0f, 0f, 75f), GameObject.Find("fragment_" + i).transform.position);
				}
				Assert.NotNull(GameObject.Find("winGo"));
				Assert.Null(GameObject.Find("pattern"));

				game.Do("wait 6");
				Assert.True(R.settings.GetBoolean("try_puzzle", false));
				Assert.Equal("Extend", R.nextLoadLevel);
			}
		}

		[Theory]
		[InlineData(12f, true)]
		[InlineData(25f, false)]
		public void APieceSnapsOnlyWithinTheRange(float offset, bool snaps)
		{
			using (var game = new GameRun(scene: "Puzzle"))
			{
				OpenMonkyPuzzle(game);
				DragPiece(game, 0, offset, 0f);

				Vector3 p = GameObject.Find("fragment_0").transform.position;
				Assert.Equal(snaps, p == new Vector3(0f, 0f, 75f));
				Assert.Equal(!snaps, game.Log.Contains("fail count : 1"));
			}
		}
	}
}
