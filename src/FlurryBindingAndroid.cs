/*
 * Bridges Flurry analytics calls to a Java plugin through Unity's JNI wrappers and keeps the
 * plugin instance in one static field. StartSession or SetCaptureUncaughtExceptions fetches that
 * instance. The logging and ending methods return silently until one of them has stored a non-null
 * instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlurryBindingAndroid
{
	private static AndroidJavaObject plugin;
	
	static string DictionaryToString(Dictionary<string, string> dict)
	{
		List<string> lines = new List<string>();
		foreach (KeyValuePair<string, string> pair in dict)
		{
			// Each pair becomes key##value and the pairs are joined by |||. Two pairs a=1 and b=2
			// give a##1|||b##2, in dictionary enumeration order, and an empty dictionary gives an
			// empty string.
			lines.Add(string.Format("{0}##{1}", pair.Key, pair.Value));
		}
		
		return string.Join("|||", lines.ToArray());
	}
	
	public static void StartSession(string apiKey)
	{
		using(var player = new AndroidJavaClass("ru.zenmenix.FlurryPlugin"))
		{
			plugin = player.CallStatic<AndroidJavaObject>("getInstance");
			if(plugin == null)
			{
				return;
			}
			plugin.Call("startFlurrySession", apiKey);
		}
	}

	public static void EndSession()
	{
		if(plugin == null)
		{
			return;
		}

		plugin.Call("endFlurrySession");
	}
	
	public static void SetCaptureUncaughtExceptions(bool isEnabled)
	{
		using(var player = new AndroidJavaClass("ru.zenmenix.FlurryPlugin"))
		{
			plugin = player.CallStatic<AndroidJavaObject>("getInstance");
			if(plugin == null)
			{
				return;
			}
			plugin.Call("setCaptureUncaughtExceptions", isEnabled);
		}
	}
	
	public static void LogEvent(string eventName, bool isTimed)
	{
		if(plugin == null)
		{
			return;
		}

		plugin.Call("logFlurryEvent", eventName, isTimed);
	}
	
	public static void LogEventWithParameters(string eventName, Dictionary<string, string> parameters, bool isTimed)
	{
		if(plugin == null)
		{
			return;
		}

		plugin.Call("logFlurryEvent", eventName, DictionaryToString(parameters), isTimed);
	}

	public static void EndTimedEvent(string eventName)
	{
		if(plugin == null)
		{
			return;
		}

		plugin.Call("endFlurryTimedEvent", eventName);
	}
}
