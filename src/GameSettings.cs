using UnityEngine;

/// <summary>
/// Game settings kept in PlayerPrefs, each value under its raw key. A plain class, created on the
/// first read of instance.
/// </summary>
public class GameSettings
{
	const string SELECTED_LANGUAGE_KEY = "selectedLanguage";
	const string MUSIC_KEY = "isMusic";

	static GameSettings _instance;
	public static GameSettings instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GameSettings();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Empty until a language is saved; then it wins over the device language.
	/// </summary>
	public string selectedLanguage
	{
		get { return GetString(SELECTED_LANGUAGE_KEY, string.Empty); }
		set { SetString(SELECTED_LANGUAGE_KEY, value); }
	}

	public bool isMusic
	{
		get { return GetBoolean(MUSIC_KEY, true); }
		set
		{
			SetBoolean(MUSIC_KEY, value);
			MySoundManager.isStateChange = true;
		}
	}

	/// <summary>
	/// Set through Utils while input is blocked; not saved.
	/// </summary>
	public bool isUIBlocked { get; internal set; }

	public bool GetBoolean(string key, bool defaultValue)
	{
		return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
	}

	public void SetBoolean(string key, bool value)
	{
		PlayerPrefs.SetInt(key, value ? 1 : 0);
	}

	public int GetInt(string key, int defaultValue)
	{
		return PlayerPrefs.GetInt(key, defaultValue);
	}

	public void SetInt(string key, int value)
	{
		PlayerPrefs.SetInt(key, value);
	}

	public string GetString(string key, string defaultValue)
	{
		return PlayerPrefs.GetString(key, defaultValue);
	}

	public void SetString(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
	}

	public void Save()
	{
		PlayerPrefs.Save();
	}
}
