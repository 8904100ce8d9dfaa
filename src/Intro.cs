using System;
using UnityEngine;

public class FinishedEventArgs : EventArgs {}

/// <summary>
/// Runs once per process before the menu opens; later menu visits find it finished.
/// </summary>
public class Intro : MonoBehaviour
{
	public static bool Finished { get; private set; }

	public static event EventHandler<FinishedEventArgs> FinishedEvent;

	void Start()
	{
		if (Finished)
			return;

		Finished = true;
		Debug.Log("[Intro] finished");
		if (FinishedEvent != null)
		{
			FinishedEvent(this, new FinishedEventArgs());
		}
	}
}
