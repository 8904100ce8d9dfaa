/*
 * Back-button event data whose constructor logs the current scene when created.
 */
using System;

public class HardBackClickedEventArgs : EventArgs
{
	public HardBackClickedEventArgs()
	{
		D.Log(String.Format("[BackButtonClickedEventArgs] android 'back button' clicked on {0} scene", R.currentLevel));
	}
}
