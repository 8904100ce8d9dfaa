/*
 * Builds a scrollable shop screen of purchase cards and handles dragging, buying and trying them.
 * Start walks Purchases.items, skips entries whose name contains "unlock", picks a buy card or an
 * installed card for each, fills it through FillItemIcon and lays the cards out two per row, then
 * fixes the scroll limit _maxY from the last card. The mouse handlers turn a vertical drag into a
 * pending shift in _swipeSum, and Update passes it to Swipe once per frame, which clamps it and
 * moves every card. The card buttons find their item by the card's name, which FillItemIcon sets.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.text;
using pumpkin.events;

public class Extend : BaseParentsScene
{
    private float _sliderValue;
    /// <summary>
    /// The cards in display order; Swipe moves exactly these, so the indicator added at the end of
    /// Start stays put.
    /// </summary>
    private List<MovieClip> _lstItems;

    /// <summary>
    /// Scroll range in unscaled units. Start sets both, and Swipe and OnMouseMove read _maxY.Value,
    /// so they rely on Start having run; Restart sets _maxY back to null.
    /// </summary>
    private float? _minY;
    private float? _maxY;

    public GUISkin skin;
    public Texture2D tex;
    public Texture2D thumbTex;

    private float _prevSliderValue;

    private bool _isMouseDown;
    /// <summary>
    /// Stage Y of the last point a drag shift was measured from, in screen pixels; it moves with
    /// each accepted move so each shift is measured from the previous one.
    /// </summary>
    private float _currentDownY;
    /// <summary>
    /// Pending shift in unscaled units, written by OnMouseMove and consumed and zeroed by Swipe.
    /// </summary>
    private float _swipeSum;
    private bool _isMoving;
    /// <summary>
    /// Drag threshold in screen pixels that must be passed before a drag starts scrolling.
    /// </summary>
    private float _epsilon;
    private bool _isFullMoving;
    /// <summary>
    /// Total shift applied to the cards so far; Swipe keeps it between -_maxY and 0 when _maxY is
    /// positive.
    /// </summary>
    private float _generalEps;

    /// <summary>
    /// The shift is applied once per frame, not once per mouse event, and only while a drag is
    /// under way.
    /// </summary>
    void Update()
    {
        if (_isMoving)
        {
            Swipe(_isFullMoving);

        }
    }

    void Awake()
    {
        // Set in Awake so it is in place before Start runs.
        R.currentLevel = "Extend";
    }
    
    protected override void Start()
    {
        _generalEps = 0f;
        // Scaled so the threshold is compared against screen-pixel deltas in OnMouseMove.
        _epsilon = 15f * R.scale;

        base.Start();

        _lstItems = new List<MovieClip>();
        DisplayObjectContainer.depreciatedInvalidateMatrixAfterAddChild = true;

        #region content filling

        // With no cards there is nothing to scroll.
        _minY = 0;
        _maxY = 0;
        if (Purchases.items != null && Purchases.items.Count > 0)
        {
            float offsetY = 0;
            float? itemWidth = null;
            // Index in the full list, unlock entries included, of the last card that will be
            // shown; it is checked against IndexOf of each purchase in the loop.
            int lastCard = Purchases.items.FindLastIndex(p => !p.name.Contains("unlock"));

            foreach (Purchases.PurchaseItem purchase in Purchases.items)
            {
                if (purchase.name.Contains("unlock"))
                {
                    continue;
                }

                MovieClip item = null;

                // Not owned and no full version: a card with buy and try buttons; FillItemIcon
                // checks the same condition before wiring those buttons.
                if (!purchase.defaultInst && !purchase.isInstalled && !Purchases.IsFullVersion())
                {
                    item = Utils.instance.MovieClips.GetMovieClip(_backGroundSwf, "for_buy", MovieClipUtils.ScaleType.UIElement);
                }
                else
                {
                    item = Utils.instance.MovieClips.GetMovieClip(_backGroundSwf, "installed_game", MovieClipUtils.ScaleType.UIElement);
                }
                
                RegisterForUnload(_backGroundSwf);

                _lstItems.Add(item);

                FillItemIcon(item, purchase);

                item.stopAll();

                if (!itemWidth.HasValue)
                {
                    itemWidth = item.width * item.scaleX;
                }

                // offsetY is the top of the current row, so y is the card's centre.
                item.y = _topYOffset + offsetY + (item.height * item.scaleY) / 2f;
                
                // _maxY is fixed from the last card, which lies in the lowest row.
                if (Purchases.items.IndexOf(purchase) == lastCard)
                {                   
                    if (Purchases.IsFullVersion())
                    {
                        // Bottom edge of the last card minus the bottom of the visible area
                        // (screen height, or _bottomYOffset when not full version), in screen
                        // pixels, then divided back to unscaled units. With y 900, card height
                        // 300, scale 1 and screen 800, _maxY is 900 + 150 - 800 = 250.
                        _maxY = item.y * R.scale + item.height * item.scaleY * R.scale / 2f - R.screenHeight;
                        _maxY /= R.scale;
                        _minY = 0;
                    }
                    else
                    {
                        _maxY = item.y * R.scale + item.height * item.scaleY * R.scale / 2f - _bottomYOffset * R.scale;
                        _maxY /= R.scale;
                        _minY = 0;
                    }
                }
                               
                // Column comes from the card's index, skipped entries left out: even indexes sit
                // at a quarter of the width, odd ones at three quarters. With a width of 800, x is
                // 200 or 600.
                item.x = (_uiLayer.width / R.scale) / 2f + ((_lstItems.Count - 1) % 2 == 0 ? -1 : 1) * ((_uiLayer.width / R.scale) / 4f);

                // After the second card of a pair, the next row starts one card height lower. With
                // card height 300, cards 0 and 1 share offset 0 and cards 2 and 3 sit at offset
                // 300.
                if (((_lstItems.Count - 1) % 2) == 1)
                {
                    offsetY += Mathf.Floor(item.height * item.scaleY);
                }

                _mainLayer.AddMovieClip(item);

            }
        }
				
        #endregion
				
        _mainLayer.addEventListener(MouseEvent.MOUSE_DOWN, OnMouseDown);
        _mainLayer.addEventListener(MouseEvent.MOUSE_MOVE, OnMouseMove);
        _mainLayer.addEventListener(MouseEvent.MOUSE_UP, OnMouseUp);
        // Release is also listened for on the UI layer so a drag ends when the finger lifts over
        // it.
        _uiLayer.addEventListener(MouseEvent.MOUSE_UP, OnMouseUp);

        #region scroll position indicator

        MovieClip indicator = Utils.instance.MovieClips.GetMovieClip("Flash/Games/Arials/ArialsNew.swf", "Stick", MovieClipUtils.ScaleType.None);
        RegisterForUnload("Flash/Games/Arials/ArialsNew.swf");
        indicator.x = R.screenWidth / R.scale / 2f;
        indicator.y = R.screenHeight / R.scale / 2f;
        indicator.scaleX = 0.08f;
        // Four times the screen height, with the clip's own height divided out, so the stick spans
        // far beyond the screen.
        indicator.scaleY = 4 * R.screenHeight / indicator.height;
        indicator.alpha = 0.5f;
        _mainLayer.AddMovieClip(indicator);

        #endregion

    }
    private void OnGUI()
    {
    }
      
    #region private methods

    /// <summary>
    /// Fills one card from its purchase item. The card's name is set to the item name, which
    /// OnBuyClick and OnTryClick later read back from the button's parent.
    /// </summary>
    private void FillItemIcon(MovieClip mc, Purchases.PurchaseItem item)
    {
        mc.name = item.name;

        // The icon symbol is "i_" plus the lower-cased item name, and the same lower-cased name is
        // the key for the title and, with "_descr", for the description.
        MovieClip icon = Utils.instance.MovieClips.GetMovieClip("Flash/Forest/backs with bush.swf", string.Format("i_{0}", item.name.ToLower()), MovieClipUtils.ScaleType.UIElement);
        RegisterForUnload("Flash/Forest/backs with bush.swf");

        mc.getChildByName<MovieClip>("icon").addChild(icon);

        TextField name = mc.getChildByName<TextField>("title");
        name.textFormat = Utils.instance.Fonts.Find(name.textFormat);
        name.text = Ext.Localize(item.name.ToLower());

        TextField desc = mc.getChildByName<TextField>("description");
        desc.textFormat = Utils.instance.Fonts.Find(desc.textFormat);
        desc.multiline = true;
        desc.text = Ext.Localize(string.Format("{0}_descr", item.name.ToLower()));

        TextField infoBtnText = mc.getChildByName<MovieClip>("btn_more_info").getChildByName<TextField>("txt");
        infoBtnText.textFormat = Utils.instance.Fonts.Find(infoBtnText.textFormat);
        infoBtnText.text = Ext.Localize("more_info");
        
        // The type label is filled only when the item has a type.
        if (!string.IsNullOrEmpty(item.type))
        {
            TextField type = mc.getChildByName<MovieClip>("type").getChildByName<TextField>("type_name");
            type.textFormat = Utils.instance.Fonts.Find(type.textFormat);
            type.text = Ext.Localize(item.type);
        }

        if (!item.defaultInst && !item.isInstalled && !Purchases.IsFullVersion())
        {
            MovieClip tryBtn = mc.getChildByName<MovieClip>("btn_try_once");
            // Try is offered once: when it cannot be tried or the "try_" setting for this name is
            // already true, the button shows its "unactive" frame and gets no handlers.
            if (item.isCanTry && !R.settings.GetBoolean("try_" + item.name, false))
            {
                tryBtn.addEventListener(MouseEvent.MOUSE_DOWN, OnItemButtonDown);
                tryBtn.addEventListener(MouseEvent.MOUSE_UP, OnItemButtonUp);
                tryBtn.addEventListener(MouseEvent.CLICK, OnTryClick);
                tryBtn.mouseChildrenEnabled = false;
                tryBtn.buttonMode = true;
            }
            else
            {
                tryBtn.gotoAndStop("unactive");
            }
            TextField tryBtnTxt = tryBtn.getChildByName<MovieClip>("txt").getChildByName<TextField>("txt");
            tryBtnTxt.textFormat = Utils.instance.Fonts.Find(tryBtnTxt.textFormat);
            tryBtnTxt.text = Ext.Localize("try_once");

            MovieClip buyBtn = mc.getChildByName<MovieClip>("btn_buy");
            buyBtn.addEventListener(MouseEvent.MOUSE_DOWN, OnItemButtonDown);
            buyBtn.addEventListener(MouseEvent.MOUSE_UP, OnItemButtonUp);
            buyBtn.addEventListener(MouseEvent.CLICK, OnBuyClick);
            buyBtn.mouseChildrenEnabled = false;
            buyBtn.buttonMode = true;
            TextField buyBtnText = buyBtn.getChildByName<MovieClip>("txt").getChildByName<TextField>("txt_buy");
            buyBtnText.textFormat = Utils.instance.Fonts.Find(buyBtnText.textFormat);
            buyBtnText.text = Ext.Localize("buy");
        }
        // Only cards with an "installed" child get this label.
        if (mc.getChildByName<MovieClip>("installed") != null)
        {
            TextField installedText = mc.getChildByName<MovieClip>("installed").getChildByName<TextField>("txt");
            installedText.textFormat = Utils.instance.Fonts.Find(installedText.textFormat);
            installedText.text = Ext.Localize("installed");
        }
        
    }

    /// <summary>
    /// Moves all cards by the pending shift, clamped so the total offset stays in range. With _maxY
    /// 500, _generalEps -450 and a shift of -100, the total would reach -550, so the shift becomes
    /// -(500 - 450) = -50. A positive shift that would push the total above 0 is dropped whole:
    /// with _generalEps -20 and a shift of 50 nothing moves. With isFull true nothing moves either.
    /// </summary>
    private void Swipe(bool isFull)
    {
        float swipesum;
        if (isFull)
        {
            swipesum = 0;
        }
        else
        {
          
            swipesum = _swipeSum;

            if (_generalEps + swipesum < -_maxY.Value && swipesum < 0)
            {
                swipesum = -(Mathf.Abs(_maxY.Value) - Mathf.Abs(_generalEps));
            }

            if (_generalEps + swipesum > 0 && swipesum > 0)
            {
                swipesum = 0;
            }
        }
        foreach (MovieClip mc in _lstItems)
        {
            mc.y += swipesum;           
        }
        _generalEps+= swipesum;
        // The pending shift is consumed, so a frame with no new mouse move does not move the cards
        // again.
        _swipeSum = 0;

    }
       
    #endregion

    #region event handling
    private void OnMouseDown(CEvent e)
    {
        MovieClip dispatcher = e.currentTarget as MovieClip;
        // Presses from the top bar or the advert wrapper do not start a drag.
        if (dispatcher == _top || dispatcher == _advertWrapper)
        {
            return;
        }
        _isMouseDown = true;
        _currentDownY = (e as MouseEvent).stageY;
        _swipeSum = 0;
    }
    private void OnMouseMove(CEvent e)
    {
        MovieClip dispatcher = e.currentTarget as MovieClip;
        if (dispatcher == _top || dispatcher == _advertWrapper)
        {
            return;
        }

        if (!_isMouseDown) {
            return;
        }
        // Bottom of the visible area in screen pixels; the same choice as for _maxY in Start.
        float height = Purchases.IsFullVersion() ? R.screenHeight : (_bottomYOffset * R.scale);
        float mouseP = (e as MouseEvent).stageY;
        float prev = mouseP - _currentDownY;

        // Once the threshold has been passed, every later move counts, however small.
        if (_isMoving || Mathf.Abs(prev) > _epsilon)
        {
            _isMoving = true;
            // Maps the finger's travel over the visible height onto the full scroll range. With a
            // visible height of 800 pixels, a 0 top offset, a drag of 80 pixels and a range of
            // 1000, the shift is 80 / 800 * 1000 = 100.
            _swipeSum = ((prev) / (height - _topYOffset * R.scale)) * (_maxY.Value - _minY.Value);
            _currentDownY = mouseP;
        }
    }

    /// <summary>
    /// Ends any drag and drops an unapplied shift, so the cards stop where they are.
    /// </summary>
    private void OnMouseUp(CEvent e)
    {
        _isMoving = false;
        _isMouseDown = false;
        _swipeSum = 0;
        _currentDownY = 0;
    }

    private void OnItemButtonDown(CEvent e)
    {
        MovieClip dispatcher = e.currentTarget as MovieClip;
        if (dispatcher != null)
        {
            // Plays the tap sound and shows the pressed frame; the leave listener restores the
            // normal frame if the finger slides off before release.
            R.soundManager.AddAndPlay(Ext.Localize("ui_tap"), false, false, SoundType.SoundTypes.Sound, true, null);
            dispatcher.gotoAndStop("tap");
            dispatcher.addEventListener(MouseEvent.MOUSE_LEAVE, OnItemButtonLeave);
        }
    }

    private void OnItemButtonUp(CEvent e)
    {
        MovieClip dispatcher = e.currentTarget as MovieClip;
        if (dispatcher != null)
        {
            dispatcher.gotoAndStop("button");
            // Up and leave each remove the leave listener, so it is added again on the next press.
            dispatcher.removeEventListener(MouseEvent.MOUSE_LEAVE, OnItemButtonLeave);
        }
    }
    private void OnItemButtonLeave(CEvent e)
    {
        MovieClip dispatcher = e.currentTarget as MovieClip;
        if (dispatcher != null)
        {
            dispatcher.gotoAndStop("button");
            dispatcher.removeEventListener(MouseEvent.MOUSE_LEAVE, OnItemButtonLeave);
        }
    }
    private void OnBuyClick(CEvent e)
    {
        // The button's parent is the card, whose name is the item name set in FillItemIcon.
        MovieClip parent = (e.currentTarget as MovieClip).parent as MovieClip;
        string name = parent.name;

        Purchases.PurchaseItem item = Purchases.GetItemByName(name);
        // Google and Amazon builds show no progress dialog.
        if (!ZenmeNix.Helpers.IsGoogleApp && !ZenmeNix.Helpers.IsAmazonApp)
        {
            ZenmeNix.EtceteraPlugin.ShowProgressDialog(string.Format(Ext.Localize("communicatingWithAppStore"), AppManager.ChannelType));
        }

        Utils.instance.ChangeUIBlocked(MovieClipOverlayCameraBehaviour.instance);

        #region EDITOR

        // In debug builds and the editor no store is called: the item's key is stored as bought,
        // the item list reloaded and the scene restarted so the cards are built again as
        // installed.
        if (Debug.isDebugBuild || Application.isEditor)
        {
            R.settings.SetBoolean(item.key, true);
            R.settings.Save();
            Purchases.ReloadItems();
            Restart();
            return;
        }

        #endregion

        ZenmeNix.StorePlugin.Instance.PurchaseProduct(Purchases.GetPurchaseItemFullKey(item.key));
    }

    private void OnTryClick(CEvent e)
    {
        MovieClip parent = (e.currentTarget as MovieClip).parent as MovieClip;
        string name = parent.name;

        // The card's name becomes the next level to load.
        R.nextLoadLevel = name;

        Utils.instance.LoadLevel(MovieClipOverlayCameraBehaviour.instance);
    }

    #endregion

    protected override void Restart()
    {
        // Cleared so the scroll limit is computed again when the scene is built anew.
        _maxY = null;
        base.Restart();
    }
     
    protected override void OnDestroy()
    {
        base.OnDestroy();

        _lstItems.ClearAndTrim();
        _lstItems = null;
	    
        skin = null;
        tex = null;
        thumbTex = null;

        // After the references are dropped, unused assets are unloaded and a full collection is
        // forced, waiting for finalizers.
        Resources.UnloadUnusedAssets();
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }
}
