/*
 * Runs the main menu scene. It loads the menu animals and SWF assets, builds the stage once the
 * intro has finished, and then sets up buttons bit by bit as their named children appear in the
 * playing background animation. PrepareMenu always runs in Start. InitMenu runs either straight
 * away or from the intro's finished event, and Update and LateUpdate return early until
 * Intro.Finished is true. Update and LateUpdate poll for children every frame and use bool flags
 * so each setup step happens once. Play and game taps load the Forest level; the parents and buy
 * buttons go through a ParentGate. OnDestroy drops references and forces asset unloading and
 * garbage collection.
 */
using ZenmeNix;
using UnityEngine;
using System;
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.swf;
using pumpkin.events;
using pumpkin.text;

public class Menu : MonoBehaviour
{
    /// <summary>
    /// Taken from the overlay camera component in InitMenu; every top-level clip (background,
    /// advert, parents and game buttons) is added to it.
    /// </summary>
    private Stage stage;
    private MovieClip btnPlay;
    private MovieClip back;
    private MovieClip cloudsAnim;
    private MovieClip logo, logoMc;
    private MovieClip logoAnim;
    private MovieClip advertWrapper, advertBody;
    private MovieClip parentsBtn;
    private MovieClip btnGame;
    /// <summary>
    /// Index i here matches lstAnimals[i]. The first entry's animal plays Hi and is checked in
    /// StopAnim, and the last entry ends the entrance sequence.
    /// </summary>
    private List<string> lstAnimalsName;
    private List<AnimalBase> lstAnimals;
    private List<AnimalBase> lstAddedAnimals;
    /// <summary>
    /// Each added animal maps to its anchor's y from the previous frame, which is used to tell when
    /// the anchor has stopped moving.
    /// </summary>
    private Dictionary<AnimalBase, float> dicLastY;

    /// <summary>
    /// Set when the last animal has settled; Update clears it in the same frame after starting the
    /// Hi animation.
    /// </summary>
    private bool isHi;
    private bool joyingEnable;
    /// <summary>
    /// Seconds left until the next random Joy animation; it resets to 3 after each one.
    /// </summary>
    private float timer = 3f;

    /// <summary>
    /// One-time setup guards for the polling methods called every frame from Update and LateUpdate.
    /// </summary>
    bool isAdvertPlaced = false, isBuyButtonInited = false, isPlayButtonInited = false, isLogoScaled = false;
    ParentGate parentGate;

    /// <summary>
    /// Idle countdown for the play button. Null means no countdown, for example while the button is
    /// pressed; a value counts down in Update and then replays the button's tap animation as an
    /// idle cue.
    /// </summary>
    float? btnPlayTimer = null;
    [SerializeField]
    float defaultBtnPlayTimerVal = 2f;
    [SerializeField]
    float promoBlockTimer = 5f;
    Camera mainCamera;

    void Awake()
    {
        R.currentLevel = "Menu";
        mainCamera = Camera.main;
    }

    void Start()
    {
        // PrepareMenu runs whether or not the intro is done; if the intro is still playing,
        // InitMenu is deferred to OnIntroFinished.
        PrepareMenu();
        if (!Intro.Finished)
        {
            return;
        }
        InitMenu();
    }

    private void OnEnable()
    {
        // Store results are routed to BaseParentsScene's static handlers while this object is
        // enabled; OnDisable removes the same four handlers, so repeated enable and disable cycles
        // do not stack subscriptions.
        StorePlugin.PurchaseSuccessfulEvent += BaseParentsScene.OnPurchaseSuccessful;
        StorePlugin.PurchaseCanceledEvent += BaseParentsScene.OnPurchaseCanceled;
        StorePlugin.PurchaseFailedEvent += BaseParentsScene.OnPurchaseFailed;
        StorePlugin.PurchaseRestoredEvent += BaseParentsScene.OnPurchaseRestored;

        Intro.FinishedEvent += OnIntroFinished;
    }

    private void OnDisable()
    {
        StorePlugin.PurchaseSuccessfulEvent -= BaseParentsScene.OnPurchaseSuccessful;
        StorePlugin.PurchaseCanceledEvent -= BaseParentsScene.OnPurchaseCanceled;
        StorePlugin.PurchaseFailedEvent -= BaseParentsScene.OnPurchaseFailed;
        StorePlugin.PurchaseRestoredEvent -= BaseParentsScene.OnPurchaseRestored;

        Intro.FinishedEvent -= OnIntroFinished;
    }

