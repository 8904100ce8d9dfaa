/// <summary>
/// Logging entry points whose bodies are all empty, so every call does nothing.
/// </summary>
public static class D
{
	public static void Log(object obj) {}
	
	public static void LogWarning(object obj) {}
	
	public static void LogError(object obj) {}
}
