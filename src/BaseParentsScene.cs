/*
 * Builds and runs a parents-area menu screen drawn on the overlay camera's Flash-style stage.
 * Start gets the stage, builds a background layer, then a UI layer with a title bar and, when the
 * full version is not owned, an advert banner with a buy button. It then turns btn_* clips into
 * buttons. Store and hardware-back events are subscribed in OnEnable and removed in OnDisable. A
 * purchase or restore saves a flag, reloads items and calls Restart, which takes the layers down
 * and runs Start again. The back, home and hardware-back paths each set R.nextLoadLevel before
 * calling Utils.instance.LoadLevel.
 */
using UnityEngine;
using pumpkin.display;
using pumpkin.text;
using pumpkin.events;
public class BaseParentsScene : MonoBehaviour
{
	/// <summary>
	/// Stage owned by the overlay camera behaviour; both layers and the backdrop are added to it,
	/// and OnDestroy clears its children recursively.
	/// </summary>
	protected Stage _stage ;
	protected Layer _mainLayer;
	protected Layer _uiLayer;
	[SerializeField]
	protected string _backGroundSwf;
	[SerializeField]
	protected string _backGroundSymbol;
	[SerializeField]
	protected string _titleKey;
	[SerializeField]
	protected string _prevSceneName;
	[SerializeField]
	protected bool _isMainParents = false;
	
	protected MovieClip _back;
	/// <summary>
	/// Bottom edge of the title bar in UI-layer units (y + height), set on each CreateUILayer run.
	/// </summary>
	protected float _topYOffset;
	/// <summary>
	/// Top of the advert's "main" clip; it is set only when an advert banner exists.
	/// </summary>
	protected float _bottomYOffset;
	/// <summary>
	/// Next grid index for settings/about/share/rate buttons; it is shared by every MakeButton call
	/// within one CreateButtons pass.
	/// </summary>
	private int cellCounter = 0;
	/// <summary>
	/// Kept so that Restart can take the backdrop off the stage.
	/// </summary>
	private MovieClip _bg;
	
	protected virtual void Start()
	{
		// The camera name is set before the lookup; the guard below tests the static instance,
		// while the stage is read from the component found on the MainCamera object.
		MovieClipOverlayCameraBehaviour.overlayCameraName = "MainCamera";
		var cameraBehaviour = GameObject.Find("MainCamera").GetComponent(typeof(MovieClipOverlayCameraBehaviour)) as MovieClipOverlayCameraBehaviour;
		
		if(MovieClipOverlayCameraBehaviour.instance != null)
		{
			_stage = cameraBehaviour.stage;
			CreateMainLayer();
			CreateUILayer();
			
			// Reset so that after a Restart the grid buttons are placed from cell 0 again instead
			// of continuing from the old count.
			cellCounter = 0;
			CreateButtons();
			
			// Для призапуске не из LogoLevel
			var loadingObj = GameObject.Find("MainCameraLoading");
			if(loadingObj != null)
			{
				var loadingLevel = loadingObj.GetComponent(typeof(LoadingLevel)) as LoadingLevel;
				loadingLevel.isLoadingCompleted = true;
			}
		}
		else
		{
			D.LogError("MovieClipOverlayCameraBehaviour class instance not found. Add it to your camera object.");
		}
	}
	
	/// <summary>
	/// These events are reached through their types, so they are static; without the matching
	/// removals in OnDisable they would keep calling into this object after it is disabled.
	/// </summary>
	protected virtual void OnEnable()
	{
		ZenmeNix.StorePlugin.PurchaseSuccessfulEvent += OnPurchaseSuccessfulInternal;
		ZenmeNix.StorePlugin.PurchaseCanceledEvent += OnPurchaseCanceled;
		ZenmeNix.StorePlugin.PurchaseFailedEvent += OnPurchaseFailed;
		ZenmeNix.StorePlugin.PurchaseRestoredEvent += OnPurchaseRestoredInternal;
		ZenmeNix.StorePlugin.RestoreSuccessfulEvent += OnRestoreSuccessful;
		ZenmeNix.StorePlugin.RestoreFailedEvent += OnRestoreFailed;
		
		AppManager.HardBackClickedEvent += OnHardBackClicked; 
	}

	protected virtual void OnDisable()
	{
		ZenmeNix.StorePlugin.PurchaseSuccessfulEvent -= OnPurchaseSuccessfulInternal;
		ZenmeNix.StorePlugin.PurchaseCanceledEvent -= OnPurchaseCanceled;
		ZenmeNix.StorePlugin.PurchaseFailedEvent -= OnPurchaseFailed;
		ZenmeNix.StorePlugin.PurchaseRestoredEvent -= OnPurchaseRestoredInternal;
		ZenmeNix.StorePlugin.RestoreSuccessfulEvent -= OnRestoreSuccessful;
		ZenmeNix.StorePlugin.RestoreFailedEvent -= OnRestoreFailed;
		
		AppManager.HardBackClickedEvent -= OnHardBackClicked; 
	}
	
