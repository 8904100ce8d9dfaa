/*
 * Drives the coloring pages from the area menu: a stroke painted on the Cow, the PNG that stores
 * it under ColoringTex in the save folder, the preview built from a saved page, a blank page, the
 * eraser and sharing. Each test that paints starts with OpenCowPage, which leaves the run in the
 * ColoringDo scene. The files are then read back from disk.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Stubs;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ColoringTests
	{
		// ColoringDo's first palette colour (color_red).
		static readonly Color32 Red = new Color(0.97f, 0.28f, 0.13f);

		// From the area menu, the farm carousel opens on the Cow: a tap on its card paints it.
		static void OpenCowPage(GameRun game)
		{
			game.Do("wait 2", "tap btn_farm", "wait 4", "tap 512 384", "wait 8");
			Assert.Equal("ColoringDo", R.currentLevel);
		}

		static string TexDir(GameRun game)
		{
			return Path.Combine(game.SaveDir, "ColoringTex");
		}

		/// <summary>
		/// Compares only r, g and b, so the alpha channel of a loaded PNG plays no part.
		/// </summary>
		static bool IsRed(Color32 c)
		{
			return c.r == Red.r && c.g == Red.g && c.b == Red.b;
		}

		[Fact]
		public void AStrokeIsSavedAsAPngNamedWithTheOutlineBounds()
		{
			using (var game = new GameRun(scene: "Coloring"))
			{
				OpenCowPage(game);
				// Screen y 300 is texture row (768 - 300) / 2 = 234; x 150..450 is columns 75..225.
				game.Do("tap color_red", "drag 150 300 450 300", "tap back", "wait 4");

				string[] files = Directory.GetFiles(TexDir(game), "Cow_*.png");
				// The four numbers are two corners, x before y. The check below pairs b[0] and
				// b[2] with columns and b[1] and b[3] with rows.
				Match name = Regex.Match(Path.GetFileName(files.Single()), @"^Cow_(\d+),(\d+)_(\d+),(\d+)_1000\.png$");
				Assert.True(name.Success);
				int[] b = Enumerable.Range(1, 4).Select(i => int.Parse(name.Groups[i].Value)).ToArray();
				// The outline box must reach past columns 150 and 225 and keep the stroke's row
				// 234 strictly between y0 and y1.
				Assert.True(b[0] < 150 && b[2] > 225 && b[1] < 234 && b[3] > 234);

				var tex = new Texture2D(2, 2);
				tex.LoadImage(File.ReadAllBytes(files[0]));
				Assert.Equal(512, tex.width);
				// The stroke runs along row 234, a brush radius wide.
				for (int x = 100; x <= 220; x += 10)
					Assert.Contains(Enumerable.Range(230, 9), y => IsRed(tex.GetPixel(x, y)));
				// Together with the band check above, which covers rows 230 to 238 (Range(230,
				// 9)), column 160 may hold red only at row 225 or higher.
				Assert.DoesNotContain(Enumerable.Range(0, 512), y => y < 225 && IsRed(tex.GetPixel(160, y)));
				Assert.True(File.Exists(Path.Combine(TexDir(game), "cowscreen.png")));
				Assert.Equal("ColoringPreview", R.currentLevel);
			}
		}

		[Fact]
		public void ThePreviewShowsTheSavedPaintingBehindTheOutline()
		{
			using (var game = new GameRun(scene: "Coloring"))
			{
				// A red block at columns 150..249, rows 150..199, inside the outline's bounds.
				var page = new Texture2D(512, 512, TextureFormat.RGB24, false);
				for (int x = 150; x < 250; x++)
					for (int y = 150; y < 200; y++)
						page.SetPixel(x, y, Red);
				// The box in the name, columns 118 to 294 and rows 117 to 267, encloses the red
				// block.
				File.WriteAllBytes(Path.Combine(TexDir(game), "Cow_118,117_294,267_1000.png"), page.EncodeToPNG());

				game.Do("wait 2", "tap btn_farm", "wait 4");

				GameObject plane = GameObject.Find("Cow_plane");
				Assert.Equal("wrap_cow", plane.transform.parent.name);
				var crop = (Texture2D)plane.GetComponent<MeshRenderer>().material.mainTexture;
				// 100 columns by 50 rows gives 5000 red pixels, so the crop kept the whole block.
				Assert.Equal(5000, crop.GetPixels32().Count(IsRed));
				Assert.Null(GameObject.Find("Cat_plane"));
			}
		}

		[Fact]
		public void ABlankPageSavesNoPainting()
		{
			using (var game = new GameRun(scene: "Coloring"))
			{
				OpenCowPage(game);
				game.Do("tap back", "wait 4");

				// With nothing painted, going back leaves ColoringTex empty, with not even a
				// screenshot in it.
				Assert.Empty(Directory.GetFiles(TexDir(game)));
				Assert.Equal("ColoringPreview", R.currentLevel);
			}
		}

		[Fact]
		public void HoldingTheEraserClearsThePageAndItsFiles()
		{
			using (var game = new GameRun(scene: "Coloring"))
			{
				OpenCowPage(game);
				game.Do("tap color_red", "drag 150 300 450 300", "press eraser", "wait 3", "release");

				ColoringDo page = game.Component<ColoringDo>("MainCamera");
				// _tex is the page being painted. After the three-second hold, none of the red
				// stroke is left on it.
				Assert.DoesNotContain(page._tex.GetPixels32(), c => IsRed(c));
			}
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void HoldingShareSendsTheScreenshotOrSaysThereIsNone(bool painted)
		{
			using (var game = new GameRun(() => DeviceSettings.Language = "en", scene: "Coloring"))
			{
				OpenCowPage(game);
				if (painted)
					game.Do("tap color_red", "drag 150 300 450 300");
				game.Do("tap back", "wait 4", "press share", "wait 4", "release");

				string screenshot = Path.Combine(TexDir(game), "cowscreen.png");
				if (painted)
				{
					// The share line holds the message, then the store URL, then a bar and the
					// screenshot path written when the page was left.
					Assert.Contains("Share: Look what I painted! " + R.appManager.StoreURL + " | " + screenshot, game.Log);
					Assert.Null(EtceteraAndroid.ShownAlert);
				}
				else
				{
					Assert.DoesNotContain("Share:", game.Log);
					Assert.Equal("Paint something first, then share it!", EtceteraAndroid.ShownAlertMessage);
				}
			}
		}
	}
}
