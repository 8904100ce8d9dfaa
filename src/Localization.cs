/*
 * Loads one language's strings from a Resources XML asset into a LanguageInfo exposed by
 * activeLanguage, and can release it again. LoadLanguage reads the language name and font path
 * from the first child of the document element. It then deserializes every descendant element
 * except group into a LocalString, keyed by its lowercased id. An element's tag name becomes its
 * type, so only text and sound tags parse. Any other tag makes Enum.Parse throw, and a repeated id
 * makes the dictionary Add throw.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Xml;
using System.Xml.Serialization;

using UnityEngine;

public static class Localization
{
	public const string PATH_TO_SOUND_KEY = "pathAudio";
	public const string ML_PATH_TO_SOUND = "Sounds/";

	public static string[] allLanguages = new string[] {"en", "en-gb", "es", "fr", "ru"};

	public enum LocalStringType { text, sound }
	[XmlRoot]
	public class LocalString
	{ 
		[XmlIgnore]
		public LocalStringType type;

		[XmlAttribute(AttributeName = "id")]
		public string id;

		[XmlAttribute(AttributeName = "ml")]
		public string ml;

		[XmlText]
		public string text;
	}
	public class LanguageInfo
	{
		public string name;
		public string prefix;

		public string pathToFont;

		Dictionary<string, LocalString> _strings;
		/// <summary>
		/// Created on first access, so a new LanguageInfo always starts with an empty dictionary.
		/// </summary>
		public Dictionary<string, LocalString> strings
		{
			get
			{
				if (_strings == null)
				{
					_strings = new Dictionary<string, LocalString>();
				}
				return _strings;
			}
		}
	}

	static LanguageInfo _activeLanguage = null;
	public static LanguageInfo activeLanguage
	{
		get
		{
			return _activeLanguage;
		}
	}

	public static void LoadLanguage(string languageName)
	{
		// Skips reloading when the request equals the active name, which is taken from the file's
		// language attribute rather than from the requested folder name.
		if ((_activeLanguage != null) && (languageName == _activeLanguage.name)) {
			return;
		}

		// For "fr" this loads the asset at Localization/fr/Localization.
		var path = string.Format("Localization/{0}/Localization", languageName);

		var document = new XmlDocument();
		document.XmlResolver = null;

		var textAsset = (TextAsset)Resources.Load(path);

		document.LoadXml(textAsset.text);

		var rootNode = document.DocumentElement.FirstChild; // загружаем ноду <lokalization>

		_activeLanguage = new LanguageInfo();
		_activeLanguage.name = rootNode.Attributes["language"].Value;
		_activeLanguage.pathToFont = rootNode.Attributes["pathToFont"].Value;
		_activeLanguage.prefix = languageName;

		var nodeList = rootNode.SelectNodes(".//*[name()!='group']"); // из ноды <lokalization> загружаем всех детей кроме  <group> 

		foreach(XmlNode childNode in nodeList){
			XmlAttributes xRootAttributes = new XmlAttributes();
			// Each element has its own tag as its root, so the serializer gets an override that
			// treats that tag as LocalString's root.
			xRootAttributes.XmlRoot = new XmlRootAttribute(childNode.Name); // делаем из названия тэга рут для ноды
			XmlAttributeOverrides xOverrides = new XmlAttributeOverrides();
			xOverrides.Add(typeof(LocalString), xRootAttributes); // добавляем к рут атрибут ноде 
			DeserializeObject(childNode, xOverrides);
		}

		Resources.UnloadUnusedAssets();
	}

	static void DeserializeObject(XmlNode node, XmlAttributeOverrides over)
	{
		string xml = node.OuterXml; // получаем полную xml запись выделенного фрагмента

		XmlSerializer serializer = new XmlSerializer(typeof(LocalString), over);

		StringReader stringReader = new StringReader(xml); 

		var localString = (LocalString)serializer.Deserialize(stringReader);

		localString.type = (LocalStringType)Enum.Parse(typeof(LocalStringType), node.Name);

		// Lowercasing the id makes lookups by this key case-insensitive, as long as callers
		// lowercase their keys too.
		_activeLanguage.strings.Add(localString.id.ToLower(), localString);

	}

	public static void UnLoadCurrentLanguage()
	{
		// Requires a loaded language, since _activeLanguage is dereferenced; activeLanguage is
		// null afterwards.
		_activeLanguage.strings.Clear();
		_activeLanguage = null;

		pumpkin.swf.MovieClipPlayer.clearContextCache();
	}
}