	protected virtual void OnDestroy()
	{
		// References are dropped before UnloadUnusedAssets so that nothing held by this scene
		// keeps those assets in use.
		Utils.instance.MovieClips.ClearMcChildRecursively(_stage);	
		_stage = null;
		_mainLayer = null;
		_uiLayer = null;
		
		_back = null;
		_top = null;
		_advertWrapper = null;
		
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
	}
	
	protected virtual void CreateMainLayer()
	{
		// With an empty _backGroundSwf, neither _back nor _mainLayer is created and both stay
		// null.
		if(!string.IsNullOrEmpty(_backGroundSwf))
		{
			var bg = Utils.instance.MovieClips.GetMovieClip(
				"Flash/Forest/backs with bush.swf",
				"tropic_1",
				MovieClipUtils.ScaleType.None);
			// Each swf opened here is recorded in the shared unload list so LoadingLevel can
			// release it later.
			RegisterForUnload("Flash/Forest/backs with bush.swf");
			// The fixed backdrop goes straight onto the stage, below the main layer added next,
			// and is positioned at 0,0 and scaled by R.scale.
			_stage.addChild(bg);
			_bg = bg;
			
			Ext.SetPositionOnScreen(bg, 0f, 0f);
			Ext.SetScale(bg, R.scale, true);
			_back = Utils.instance.MovieClips.GetMovieClip(
				_backGroundSwf, 
				_backGroundSymbol, 
				MovieClipUtils.ScaleType.UIElement);
			RegisterForUnload(_backGroundSwf);
			
			_mainLayer = new Layer("main",LayerType.BackLayer);
			_stage.addChild(_mainLayer);
			
			_mainLayer.AddMovieClip(_back);
			_back.mouseChildrenEnabled = true;
			_back.stopAll();
		}
	}
	
