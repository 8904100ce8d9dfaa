// Stand-in for Prime31 Etcetera (EtceteraAndroid, EtceteraAndroidManager): device dialogs are printed; a shown alert waits for AnswerAlert.
using System;
using UnityEngine;

public static class EtceteraAndroid
{
	// Buttons of the alert now open (null when none), with its title and message.
	public static string[] ShownAlert { get; private set; }
	public static string ShownAlertTitle { get; private set; }
	public static string ShownAlertMessage { get; private set; }
	// Message of the progress dialog now open (null when none).
	public static string ShownProgress { get; private set; }

	public static void showProgressDialog(string title, string message)
	{
		ShownProgress = message;
		Debug.Log("Progress: " + (string.IsNullOrEmpty(title) ? "" : title + " | ") + message);
	}

	public static void hideProgressDialog()
	{
		if(ShownProgress != null)
			Debug.Log("Progress: hidden");
		ShownProgress = null;
	}

	public static void showAlert(string title, string message, string positiveButton)
	{
		ShowAlert(title, message, positiveButton);
	}

	public static void showAlert(string title, string message, string positiveButton, string negativeButton)
	{
		ShowAlert(title, message, positiveButton, negativeButton);
	}

	static void ShowAlert(string title, string message, params string[] buttons)
	{
		ShownAlert = buttons;
		ShownAlertTitle = title;
		ShownAlertMessage = message;
		Debug.Log("Alert: " + title + " | " + message + " | [" + string.Join("] [", buttons) + "]");
	}

	// Closes the open alert by the button with this text (case ignored) and raises alertButtonClickedEvent with the button's own text.
	public static bool AnswerAlert(string button)
	{
		if(ShownAlert == null)
		{
			Debug.Log("Alert: none open to answer " + button);
			return false;
		}
		string pressed = Array.Find(ShownAlert, b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase));
		if(pressed == null)
		{
			Debug.Log("Alert: no button " + button + " in [" + string.Join("] [", ShownAlert) + "]");
			return false;
		}
		ShownAlert = null;
		ShownAlertTitle = null;
		ShownAlertMessage = null;
		Debug.Log("Alert: answered [" + pressed + "]");
		EtceteraAndroidManager.RaiseAlertButtonClicked(pressed);
		return true;
	}

	public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isAmazonAppStore)
	{
		Debug.Log("Review: ask after " + launchesUntilPrompt + " launches, " + hoursUntilFirstPrompt + " h first, " + hoursBetweenPrompts + " h between | " + title + " | " + message + (isAmazonAppStore ? " | Amazon" : " | Google Play"));
	}

	public static void askForReviewNow(string title, string message, bool isAmazonAppStore)
	{
		Debug.Log("Review: " + title + " | " + message + (isAmazonAppStore ? " | Amazon" : " | Google Play"));
	}

	public static void showWebView(string url)
	{
		Debug.Log("WebView: " + url);
	}
}

public static class EtceteraAndroidManager
{
	public static event Action<string> alertButtonClickedEvent;

	internal static void RaiseAlertButtonClicked(string button)
	{
		if(alertButtonClickedEvent != null)
			alertButtonClickedEvent(button);
	}
}
