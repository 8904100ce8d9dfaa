// Stand-in for the GoogleUniversalAnalytics plug-in: builds each hit from its Measurement Protocol parameters and prints it instead of sending it.
using System.Collections.Generic;
using UnityEngine;

public class GoogleUniversalAnalytics
{
	public enum HitType { Pageview, Screenview, Event, Transaction, Item, Social, Exception, Timing }

	static GoogleUniversalAnalytics instance;
	public static GoogleUniversalAnalytics Instance
	{
		get { return instance ?? (instance = new GoogleUniversalAnalytics()); }
	}

	public bool analyticsDisabled;

	string applicationId;
	List<string> hit;

	/// <summary>
	/// Only logs what it is given; the component, the HTTPS flag and the cache path are not used,
	/// so nothing is set up for sending or caching hits.
	/// </summary>
	public void initialize(MonoBehaviour analyticsComponent, string trackingID, string clientID, string appName, string appVersion, bool useHTTPS, string offlineCacheFilePath)
	{
		Debug.Log("Analytics: initialized tracking id " + trackingID + ", client " + clientID + ", app " + appName + " " + appVersion);
	}

	public void setApplicationID(string id)
	{
		applicationId = id;
	}

	public void beginHit(HitType type)
	{
		hit = new List<string>();
		add("t", type.ToString().ToLowerInvariant());
	}

	void add(string name, object value)
	{
		if(hit != null)
			hit.Add(name + "=" + value);
	}

	public void addScreenResolution(int width, int height) { add("sr", width + "x" + height); }
	public void addViewportSize(int width, int height) { add("vp", width + "x" + height); }
	public void addScreenColors(int depthBits) { add("sd", depthBits + "-bits"); }
	public void addUserLanguage(string language) { add("ul", language); }
	public void addScreenName(string name) { add("cd", name); }

	public void sendHit()
	{
		if(hit == null)
			return;
		if(applicationId != null)
			add("aid", applicationId);
		if(!analyticsDisabled)
			Debug.Log("Analytics: " + string.Join("&", hit));
		hit = null;
	}

	public void sendEventHit(string category, string action, string label = null, int value = -1)
	{
		beginHit(HitType.Event);
		add("ec", category);
		add("ea", action);
		if(label != null)
			add("el", label);
		if(value >= 0)
			add("ev", value);
		sendHit();
	}

	public void sendAppScreenHit(string screenName)
	{
		beginHit(HitType.Screenview);
		addScreenName(screenName);
		sendHit();
	}

	// No offline cache is kept: hits are printed as they are sent.
	public void closeOfflineCacheFile()
	{
	}
}