	// Создаем слой, на котором распологается игровой UI и кнопки уровня
	protected virtual void CreateUILayer()
	{
		DisplayObjectContainer.depreciatedInvalidateMatrixAfterAddChild = true;
		// Font textures for the active language are loaded before any Fonts.Find lookup below.
		Utils.instance.Fonts.LoadFontTextures(Localization.activeLanguage);
		
		_uiLayer = new Layer("ui",LayerType.UILayer);
		_stage.addChild(_uiLayer);
		
		// Both title symbols come from the scene's own swf; the main parents screen uses "title",
		// inner screens use "title_inner".
		string topSymbol = _isMainParents ? "title" : "title_inner";
		_top = Utils.instance.MovieClips.GetMovieClip(
			_backGroundSwf, 
			topSymbol,
			MovieClipUtils.ScaleType.UIElement);
		_top.stopAll();
		
		var titleText = _top.getChildByName<MovieClip>("top").getChildByName<TextField>("txt");
		// Swaps the authored text format for the one Fonts.Find returns, then sets the localized
		// title.
		titleText.textFormat = Utils.instance.Fonts.Find(titleText.textFormat);
		titleText.text = Ext.Localize(_titleKey);
		
		var btnRestore = _top.getChildByName<MovieClip>("btn_restore");
		btnRestore.buttonMode = true;
		btnRestore.mouseChildrenEnabled = true;
		btnRestore.addEventListener(MouseEvent.CLICK, OnBtnRestoreClick);
		btnRestore.visible = false;
		if(AppManager.IsGameFingerprinted && 
			AppManager.IsFingerprintPartner && 
			AppManager.IsPremiumFingerprinter)
		{
			btnRestore.visible = false;
		}
		
		var btnBack = _top.getChildByName<MovieClip>("btn_back");
		btnBack.addEventListener(MouseEvent.CLICK, OnBtnBackClick);
		
		// Not every title symbol has a home button, so it is wired only when present.
		if(_top.getChildByName<MovieClip>("btn_home") != null)
		{
			var btnHome = _top.getChildByName<MovieClip>("btn_home");
			btnHome.addEventListener(MouseEvent.CLICK, OnBtnHomeClick);
		}
		
		_uiLayer.AddMovieClip(_top);
		// Example: a title clip at y 0 with height 120 gives _topYOffset 120.
		_topYOffset = _top.y + _top.height;
		
		// Checked on every Start, so a Restart after a purchase rebuilds the UI against the
		// reloaded purchase state.
		if(!Purchases.IsFullVersion())
		{
			// показываем рекламу
			_advertWrapper = Utils.instance.MovieClips.GetMovieClip("Flash/Common/common.swf",
				AppManager.SeasonPrefix + "advert_wrapper_no_anim",
				MovieClipUtils.ScaleType.UIElement);
			RegisterForUnload("Flash/Common/common.swf");
			
			var adv = _advertWrapper.getChildByName<MovieClip>("adv");
			adv.stopAll();
			_uiLayer.AddMovieClip(_advertWrapper);

			if ( adv != null )
			{
				// Centres the banner horizontally and lifts it from the bottom by a share of its
				// height; for a screen height of 1080 and an advert height of 200, y is 1080 - 128
				// = 952.
				Ext.SetPositionOnScreen(_advertWrapper, Screen.width/2, 
					Screen.height - 0.64f*Ext.GetSizeOnScreen(adv).y);

				var advText = adv.getChildByName<MovieClip>("txt").getChildByName<TextField>("txt");
				// Text is filled only when the symbol's own text is empty, so text authored in the
				// swf is kept.
				if(string.IsNullOrEmpty(advText.text))
				{
					advText.textFormat = Utils.instance.Fonts.Find(advText.textFormat);
					advText.multiline = true;
					advText.text = Ext.Localize("buy_manifest");
				}

				var buyBtn = adv.getChildByName<MovieClip>("btnBuy");
				buyBtn.addEventListener(MouseEvent.MOUSE_DOWN, BtnDown);
				buyBtn.addEventListener(MouseEvent.MOUSE_UP, BtnUp);
				buyBtn.addEventListener(MouseEvent.CLICK, OnBtnBuyClick);
				buyBtn.mouseChildrenEnabled = true;
				buyBtn.buttonMode = true;

				// Кнопка с текстом
				if (buyBtn != null)
				{
					buyBtn.gotoAndStop("button");
					var buyBtnText = buyBtn.getChildByName<TextField>("unlock");
					if(string.IsNullOrEmpty(buyBtnText.text))
					{
						Utils.instance.Fonts.LoadFontTextures(Localization.activeLanguage);
						buyBtnText.textFormat = Utils.instance.Fonts.Find(buyBtnText.textFormat);
						
						// The localized "price" text is the fallback when the store returns no
						// product for the full-game key; the label becomes "unlock" text, three
						// spaces, then the price.
						var buyText = Ext.Localize("price");
						var storeItem = ZenmeNix.StorePlugin.Instance.GetProduct(Purchases.GetPurchaseItemFullKey("unlock_full_game"));
						if(storeItem != null)
						{
							buyText = storeItem.FormattedPrice;
						}
						
						buyBtnText.text = Ext.Localize("unlock")+"   "+buyText;
					}
				}
			}
		}
		
		// Получаем расстояние до нижнего края рекламы
		if(_advertWrapper != null)
		{
			var adv = _advertWrapper.getChildByName<MovieClip>("adv");
			var advMain = adv.getChildByName<MovieClip>("main");
			// Bounds are taken in UI-layer coordinates, so _bottomYOffset matches the space
			// _topYOffset uses.
			var rect = advMain.getBounds(_uiLayer);
			_bottomYOffset = rect.y;
		}
	}
	
	private void MakeButton(MovieClip mc)
	{
		// Only clips whose name starts with the case-sensitive "btn_" are handled; the keyword
		// checks below ignore case.
		if(mc != null && !string.IsNullOrEmpty(mc.name) && mc.name.StartsWith("btn_"))
		{	
			// вынос кнопок в MoreMenu
			if(mc.name.ToLower().Contains("extend"))
			{
				mc.visible = false;
				// Clips named "extend" are hidden and get no listeners at all.
				return;
			}
			
			// кнопки которые выводятся в сетку
			if(mc.name.ToLower().Contains("settings") ||
				mc.name.ToLower().Contains("about") ||
				mc.name.ToLower().Contains("share") ||
				mc.name.ToLower().Contains("rate"))
			{
				Ext.SetScale(mc, R.interScreenScale, true);
				// Each matching button takes the current counter as its cell, so the first four
				// found fill cells 0 to 3 in scan order.
				Ext.PlaceInGridPosition(mc, 2, 4, cellCounter, 0f, Ext.GetSizeOnScreen(mc).y/2);
				cellCounter++;
			}
			
			Ext.FixMouseEvents(mc);
			mc.addEventListener(MouseEvent.MOUSE_DOWN, BtnDown);
			mc.addEventListener(MouseEvent.MOUSE_UP, BtnUp);
			
			TextField btnText = null;
			// A label is either a TextField named txt directly inside the clip, or a TextField txt
			// nested in a MovieClip txt.
			if(!(mc.getChildByName("txt") is TextField))
			{
				if(	mc.getChildByName<MovieClip>("txt") != null && 
				    mc.getChildByName<MovieClip>("txt").getChildByName<TextField>("txt") != null)
				{
					btnText = mc.getChildByName<MovieClip>("txt").getChildByName<TextField>("txt");
				}
			}
			else
			{
				btnText = mc.getChildByName<TextField>("txt");
			}

			if(btnText != null)
			{
				btnText.textFormat = Utils.instance.Fonts.Find(btnText.textFormat);
				// The localization key is the clip name without "btn_"; for example btn_settings
				// uses "settings".
				btnText.text = Ext.Localize(mc.name.Replace("btn_",string.Empty));
			}
		}
	}
	
