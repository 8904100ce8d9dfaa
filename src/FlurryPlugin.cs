/*
 * Public Flurry facade in which each method first forwards to the Android binding and then logs
 * through D.Log, whose body is empty, so the messages go nowhere.
 */
using UnityEngine;
using System.Collections.Generic;
using ZenmeNix;

public class FlurryPlugin
{
	public static void StartSession(string apiKey)
	{
		FlurryBindingAndroid.StartSession(apiKey);
		D.Log("[Flurry plugin] session started with key " + apiKey);
	}
	
	public static void EndSession()
	{
		FlurryBindingAndroid.EndSession();
		D.Log("[Flurry plugin] session ended");
	}
	
	public static void LogEvent(string eventName, bool isTimed)
	{
		FlurryBindingAndroid.LogEvent(eventName, isTimed);
		D.Log("[Flurry plugin] logging event " + eventName);
	}

	public static void LogEventWithParameters(string eventName, Dictionary<string, string> parameters, bool isTimed)
	{
		FlurryBindingAndroid.LogEventWithParameters(eventName, parameters, isTimed);
		// The message is built, including the output of the ToDebugString extension, before D.Log
		// is called, even though D.Log discards it.
		D.Log("[Flurry plugin] logging event " + eventName + " with parameters: " + parameters.ToDebugString());
	}
	
	public static void EndTimedEvent(string eventName)
	{
		EndTimedEvent(eventName, null);
	}
	
	public static void EndTimedEvent(string eventName, Dictionary<string, string> parameters)
	{
		FlurryBindingAndroid.EndTimedEvent(eventName);
		D.Log("[Flurry plugin] ends timed event " + eventName);
	}
	
	public static void SetSessionReportsOnCloseEnabled(bool isEnabled)
	{
	}
	
	public static void SetSessionReportsOnPauseEnabled(bool isEnabled)
	{
	}
	
	public static void SetCaptureUncaughtExceptions(bool isEnabled)
	{
		// The binding call also fetches and stores the Java plugin instance, so this call alone
		// lets later event logging reach Java.
		FlurryBindingAndroid.SetCaptureUncaughtExceptions(isEnabled);
		D.Log("[Flurry plugin] crash logging is now " + isEnabled);
	}
}
