using UnityEngine;
using pumpkin.display;
using pumpkin.events;

/// <summary>
/// Main page of the parents' section: its grid buttons lead to the about and settings pages, share
/// the game and ask for a review.
/// </summary>
public class Parents : BaseParentsScene
{
	private void Awake()
	{
		R.currentLevel = "Parents";
	}
	
	protected override void Start()
	{
		base.Start();
		
		_back.getChildByName<MovieClip>("btn_about").addEventListener(MouseEvent.CLICK, OnBtnAboutClick);
		_back.getChildByName<MovieClip>("btn_settings").addEventListener(MouseEvent.CLICK, OnBtnSettingsClick);
		_back.getChildByName<MovieClip>("btn_share").addEventListener(MouseEvent.CLICK, OnBtnShareClick);
		_back.getChildByName<MovieClip>("btn_rate").addEventListener(MouseEvent.CLICK, OnBtnRateClick);
	}
	
	private void OnBtnAboutClick(CEvent e)
	{
		R.nextLoadLevel = "About";
		Utils.instance.LoadLevel(MovieClipOverlayCameraBehaviour.instance);
	}
	
	private void OnBtnSettingsClick(CEvent e)
	{
		R.nextLoadLevel = "Settings";
		Utils.instance.LoadLevel(MovieClipOverlayCameraBehaviour.instance);
	}
	
	private void OnBtnShareClick(CEvent e)
	{
		SharePlugin.Share(string.Format(Ext.Localize("share_text"), R.appManager.StoreURL), string.Empty);
	}
	
	private void OnBtnRateClick(CEvent e)
	{
		ZenmeNix.EtceteraPlugin.AskForReview(Ext.Localize("do_you_like_game"), Ext.Localize("please_review"), R.appManager.AppleId);
	}
}