	/// <summary>
	/// Reaches clips one level deeper than CreateButtons does, inside a named container of _back;
	/// if no container has that name, nothing happens.
	/// </summary>
	private void ConvertChildrenToButtons(string parentName)
	{
		var parent = _back.getChildByName<MovieClip>(parentName);
		if(parent != null)
		{
			for(var j=0; j<parent.numChildren; j++)
			{
				var child = parent.getChildAt<MovieClip>(j);
				MakeButton(child);
			}
		}
	}

	/// <summary>
	/// Scans each top-level clip of both layers and its direct children, then the two named
	/// containers; cellCounter carries across all of them.
	/// </summary>
	protected virtual void CreateButtons()
	{
		Utils.instance.Fonts.LoadFontTextures(Localization.activeLanguage);

		Layer[] layers = { _mainLayer, _uiLayer };
		foreach(var layer in layers)
		{
			for(var i=0; i<layer.numChildren; i++)
			{
				var mc = layer.getChildAt<MovieClip>(i);
				for(var j=0; j<mc.numChildren; j++)
				{
					var child = mc.getChildAt<MovieClip>(j);
					MakeButton(child);
				}
			}
		}
		ConvertChildrenToButtons("settingsUI");
		ConvertChildrenToButtons("aboutUIButtons");
	}
	
	// Перезапускаем сцену, например, после продажи
	protected virtual void Restart()
	{
		// Both layers and the background are removed before Start runs again, otherwise the old
		// title bar and banner would stay on the stage under the new ones.
		_stage.removeChild(_bg);
		_stage.removeChild(_mainLayer);
		_mainLayer = null;
		
		_stage.removeChild(_uiLayer);
		_uiLayer = null;
		// Cleared so that the offset block at the end of CreateUILayer cannot reuse the old banner
		// when the new run shows none.
		_advertWrapper = null;
		
		// OnEnable does not run again here, so the store subscriptions stay single across
		// restarts.
		Start();
	}
	
	protected virtual void RegisterForUnload(string name)
	{
		LoadingLevel.swfForUnload.Add(name);
	}
	
	// Загружаем предыдущую страницу родительского контроля
	protected virtual void LoadPreviousLevel()
	{
		// Shared by the back button and the hardware back key.
		R.nextLoadLevel = _prevSceneName;
		Utils.instance.LoadLevel(MovieClipOverlayCameraBehaviour.instance);
	}
	
	private void OnHardBackClicked(object sender, HardBackClickedEventArgs args)
	{
		LoadPreviousLevel();
	}
	
	protected void BtnDown(CEvent e)
	{
		// Plays the tap sound and shows the "tap" frame; the leave listener resets the button if
		// the pointer slides off while pressed.
		R.soundManager.AddAndPlay(Ext.Localize("ui_tap"), false, false, SoundType.SoundTypes.Sound, true, null);

		var mc = e.currentTarget as MovieClip;
		mc.gotoAndStop("tap");			
		mc.addEventListener(MouseEvent.MOUSE_LEAVE, BtnLeave);
	}
	
	protected void BtnLeave(CEvent e)
	{
		var mc = e.currentTarget as MovieClip;
		mc.gotoAndStop("button");
		// The leave listener is removed on leave and on release, so it is active only during a
		// press.
		mc.removeEventListener(MouseEvent.MOUSE_LEAVE, BtnLeave);
	}
	
	protected void BtnUp(CEvent e)
	{
		var mc = e.currentTarget as MovieClip;
		mc.gotoAndStop("button");
		mc.removeEventListener(MouseEvent.MOUSE_LEAVE, BtnLeave);
	}
	
	private void OnBtnBackClick(CEvent e)
	{
		LoadPreviousLevel();
	}
	