    private void OnIntroFinished(object sender, FinishedEventArgs args)
    {
        InitMenu();
    }

    private void PrepareMenu()
    {
        MovieClipOverlayCameraBehaviour.overlayCameraName = "MainCamera";

        // When no overlay camera instance exists, the animal lists and dicLastY stay null and only
        // the snowflake update below runs.
        if (MovieClipOverlayCameraBehaviour.instance != null)
        {
            Utils.instance.Fonts.LoadFontTextures(Localization.activeLanguage);

            lstAnimalsName = new List<string>();
            lstAnimalsName.Add("Panda");
            lstAnimalsName.Add("Raccoon");
            lstAnimalsName.Add("Cheetah");
            lstAnimalsName.Add("Monky");
            lstAnimalsName.Add("Giraffe");

            lstAnimals = new List<AnimalBase>();
            foreach (var item in lstAnimalsName)
            {
                lstAnimals.Add(R.animals.GetAnimalByName(item));
                // Each animal's storage SWF path is queued so LoadingLevel can unload it when the
                // scene changes.
                RegisterForUnload(string.Format("Flash/Animals/Storage/AnimalsStorage_{0}.swf", item));
            }

            foreach (var item in lstAnimals)
            {
                // Called for every animal here, ahead of Update, which later reads each animal's
                // picture; the return value is not used.
                item.GetMovieClip(false);
            }


            lstAddedAnimals = new List<AnimalBase>();
            dicLastY = new Dictionary<AnimalBase, float>();
        }

        R.appManager.UpdateSnowflakes(string.Empty);
    }

    private void InitMenu()
    {
        MovieClipOverlayCameraBehaviour.overlayCameraName = "MainCamera";
        // The stage comes from the component on the object named MainCamera, but the guard below
        // checks the static instance rather than this lookup.
        MovieClipOverlayCameraBehaviour cam = (GameObject.Find("MainCamera").GetComponent(typeof(MovieClipOverlayCameraBehaviour)) as MovieClipOverlayCameraBehaviour);

        if (MovieClipOverlayCameraBehaviour.instance == null)
        {
            Debug.LogError("Not movieclipcamera");
            return;
        }
        stage = cam.stage;

        // The background symbol name is the season prefix plus "main", so each season picks its
        // own symbol from the same SWF.
        back = new MovieClip("Flash/MainMenu/MainMenu.swf", AppManager.SeasonPrefix + "main");
        RegisterForUnload("Flash/MainMenu/MainMenu.swf");
        back.SetScale(R.scale, false);
        back.mouseChildrenEnabled = true;
        this.stage.addChild(back);
        back.stopAll();
        // A script on the last frame calls StopAnim, so the intro animation stops there instead of
        // looping.
        back.addFrameScript(back.totalFrames - 1, StopAnim);
        back.play();
        back.SetPositionOnScreen(Screen.width/2, Screen.height/2);

        RegisterForUnload("Flash/Common/common.swf");
        // The advert wrapper uses the same pattern as the background: it plays once and stops on
        // its last frame through StopAnim.
        advertWrapper = new MovieClip("Flash/Common/common.swf", AppManager.SeasonPrefix + "advert_wrapper");
        advertWrapper.stopAll();
        advertWrapper.SetScale(R.scale, false);
        advertWrapper.mouseChildrenEnabled = true;
        this.stage.addChild(advertWrapper);
        advertWrapper.addFrameScript(advertWrapper.totalFrames - 1, StopAnim);
        advertWrapper.play();

        R.soundManager.AddAndPlay(Ext.Localize("forest_back"), true, true, SoundType.SoundTypes.Music, false);

        MovieClip clouds = back.getChildByName<MovieClip>("cloudsAnim");
        if (clouds != null)
        {
            clouds.play();
        }

        logoAnim = back.getChildByName<MovieClip>("logoAnim");
        if (logoAnim != null)
        {
            logoAnim.play();
        }

        // Marks the loading screen as complete, if one is present.
        GameObject camLoading = GameObject.Find("MainCameraLoading");
        if (camLoading != null)
        {
            var ll = camLoading.GetComponent(typeof(LoadingLevel)) as LoadingLevel;
            ll.isLoadingCompleted = true;
        }
    }

