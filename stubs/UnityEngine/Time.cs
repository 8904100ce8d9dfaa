// Stand-in for the Unity engine: Time, advanced by the host's fixed step each frame.
namespace UnityEngine
{
	public static class Time
	{
		static float scale = 1f;
		internal static double timeD;
		static double realtime;

		public static float deltaTime { get; private set; } = 1f / 30f;
		public static float unscaledDeltaTime { get; private set; } = 1f / 30f;
		public static float time => (float)timeD;
		public static float realtimeSinceStartup => (float)realtime;
		public static int frameCount { get; private set; }

		public static float timeScale
		{
			get => scale;
			set => scale = value < 0f ? 0f : value;
		}

		internal static void BeginFrame(float step)
		{
			frameCount++;
			unscaledDeltaTime = step;
			deltaTime = step * scale;
			timeD += deltaTime;
			realtime += step;
		}

		internal static void Reset()
		{
			scale = 1f;
			timeD = 0;
			realtime = 0;
			frameCount = 0;
			deltaTime = Host.FixedStep;
			unscaledDeltaTime = Host.FixedStep;
		}
	}
}
