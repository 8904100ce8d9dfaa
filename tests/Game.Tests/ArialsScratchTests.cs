using System.IO;
using Xunit;

namespace Game.Tests
{
	// Scratch runner for the Arials/Homes/Feeding helper (to be deleted): first line "Scene [WxH]", then commands.
	public class ArialsScratchTests
	{
		[Fact]
		public void Scratch()
		{
			if (!File.Exists("/tmp/arials/cmds.txt"))
				return;
			string[] lines = File.ReadAllLines("/tmp/arials/cmds.txt");
			string[] head = lines[0].Trim().Split(' ');
			int w = 0, h = 0;
			if (head.Length > 1) { var p = head[1].Split('x'); w = int.Parse(p[0]); h = int.Parse(p[1]); }
			using (var game = new GameRun(scene: head[0], width: w, height: h))
			{
				for (int i = 1; i < lines.Length; i++)
				{
					game.Output.Add("> " + lines[i]);
					game.Do(lines[i]);
				}
				File.WriteAllText("/tmp/arials/out.txt", string.Join("\n", game.Output) + "\n---LOG---\n" + game.Log);
			}
		}
	}
}
