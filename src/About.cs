/*
 * Builds a scrolling credits screen from a per-language XML resource. Start first calls
 * LoadGroups, which deserializes each group element into CreditsGroup objects. It then draws each
 * title and item as a movie clip stacked inside one container, and wires clicks either to open a
 * localized URL or to invoke a method by name. Update auto-scrolls that container after a pause in
 * touch input and wraps it between two invisible anchors at the screen's top and bottom edges. The
 * web-URL event is subscribed in OnEnable and unsubscribed in OnDisable.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;
using ZenmeNix;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using LibU3DXT;

public class About : BaseParentsScene
{
	/// <summary>
	/// Root name "group" lets DeserializeObject feed it the OuterXml of one group node as a
	/// complete document.
	/// </summary>
	[System.Xml.Serialization.XmlRoot("group")]
	public class CreditsGroup
	{
		[System.Xml.Serialization.XmlAttribute("tags")]
		public string tags;
		
		[System.Xml.Serialization.XmlElement("title")]
		public GroupTitle title;
		
		[System.Xml.Serialization.XmlArray("items")]
		[System.Xml.Serialization.XmlArrayItem("item", typeof(CreditsItem))]
		public List<CreditsItem> items;
	}
	
	public class GroupTitle
	{
		[System.Xml.Serialization.XmlAttribute("tags")]
		public string tags;
		
		[System.Xml.Serialization.XmlText]
		public string text;
	}
	
	public class CreditsItem
	{
		[System.Xml.Serialization.XmlAttribute("href")]
		public string href;
		
		[System.Xml.Serialization.XmlAttribute("type")]
		public string type;
		
		[System.Xml.Serialization.XmlAttribute("func")]
		public string func;
		
		[System.Xml.Serialization.XmlAttribute("tags")]
		public string tags;
		
		/// <summary>
		/// The element text is used as a localization key, not as display text.
		/// </summary>
		[System.Xml.Serialization.XmlText]
		public string localizationKey;
	}
	
	private List<CreditsGroup> _groups; 
	private MovieClip _credits;
	
	private MovieClip _topBorderAnchor;
	private MovieClip _bottomBorderAnchor;
	
	/// <summary>
	/// Seconds left before auto-scroll starts; Update resets it to 3 whenever the mouse button or a
	/// touch is held.
	/// </summary>
	private float _startScrollTimer = 3;
	private float _scrollSpeed = 75;
	
	public About()
	{
	}
	
	private void Awake()
	{
		GameReferences.currentLevel = "About";
	}
	
	/// <summary>
	/// The anchors are children of _back like the container, so their y values and the container's
	/// y can be compared directly in Update.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		LoadGroups();
		
		_credits = MovieClipUtils.instance.CreateEmpty();
		_back.addChild(_credits);
		
		_topBorderAnchor = MovieClipUtils.instance.CreateEmpty();
		_back.addChild(_topBorderAnchor);
		_topBorderAnchor.SetPositionOnScreen(Screen.width * 0.5f, 0);
		
		_bottomBorderAnchor = MovieClipUtils.instance.CreateEmpty();
		_back.addChild(_bottomBorderAnchor);
		_bottomBorderAnchor.SetPositionOnScreen(Screen.width * 0.5f, Screen.height);
		
		// DrawCredit advances pos.y, so each credit lands directly below the previous one in draw
		// order.
		Vector2 pos = Vector2.zero;
		foreach(CreditsGroup group in _groups)
		{
			if (!IsCreditEnabled(group.tags))
				continue;
			
			// If anything in a group throws, the rest of that group is dropped and drawing resumes
			// with the next group.
			try
			{
				if (IsCreditEnabled(group.title.tags))
					DrawCredit(group.title.text, ref pos, "title");
				
				foreach(CreditsItem item in group.items)
				{
					if (!IsCreditEnabled(item.tags))
						continue;
					
					MovieClip creditItem;
					
					if (item.type == "button")
					{
						creditItem = DrawCredit(item.localizationKey, ref pos, "button");
						creditItem.gotoAndStop("button");
						creditItem.FixMouseEvents();
						
						creditItem.addEventListener(MouseEvent.MOUSE_DOWN, BtnDown);
						creditItem.addEventListener(MouseEvent.MOUSE_UP, BtnUp);
					}
					else
					{
						creditItem = DrawCredit(item.localizationKey, ref pos, "name");
					}
					
					if (!string.IsNullOrEmpty(item.href))
					{
						creditItem.userData = item.href;
						creditItem.addEventListener(MouseEvent.CLICK, OnBtnClick);
					}
					
					if (!string.IsNullOrEmpty(item.func))
					{
						creditItem.userData = item.func;
						creditItem.addEventListener(MouseEvent.CLICK, OnBtnInvClick);
					}
				}
			}
			catch
			{
			}
		}
		
		_credits.SetPositionOnScreen(Screen.width * 0.5f, Screen.height * 0.3f);
	}
	
	private void Update()
	{
		if (_topBorderAnchor == null)
			return;
	
		if (_credits == null)
			return;
		
		if (Input.GetMouseButton(0)) 
		{
			_startScrollTimer = 3;
			if (Input.touches.Length > 0)
				_credits.SetPositionOnScreen(Screen.width * 0.5f, _credits.GetPositionOnScreen().y - Input.touches[0].deltaPosition.y * GameReferences.fitScale.y * GameReferences.fitScale.x);
		}
		else if (_startScrollTimer <= 0)
		{
			// Lerp(a, a - s, t) gives a - s*t, so y drops by about _scrollSpeed * deltaTime each
			// frame; at 60 fps that is 75 * 0.0167, about 1.25 units per frame.
			_credits.y = Mathf.Lerp(_credits.y, _credits.y - _scrollSpeed, Time.deltaTime);
		}
		
		else
			_startScrollTimer -= Time.deltaTime;
		
		// Wrapping: once the container's bottom edge (y + height) is past the top anchor, it
		// restarts at the bottom anchor; once y is past the bottom anchor, it is placed so its
		// bottom edge touches the top anchor.
		if (_credits.y + _credits.height < _topBorderAnchor.y)
		{
			_credits.y = _bottomBorderAnchor.y;
		}
		else if (_credits.y > _bottomBorderAnchor.y)
		{
			_credits.y = _topBorderAnchor.y - _credits.height;
		}
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
		// Pairs with the removal in OnDisable; the event is static, so a handler left attached
		// would keep this scene referenced after it is gone.
		ZenmeNix.Helpers.TryOpenWebUrlEvent += OnTryOpenWebUrl;
	}
	
	protected override void OnDisable()
	{
		base.OnDisable();		

		ZenmeNix.Helpers.TryOpenWebUrlEvent -= OnTryOpenWebUrl;
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		_groups.ClearAndTrim();
		_groups = null;
		
		Resources.UnloadUnusedAssets();
		GC.Collect();
		GC.WaitForPendingFinalizers();
	}
	
	private void OnTryOpenWebUrl(object sender, TryOpenWebUrlEventArgs args)
	{
		// mailto links go straight to the system handler, whatever canOpenUrl says; the lowercase
		// check also matches "MAILTO:".
		if (args.url.ToLower().StartsWith("mailto:"))
		{
			Application.OpenURL(args.url);
		}
		else if (!args.canOpenUrl)
		{
			EtceteraPlugin.ShowAlert(string.Empty, string.Format(Ext.Localize("unreachableUrl"), args.url), Ext.Localize("ok"));
		}
		else if (args.canOpenUrl)
		{
			EtceteraPlugin.ShowWebView(args.url);
		}
	}
	
	private void LoadGroups()
	{                                                             
		// The folder comes from the active language's pathToFont, lowercased, giving
		// "Credits/<folder>/Credits".
		string path = string.Format("Credits/{0}/Credits", Localization.activeLanguage.pathToFont.ToLower());
		
		XmlDocument xmlDoc = new XmlDocument();
		TextAsset asset = (TextAsset)Resources.Load(path);
		xmlDoc.LoadXml(asset.text); // load the file.
		XmlNode root = xmlDoc.DocumentElement;
		
		// Only direct group children of the root element are read, in document order, which sets
		// the on-screen order.
		foreach (XmlNode item in root.SelectNodes("./group"))
		{
			DeserializeObject(item);
		}
		
		Resources.UnloadUnusedAssets();
	}
	
	private void DeserializeObject(XmlNode node)
	{
		string str = node.OuterXml;
		
		System.Xml.Serialization.XmlSerializer xSerializer = new System.Xml.Serialization.XmlSerializer(typeof(CreditsGroup));
		System.IO.StringReader sReader = new System.IO.StringReader(str);
		
		CreditsGroup ret = (CreditsGroup)xSerializer.Deserialize(sReader);
		
		if (_groups == null)
			_groups = new List<CreditsGroup>();
		
		_groups.Add(ret);
	}
	
	private void OnBtnClick(CEvent e)
	{
		MovieClip mc = e.currentTarget as MovieClip;
		string toOpen = (string)mc.userData;
		string analyticsAction = string.Empty;
		
		// The first matching substring wins; for example, a key containing both "tos" and
		// "twitter" is logged as "tos".
		if (toOpen.Contains("eula"))
			analyticsAction = "eula";	
		else if (toOpen.Contains("tos"))
			analyticsAction = "tos";
		else if (toOpen.Contains("privacy"))
			analyticsAction = "privacy";
		else if (toOpen.Contains("twitter"))
			analyticsAction = "twitter";
		else if (toOpen.Contains("facebook"))
			analyticsAction = "facebook";
		else if (toOpen.Contains("email_us"))
			analyticsAction = "email";
		else if (toOpen.Contains("zenmenix"))
			analyticsAction = "site";
		
		if (!string.IsNullOrEmpty(analyticsAction))
			GameReferences.appManager.LogAboutButtonClicked(analyticsAction);
		
		string prefix = string.Empty;
		prefix = "Android";
		
		string url = string.Empty;
		// Only the exact key "eula_value" gets a suffix, becoming "eula_value_Android" before
		// localization.
		if (toOpen == "eula_value")
			url = Ext.Localize(string.Format("{0}_{1}", toOpen, prefix));
		else
			url = Ext.Localize(toOpen);
		
		ZenmeNix.Coroutiner.StartCoroutine(ZenmeNix.Helpers.OpenWebUrl(this, url, 3f));
	}
	
	private void OnBtnInvClick(CEvent e)
	{
		try
		{
			// Unity's Invoke calls a method of this component by name after 0.1 s, so a func
			// attribute must name such a method, for example RateUs.
			Invoke((string)(e.currentTarget as MovieClip).userData, 0.1f);
		}
		catch
		{
		}
	}
	
	private void RateUs()
	{
		EtceteraPlugin.AskForReview(Ext.Localize("do_you_like_game"), Ext.Localize("please_review"), GameReferences.appManager.AppleId);
	}
	
	/// <summary>
	/// Adds a localized line of the given kind ("title", "button" or "name") to the credits, centred
	/// below the previous one, and moves pos down past it.
	/// </summary>
	private MovieClip DrawCredit(string key, ref Vector2 pos, string kind)
	{
		MovieClip credit = Utils.instance.MovieClips.GetMovieClip(_backGroundSwf, "credit_" + kind, MovieClipUtils.ScaleType.UIElement);
		credit.name = key;
		credit.stopAll();
		
		TextField txt = credit.getChildByName<TextField>("txt");
		txt.textFormat = Utils.instance.Fonts.Find(txt.textFormat);
		txt.text = Ext.Localize(key);
		
		_credits.addChild(credit);
		credit.x = pos.x;
		// Example: clips 40 and 30 high starting from pos.y 0 get y values 20 and 55, and pos.y
		// ends at 70.
		credit.y = pos.y + credit.height / 2;
		pos.y += credit.height;
		
		return credit;
	}
	
	private bool IsCreditEnabled(string creditTag)
	{
		return true;
	}
}