	private void OnBtnHomeClick(CEvent e)
	{
		R.nextLoadLevel = "Menu";
		Utils.instance.LoadLevel(MovieClipOverlayCameraBehaviour.instance);	
	}
	
	private void OnBtnBuyClick(CEvent e)
	{
		// The progress dialog is skipped on Google and Amazon builds, but the UI is disabled in
		// every case; each purchase callback enables it again.
		if(!ZenmeNix.Helpers.IsGoogleApp && !ZenmeNix.Helpers.IsAmazonApp)
		{
			ZenmeNix.EtceteraPlugin.ShowProgressDialog(string.Format(Ext.Localize("communicatingWithAppStore"),AppManager.ChannelType));
		}
		Utils.instance.SetUIActive(false);
		
		// Debug builds set the unlock flag locally and restart without contacting the store.
		if(UnityEngine.Debug.isDebugBuild)
		{
			R.settings.SetBoolean("unlock_full_game", true);
			R.settings.Save();

			Purchases.ReloadItems();
			
			Restart();
		}
		else
		{
			ZenmeNix.StorePlugin.Instance.PurchaseProduct(Purchases.GetPurchaseItemFullKey("unlock_full_game"));
		}
	}
	
	private void OnBtnRestoreClick(CEvent e)
	{
		if(!ZenmeNix.Helpers.IsGoogleApp && !ZenmeNix.Helpers.IsAmazonApp)
		{
			ZenmeNix.EtceteraPlugin.ShowProgressDialog(string.Format(Ext.Localize("communicatingWithAppStore"),AppManager.ChannelType));
		}
		Utils.instance.SetUIActive(false);
		
		ZenmeNix.StorePlugin.Instance.RestoreTransactions();
	}
	
	private void OnRestoreSuccessful()
	{
		ZenmeNix.EtceteraPlugin.HideProgressDialog();
		ZenmeNix.EtceteraPlugin.ShowAlert(string.Empty, Ext.Localize("purchasesRestored"), Ext.Localize("ok"));
		Utils.instance.SetUIActive(true);
	}
	
	private void OnRestoreFailed()
	{
		ZenmeNix.EtceteraPlugin.HideProgressDialog();
		ZenmeNix.EtceteraPlugin.ShowAlert(string.Empty, Ext.Localize("noPurchasesToRestore"), Ext.Localize("ok"));
		Utils.instance.SetUIActive(true);
	}
	
	private void OnPurchaseSuccessfulInternal(string productId)
	{
		// The public static handler does the shared bookkeeping; this instance wrapper adds the
		// rebuild of the scene.
		OnPurchaseSuccessful(productId);
		Restart();
	}
	
	public static void OnPurchaseSuccessful(string productId)
	{
		// The flag is stored under the product's short key, and items are reloaded so that the
		// purchase checks read the new value.
		R.settings.SetBoolean(Purchases.GetPurchaseItemShortKey(productId), true);
		R.settings.Save();
		
		Purchases.ReloadItems();

		R.appManager.LogPurchaseSuccessful(Purchases.GetPurchaseItemShortKey(productId), R.currentLevel);

		ZenmeNix.EtceteraPlugin.HideProgressDialog();
		Utils.instance.SetUIActive(true);
	}
	
	public static void OnPurchaseCanceled()
	{
		R.appManager.LogPurchaseCanceled(R.currentLevel);

		ZenmeNix.EtceteraPlugin.HideProgressDialog();
		Utils.instance.SetUIActive(true);
	}
	
	public static void OnPurchaseFailed()
	{
		R.appManager.LogPurchaseFailed(R.currentLevel);

		ZenmeNix.EtceteraPlugin.HideProgressDialog();
		Utils.instance.SetUIActive(true);	
		// The alert follows the UI re-enable, and its text includes the channel type.
		ZenmeNix.EtceteraPlugin.ShowAlert(string.Empty, string.Format(Ext.Localize("purchaseFailed"),AppManager.ChannelType), Ext.Localize("ok"));
	}
	
	private void OnPurchaseRestoredInternal(string productId)
	{
		OnPurchaseRestored(productId);
		Restart();
	}
	
	public static void OnPurchaseRestored(string productId)
	{
		// Restored products are saved the same way as new purchases, but nothing is logged.
		R.settings.SetBoolean(Purchases.GetPurchaseItemShortKey(productId), true);
		R.settings.Save();
		
		Purchases.ReloadItems();
		
		ZenmeNix.EtceteraPlugin.HideProgressDialog();
		Utils.instance.SetUIActive(true);
	}
	
	protected MovieClip _top;
	protected MovieClip _advertWrapper;
}
