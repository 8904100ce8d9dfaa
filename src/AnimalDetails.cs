/*
 * Builds and runs a scene that shows one animal on a Flash-style display stage. Start takes the
 * animal passed in through R.currentAnimal and stacks layers for a random area background, a table
 * and dish that slide up from below, the scaled animal, draggable food and a back button. Touching
 * the animal plays tap, greeting or joy animations. Dropping the food inside the animal's picture
 * bounds plays eat, joy and hi, sends dish and table back down, and then RecreateDish rebuilds
 * them with new food. Update drives every tween through the shared movieClipTransformer, and each
 * swf used is added to LoadingLevel.swfForUnload.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZenmeNix;
using pumpkin.display;
using pumpkin.events;
using ZenmeNix.Logger;
using pumpkin.swf;

public class AnimalDetails: MyMonoBeh
{
    #region Fields

    /// <summary>
    /// Taken from R.currentAnimal in Start, which then empties that shared slot, so each animal
    /// handed over is used by one scene only.
    /// </summary>
    private AnimalBase _animal;
    private Stage _stage;
    [SerializeField] 
    private List<string> _backgrounds;
    /// <summary>
    /// True from a first click on the animal until the delayed OnAnimalClickDo runs or a second
    /// click arrives.
    /// </summary>
    private bool _isAnimalOnceClick = false;
    private Layer _mainLayer;
    private MovieClip _food;
    private bool _isFoodMove = false;
    /// <summary>
    /// Offset from the pointer (stage coordinates divided by R.scale) to the food position, fixed
    /// at press time so the food keeps its grab point instead of jumping under the pointer.
    /// </summary>
    private float _xFoodEpsilon = 0f;
    private float _yFoodEpsilon = 0f;
    private float _xFoodStart = 0f;
    private float _yFoodStart = 0f;
    private bool _isFoodDown = false;
    /// <summary>
    /// Drag threshold, multiplied by R.scale before use; with R.scale 2, pointer movement above 30
    /// stage pixels counts as a drag.
    /// </summary>
    private float _epsilon = 15;
    /// <summary>
    /// Largest width and height the animal clip may reach before Start shrinks it.
    /// </summary>
    private float _maxWidth = 520;
    private float _maxHeight = 460;
    private Layer gameLayer;
    /// <summary>
    /// Resting position of the dish, recorded before the 200-unit slide-in offset; food is placed
    /// here.
    /// </summary>
    private Vector2 _dishCoords;
    private MovieClip dish;
    private Layer _backLayer;
    private bool _recreateDish;
    private MovieClip _table;
    /// <summary>
    /// An x of zero means the table was never placed, so GetDish lays it out from the screen size;
    /// otherwise it reuses these coordinates.
    /// </summary>
    private Vector2 _tableCoords;

    [SerializeField] 
    private string _animalTapSoundKey = "ui_tap3";
    [SerializeField] 
    private string _tapKey = "ui_tap";
    private bool _isAnimalClickCanceled = false;
    /// <summary>
    /// Counts presses on the food until the animal is fed; reported with the fed event and then
    /// reset.
    /// </summary>
    private int foodClicksBeforeFed = 0;
    /// <summary>
    /// Stage position where a press on the animal began; null while no press is active, which
    /// disables stroke detection.
    /// </summary>
    private Vector2? _animalMouseDown = null;
    private int _countOfIntersection = 0;
    private int _countOfMoving = 0;
    private bool _isAnimalMouseMove = false;
    #endregion

    #region MonoBehaviour

    protected LoadingLevel lv;

    private void Awake()
    {
        R.currentLevel = "AnimalDetails";
    }

    private void Start()
    {
        // Clearing the shared slot means a later scene load without a new animal reaches the error
        // branch below and builds nothing.
        _animal = R.currentAnimal;
        R.currentAnimal = null;

        if (_animal == null)
        {
            D.LogError("[AnimalDetails] Animal undefined");
            return;
        }

        MovieClipOverlayCameraBehaviour.overlayCameraName = "MainCamera";

		MovieClipOverlayCameraBehaviour camera = GameObject.Find("MainCamera").GetComponent(typeof (MovieClipOverlayCameraBehaviour)) as MovieClipOverlayCameraBehaviour;

        if ((MovieClipOverlayCameraBehaviour.instance as MovieClipOverlayCameraBehaviour) != null)
        {
			_stage = camera.stage;
            _mainLayer = new Layer("main", LayerType.MainLayer);
            _backLayer = new Layer("back", LayerType.BackLayer);

            // The back layer also receives move and release, so a drag keeps working when the
            // pointer leaves the food over the background.
            _backLayer.addEventListener(MouseEvent.MOUSE_MOVE, OnFoodMouseMove);
            _backLayer.addEventListener(MouseEvent.MOUSE_UP, OnFoodMouseUp);

            MovieClip bg = GetRandomBackGround(_animal.area.ToString());
            if (bg == null)
            {
                D.LogError("[AnimalDetails] Area undefined");
                return; //If no scene then cancel.
            }
            _backLayer.AddMovieClip(bg);

            // GetDish must run before GetFood, because the food is placed at the _dishCoords it
            // records.
            GetDish();
            _mainLayer.AddChildLayer(_backLayer);

            gameLayer = new Layer("gameLayer", LayerType.GameLayer);
            MovieClip animalMC = _animal.GetMovieClip(false);

            RegisterForUnload(string.Format("Flash/Animals/Storage/AnimalsStorage_{0}.swf", _animal.Name));

            // Fits the clip in _maxWidth by _maxHeight with the smaller ratio; a 800x400 clip at
            // scale 1 gives 520/800 = 0.65 against 460/400 = 1.15, so it becomes 0.65, and a clip
            // already inside the box keeps 1.
            float interScale = 0;

            Vector2 sourceSize = animalMC.GetSourceSize();

            if (sourceSize.x * animalMC.scaleX > _maxWidth || sourceSize.y * animalMC.scaleY > _maxHeight)
            {
                if (_maxWidth / (sourceSize.x * animalMC.scaleX) < _maxHeight / (sourceSize.y * animalMC.scaleY))
                {
                    interScale = _maxWidth / (sourceSize.x * animalMC.scaleX);
                }
                else
                {
                    interScale = _maxHeight / (sourceSize.y * animalMC.scaleY);
                }
            }
            else
            {
                interScale = 1;
            }

            if (interScale > 1)
            {
                interScale = animalMC.scaleX;
            }

            animalMC.SetScale(interScale, true);

            // Down, move and up together tell a stroke from a tap; CLICK handles single and double
            // taps.
            animalMC.addEventListener(MouseEvent.CLICK, OnAnimalClick);
            animalMC.addEventListener(MouseEvent.MOUSE_DOWN, OnAnimalDown);
            animalMC.addEventListener(MouseEvent.MOUSE_UP, OnAnimalMouseUp);
            animalMC.addEventListener(MouseEvent.MOUSE_MOVE, OnAnimalMouseMove);

            gameLayer.AddMovieClip(animalMC);

            animalMC.SetPositionOnScreen(Screen.width / 2, Screen.height / 2);
            animalMC.SetScale(R.interScreenScale, true);

            _animal.Play(_animal.states.Base, 1, null, false, true);

            _mainLayer.AddChildLayer(gameLayer);

            // The food joins the game layer, which also forwards move and release so the drag
            // continues over the animal.
            _food = GetFood(gameLayer, dish.x, dish.y);
            gameLayer.addEventListener(MouseEvent.MOUSE_MOVE, OnFoodMouseMove);
            gameLayer.addEventListener(MouseEvent.MOUSE_UP, OnFoodMouseUp);
            
            Layer uiLayer = new Layer("ui", LayerType.UILayer);
            // Create back btn
            MovieClip btnBack = R.buttons.GetButtonByName("back").GetMovieClip();
            btnBack.x = 72;
            btnBack.y = 72;
            btnBack.stopAll();
            btnBack.mouseChildrenEnabled = false;
            btnBack.buttonMode = true;
            btnBack.addEventListener(MouseEvent.CLICK, OnBtnBackClick);
            btnBack.gotoAndStop("button");
            uiLayer.AddMovieClip(btnBack);
            _mainLayer.AddChildLayer(uiLayer);


            // Add nameplate
            GetNamePlate(gameLayer, string.Empty, gameLayer.y);

            // The main layer with all its child layers is attached to the stage only once the
            // scene is fully built.
            _stage.addChild(_mainLayer);
        }
        else
        {
            D.LogError("Not movieclipcamera");
            return;
        }

		// The loading screen object is optional; when absent, Update only advances tweens.
		GameObject mainCameraLoading = GameObject.Find("MainCameraLoading");
		if (mainCameraLoading != null) {
			lv = mainCameraLoading.GetComponent (typeof(LoadingLevel)) as LoadingLevel;
		}
    }

    private void Update()
    {
        // On the first frame after Start the loading screen is told that loading finished.
        if(lv != null && !lv.isLoadingCompleted) 
        {
            lv.isLoadingCompleted = true;
        } 
        else if (lv == null) {
        }
        // Advances all registered tweens by the frame time; without it the table, dish and food
        // never slide into place.
        Utils.instance.MovieClips.movieClipTransformer.Do(Time.deltaTime);
    }

    private void OnEnable()
    {
        // Paired with the removal in OnDisable so a disabled scene does not react to the hardware
        // back button.
        AppManager.HardBackClickedEvent += OnHardBackClicked;
    }

    private void OnDisable()
    {
        AppManager.HardBackClickedEvent -= OnHardBackClicked;
    }

    private List<T> GetAllObjectsInScene<T>() where T : UnityEngine.Object
    {
        List<T> objectsInScene = new List<T>();

        // Resources.FindObjectsOfTypeAll also returns assets and hidden objects, so the loop drops
        // those whose hideFlags are exactly NotEditable or HideAndDontSave; other flag
        // combinations are kept.
        UnityEngine.Object[] fla = Resources.FindObjectsOfTypeAll(typeof(T));

        for (int i = 0; i < fla.Length; i++)
        {
            T o = (T)(object)fla[i];
            
            if (o.hideFlags == HideFlags.NotEditable || o.hideFlags == HideFlags.HideAndDontSave)
            {
                continue;
            }
            objectsInScene.Add(o);
        }

        return objectsInScene;
    }

    #endregion

    #region MovieClip

    private MovieClip GetNamePlate(Layer target, string sceneName, float gameLayerY)
    {
        // The nameplate is looked up by the lower-cased animal name and its area.
        MovieClip nameplate = R.nameplatesManager.GetNamePlate(_animal.Name.ToLower(), NamePlatesManager.NamePlateType.Bottom, _animal.area, NamePlatesManager.TriangleType.None);
        RegisterForUnload("Flash/Nameplate_3.swf");
        target.AddMovieClip(nameplate);
        nameplate.x = nameplate.width / 2 + 30;
        // Puts the plate's y at the screen bottom minus its scaled height, in unscaled units:
        // screen height 768, height 100 and scale 2 give (768 - 200) / 2 = 284.
        nameplate.y = (R.screenHeight - nameplate.height * R.scale) / R.scale;

        return nameplate;
    }

    private void GetDish()
    {
        // The table clip is created once and reused when RecreateDish calls this again.
        if (_table==null)
        {
            _table = new MovieClip(string.Format("Flash/AnimalDetails/animalinfo.swf:table"));
            RegisterForUnload("Flash/AnimalDetails/animalinfo.swf");
        }

        Layer layer = _backLayer;

        _table.SetScale(0.5f, false);
        float time=0;
        // First call: centre the table horizontally and place it near the bottom using 35% of its
        // on-screen height.
        if (_tableCoords.x == 0)
        {
            layer.AddMovieClip(_table);
            _table.SetScale(R.interScreenScale, true);
            _table.SetPositionOnScreen(Screen.width/2, Screen.height - _table.GetSizeOnScreen().y*0.35f);
            time = 600;
        }
        else
        {
            _table.x = _tableCoords.x;
            _table.y = _tableCoords.y;
            _table.SetScale(R.interScreenScale, true);
            time = 600;
        }

        // The tween lifts the table to 95% of its rest y and then back; the clip is then moved 200
        // units down, so it rises from below, overshoots and settles.
        MCTransform twmy = new MCTransform(_table, MCTransform.MCTransformType.CoordY, time * R.scale,
                                          MCTransform.IntervalType.Speed);
        twmy.AddTarget(_table.y*0.95f);
        twmy.AddTarget(_table.y);
        // Rest coordinates are recorded before the downward offset, so a later call puts the table
        // back at the same spot.
        _tableCoords.x = _table.x;
        _tableCoords.y = _table.y;
        _table.y = _table.y + 200;

        Utils.instance.MovieClips.movieClipTransformer.AddTransform("tablemoveycr" + Time.deltaTime, twmy);

        if (dish==null)
        {
            dish = new MovieClip(string.Format("Flash/AnimalDetails/animalinfo.swf:dish"));
        }

        dish.SetScale(0.5f, false);

        dish.x = _tableCoords.x;
        dish.y = _tableCoords.y;

        // The dish rests 15 units above the table's rest point.
        dish.y = dish.y - 15;

        layer.AddMovieClip(dish);
        dish.SetScale(R.interScreenScale, true);

        MCTransform twDmy = new MCTransform(dish, MCTransform.MCTransformType.CoordY, time * R.scale,
                                          MCTransform.IntervalType.Speed);
        twDmy.AddTarget(dish.y*0.9f);
        twDmy.AddTarget(dish.y);
        _dishCoords.x = dish.x;
        _dishCoords.y = dish.y;
        // Same slide-in as the table: the dish starts 200 units lower and its tween bounces it to
        // 90% of its rest y and back.
        dish.y = dish.y + 200;

        Utils.instance.MovieClips.movieClipTransformer.AddTransform("dishmoveycr" + Time.deltaTime, twDmy);
    }

    private MovieClip GetFood(Layer target, float dishX, float dishY)
    {
        _food = Utils.instance.MovieClips.GetFood(_animal.food.ToString());
        RegisterForUnload("Flash/Food/Foods.swf");
        // With no clip for this food type, _food stays null and OnFoodMouseUp returns early.
        if (_food == null)
        {
            return null;
        }
        // Position comes from _dishCoords, not from the parameters.
        _food.x = _dishCoords.x;
        _food.y = _dishCoords.y;

        float time=600;

        //anim
        target.AddMovieClip(_food);
        _food.SetScale(R.interScreenScale, true);

        MCTransform twfy = new MCTransform(_food, MCTransform.MCTransformType.CoordY, time*R.scale,
                                       MCTransform.IntervalType.Speed);
        twfy.AddTarget(_food.y * 0.87f);
        twfy.AddTarget(_food.y);
        // Starts 200 units below the dish and bounces to 87% of its rest y before settling.
        _food.y = _food.y + 200;

        Utils.instance.MovieClips.movieClipTransformer.AddTransform("foodmovey", twfy);

        D.Log(string.Format("foodX:{0}; foodY:{1}", _food.x, _food.y));
        // Release is also watched on the layers, since the pointer can leave the food during a
        // drag.
        _food.addEventListener(MouseEvent.MOUSE_DOWN, OnFoodMouseDown);
        _food.addEventListener(MouseEvent.MOUSE_UP, OnFoodMouseUp);

        return _food;
    }

    private MovieClip GetRandomBackGround(string area)
    {
        if (string.IsNullOrEmpty(area))
        {
            return null;
        }

        List<string> scenes = new List<string>();
        foreach (string scene in _backgrounds)
        {
            // A background matches when its name begins with the lower-cased area name; none
            // matching returns null and Start stops.
            if (scene.StartsWith(area.ToLower()))
            {
                scenes.Add(scene);    
            }  
        }

        if (scenes.Count == 0)
        {
            return null;
        }

        // A new time-seeded generator on each call picks one matching background uniformly.
        System.Random rand = new System.Random();

        string randomScene = scenes[rand.Next(0, scenes.Count)];
        MovieClip randomBG = new MovieClip(string.Format("{0}:{1}", "Flash/Forest/backs with bush.swf", randomScene));
        RegisterForUnload("Flash/Forest/backs with bush.swf");

        return randomBG;
    }

    private void CreateGameButtons(Layer target, MovieClip dish)
    {
        //home
        MovieClip btnHome = new MovieClip(string.Format("Flash/AnimalDetails/animalinfo.swf:BtnHome"));
        btnHome.SetScale(0.5f, false);
        target.AddMovieClip(btnHome);
        // Home sits left of the animal picture and Voice to its right, both floored to whole
        // units; Help sits right of the dish.
        btnHome.x = Mathf.Floor(_animal.picture.x - _animal.picture.width / 2 - btnHome.width / 2);
        btnHome.y = Mathf.Floor(_animal.picture.y - btnHome.height / 2);

        //voice
        MovieClip btnVoice = new MovieClip(string.Format("Flash/AnimalDetails/animalinfo.swf:BtnVoice"));
        btnVoice.SetScale(0.5f, false);
        target.AddMovieClip(btnVoice);
        btnVoice.x = Mathf.Floor(_animal.picture.x + _animal.picture.width / 2 + btnHome.width / 2);
        btnVoice.y = Mathf.Floor(_animal.picture.y - _animal.picture.height / 2 + btnHome.height / 2);
        btnVoice.addEventListener(MouseEvent.CLICK, OnBtnVoiceClick);

        //help
        MovieClip btnHelp = new MovieClip(string.Format("Flash/AnimalDetails/animalinfo.swf:BtnHelp"));
        btnHelp.scaleX = 0.5f;
        btnHelp.scaleY = 0.5f;
        target.AddMovieClip(btnHelp);
        btnHelp.x = Mathf.Floor(_dishCoords.x + dish.width/2 + btnHelp.width/2);
        btnHelp.y = Mathf.Floor(_dishCoords.y - btnHelp.height/2);
        btnHelp.addEventListener(MouseEvent.CLICK, OnBtnHelpClick);
    }

    #endregion

    #region Logic

    #region Purr

    private void OnAnimalDown(CEvent e)
    {
        // A press during a running animation cancels the click so the animation is not cut off by
        // a tap reaction.
        if ((_animal.picture as MovieClipPlayer).isPlaying)
        {
            _isAnimalClickCanceled = true;
            return;
        }

        _animalMouseDown = new Vector2((e as MouseEvent).stageX, (e as MouseEvent).stageY);
        _countOfMoving++;
        _isAnimalMouseMove = false;
        _isAnimalClickCanceled = false;
        // Every accepted press plays TapUntap at once; the Hi reaction comes later from
        // OnAnimalClickDo.
        _animal.Play(_animal.states.TapUntap); //up
    }

    private void OnAnimalMouseMove(CEvent e)
    {
        MouseEvent me = e as MouseEvent;
        if (_animalMouseDown.HasValue)
        {
            // Movement beyond the scaled threshold on either axis turns the press into a stroke
            // and cancels the pending click.
            if (Mathf.Abs(me.stageX - _animalMouseDown.Value.x) > _epsilon*R.scale
                || (Mathf.Abs(me.stageY - _animalMouseDown.Value.y) > _epsilon*R.scale))
            {
                _isAnimalMouseMove = true;
                _isAnimalClickCanceled = true;
            }
        }
        else
        {
            _isAnimalMouseMove = false;
        }

    }

    private void OnAnimalMouseUp(CEvent e)
    {
        // A stroke ends with Joy; a plain tap plays nothing here and is left to OnAnimalClick.
        if (_isAnimalMouseMove)
        {
            _animal.Play(_animal.states.Joy);
        }
        
        _animalMouseDown = null;
        _isAnimalMouseMove = false;
    }

    private void ClearCountOfMoving()
    {
        _countOfMoving = 0;
    }

    private void OnAnimalClick(CEvent e)
    {
        // The tap sound plays on every click, including cancelled ones and second clicks.
        R.soundManager.AddAndPlay(Ext.Localize(_animalTapSoundKey), false, false, SoundType.SoundTypes.Sound, true, null);
        if (!_isAnimalOnceClick)
        {
            if (_isAnimalClickCanceled)
            {
                return;
            }
            _isAnimalOnceClick = true;
            // A single tap acts only after 0.3 s; a second click within that window cancels the
            // delayed call by name.
            Invoke("OnAnimalClickDo", 0.3f);
        }
        else
        {
            CancelInvoke("OnAnimalClickDo");
            // A double click only resets the flag, so neither click plays Hi.
            OnAnimalDoubleClick();
        }
    }

    private void OnAnimalDoubleClick()
    {
        _isAnimalOnceClick = false;
    }

    /// <summary>
    /// Runs through Invoke, so its name must match the string given to Invoke and CancelInvoke.
    /// </summary>
    private void OnAnimalClickDo()
    {
        _isAnimalOnceClick = false;
        List<AnimalBase.AnimalState> purrSt=new List<AnimalBase.AnimalState>();
        purrSt.Add(_animal.states.Hi);
        _animal.Play(purrSt);
        R.appManager.LogAnimalDetailsAnimalClicked(_animal.name);
    }

    #endregion

    #region Food

    private void OnFoodMouseDown(CEvent e)
    {
        if (e.currentTarget is MovieClip)
        {
            _food = e.currentTarget as MovieClip;
            _isFoodDown = true;
            _xFoodStart = _food.x;
            _yFoodStart = _food.y;
            // Offset example: food x 300, stage x 560, R.scale 2 gives 300 - 280 = 20, so moving
            // the pointer to 600 puts the food at 300 + 20 = 320.
            _xFoodEpsilon = _food.x - (e as MouseEvent).stageX / R.scale;
            _yFoodEpsilon = _food.y - (e as MouseEvent).stageY / R.scale;

            // Each press plays the food's localized sound key and is counted toward the fed log.
            R.soundManager.AddAndPlay(Ext.Localize(_animal.food.ToString().ToLower() + "_sound"), false, false, SoundType.SoundTypes.Voice, false, null);

            foodClicksBeforeFed++;
        }
    }

    private void OnFoodMouseMove(CEvent e)
    {
        if (_isFoodDown)
        {
            // Drag-n-drop food
            float xNew = (e as MouseEvent).stageX / R.scale;
            float yNew = (e as MouseEvent).stageY / R.scale;

            // Until a drag has started, pointer moves within the threshold of the start point
            // leave the food still; once _isFoodMove is set, every move repositions it.
            if (Mathf.Abs(_xFoodStart - (xNew + _xFoodEpsilon)) < _epsilon*R.scale
                && Mathf.Abs(_yFoodStart - (yNew + _yFoodEpsilon)) < _epsilon*R.scale && !_isFoodMove)
            {
                _isFoodMove = false;
                return;
            }

            _isFoodMove = true;
            _food.x = xNew + _xFoodEpsilon;
            _food.y = yNew + _yFoodEpsilon;
        }
    }

    private void OnFoodMouseUp(CEvent e)
    {
        _isFoodDown = false;
        // Если еда еще не создана, то возвращаемся.
        if (_food == null)
        {
            return;
        }
        // Если еда не двигалась, то не выпонляем ничего.
        if (!_isFoodMove)
        {
            return;
        }
        // Если попали на питомца
        if (_food.x > _animal.picture.x - _animal.picture.width / 2 && _food.x < _animal.picture.x + _animal.picture.width / 2 &&
            _food.y > _animal.picture.y - _animal.picture.height / 2 && _food.y < _animal.picture.y + _animal.picture.height / 2)
        {
        // The food is detached from both the game layer and the stage before the reference is
        // dropped.
        gameLayer.removeChild(_food);
        _stage.removeChild(_food);
        	

        _food = null;

          MCTransform twfy = new MCTransform(dish, MCTransform.MCTransformType.CoordY, 600*R.scale,
                                       MCTransform.IntervalType.Speed);
        twfy.AddTarget(dish.y+200);

        // Dish and table drop 200 units; the table tween's completion callback, RecreateDish,
        // slides in a new set with fresh food.
        MCTransform twfx = new MCTransform(_table, MCTransform.MCTransformType.CoordY, 600*R.scale,
                                       MCTransform.IntervalType.Speed, RecreateDish);
        twfx.AddTarget(_table.y+200);

        Utils.instance.MovieClips.movieClipTransformer.AddTransform("dishmovey" + Time.deltaTime, twfy);
        Utils.instance.MovieClips.movieClipTransformer.AddTransform("tablemovey" + Time.deltaTime, twfx);

            List<AnimalBase.AnimalState> thanks=new List<AnimalBase.AnimalState>();
            thanks.Add(_animal.states.Eat);
            thanks.Add(_animal.states.Joy);
            thanks.Add(_animal.states.Hi);
            _animal.Play(thanks);
            R.appManager.LogAnimalDetailsAnimalFed(_animal.name, foodClicksBeforeFed);
            foodClicksBeforeFed = 0;
        }
        else
        {
            // A missed drop returns the food to where the press began and plays Sorrow.
            _food.x = _xFoodStart;
            _food.y = _yFoodStart;
            _animal.Play(_animal.states.Sorrow, 1, null, true, true);
        }
        // Drag state is reset in both outcomes so the next press starts fresh.
        _isFoodMove = false;
        _xFoodEpsilon = 0;
        _yFoodEpsilon = 0;
    }

    #endregion

    #region Background

    private void OnHardBackClicked(object sender, HardBackClickedEventArgs args)
    {
        // Hardware back takes the same path as the on-screen button; the event argument is not
        // used there.
        OnBtnBackClick(null);
    } 

    private void OnBtnBackClick(CEvent e)
    {
        R.appManager.LogLocation("Forest");
        // Listeners are stripped from the whole display tree before the scene changes, so no
        // handler runs on this object mid-load. Without an animal no stage was taken.
        if (_stage != null)
            ClearListeners(_stage);
        // On Low quality the level loads through Utils.LoadLevel using R.nextLoadLevel; otherwise
        // Forest loads directly with the touch blocker skipped.
        if (Helpers.GetQuality() == "Low")
        {
            R.nextLoadLevel = "Forest";
            Utils.instance.LoadLevel(MovieClipOverlayCameraBehaviour.instance);
        }
        else
        {
            R.skipTouchBlocker = true;
            Application.LoadLevel("Forest");
        }
    }

    #endregion

    #region Btns

    private void OnBtnVoiceClick(CEvent e)
    {
        // Plays the animal's own voice clip; the help button instead replays the food sound key.
        R.soundManager.AddAndPlay(_animal.animalAudio.Voice, false, false, SoundType.SoundTypes.Voice, true, null);
    }

    private void OnBtnHelpClick(CEvent e)
    {
        R.soundManager.AddAndPlay(Ext.Localize(_animal.food.ToString().ToLower() + "_sound"), false, false, SoundType.SoundTypes.Voice, true, null);
    }

    private void OnNameplateClick(CEvent e)
    {
        R.soundManager.AddAndPlay(Ext.Localize(_tapKey), false, false, SoundType.SoundTypes.Sound, true, null);
        R.soundManager.AddAndPlay(_animal.animalAudio.Name, false, false, SoundType.SoundTypes.Voice, true, null);
    }

    #endregion

    #endregion

    #region Callbacks

    private void AnimationHiEndCallback()
    {
        R.soundManager.AddAndPlay(_animal.animalAudio.Name, false, false, SoundType.SoundTypes.Voice, true, null);
    }

    #endregion

    #region dish

    private void HideDishBack()
    {
        _backLayer.removeChild(dish);
    }

    /// <summary>
    /// Completion callback of the table drop tween; _tableCoords is now set, so GetDish restores
    /// the recorded spot, and GetFood replaces _food.
    /// </summary>
    private void RecreateDish()
    {
        GetDish();
        GetFood(gameLayer, _dishCoords.x, _dishCoords.y);
        
    }

    #endregion

    #region Unloading

    private void RegisterForUnload(string name)
    {
        // Each path goes into the shared LoadingLevel.swfForUnload collection; clips loaded again
        // add their path again.
        LoadingLevel.swfForUnload.Add(name);
    }

    private void Unload()
    {
    }

    /// <summary>
    /// Removes only down, up, move and click listeners, and descends only into children that are
    /// themselves containers.
    /// </summary>
    protected void ClearListeners(DisplayObjectContainer doc)
    {
        doc.removeAllEventListeners(MouseEvent.MOUSE_DOWN);
        doc.removeAllEventListeners(MouseEvent.MOUSE_UP);
        doc.removeAllEventListeners(MouseEvent.MOUSE_MOVE);
        doc.removeAllEventListeners(MouseEvent.CLICK);

        for (int i = 0; i < doc.numChildren; i++)
        {
            if (doc.getChildAt(i) is DisplayObjectContainer)
            {
                ClearListeners(doc.getChildAt<DisplayObjectContainer>(i));               
            }
        }
    }

    private void OnDestroy()
    {
        // Display children are cleared from the stage before references are dropped, then unused
        // assets are unloaded and a full collection waits for finalizers.
        Utils.instance.MovieClips.ClearMcChildRecursively(_stage);
        _stage = null;
        _animal = null;
        Ext.ClearAndTrim(_backgrounds);
        _backgrounds = null;
        _food = null;
        dish = null;
        _table = null;
        Resources.UnloadUnusedAssets();
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }

    #endregion
}
