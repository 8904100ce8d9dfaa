// Stand-in for the Unity engine: Debug logging into the Host log (not a debug build).
using System;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>
		/// Fixed at false, unlike Unity's development builds.
		/// </summary>
		public static bool isDebugBuild => false;

		public static void Log(object message) => Host.Write(Text(message));
		public static void Log(object message, Object context) => Log(message);
		public static void LogWarning(object message) => Host.Write("Warning: " + Text(message));
		public static void LogWarning(object message, Object context) => LogWarning(message);
		public static void LogError(object message) => Host.Write("Error: " + Text(message));
		public static void LogError(object message, Object context) => LogError(message);

		// "Error: <Type>: <message> at <first stack frame>".
		public static void LogException(Exception exception)
		{
			string where = "";
			if (exception.StackTrace != null)
			{
				string first = exception.StackTrace.Split('\n')[0].Trim();
				if (first.Length > 0) where = " " + first;
			}
			// Keeps only the first stack frame, where Unity logs the whole trace.
			Host.Write("Error: " + exception.GetType().Name + ": " + exception.Message + where);
		}

		public static void LogException(Exception exception, Object context) => LogException(exception);

		static string Text(object message) => message == null ? "Null" : message.ToString();
	}
}