    /// <summary>
    /// Shared end-of-animation handler for the background, the advert wrapper and the play button's
    /// "button" frame. It records whether the first animal's picture is playing before stopping the
    /// clip and restarts it afterwards, so that animation keeps running through the stop.
    /// </summary>
    private void StopAnim(CEvent e)
    {
        MovieClip mc = e.currentTarget as MovieClip;
        
        bool isJoy = lstAnimals[0].picture.isPlaying;

        mc.stop();
        // Clearing the clip's frame scripts makes this handler fire only once for that clip.
        Utils.instance.MovieClips.ClearAllMcFrameScripts(mc);

        if (isJoy)
        {
            lstAnimals[0].picture.play();
        }
        
        if (mc == back)
        {
            cloudsAnim = back.getChildByName<MovieClip>("cloudsAnim");
            if (cloudsAnim != null)
            {
                cloudsAnim.play();
            }
        }

        // Reaching the play button's "button" label arms the idle countdown.
        if (mc == btnPlay)
        {
            btnPlayTimer = defaultBtnPlayTimerVal;
        }
    }

    /// <summary>
    /// Runs after Update, so btnPlay and logoMc found in Update are available here. PlaceBtnGame
    /// must run before PlaceParentsButton, because the parents button reads btnGame's position.
    /// </summary>
    void LateUpdate()
    {
        if(!Intro.Finished)
        {
            return;
        }
        PlacePlayButton();

        PlaceAdvert();

        PlaceBtnGame();

        PlaceParentsButton(AppManager.IsGameFingerprinted);

        PlaceLogo();


        // The advert text is filled only while it is empty, and the buy button is wired once. Both
        // wait for PlaceAdvert to find the advert body.
        if (isAdvertPlaced)
        {
            TextField popupText = advertBody.getChildByName<MovieClip>("txt").getChildByName<TextField>("txt");
            if(String.IsNullOrEmpty(popupText.text))
            {
                popupText.textFormat = Utils.instance.Fonts.Find(popupText.textFormat);
                popupText.multiline = true;
                popupText.text = Ext.Localize("buy_manifest");
            }

            MovieClip btnBuy = advertBody.getChildByName<MovieClip>("btnBuy");
            if (!isBuyButtonInited && btnBuy != null)
            {
                btnBuy.gotoAndStop("button");

                btnBuy.FixMouseEvents();

                btnBuy.addEventListener(MouseEvent.MOUSE_DOWN, OnBtnBuyDown);
                btnBuy.addEventListener(MouseEvent.MOUSE_UP, OnBtnBuyUp);

                TextField futhark = btnBuy.getChildByName<TextField>("unlock");
                if (futhark != null && String.IsNullOrEmpty(futhark.text))
                {
                    futhark.textFormat = Utils.instance.Fonts.Find(futhark.textFormat);
                    string priceString = Ext.Localize("price");
                    // The store's formatted price replaces the localized "price" placeholder when
                    // the product is known. The label becomes the localized "unlock", three
                    // spaces, then that price.
                    StoreProduct product = StorePlugin.Instance.GetProduct(Purchases.GetPurchaseItemFullKey("unlock_full_game"));
                    if (product != null)
                    {
                        priceString = product.FormattedPrice;
                    }
                    futhark.text = Ext.Localize("unlock") + "   " + priceString;
                }
                isBuyButtonInited = true;
            }
        }
    }

