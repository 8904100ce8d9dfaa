/*
 * Runs a feeding mini-game in which one to three animals, set by difficulty, must each be given
 * their own food by dragging it from one of three dishes on a table. Start picks the animal count,
 * then builds the back layer (table and dishes) before the game layer, because food placement
 * reads the dish coordinates and animal layout reads the back layer's width. A press on a food or
 * its dish selects it, mouse moves drag it past a small dead zone, and release tests it against
 * each animal's bounds. A matching drop counts a success and the last one starts the win. A wrong
 * or missed drop snaps the food back and counts a fail, and Update shows hint bubbles after ten
 * idle seconds or five fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using pumpkin.display;
using pumpkin.display.utils;
using pumpkin.events;
using pumpkin.tweener;
using pumpkin.tweener.plugins;
using UnityEngine;
using og.assets.manager;

public class Feeding : GameSceneBase
{
    string _swfPrefix = @"Flash/Games/Feeding/feeding.swf";

    int _countOfAnimals;
    /// <summary>
    /// Drag dead zone in unscaled units; OnFoodMouseMove multiplies it by R.scale, so at R.scale 2
    /// the pointer must move 30 on an axis before the food follows.
    /// </summary>
    float _epsilon = 15;

    /// <summary>
    /// Maps each of the three chosen foods to its clip; an eaten food's value is set to null while
    /// its key stays, keeping the key order that ties foods to dishes.
    /// </summary>
    Dictionary<AnimalBase.FoodENum, MovieClip> _dicFoods;

    /// <summary>
    /// Final dish positions in back-layer coordinates, recorded before the dishes are moved
    /// off-screen for their entry tween; foods are placed from these.
    /// </summary>
    List<Vector2> _dishesCoords;
    List<MovieClip> _lstDishes;

    List<AnimalBase> _lstAnimals;
    int _countOfSuccess;

    /// <summary>
    /// Food currently pressed or dragged; null between drags and after a successful drop.
    /// </summary>
    MovieClip _activeFood;
    bool _isFoodDown;
    /// <summary>
    /// Position of the food when it was pressed; wrong or missed drops return it here.
    /// </summary>
    float _xFoodStart;
    float _yFoodStart;
    /// <summary>
    /// Offset between the food's position and the pointer at press time, so the food does not jump
    /// to centre on the cursor while dragged.
    /// </summary>
    float _xFoodEpsilon;
    float _yFoodEpsilon;
    /// <summary>
    /// Becomes true once the pointer leaves the dead zone and stays true for the rest of the drag;
    /// a release while false counts as a tap, not a drop.
    /// </summary>
    bool _isFoodMove;

    float _scaleMultip;

    /// <summary>
    /// Set when the hint bubbles are shown; only Start and RestartGame clear it, so bubbles appear
    /// at most once per round.
    /// </summary>
    bool _isBubble;
    float _bubbleTimer;
    float _defaultTimerValue = 10f;
    /// <summary>
    /// Wrong or missed drops since the last success; reaching 5 triggers the bubbles on the next
    /// Update.
    /// </summary>
    int _failCount;

    List<AnimalBase> _lstSucAnimals;
    List<Bubble> _lstBubbles;

    MovieClip _table;
    float _tableY;

    /// <summary>
    /// Food presses since the last successful feeding, sent with the fed-animal log entry and then
    /// reset.
    /// </summary>
    int _foodClicksBeforeFed = 0;

    protected override void Awake()
    {
        R.currentLevel = @"Feeding";
        base.Awake();
    }

    protected override void Start()
    {
        _isFoodMove = false;
        _isFoodDown = false;
        base.Start();
        
        _failCount = 0; _lstSucAnimals = new List<AnimalBase>();

        _bubbleTimer = _defaultTimerValue; _isBubble = false; _lstBubbles = new List<Bubble>();

        _countOfSuccess = 0;
        _activeFood = null;
        _lstDishes = new List<MovieClip>();

        // Must run before the layers are built, since GetRandomAnimals reads _countOfAnimals and
        // _scaleMultip.
        SetCountOfAnimal();

        CreateBackLayer();
        CreateGameLayer();
        CreateUILayer();

        _uiLayer.addEventListener(MouseEvent.MOUSE_MOVE, OnFoodMouseMove);

        // StartGame is handed over as a callback rather than called here, so the round starts once
        // the loading screen has gone.
        DestroyLoadingLevel(StartGame);

        // Clicks on any layer restart the idle countdown before bubbles appear.
        _backLayer.addEventListener(MouseEvent.CLICK, OnAnyWhereClick);
        _gameLayer.addEventListener(MouseEvent.CLICK, OnAnyWhereClick);
        _uiLayer.addEventListener(MouseEvent.CLICK, OnAnyWhereClick);
    }

    protected override void Update()
    {
        base.Update();

        // Counts down only while the game runs and no bubbles are showing. For example, with the
        // 10 s default, ten seconds without a click or press, or a fifth fail, shows the bubbles
        // and refills the timer.
        if (!_isBubble && _isGameStarted)
        {
            _bubbleTimer -= Time.deltaTime;
            if (_bubbleTimer <= 0 || _failCount >= 5)
            {
                _isBubble = true;
                CreateBubbles();
                _bubbleTimer = _defaultTimerValue;
            }
        }
    }

    protected override void CreateBackLayer()
    {
        base.CreateBackLayer();

        _table = Utils.instance.MovieClips.GetMovieClip(_swfPrefix, @"table", MovieClipUtils.ScaleType.UIElement);
        RegisterForUnload(_swfPrefix);

        _backLayer.AddMovieClip(_table);
        _table.SetPositionOnScreen(Screen.width * 0.5f, Screen.height * 0.7f);

        float startTime = 0.4f;
        float finishTime = 0.8f;

        _table.visible = false;
        var finsihPos = new Vector2(_table.x, _table.y);
        // Mirrors the clip's screen y across the bottom edge so it starts below the screen. At y =
        // 0.7 of the height it starts at 1.3 of the height, then the tween raises it back to the
        // saved layer y.
        _table.SetPositionOnScreen(_table.GetPositionOnScreen().x, Screen.height * 2 - _table.GetPositionOnScreen().y);
        _table.visible = true;
        // Clearing earlier tweens keeps two tweens from driving the same clip's y at once.
        Tweener.removeTweens(_table);
        Tweener.addTween(_table, Tweener.Hash("time", startTime, "y", finsihPos.y, "transition", "linear"));

        // Splits the screen into three equal columns and centres one dish in each. With a width of
        // 900 the dish centres are 150, 450 and 750, at 0.85 of the screen height.
        float widthScreen = Screen.width / 3;
        float widthDish = widthScreen / 2;

        _dishesCoords = new List<Vector2>();
        for (int i = 0; i < 3; i++)
        {
            MovieClip mcDish = Utils.instance.MovieClips.GetMovieClip(_swfPrefix, @"dish", MovieClipUtils.ScaleType.UIElement);
            _backLayer.AddMovieClip(mcDish);

            mcDish.SetScale(R.interScreenScale, true);
            mcDish.SetPositionOnScreen(widthDish + widthScreen*i, Screen.height * 0.7f + Screen.height*0.15f);
            mcDish.visible = false;
            _dishesCoords.Add(new Vector2(mcDish.x, mcDish.y));
            mcDish.SetPositionOnScreen(mcDish.GetPositionOnScreen().x, Screen.height * 2 - mcDish.GetPositionOnScreen().y);
            mcDish.visible = true;
            Tweener.removeTweens(mcDish);
            Tweener.addTween(mcDish, Tweener.Hash("time", finishTime, "y", _dishesCoords[i].y, "transition", "easeInOutBack"));
            
            _lstDishes.Add(mcDish);
            // Pressing a dish selects the food placed on it; OnFoodMouseDown resolves that through
            // the dish's index.
            mcDish.addEventListener(MouseEvent.MOUSE_DOWN, OnFoodMouseDown);
        }
                
        _backLayer.addEventListener(MouseEvent.MOUSE_MOVE, OnFoodMouseMove);
        _backLayer.addEventListener(MouseEvent.MOUSE_UP, OnFoodMouseUp);
    }

    protected override void StartHelpingHand()
    {
        base.StartHelpingHand();

        // Nothing is left to demonstrate once every animal is fed.
        if (_lstSucAnimals.Count == _countOfAnimals)
            return;

        Utils.instance.ChangeUIBlocked();

        AnimalBase animal = null;
        // Picks random animals until it finds one not yet fed. Since exactly _countOfAnimals
        // animals exist and the check above returned when all were fed, at least one is left and
        // the loop ends.
        while (animal == null)
        {
            animal = _lstAnimals[_rand.Next(0, _lstAnimals.Count)];
            if (_lstSucAnimals.Contains(animal))
            {
                animal = null;
            }
        }

        //основное блюдо-еда MC
        MovieClip mcRealFood = _dicFoods[animal.food];

        //копия MC еды
        MovieClip mcFoodToScale = mcRealFood.newInstance();
        // The semi-transparent copy is what the hand appears to carry, so the real food never
        // moves during the demo.
        mcFoodToScale.SetScale(mcRealFood.scaleX);

        //позиция на центр
        var posToGo = mcRealFood.getBounds(_uiLayer).rect.center;
        mcFoodToScale.x = posToGo.x;
        mcFoodToScale.y = posToGo.y;
        mcFoodToScale.alpha = 0.6f;

        //список состояний
        HelpingHand help = new HelpingHand(Utils.instance.ChangeUIBlocked, new UnityEngine.Vector2(0, mcRealFood.y), _uiLayer, mcFoodToScale);

        // The states run in the order added: the hand moves onto the food and taps, pauses
        // briefly, carries the copy to the animal over 1.5 s and releases, holds, then moves 300
        // to the right and 300 times R.targetSwfAspect down from the animal.
        HelpingHand.State state0 = new HelpingHand.State();
        state0.time = 0.5f;
        state0.endPosition = new UnityEngine.Vector2(mcRealFood.x, mcRealFood.y);
        state0.name = "state0";
        state0.callback = help.PlayHandTap;

        HelpingHand.State state01 = new HelpingHand.State();
        state01.time = 0.1f;
        state01.endPosition = new UnityEngine.Vector2(mcRealFood.x, mcRealFood.y);
        state01.name = "state01";
        state01.delay = 0.2f;


        Vector2 animalPos = new Vector2(animal.picture.x, animal.picture.y);
        HelpingHand.State state1 = new HelpingHand.State();
        state1.time = 1.5f;
        state1.endPosition = animalPos;
        state1.name = "state1";
        state1.callback = help.PlayHandUntap;
        state1.helpingObject = mcFoodToScale;
        state1.hsEndPosition = animalPos;
        state1.delay = 0.2f;

        //остановка
        HelpingHand.State state2 = new HelpingHand.State();
        state2.time = 0.1f;
        state2.endPosition = animalPos;
        state2.name = "state2";
        state2.delay = 0.1f;
        state2.helpingObject = mcFoodToScale;
        state2.hsEndPosition = animalPos;

        HelpingHand.State state3 = new HelpingHand.State();
        state3.time = 0.5f;
        state3.endPosition = new Vector2(animalPos.x + 300, animalPos.y + 300 * R.targetSwfAspect);
        state3.name = "state3";
        state3.helpingObject = mcFoodToScale;
        state3.hsEndPosition = animalPos;

        help.AddDelayState();
        
        help.AddState(state0);
        help.AddState(state01);
        help.AddState(state1);
        help.AddState(state2);
        help.AddState(state3);

        help.Start();
    }

    void GetRandomFoodsAndAnimals()
    {
        // Loops until three distinct foods are found that each have at least one animal, so
        // FoodENum needs at least three such values. The random index ranges over the count of
        // enum names and is cast straight to FoodENum.
        List<AnimalBase.FoodENum> lstFources = new List<AnimalBase.FoodENum>();
        //обеспечиваем безопасность (т.к. даже радомная еда может не содержать случайных животных)
        while (lstFources.Count != 3)
        {
            int r = _rand.Next(0, Enum.GetNames(typeof(AnimalBase.FoodENum)).Length);
            AnimalBase.FoodENum f = (AnimalBase.FoodENum)r;
            if (!lstFources.Contains(f) && R.animals.GetRandomAnimalByFood(f) != null)
                lstFources.Add(f);
        }

        // Animals are chosen before the shuffle, from the first foods drawn, and the shuffle then
        // decides which dish each food lands on.
        GetRandomAnimals(lstFources);
        
        //shuffle
        for (int i = lstFources.Count; i > 1; i--)
        {
            int k = _rand.Next(i);
            AnimalBase.FoodENum temp = lstFources[k];
            lstFources[k] = lstFources[i - 1];
            lstFources[i - 1] = temp;
        }

        foreach (AnimalBase.FoodENum foodNum in lstFources)
        {
            MovieClip foodMC = Utils.instance.MovieClips.GetFood(foodNum.ToString());
            
            _gameLayer.AddMovieClip(foodMC);
            foodMC.SetScale(R.interScreenScale, true);

            _dicFoods.Add(foodNum, foodMC);
            // Each food goes to the dish whose index equals its position in _dicFoods (first added
            // to dish 0, and so on). OnFoodMouseDown relies on this when it maps a pressed dish
            // back to a food by walking _dicFoods.Keys in order. The dishes sit on the unscaled back
            // layer, the foods on the game layer.
            foodMC.x = _dishesCoords[_dicFoods.Count - 1].x / R.scale;
            foodMC.y = _dishesCoords[_dicFoods.Count - 1].y / R.scale;

            TweenerObj.Callback callback = null;
            // Foods are distinct, so only the last food's entry tween starts the helping hand,
            // once it has landed.
            if (_isHelpRequired && foodNum == lstFources.Last())
            callback = StartHelpingHand;

            // Same off-screen entry as the table and dishes: mirrored below the bottom edge, then
            // tweened back to the dish position over 1 s.
            foodMC.visible = false;
            var f = new Vector2(foodMC.x, foodMC.y);
            foodMC.SetPositionOnScreen(foodMC.GetPositionOnScreen().x, Screen.height * 2 - foodMC.GetPositionOnScreen().y);
            foodMC.visible = true;

            Tweener.removeTweens(foodMC);
            Tweener.addTween(foodMC, Tweener.Hash("time", 1f, "y", f.y, "transition", "easeInOutBack")).OnComplete(callback);

            foodMC.addEventListener(MouseEvent.MOUSE_DOWN, OnFoodMouseDown);
            foodMC.addEventListener(MouseEvent.MOUSE_MOVE, OnFoodMouseMove);
            foodMC.addEventListener(MouseEvent.MOUSE_UP, OnFoodMouseUp);
        }

        RegisterForUnload("Flash/Food/Foods.swf");
    }

    Layer CreateGameLayer()
    {
        _gameLayer = new Layer(@"gameLayer", LayerType.GameLayer);

        // The dictionary must exist before GetRandomFoodsAndAnimals fills it.
        _dicFoods = new Dictionary<AnimalBase.FoodENum, MovieClip>();
        GetRandomFoodsAndAnimals();
        
        _mainLayer.AddChildLayer(_gameLayer);

        _gameLayer.addEventListener(MouseEvent.MOUSE_MOVE, OnFoodMouseMove);
        _gameLayer.addEventListener(MouseEvent.MOUSE_UP, OnFoodMouseUp);
        

        return _gameLayer;
    }

    /// <summary>
    /// Takes one random animal for each food in order until _countOfAnimals are chosen. Three foods
    /// are always passed, so Easy uses only the first food's animal and the other two foods have no
    /// eater.
    /// </summary>
    void GetRandomAnimals(List<AnimalBase.FoodENum> lstFoods)
    {
        _lstAnimals = new List<AnimalBase>();

        foreach (AnimalBase.FoodENum foodENum in lstFoods)
        {
            AnimalBase animal = R.animals.GetRandomAnimalByFood(foodENum);
            
            animal.GetMovieClip(true);
            animal.picture.SetScale(_scaleMultip, true);
            
            _lstAnimals.Add(animal);

            if (_lstAnimals.Count == _countOfAnimals)
                break;
        }

        ResortAnimals();

        foreach (AnimalBase animal in _lstAnimals)
        {
            // The back layer is split into one column per animal, and animal i is centred at
            // width/2 + i*width in game-layer units. For example, with a width of 1200 and 3
            // animals, the centres are 200, 600 and 1000.
            float width = _backLayer.width / _gameLayer.scaleX / _countOfAnimals;
            float offsetX = width / 2;
            float tableTop = Screen.height * 0.7f;
            
            _gameLayer.AddMovieClip(animal.picture);

            animal.picture.SetScale(R.interScreenScale, true);

            float height = animal.picture.GetSizeOnScreen(animal.picture.GetSourceSize()).y;

            // Caps the animal's on-screen height at 80% of the table line. With a screen height of
            // 1000, tableTop is 700 and the cap 560, so an 800-tall picture gets scale 560/800 =
            // 0.7.
            if (height > tableTop * 0.8f)
                animal.picture.SetScale(tableTop * 0.8f / height, true);

            // Puts the picture's screen y at 0.95 of tableTop minus half its on-screen height;
            // with tableTop 700 and height 560 that is 665 − 280 = 385.
            animal.picture.SetPositionOnScreen(0, tableTop * 0.95f - animal.picture.GetSizeOnScreen(animal.picture.GetSourceSize()).y / 2);

            // Columns follow list order, which ResortAnimals has shuffled, so an animal's column
            // is random too.
            animal.picture.x = offsetX + width * _lstAnimals.IndexOf(animal);

            animal.picture.addEventListener(MouseEvent.MOUSE_DOWN, OnAnimalMouseDown);
            animal.picture.addEventListener(MouseEvent.CLICK, OnAnimalClick);
        }
    }

    /// <summary>
    /// Fisher–Yates shuffle of _lstAnimals in place, the same scheme used for the foods.
    /// </summary>
    void ResortAnimals()
    {
        for (int i = _lstAnimals.Count; i > 1; i--)
        {
            int k = _rand.Next(i);
            AnimalBase temp = _lstAnimals[k];
            _lstAnimals[k] = _lstAnimals[i - 1];
            _lstAnimals[i - 1] = temp;
        }
    }

    void OnFoodMouseDown(CEvent e)
    {
        if (!_isGameStarted || _isGamePaused)
            return;

        // Once every animal is fed, no more food can be picked up.
        if (_countOfSuccess == _lstAnimals.Count)
            return;

        _bubbleTimer = _defaultTimerValue;

        //если еда была нажата
        if (e.currentTarget is MovieClip)
        {
            // A press on the food clip itself selects it. A food already eaten has a null value,
            // so it can never match here.
            foreach (AnimalBase.FoodENum food in _dicFoods.Keys)
            {
                if (_dicFoods[food] == (e.currentTarget as MovieClip))
                {
                    _activeFood = e.currentTarget as MovieClip;
                    break;
                }
            }

            if (_activeFood == null)
            {
                // Otherwise the press may be on a dish, and the food with the same position in
                // _dicFoods is taken. The dish of an eaten food yields null, and the method
                // returns below.
                foreach (MovieClip dish in _lstDishes)
                {
                    if (dish == (e.currentTarget as MovieClip))
                    {
                        int index = _lstDishes.IndexOf(dish);
                        int counter = 0;
                        foreach (AnimalBase.FoodENum food in _dicFoods.Keys)
                        {
                            if (counter == index)
                            {
                                _activeFood = _dicFoods[food];
                                break;
                            }

                            counter++;
                        }
                    }
                }
            }

            if (_activeFood == null)
                return;

            _isFoodDown = true;
            
            R.soundManager.AddAndPlay(_uiTap.Localize(), false, false, SoundType.SoundTypes.Sound);

            // Moving the food to the last child index draws it above the other foods and animals
            // while dragged.
            _gameLayer.setChildIndex(_activeFood, _gameLayer.numChildren - 1);
            // Release over the UI layer must also end the drag; OnFoodMouseUp removes this
            // listener again.
            _uiLayer.addEventListener(MouseEvent.MOUSE_UP, OnFoodMouseUp);

            _xFoodStart = _activeFood.x;
            _yFoodStart = _activeFood.y;

            // Pointer positions are divided by R.scale to match the food's coordinates. For
            // example, food x 400 and stageX 780 at R.scale 2 give an offset of 400 − 390 = 10.
            _xFoodEpsilon = _activeFood.x - (e as MouseEvent).stageX/R.scale;
            _yFoodEpsilon = _activeFood.y - (e as MouseEvent).stageY/R.scale;

            _foodClicksBeforeFed++;
        }
    }

    void OnFoodMouseMove(CEvent e)
    {
        if (_isFoodDown)
        { 
            float x = (e as MouseEvent).stageX/R.scale;
            float y = (e as MouseEvent).stageY/R.scale;

            // Both axes must stay inside the dead zone for the move to be ignored. After the first
            // move past it, _isFoodMove is true and this test never blocks the rest of the drag.
            if (Mathf.Abs(_xFoodStart - (x + _xFoodEpsilon)) < _epsilon*R.scale && Mathf.Abs(_yFoodStart - (y + _yFoodEpsilon)) < _epsilon*R.scale && !_isFoodMove)
            {
                _isFoodMove = false;
                return;
            }

            _isFoodMove = true;

            _activeFood.x = x + _xFoodEpsilon;
            _activeFood.y = y + _yFoodEpsilon;
        }
    }

    void OnFoodMouseUp(CEvent e)
    {
        if (!_isGameStarted || _isGamePaused)
            return;

        _isFoodDown = false;

        if (_activeFood == null)
            return;

        //если еда была "взята", но никуда не доехала, то возвращаем на место все атрибуты еды
        if (!_isFoodMove)
        {
            _activeFood = null;
            return;
        }

        //если была миграция еды на животное
        foreach (AnimalBase animal in _lstAnimals)
        {
            // Hit test of the food's position against a box of the animal picture's width and
            // height centred on its x and y; only the first animal hit is handled, because of the
            // break below.
            if (_activeFood.x > (animal.picture.x - animal.picture.width/2) && _activeFood.x < (animal.picture.x + animal.picture.width/2) && _activeFood.y > (animal.picture.y - animal.picture.height/2) && _activeFood.y < (animal.picture.y + animal.picture.height/2))
            {
                // The food clip's name is compared with the animal's FoodENum name, ignoring case.
                if (animal.food.ToString().ToLower() == _activeFood.name.ToString().ToLower())
                {
                    //если была поймана "правильная" еда
                    animal.picture.removeEventListener(MouseEvent.CLICK, OnAnimalClick);

                    _countOfSuccess++;
                    R.soundManager.AddAndPlay(_successAction.Localize(), false, false, SoundType.SoundTypes.Sound);

                    // Eat, Joy and Hi are played as one sequence, and on the last success StartWin
                    // runs as its completion callback, so the win starts after the animation.
                    List<AnimalBase.AnimalState> lst = new List<AnimalBase.AnimalState>();
                    lst.Add(animal.states.Eat);
                    lst.Add(animal.states.Joy);
                    lst.Add(animal.states.Hi);

                    // A success clears the fail streak that would otherwise bring up the bubbles.
                    _failCount = 0;

                    _lstSucAnimals.Add(animal);
                    // Hides only this animal's bubble; the Bubble stays in _lstBubbles.
                    RemoveBubble(animal.Name);
                    _gameLayer.removeChild(_activeFood);
                    // The eaten food is detached from the game layer and from the stage, and its
                    // dish stays empty.
                    _stage.removeChild(_activeFood);
                    _dicFoods[animal.food] = null;

                    _activeFood = null;

                    if (_countOfSuccess == _countOfAnimals)
                        animal.Play(lst, StartWin);
                    else
                        animal.Play(lst, null);

                    R.appManager.LogFeedingAnimalFed(animal.picture.name, _foodClicksBeforeFed);
                    _foodClicksBeforeFed = 0;
                }
                else
                {
                    //если была поймана "неправильная" еда
                    if (animal.picture.isPlaying == false)
                    {
                        R.soundManager.AddAndPlay(_failAction.Localize(), false, false, SoundType.SoundTypes.Sound);

                        _activeFood.x = _xFoodStart;
                        _activeFood.y = _yFoodStart;

                        animal.Play(animal.states.Sorrow, 1, null, false, true);
                    }
                }
                break;
            }
        }

        _uiLayer.removeEventListener(MouseEvent.MOUSE_UP, OnFoodMouseUp);

        _isFoodMove = false;
        _xFoodEpsilon = 0;
        _yFoodEpsilon = 0;

        // Reached with a food still held after a drop on no animal or on the wrong one; feeding
        // clears _activeFood and skips this.
        if (_activeFood != null)
        {
            _activeFood.x = _xFoodStart;
            _activeFood.y = _yFoodStart;
            _failCount ++;
            // AddFailCount is called on every counted fail, alongside the local _failCount used by
            // Update.
            AddFailCount();
        }

        _activeFood = null;
    }

    void OnAnimalMouseDown(CEvent e)
    {
        if (!_isGameStarted || _isGamePaused)
            return;
                
        _bubbleTimer = _defaultTimerValue;

        MovieClip mc = e.currentTarget as MovieClip;
        // Animals ignore presses while a food is held.
        if (_activeFood != null)
            return;

        AnimalBase animal = null;
        foreach (AnimalBase a in _lstAnimals)
        {
            if (a.picture == mc)
            {
                animal = a;
            }
        }

        // While the animal is already animating, its CLICK handler is removed so this press does
        // not also start Hi; the next press on an idle animal adds it back below.
        if (animal.picture.isPlaying == true)
        {
            animal.picture.removeEventListener(MouseEvent.CLICK, OnAnimalClick);
            return;
        }

        animal.picture.addEventListener(MouseEvent.CLICK, OnAnimalClick);
        animal.Play(animal.states.Tap, 1, null, false, true);
    }

    /// <summary>
    /// Plays Hi and logs the click; it runs only while its listener is attached, which
    /// OnAnimalMouseDown and a successful feeding control.
    /// </summary>
    void OnAnimalClick(CEvent e)
    {
        if (!_isGameStarted || _isGamePaused)
            return;

        if (_activeFood != null)
            return;

        MovieClip mc = e.currentTarget as MovieClip;
        AnimalBase animal = null;
        foreach (AnimalBase a in _lstAnimals)
        {
            if (a.picture == mc)
            {
                animal = a;
            }
        }

        animal.Play(animal.states.Hi, 1, null, false, true);

        R.appManager.LogFeedingAnimalClicked(animal.name);
    }

    /// <summary>
    /// Takes the main layer and the count and help clips off the stage and drops this round's
    /// collections and drag state, then hands over to the base class.
    /// </summary>
    protected override void RestartGame()
    {
        _stage.removeChild(_mainLayer);
        _mainLayer = null;

        _dicFoods.Clear();
        _dicFoods = null;

        _dishesCoords.Clear();
        _dishesCoords = null;

        _lstAnimals.Clear();
        _lstAnimals = null;

        _lstSucAnimals.Clear();
        _lstSucAnimals = null;

        _lstBubbles.Clear();
        _lstBubbles = null;

        _stage.removeChild(_countMc);
        _stage.removeChild(_helpMc);

        _countMc = null;
        _helpMc = null;

        _backLayer = null;
        _isBubble = false;
        _bubbleTimer = 5f;
        _lstDishes.Clear();
        _lstDishes = null;

        _activeFood = null;
        _isFoodMove = false;
        _isFoodDown = false;

        base.RestartGame();
    }

    /// <summary>
    /// Higher difficulty means more animals drawn smaller: Easy 1 at 1.5, Medium 2 at 1.2, Hard 3
    /// at 1, and any other level 1 at 2.
    /// </summary>
    void SetCountOfAnimal()
    {
        switch (_levelType)
        {
            case LevelType.Easy:
                _countOfAnimals = 1; _scaleMultip = 1.5f;
                break;
            case LevelType.Medium:
                _countOfAnimals = 2; _scaleMultip = 1.2f;
                break;
            case LevelType.Hard:
                _countOfAnimals = 3; _scaleMultip = 1f;
                break;
            default:
                _countOfAnimals = 1; _scaleMultip = 2f;
                break;
        }
    }

    /// <summary>
    /// Wraps StartWin in the CEvent handler signature.
    /// </summary>
    void StartWinAfterAnim(CEvent e)
    {
        StartWin();
    }

    /// <summary>
    /// Gives each unfed animal a bubble on the game layer, then raises the animal's picture to the
    /// top of that layer.
    /// </summary>
    void CreateBubbles()
    {
        foreach (AnimalBase animal in _lstAnimals)
        {
            if (!_lstSucAnimals.Contains(animal))
            {
                Bubble b = new Bubble(animal, _gameLayer, true);
                b.ClearDownFunc();
                b.addEventListener(MouseEvent.CLICK, OnBubbleClick);

                _gameLayer.setChildIndex(animal.picture, _gameLayer.numChildren - 1);
                _lstBubbles.Add(b);
            }
        }
    }

    void OnBubbleClick(CEvent e)
    {
        MovieClip mc = e.currentTarget as MovieClip;
        if (!String.IsNullOrEmpty(mc.name))
        {
            // Bubble clips are named "<animal name>_name", so removing the suffix gives the lookup
            // name; for example "fox_name" gives "fox".
            string animalName = mc.name.Replace("_name", String.Empty);

            AnimalBase animal = R.animals.GetAnimalByName(animalName);

            if (animal != null)
            {
                // The voice clip key is the animal's food name in lower case plus "_sound", passed
                // through Localize.
                R.soundManager.AddAndPlay((animal.food.ToString().ToLower() + "_sound").Localize(), false, false, SoundType.SoundTypes.Voice, false);
            }
        }
    }

    void OnAnyWhereClick(CEvent e)
    {
        _bubbleTimer = _defaultTimerValue;
    }

    /// <summary>
    /// Matches bubbles by the same "&lt;name&gt;_name" convention as OnBubbleClick and hides every
    /// match.
    /// </summary>
    void RemoveBubble(string animalName)
    {
        foreach (Bubble b in _lstBubbles)
        {
            if (b.name == (animalName + "_name"))
            {
                b.BubbleUnShowing();
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        _dicFoods.Clear();
        _dicFoods = null;

        _dishesCoords.Clear();
        _dishesCoords.TrimExcess();
        _dishesCoords = null;

        _lstDishes.Clear();
        _lstDishes.TrimExcess();
        _lstDishes = null;

        _lstAnimals.Clear(); _lstAnimals.TrimExcess();
        _lstAnimals = null;

        _activeFood = null;

        // These two lists are null-checked before clearing, while the others above are cleared
        // directly.
        if (_lstSucAnimals != null)
        {
            _lstSucAnimals.Clear(); _lstSucAnimals.TrimExcess();
        }
        _lstSucAnimals = null;

        if (_lstBubbles != null)
        {
            _lstBubbles.Clear(); _lstBubbles.TrimExcess(); _lstBubbles = null;
        }

        _table = null;

        // Unloading unused assets
        Resources.UnloadUnusedAssets();

        // Call Garbage Collector
        System.GC.Collect();

        // Blocks until the finalizers queued by the collection above have run.
        System.GC.WaitForPendingFinalizers();
    }
}
