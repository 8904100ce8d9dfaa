using System.IO;
using Xunit;
namespace Game.Tests
{
	public class CpScratchTests
	{
		[Fact]
		public void Dump()
		{
			using (var game = new GameRun(scene: "Puzzle"))
			{
				foreach (string c in File.ReadAllLines("/tmp/cp-cmds.txt"))
				{
					game.Output.Add("> " + c);
					game.Do(c);
				}
				File.WriteAllText("/tmp/cp-scratch.txt", game.Log + "\n=====\n" + string.Join("\n", game.Output));
			}
		}
	}
}
