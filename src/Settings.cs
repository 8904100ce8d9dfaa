using UnityEngine;
using pumpkin.display;
using pumpkin.events;

/// <summary>
/// Settings page of the parents' section: a button per language (btn_ plus the language code) and
/// the music switch, all in the page's "settingsUI" container. A chosen language is saved and wins
/// over the device language from then on.
/// </summary>
public class Settings : BaseParentsScene
{
	private MovieClip _settingsUI;
	
	private void Awake()
	{
		R.currentLevel = "Settings";
	}
	
	protected override void Start()
	{
		base.Start();
		
		_settingsUI = _back.getChildByName<MovieClip>("settingsUI");
		foreach(var lang in Localization.allLanguages)
		{
			_settingsUI.getChildByName<MovieClip>("btn_" + lang).addEventListener(MouseEvent.CLICK, OnBtnLanguageClick);
		}
		_settingsUI.getChildByName<MovieClip>("btn_music").addEventListener(MouseEvent.CLICK, OnBtnMusicClick);
		
		UpdateStates();
	}
	
	// Marker "state" of each button: "on" for the active language and for music that plays.
	private void UpdateStates()
	{
		foreach(var lang in Localization.allLanguages)
		{
			var state = _settingsUI.getChildByName<MovieClip>("btn_" + lang).getChildByName<MovieClip>("state");
			state.gotoAndStop(lang == Localization.activeLanguage.prefix ? "on" : "off");
		}
		_settingsUI.getChildByName<MovieClip>("btn_music").getChildByName<MovieClip>("state").gotoAndStop(R.settings.isMusic ? "on" : "off");
	}
	
	private void OnBtnLanguageClick(CEvent e)
	{
		R.appManager.LogSettingsLanguageClicked();
		
		var lang = (e.currentTarget as MovieClip).name.Replace("btn_", string.Empty);
		if(lang == Localization.activeLanguage.prefix)
		{
			return;
		}
		
		R.settings.selectedLanguage = lang;
		R.settings.Save();
		
		Localization.UnLoadCurrentLanguage();
		Localization.LoadLanguage(lang);
		// Text formats are taken from the language's own Fonts.swf, so they are filled again.
		Utils.instance.Fonts.fontsAndFormates.Clear();
		
		R.appManager.LogSettingsLanguageChanged(lang);
		
		// The page is built again with the new texts.
		Restart();
	}
	
	private void OnBtnMusicClick(CEvent e)
	{
		R.appManager.LogSettingsPreferenceButtonClicked("music");
		
		R.settings.isMusic = !R.settings.isMusic;
		R.settings.Save();
		
		R.appManager.LogSettingsPreferenceChanged("music", R.settings.isMusic);
		
		UpdateStates();
	}
}
