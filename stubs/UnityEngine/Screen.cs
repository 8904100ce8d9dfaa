// Stand-in for the Unity engine: Screen (1024x768 unless the host sets another size).
namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
	}

	public static class Screen
	{
		internal static int w = 1024, h = 768;

		public static int width => w;
		public static int height => h;
		public static float dpi => 160f;
		public static Resolution currentResolution => new Resolution { width = w, height = h, refreshRate = 60 };

		internal static void Set(int width, int height)
		{
			w = width;
			h = height;
		}
	}
}