    private void Update()
    {
        if (!Intro.Finished)
        {
            return;
        }
        UpdateAdvertVisibility();

        // The logo child is looked up every frame until it is found; then a logo clip for the
        // active language, named from the lowercased font path, is added to it once.
        if (logo == null)
        {
            logo = back.getChildByName<MovieClip>("logoAnim").getChildByName<MovieClip>("logo");
        }
        if (logo != null && logoMc == null)
        {
            logoMc = new MovieClip("Flash/MainMenu/MainMenu.swf", AppManager.SeasonPrefix + "logo_" + Localization.activeLanguage.pathToFont.ToLower());
            logo.addChild(logoMc);
        }

        // btnPlay is re-read from the background every frame, but listeners and the frame script
        // are attached only once, guarded by isPlayButtonInited.
        btnPlay = back.getChildByName<MovieClip>("btnPlay");
        if (btnPlay != null && !isPlayButtonInited)
        {
            back.addChild(btnPlay);
            btnPlay.mouseEnabled = true;
            btnPlay.buttonMode = true;
            btnPlay.addEventListener(MouseEvent.MOUSE_DOWN, OnBtnPlayDown);
            btnPlay.addEventListener(MouseEvent.MOUSE_UP, OnBtnPlayUp);
            // When the button reaches its "button" label, StopAnim stops it there and starts the
            // idle countdown.
            btnPlay.addFrameScript("button", StopAnim);
            isPlayButtonInited = true;
        }

        // Every anchor in the background named after an animal gets that animal's picture at scale
        // 2, once, and its current y is recorded.
        if (!isHi)
        {
            foreach (var item in lstAnimalsName)
            {
                var appearAnchor = back.getChildByName<MovieClip>(item);
                if (appearAnchor != null)
                {
                    var value = lstAnimals[lstAnimalsName.IndexOf(item)];
                    if (!lstAddedAnimals.Contains(value))
                    {
                        var ani = value.picture;
                        ani.SetScale(2f, true);

                        appearAnchor.addChild(ani);
                        lstAddedAnimals.Add(value);
                        dicLastY.Add(value, appearAnchor.y);
                    }
                }
            }
        }
        // Only one key, the first the enumeration yields, is checked per frame, because both
        // branches break. If its anchor moved less than 0.005 since last frame (for example
        // 120.300 then 120.302), it counts as settled: it plays TapUntap and is removed, and the
        // next animal is checked on later frames. The break right after Remove ends the
        // enumeration.
        if (dicLastY != null && !isHi)
        {
            foreach (var item in dicLastY.Keys)
            {
                if (Mathf.Abs(back.getChildByName<MovieClip>(item.Name).y - dicLastY[item]) < 0.005f)
                {
                    item.Play(item.states.TapUntap, 1, null, false, true);
                    dicLastY.Remove(item);
                    // The entrance sequence ends when the settled animal is the last name in the
                    // list, "Giraffe".
                    if (item.Name == lstAnimalsName[lstAnimalsName.Count - 1])
                    {
                        isHi = true;
                    }
                    break;
                }
                dicLastY[item] = back.getChildByName<MovieClip>(item.Name).y;
                break;
            }
        }

        // Consumed at once: the first animal plays Hi one time, and the random joy loop starts.
        if (isHi)
        {
            isHi = false;
            lstAnimals[0].Play(lstAnimals[0].states.Hi, 1, null, false, false);
            joyingEnable = true;
        }

        if (joyingEnable)
        {
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                System.Random rnd = new System.Random();
                // Next's upper bound is exclusive, so the index runs from 0 to Count−1 and covers
                // all five animals.
                var animal = lstAnimals[rnd.Next(0, lstAnimals.Count)];
                animal.Play(animal.states.Joy, 1, null, false, true);
                timer = 3f;
            }
        }

