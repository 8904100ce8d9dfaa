/*
 * Coloring scene on top of GameWithAreaSelect: it sets the level name before base setup, clears
 * the Coloring ribbon flag, logs area clicks, and stops all sounds on back.
 */
using UnityEngine;
using pumpkin.swf;
using pumpkin.swf.extras;
using pumpkin.display;
using pumpkin.events;
using pumpkin.ui;
using pumpkin.tween;
using pumpkin.utils;

public class Coloring : GameWithAreaSelect
{

	public Coloring()
	{
	}
	
	protected override void Awake()
	{
		R.currentLevel = "Coloring";
		
		base.Awake ();

		GameSettings.instance.SetBoolean ("Ribbons/Coloring", false);
	}
	
	protected override void OnAreaIconClick(CEvent e)
	{
		base.OnAreaIconClick(e);
			
		R.appManager.LogColoringAreaClicked(R.currentArea.ToString());	
	}
	
	protected override void Start()
	{
		string savePath = Application.persistentDataPath;
		
		// The ColoringTex folder under persistent data is created before base.Start runs, so it
		// already exists during base startup.
		if(!System.IO.Directory.Exists(System.IO.Path.Combine(savePath, "ColoringTex")))
		{
			System.IO.Directory.CreateDirectory(System.IO.Path.Combine(savePath, "ColoringTex"));
		}
		base.Start();
	}
	
	protected override void OnBackClick(CEvent e)
	{
		R.soundManager.StopAndDestroyAll();

		base.OnBackClick(e);
	}
}
