using System.IO;
using Xunit;

namespace Game.Tests
{
	// Scratch runner for the frame helper (to be deleted): commands from /tmp/frame/cmds.txt.
	public class FrameScratchTests
	{
		[Fact]
		public void Scratch()
		{
			string[] lines = File.ReadAllLines("/tmp/frame/cmds.txt");
			using (var game = new GameRun(scene: lines[0].Trim()))
			{
				for (int i = 1; i < lines.Length; i++)
				{
					game.Output.Add("> " + lines[i]);
					game.Do(lines[i]);
				}
				File.WriteAllText("/tmp/frame/out.txt", string.Join("\n", game.Output) + "\n---LOG---\n" + game.Log);
			}
		}
	}
}
