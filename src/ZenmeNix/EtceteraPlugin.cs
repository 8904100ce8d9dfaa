/*
 * Thin static wrappers around EtceteraAndroid for progress dialogs, alerts, review prompts and web
 * views, each followed by a D.Log message. The MonoBehaviour's enable and disable hooks are empty.
 */
using UnityEngine;
using ZenmeNix;

namespace ZenmeNix
{
	public class EtceteraPlugin : MonoBehaviour
	{
		void OnEnable()
		{
		}
		
		void OnDisable()
		{
		}
		
		public static void ShowProgressDialog(string label)
		{
			// An empty string goes in the first argument, so only the label is supplied.
			EtceteraAndroid.showProgressDialog(string.Empty, label);
			D.Log("[Etcetera plugin] show progress dialog with label " + label);
		}
		
		public static void HideProgressDialog()
		{
			EtceteraAndroid.hideProgressDialog();
			D.Log("[Etcetera plugin] hide progress dialog.");
		}
		
		public static void ShowAlert(string title, string message, string positiveButton)
		{
			EtceteraAndroid.showAlert(title, message, positiveButton);
			D.Log("[Etcetera plugin] show alert with message: " + message);
		}
		
		public static void ShowAlert(string title, string message, string positiveButton, string negativeButton)
		{
			EtceteraAndroid.showAlert(title, message, positiveButton, negativeButton);
			D.Log("[Etcetera plugin] show alert with message " + message);
		}
		
		public static void AskForReview(int launchCount, int hoursBetweenPrompts, string title, string message, string iTunesAppId)
		{
			// The timed prompt is requested only on Google or Amazon builds, with IsAmazonApp
			// passed as the final flag. The log line below runs either way.
			if(Helpers.IsGoogleApp || Helpers.IsAmazonApp)
			{
				EtceteraAndroid.askForReview(launchCount, 0, hoursBetweenPrompts, title, message, Helpers.IsAmazonApp);
			}
			D.Log("[Etcetera plugin] show 'review app dialog' dialog.");
		}
		
		public static void AskForReview(string title, string message, string iTunesAppId)
		{
			// Unlike the overload above, this prompt is requested at once and with no store check.
			EtceteraAndroid.askForReviewNow(title, message, Helpers.IsAmazonApp);
			D.Log("[Etcetera plugin] immidietly show 'review app dialog' dialog.");
		}
		
		public static void ShowWebView(string url)
		{
			EtceteraAndroid.showWebView(url);
			D.Log("[Etcetera plugin] open url " + url);
		}
	}
}
