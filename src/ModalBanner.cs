/*
 * Shows a full-screen upsell banner on the pumpkin stage. The constructor loads the banner from
 * common.swf, attaches a close button, localizes its texts and centers it. The price comes from
 * the store product, or the localized "price" text when the store has none. Pressing buy opens a
 * ParentGate, and release or leave closes it; when the gate calls OnBuyButtonAction, the purchase
 * is requested and the banner is destroyed. A static instance field allows only one live banner,
 * and Destroy clears it so a later banner can be built.
 */
using System;

using pumpkin.swf;
using pumpkin.text;
using pumpkin.display;
using pumpkin.events;
using pumpkin.geom;
using pumpkin.media;

using ZenmeNix;

using UnityEngine;

    public class ModalBanner : MovieClip
    {

        MovieClip main;
        MovieClip closeButton;
        MovieClip buyButton;

        ParentGate parentGate;

        /// <summary>
        /// Set by the first constructor and cleared by Destroy; it blocks a second banner while one
        /// is shown.
        /// </summary>
        static ModalBanner instance;

        public ModalBanner()
            : base("Flash/Empty.swf" + ":" + "emptyMc")
        {
            // A second construction returns here, leaving an object whose fields stay null.
            if (instance != null)
                return;
            instance = this;

            // Requires a GameObject named "MainCamera" carrying the behaviour; otherwise Find or
            // the cast yields null and the next line throws.
            MovieClipOverlayCameraBehaviour pumpkinScript = GameObject.Find("MainCamera").GetComponent(typeof(MovieClipOverlayCameraBehaviour)) as MovieClipOverlayCameraBehaviour;
            this.stage = pumpkinScript.stage;

            main = Utils.instance.MovieClips.GetMovieClip("Flash/Common/common.swf", "modal_banner", MovieClipUtils.ScaleType.UIElement);
            stage.addChild(main);

            closeButton = Utils.instance.MovieClips.GetMovieClip("Flash/Games/nextgame.swf", "close_button", MovieClipUtils.ScaleType.None);
            Ext.FixMouseEvents(closeButton);

            closeButton.addEventListener(MouseEvent.MOUSE_DOWN, OnCloseButtonDown);
            closeButton.addEventListener(MouseEvent.MOUSE_UP, OnCloseButtonUp);
            closeButton.addEventListener(MouseEvent.MOUSE_LEAVE, OnCloseButtonLeave);
            closeButton.addEventListener(MouseEvent.CLICK, OnCloseButtonClicked);

            MovieClip closeButtonAnchor = main.getChildByName<MovieClip>("close_button_anchor");
            closeButtonAnchor.addChild(closeButton);
            Ext.SetScale(closeButton, 0.5f);

            Ext.SetScale(main, R.fitScale.y);
            Ext.SetScale(main, 0.95f);
            main.stopAll();

            // Centers the banner on the screen; the integer division happens before the cast, so a
            // width of 1025 gives 512.
            Ext.SetPositionOnScreen(main, (float)(UnityEngine.Screen.width / 2), (float)(UnityEngine.Screen.height / 2));

            buyButton = main.getChildByName<MovieClip>("buy_button");
            Ext.FixMouseEvents(buyButton);

            buyButton.addEventListener(MouseEvent.MOUSE_DOWN, OnBuyButtonDown);
            buyButton.addEventListener(MouseEvent.MOUSE_UP, OnBuyButtonUp);
            buyButton.addEventListener(MouseEvent.MOUSE_LEAVE, OnBuyButtonLeave);

            TextField buyField = InitText(buyButton.getChildByName<TextField>("text"));

            String pr = Ext.Localize("price");
            StoreProduct prod = StorePlugin.Instance.GetProduct(Purchases.GetPurchaseItemFullKey("unlock_full_game"));
            if (prod != null)
                pr = prod.FormattedPrice;

            buyField.text = Ext.Localize("unlock_full_game") + "   " + pr;
            TextField bannerTextField1 = InitText(main.getChildByName<TextField>("banner_title_1"));
            bannerTextField1.text = Ext.Localize("child_potential");

            TextField bannerTextField2 = InitText(main.getChildByName<TextField>("banner_title_2"));
            bannerTextField2.text = Ext.Localize("with_full_game");

            MovieClip modalBg = main.getChildByName<MovieClip>("modal_background");
            // Scaling the background by ten times the screen height lets it cover any aspect
            // ratio; alpha 0.6 dims the scene behind it.
            Ext.SetScale(modalBg, UnityEngine.Screen.height * 10); 
            modalBg.alpha = 0.6f;

            MovieClip header = main.getChildByName<MovieClip>("header");
            MovieClip headerCenter = header.getChildByName<MovieClip>("bar_header_center");
            // Stretches the center bar to 98% of the header's width, assuming its current scaleX
            // is 1. E.g. header 500 and center 100 gives scaleX 4.9.
            headerCenter.scaleX = header.width / headerCenter.width * 0.98f;

            MovieClip footer = main.getChildByName<MovieClip>("footer");
            MovieClip footerCenter = footer.getChildByName<MovieClip>("bar_footer_center");
            footerCenter.scaleX = footer.width / footerCenter.width * 0.98f;
            
            // AppManager.SeasonPrefix picks the seasonal toucan symbol.
            MovieClip toucan = Utils.instance.MovieClips.GetMovieClip("Flash/Common/common.swf", AppManager.SeasonPrefix + "toucan", MovieClipUtils.ScaleType.None);
            MovieClip toucanAnchor = main.getChildByName<MovieClip>("toucan_anchor");
            toucanAnchor.addChild(toucan);

            MovieClip localizedPicture = main.getChildByName<MovieClip>("localized_picture");
            // Each named TextField in localized_picture is localized with its own name as the key;
            // other children are skipped.
            for (int i = 0; i < localizedPicture.numChildren; ++i)
            {
                TextField text = localizedPicture.getChildAt(i) as TextField;
                if (text != null &&
                    !String.IsNullOrEmpty(text.name))
                {
                    text = InitText(text);
                    text.text = Ext.Localize(text.name);
                }
            }

        }

        /// <summary>
        /// Swaps in the font format found by Fonts.Find and returns the same field so calls can be
        /// chained.
        /// </summary>
        private TextField InitText(TextField textField)
        {
            textField.textFormat = Utils.instance.Fonts.Find(textField.textFormat);
            return textField;
        }

        private void OnCloseButtonDown(CEvent e)
        {
            MovieClip clickBtn = e.currentTarget as MovieClip;
            clickBtn.gotoAndStop("tap");
            R.soundManager.AddAndPlay(Ext.Localize("ui_tap"));
        }

        private void OnCloseButtonUp(CEvent e)
        {
            MovieClip clickBtn = e.currentTarget as MovieClip;
            clickBtn.gotoAndStop("base");
        }

        private void OnCloseButtonLeave(CEvent e)
        {
            MovieClip clickBtn = e.currentTarget as MovieClip;
            clickBtn.gotoAndStop("base");
        }

        private void OnCloseButtonClicked(CEvent e)
        {
            Destroy();
        }

        private void OnBuyButtonDown(CEvent e)
        {
            MovieClip clickBtn = e.currentTarget as MovieClip;
            clickBtn.gotoAndStop("tap");
            R.soundManager.AddAndPlay(Ext.Localize("ui_tap"));

            // A new gate is made on every press and replaces the stored reference, which release
            // and leave then close.
            parentGate = new ParentGate(clickBtn, OnBuyButtonAction, new Vector2(0, 0), 3);
        }

        private void OnBuyButtonUp(CEvent e)
        {
            MovieClip clickBtn = e.currentTarget as MovieClip;
            clickBtn.gotoAndStop("base");

            if (parentGate != null)
                parentGate.Close();
        }

        private void OnBuyButtonLeave(CEvent e)
        {
            MovieClip clickBtn = e.currentTarget as MovieClip;
            clickBtn.gotoAndStop("base");

            if (parentGate != null)
                parentGate.Close();
        }

        private void OnBuyButtonAction()
        {
            // The store progress dialog is shown except in Google and Amazon builds.
            if (!Helpers.IsGoogleApp && !Helpers.IsAmazonApp)
                EtceteraPlugin.ShowProgressDialog(String.Format(Ext.Localize("communicatingWithAppStore"), AppManager.ChannelType));

            Utils.instance.ChangeUIBlocked(MovieClipOverlayCameraBehaviour.instance);

            // Debug builds skip the store: the unlock flag is set and saved, and purchases are
            // re-sorted directly.
            if (UnityEngine.Debug.isDebugBuild)
            {
                R.settings.SetBoolean("unlock_full_game", true);
                R.settings.Save();
                Purchases.SortItems();

                Destroy();
                return;
            }

            StorePlugin.Instance.PurchaseProduct(Purchases.GetPurchaseItemFullKey("unlock_full_game"));
            // The banner closes right after the purchase request, without waiting for its result.
            Destroy();
        }

        void Destroy ()
        {

            closeButton.removeEventListener(MouseEvent.MOUSE_DOWN, OnCloseButtonDown);
            closeButton.removeEventListener(MouseEvent.MOUSE_UP, OnCloseButtonUp);
            closeButton.removeEventListener(MouseEvent.MOUSE_LEAVE, OnCloseButtonLeave);
            closeButton.removeEventListener(MouseEvent.CLICK, OnCloseButtonClicked);
            
            buyButton.removeEventListener(MouseEvent.MOUSE_DOWN, OnBuyButtonDown);
            buyButton.removeEventListener(MouseEvent.MOUSE_UP, OnBuyButtonUp);
            buyButton.removeEventListener(MouseEvent.MOUSE_LEAVE, OnBuyButtonLeave);
            
            // Once main is off the stage and instance is null, the next ModalBanner runs its full
            // setup.
            stage.removeChild(main);
            main = null;

            instance = null;
        }

    }