        //button fade out timer
        if(btnPlayTimer != null)
        {
            btnPlayTimer -= Time.deltaTime;
            // Plays the tap animation with a fadeout script that returns to "button" through
            // StopPlayOnLeave, which re-arms this timer, so the cue repeats while the button sits
            // idle.
            if(btnPlayTimer <= 0)
            {
                btnPlay.addFrameScript("fadeout", StopPlayOnLeave);
                btnPlay.gotoAndPlay("tap");
                btnPlayTimer = defaultBtnPlayTimerVal;
            }
        }
    }


    /// <summary>
    /// Called every frame. On a narrow screen (ReverseAspect below 0.75) the Panda anchor is hidden
    /// and the play button takes its place.
    /// </summary>
    void PlacePlayButton()
    {
        var panda = back.getChildByName<MovieClip>("Panda");
        if (panda != null && (Helpers.ReverseAspect() < 0.75))
        {
            panda.visible = false;
            if (btnPlay != null)
            {
                btnPlay.x = panda.x;
                btnPlay.y = panda.y;
            }
        }

        if (isPlayButtonInited)
        {
            // IsPromoBlockShowned is a nullable bool. False starts the promo block, null (with no
            // game block shown) starts the game block with promoBlockTimer, and true starts
            // neither. These calls are guarded only by the AppManager flags read here.
            if (AppManager.IsPromoBlockShowned == false)
            {
                R.appManager.InitPromoBlock();
            }
        }

        if (isPlayButtonInited)
        {
            if (!AppManager.IsPromoBlockShowned.HasValue && !AppManager.IsGameBlockShowned)
            {
                R.appManager.InitGameBlock(promoBlockTimer);
            }
        }

        if (isPlayButtonInited)
        {
            if (!AppManager.IsFingerprintActivated)
            {
                R.appManager.InitFingerprint();
            }
        }
    }

    /// <summary>
    /// Waits until the wrapper has an "adv" child, then places the wrapper once. Example: screen
    /// height 1080 and advert height 200 give y = 1080 − 0.64·200 = 952.
    /// </summary>
    void PlaceAdvert()
    {
        if (isAdvertPlaced)
        {
            return;
        }

        if (advertWrapper != null)
        {
            advertBody = advertWrapper.getChildByName<MovieClip>("adv");
            if (advertBody != null)
            {
                advertWrapper.SetPositionOnScreen(Screen.width / 2, Screen.height - 0.64f * advertBody.GetSizeOnScreen().y );
                isAdvertPlaced = true;
            }
        }
    }

    /// <summary>
    /// Checked every frame, so the advert hides as soon as the full version is owned.
    /// </summary>
    void UpdateAdvertVisibility()
    {
        if (advertWrapper != null && Purchases.IsFullVersion())
        {
            advertWrapper.visible = false;
        }
        else
        {
            advertWrapper.visible = true;
        }
    }

    /// <summary>
    /// On the first call this creates the button. The fingerprinted variant uses the "setting"
    /// symbol at 19% of the screen width; the other variant mirrors btnGame's x. Example: width
    /// 1920, btnGame x 1700 and button width 200 give x = 1920 − 1700 + 100 = 320. Both use
    /// btnGame's y.
    /// </summary>
    void PlaceParentsButton(bool isGameFingerprinted)
    {
        if (parentsBtn == null)
        {
            if (isGameFingerprinted)
            {
                parentsBtn = Utils.instance.MovieClips.GetMovieClip("Flash/Buttons/buttons_4_2.swf", "setting");
            }
            else
            {
                parentsBtn = Utils.instance.MovieClips.GetMovieClip("Flash/MainMenu/MainMenu.swf", "parents_button");
            }

            parentsBtn.gotoAndStop("button");
            this.stage.addChild(parentsBtn);
            parentsBtn.SetScale(R.scale, true);

            Vector2 gameSize = btnGame.GetPositionOnScreen();
            parentsBtn.SetZeroPointOnScreen(0, 0);
            if (isGameFingerprinted)
            {
                parentsBtn.SetPositionOnScreen(Screen.width * 0.19f, gameSize.y );
            }
            else
            {
                parentsBtn.SetPositionOnScreen(Screen.width - gameSize.x + parentsBtn.GetSizeOnScreen().x / 2, gameSize.y );

                TextField futhark = parentsBtn.getChildByName<MovieClip>("txt").getChildByName<TextField>("txt");
                futhark.textFormat = Utils.instance.Fonts.Find(futhark.textFormat);
                futhark.text = Ext.Localize("for_parents");
            }

            parentsBtn.FixMouseEvents();

            parentsBtn.addEventListener(MouseEvent.MOUSE_DOWN, OnParentsDown);
            parentsBtn.addEventListener(MouseEvent.MOUSE_UP, OnParentsUp);
        }
        else
        {
            // On later frames the non-fingerprinted button is laid out again: the plus sits left
            // of the text with a gap of 0.4 plus widths. Example: plus 50, text 200 → gap 20,
            // plus.x = −(25+20+100) = −145, total width 270. The background is rebuilt at 1.15×
            // that width and 1.8× the text height.
            if (!isGameFingerprinted)
            {
                MovieClip plus = parentsBtn.getChildByName<MovieClip>("plus");

                MovieClip txt = parentsBtn.getChildByName<MovieClip>("txt");
                float space = plus.width * 0.4f;
                plus.x = -(plus.width * 0.5f + space + txt.width / 2);

                float width = plus.width + space + txt.width;

                MovieClip bgAnchor = parentsBtn.getChildByName<MovieClip>("bg_anchor");
                MovieClip bg = bgAnchor.getChildAt<MovieClip>(0);
                if (bg != null)
                {
                    bgAnchor.removeChildAt(0);
                    bg = null;
                }
                bg = Utils.instance.MovieClips.GetMovieClip("Flash/Buttons/buttons_4_2.swf", "addanimals_bg");
                bgAnchor.addChild(bg);
                // The background is half visible in debug builds and almost invisible otherwise.
                if (Debug.isDebugBuild)
                {
                    bg.alpha = 0.5f;
                }
                else
                {
                    bg.alpha = 0.01f;
                }
                bg.x = -(plus.width + space) / 2;
                bg.y = (txt.getBounds(txt).top + txt.getBounds(txt).bottom) / 2;

                bg.scaleX = 1.15f * width / bg.width;
                bg.scaleY = 1.8f * txt.height / bg.height;
            }
        }
    }

    /// <summary>
    /// Created once. With its zero point at top-left, it sits one button width from the right edge
    /// (R.screenWidth) and 0.75 of its height down. Only CLICK loads the playground.
    /// </summary>
    void PlaceBtnGame()
    {
        if (btnGame == null)
        {
            btnGame = Utils.instance.MovieClips.GetMovieClip("Flash/Buttons/buttons_4_2.swf", "game");
            btnGame.gotoAndStop("button");

            btnGame.addEventListener(MouseEvent.MOUSE_DOWN, OnBtnGameDown);
            btnGame.addEventListener(MouseEvent.CLICK, OnBtnGameClick);

            this.stage.addChild(btnGame);
            btnGame.SetScale(R.scale, true);

            Vector2 gameSize = btnGame.GetSizeOnScreen();

            btnGame.SetZeroPointOnScreen(0, 0);
            btnGame.SetPositionOnScreen(R.screenWidth - gameSize.x , gameSize.y * 0.75f);
        }
    }

    void PlaceLogo()
    {
        if (logoAnim != null && logoMc != null)
        {
            if (!isLogoScaled)
            {
                logoMc.SetScale(R.interScreenScale, true);
                isLogoScaled = true;
            }
            logoAnim.SetZeroPointOnScreen(-Screen.width / 2, -Screen.height / 2);
            logoAnim.SetPositionOnScreen(Screen.width * 0.5f, logoMc.GetSizeOnScreen().y * 0.9f );
        }
    }

    /// <summary>
    /// Moves the matching anchor horizontally to relativeX of the screen width and restores its
    /// saved y, because SetPositionOnScreen sets both axes. Example: relativeX 0.25 on 1600 px
    /// gives 400.
    /// </summary>
    void PlaceAnimal(string animalName, float relativeX)
    {
        foreach (var item in lstAnimalsName)
        {
            if (item == animalName)
            {
                var appearAnchor = back.getChildByName<MovieClip>(item);
                if (appearAnchor != null)
                {
                    var y = appearAnchor.y;
                    appearAnchor.SetZeroPointOnScreen(-Screen.width / 2, -Screen.height / 2);
                    appearAnchor.SetPositionOnScreen(Screen.width * relativeX, 0);
                    appearAnchor.y = y;
                }
            }
        }
    }

    /// <summary>
    /// Setting the timer to null stops the idle cue while the button is pressed; the untap frame
    /// script clears leftover scripts.
    /// </summary>
    void OnBtnPlayDown(CEvent e)
    {
        R.soundManager.AddAndPlay(Ext.Localize("ui_tap"), false, false, SoundType.SoundTypes.Sound, true);
        btnPlay.addFrameScript("untap", Utils.instance.MovieClips.ClearAllMcFrameScripts);

        btnPlay.addEventListener(MouseEvent.MOUSE_LEAVE, OnBtnPlayLeave);

        btnPlay.gotoAndPlay("tap");
        btnPlayTimer = null;
    }

    /// <summary>
    /// Release replaces the scripts so that the end of the untap animation, at "fadeout", loads the
    /// Forest level through StopPlayOnTap.
    /// </summary>
    void OnBtnPlayUp(CEvent e)
    {
        Utils.instance.MovieClips.ClearAllMcFrameScripts(btnPlay);

        btnPlay.addFrameScript("fadeout", StopPlayOnTap);

        btnPlay.gotoAndPlay("untap");

        btnPlay.removeEventListener(MouseEvent.MOUSE_LEAVE, OnBtnPlayLeave);
    }

    void OnBtnPlayLeave(CEvent e)
    {
        // If the clip is on its untap label, the fadeout script is swapped to StopPlayOnLeave, so
        // finishing returns the button to idle instead of loading the level. The leave listener is
        // removed either way.
        if (btnPlay.currentLabel == "untap")
        {
            Utils.instance.MovieClips.ClearAllMcFrameScripts(btnPlay);

            btnPlay.addFrameScript("fadeout", StopPlayOnLeave);

            btnPlay.gotoAndPlay("untap");
        }
        btnPlay.removeEventListener(MouseEvent.MOUSE_LEAVE, OnBtnPlayLeave);
    }
    
    /// <summary>
    /// Returns the button to its idle frame and restarts the idle countdown.
    /// </summary>
    void StopPlayOnLeave(CEvent e)
    {
        Utils.instance.MovieClips.ClearAllMcFrameScripts(btnPlay);
        btnPlay.gotoAndStop("button");

        btnPlayTimer = defaultBtnPlayTimerVal;
    }

    /// <summary>
    /// Loads Forest with isPlayground false, so R.currentLocationName is left unchanged.
    /// </summary>
    void StopPlayOnTap(CEvent e)
    {
        var mc = e.currentTarget as MovieClip;
        Utils.instance.MovieClips.ClearAllMcFrameScripts(mc);
        LoadForest(false);
    }

    /// <summary>
    /// Passed to ParentGate as the callback for the parents button; it stops the background
    /// animations and loads the Parents level.
    /// </summary>
    private void LoadParent()
    {
        back.stopAll();

        R.nextLoadLevel = "Parents";

        Utils.instance.LoadLevel(MovieClipOverlayCameraBehaviour.instance);
    }

    void OnParentsDown(CEvent e)
    {
        R.soundManager.AddAndPlay(Ext.Localize("ui_tap"), false, false, SoundType.SoundTypes.Sound, true);
        MovieClip mc = e.currentTarget as MovieClip;
        mc.gotoAndStop("tap");
        mc.addEventListener(MouseEvent.MOUSE_LEAVE, OnParentsLeave);

        // The gate offset depends on the button variant; the non-fingerprinted offset moves up by
        // half the text height.
        if (AppManager.IsGameFingerprinted)
        {
            var a = new Vector2(0, 0.01f);
            parentGate = new ParentGate(parentsBtn, LoadParent, a, 3);
        }
        else
        {
            parentGate = new ParentGate(parentsBtn, LoadParent, new Vector2(-28.595f, -parentsBtn.getChildByName<MovieClip>("txt").height * 0.5f), 3);
        }
    }

    /// <summary>
    /// Leaving or releasing the button closes any open gate and resets the button to its idle
    /// frame.
    /// </summary>
    void OnParentsLeave(CEvent e)
    {
        if (parentGate != null)
            parentGate.Close();
        MovieClip mc = e.currentTarget as MovieClip;
        mc.gotoAndStop("button");
        mc.removeEventListener(MouseEvent.MOUSE_LEAVE, OnParentsLeave);
    }

    void OnParentsUp(CEvent e)
    {
        if (parentGate != null)
            parentGate.Close();
        MovieClip mc = e.currentTarget as MovieClip;
        mc.gotoAndStop("button");
        mc.removeEventListener(MouseEvent.MOUSE_LEAVE, OnParentsLeave);
    }

    /// <summary>
    /// The buy button opens a gate whose callback is OnBtnBuyAction; leaving or releasing closes
    /// it.
    /// </summary>
    void OnBtnBuyDown(CEvent e)
    {
        R.soundManager.AddAndPlay(Ext.Localize("ui_tap"), false, false, SoundType.SoundTypes.Sound, true);
        MovieClip mc = e.currentTarget as MovieClip;
        mc.gotoAndStop("tap");

        mc.addEventListener(MouseEvent.MOUSE_LEAVE, OnBtnBuyLeave);

        parentGate = new ParentGate(mc, OnBtnBuyAction, Vector2.zero, 3);
    }

    void OnBtnBuyLeave(CEvent e)
    {
        MovieClip mc = e.currentTarget as MovieClip;
        mc.gotoAndStop("button");
        mc.removeEventListener(MouseEvent.MOUSE_LEAVE, OnBtnBuyLeave);
        if (parentGate != null)
            parentGate.Close();
    }

    void OnBtnBuyUp(CEvent e)
    {
        MovieClip mc = e.currentTarget as MovieClip;
        mc.gotoAndStop("button");
        mc.removeEventListener(MouseEvent.MOUSE_LEAVE, OnBtnBuyLeave);
        if (parentGate != null)
            parentGate.Close();
    }

    /// <summary>
    /// A progress dialog is shown unless either Helpers store flag is set, and the UI is disabled.
    /// Debug builds and the editor unlock directly through the saved setting; other builds start a
    /// store purchase, whose outcome arrives through the StorePlugin events subscribed in OnEnable.
    /// </summary>
    void OnBtnBuyAction()
    {
        // Show progress dialog
        if (!(Helpers.IsGoogleApp || Helpers.IsAmazonApp))
        {
            EtceteraPlugin.ShowProgressDialog(string.Format(Ext.Localize("communicatingWithAppStore"), AppManager.ChannelType));
        }

        Utils.instance.SetUIActive(false);

        if (Debug.isDebugBuild || Application.isEditor)
        {
            R.settings.SetBoolean("unlock_full_game", true);
            R.settings.Save();
            Purchases.SortItems();
        }
        else
        {
            StorePlugin.Instance.PurchaseProduct(Purchases.GetPurchaseItemFullKey("unlock_full_game"));
        }
    }

    /// <summary>
    /// Each press plays "tap" and adds leave and up listeners; either of those plays "untap" with a
    /// fadeout script that clears the frame scripts.
    /// </summary>
    void OnBtnGameDown(CEvent e)
    {
        MovieClip mc = e.currentTarget as MovieClip;
        R.soundManager.AddAndPlay(Ext.Localize("ui_tap"), false, false, SoundType.SoundTypes.Sound, false);
        mc.addFrameScript("untap", Utils.instance.MovieClips.ClearAllMcFrameScripts);

        mc.addEventListener(MouseEvent.MOUSE_LEAVE, OnBtnGameLeave);
        mc.addEventListener(MouseEvent.MOUSE_UP, OnBtnGameUp);

        mc.gotoAndPlay("tap");
    }

    void OnBtnGameUp(CEvent e)
    {
        MovieClip mc = e.currentTarget as MovieClip;
        mc.removeEventListener(MouseEvent.MOUSE_LEAVE, OnBtnGameLeave);
        mc.addFrameScript("fadeout", Utils.instance.MovieClips.ClearAllMcFrameScripts);

        mc.gotoAndPlay("untap");
    }
    
    void OnBtnGameLeave(CEvent e)
    {
        MovieClip mc = e.currentTarget as MovieClip;
        mc.removeEventListener(MouseEvent.MOUSE_LEAVE, OnBtnGameLeave);
        mc.addFrameScript("fadeout", Utils.instance.MovieClips.ClearAllMcFrameScripts);

        mc.gotoAndPlay("untap");
    }

    void OnBtnGameClick(CEvent e)
    {
        var mc = e.currentTarget as MovieClip;
        Utils.instance.MovieClips.ClearAllMcFrameScripts(mc);
        LoadForest(true);
    }

    /// <summary>
    /// Only the playground path sets the location, to the season-prefixed "playground_1"; both
    /// paths then load Forest.
    /// </summary>
    void LoadForest(bool isPlayground)
    {        
        if (isPlayground)
        {
            R.currentLocationName = AppManager.SeasonPrefix + "playground_1";
        }
        
        R.nextLoadLevel = "Forest";

        Utils.instance.LoadLevel(MovieClipOverlayCameraBehaviour.instance);
    }

    /// <summary>
    /// Paths go into LoadingLevel's static list for later unloading.
    /// </summary>
    private void RegisterForUnload(string name)
    {
        LoadingLevel.swfForUnload.Add(name);
    }

    /// <summary>
    /// Clears the stage's children recursively, drops references, then unloads unused assets and
    /// forces a collection that waits for finalizers.
    /// </summary>
    void OnDestroy()
    {
        Utils.instance.MovieClips.ClearMcChildRecursively(stage);
        stage = null;

        back = null;
        cloudsAnim = null;

        logoAnim = null;
        logoMc = null;

        advertWrapper = null;
        advertBody = null;

        parentsBtn = null;
        logo = null;
        btnGame = null;

        Ext.ClearAndTrim(lstAnimalsName);
        lstAnimalsName = null;
        Ext.ClearAndTrim(lstAddedAnimals);
        lstAddedAnimals = null;

        dicLastY.Clear();
        dicLastY = null;

        parentGate = null;

        Resources.UnloadUnusedAssets();
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }
    /// <summary>
    /// Blocks touches on the stage while the fingerprint UI is open; the completed handler below
    /// releases the block.
    /// </summary>
    private void OnFingerprintUIOpenedEvent(string param)
    {
        Utils.instance.MovieClips.SetTouchBlocker(stage, true);
    }

    private void OnFingerprintUICompletedEvent(string param)
    {
        Utils.instance.MovieClips.SetTouchBlocker(stage, false);
    }
}
