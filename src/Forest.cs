using System;
using UnityEngine;
using System.Collections.Generic;
using ZenmeNix;
using pumpkin.display;
using pumpkin.swf;
using pumpkin.events;
using pumpkin.text;

using Random = System.Random;
using Color = UnityEngine.Color;

/// <summary>
/// Класс фантазийного леса
/// </summary>
public class Forest : MyMonoBeh
{
    /// <summary>
    /// Количество игр на странице
    /// </summary>
    protected const int GAME_COUNT_ON_PAGE = 5;
    protected Stage _stage;                //	Сцена
    protected Layer _mainLayer;          //	Слой, хранящий родительские слои
    protected MovieClip _touchBlocker;     //	Блокиратор нажатий
    protected ParentGate _parentGate;      //	Шлюз для родителей

    /// <summary>
    /// Гоняем сцены по кругу. Смотрим влево - листаем вправо. Ставим в нужном порядке
    /// </summary>
    [SerializeField]
    protected List<string> _backList;

    protected int _activeScene;     //	Активная сцена

    /// <summary>
    /// Именные таблички для сцен
    /// </summary>
    [SerializeField]
    protected List<string> _namePlates;

    protected bool _isBackMouseDown;  //	Нажата ли кнопка мыши
    protected int _lastMouseMoveX;    //	Пересчитываемая переменная отношения позиции мыши по отношению к новой и старой сцене
    protected bool _isMouseMove;      //	Перемещается ли сейчас мышь, по заднику не важно

    /// <summary>
    /// Высчитывается при передвижении мыши. Таким образом выделяем изменения координат между эвентами перемещений мыши
    /// </summary>
    protected int _currentSwipeDistance;

    protected float _movingSpeed;                   //	Высчитывается через дистанцию движения и время последнего фрейма
    protected int _swipeSum;                        //	Показывает фактическое положение суммы всех свайпов от оставшейся сцены

    protected bool _isBackMove;                     //	Начали ли двигать фоны
    protected bool _isFullSceneMove;                //	Двигаем ли мы сцену на 1+ сцен вправо или влево
    protected int? _moveTo;                         //	Куда двигать
    protected float? _currentMoveCoord;             //  Фактическое перемещение ровно настолько на сколько подвинули за фрейм
    protected bool _isSceneReturn;                  //	Возвращение сцены, когда мы свайпаем не до конца или осуществляем большой/маленький свайп
    protected bool _isAnimalOnceClick;              //	Нажали 1 раз
    protected MovieClip _clickedAnimal;             //	Зверь, на которого нажали
    protected string _nextLevel;                    //  Следующий уровень, на который перейдем

    /// <summary>
    /// Ширины фонов сцен
    /// </summary>
    protected Dictionary<string, float> _baseWidthOfBacks;

    protected bool _isAnimalClickCanceled;         //	Отменяем 2 клик на этот же объект, из-за того что происходит воспроизведение анимации

    protected Bubble _bubble;                     //	Баббл
    protected Layer _bubbleContainer;             //	Слой, в котором находятся баббл и зверь
    protected bool _isBubbleClicked;              //	Нажали ли по баббле/зверю?

    /// <summary>
    /// Звери сцен, нужны для анимации по таймеру
    /// </summary>
    protected Dictionary<string, List<MovieClip>> _dicAreaAnimals;

    protected bool isInit;

    /// <summary>
    /// Слой для кнопок мода листания, игр
    /// </summary>
    protected Layer _uiLayer;

    protected float _scaleX;                     //	Scale, разделенный на специфичность плеера
    protected float? _waitingTimer;

    /// <summary>
    /// Кнопка крошечки
    /// </summary>
    protected MovieClip _btnBuy;

    /// <summary>
    /// Кнопка игры
    /// </summary>
    protected MovieClip _btnGame;

    protected int _currentGameItemIndex;                              //	Текущий минигейм
    protected List<Purchases.PurchaseItem> _lstGameItem;        //	Лист минигеймов

    /// <summary>
    /// Начали ли играть, до этого нажатия не обрабатываются
    /// </summary>
    protected bool _isGameStarted;

    /// <summary>
    /// Экран с подсказкой любимых анимашек
    /// </summary>
    protected MovieClip _helpScreen;

    public string _backMusic;

    /// <summary>
    /// лоадинг лвл
    /// </summary>
    protected LoadingLevel lv;

    /// <summary>
    /// Приветствие
    /// </summary>
    protected GameObject _welcomeGo;
    /// <summary>
    /// Основные сцены: без "_" в имени или с номером в конце имени
    /// </summary>
    protected List<string> _mainBacks;

    /// <summary>
    /// Сумма кнопок страничек
    /// </summary>
    private List<MovieClip> _lstPageBtns;

    /// <summary>
    /// Экран приглашения поиграть в другие игры
    /// </summary>
    protected MovieClip _invitePlaysScreen;

    #region Serializable

    /// <summary>
    /// Заглушка загрузки
    /// </summary>
    [SerializeField]
    public PreloaderAnimals _preloader;

    /// <summary>
    /// Тип призвуки при клике на зверя
    /// </summary>
    [SerializeField]
    protected string _animalTapSoundKey = "ui_tap3";

    /// <summary>
    /// При нажатии на вкладыши тап
    /// </summary>
    [SerializeField]
    protected string _tap = "ui_tap";

    /// <summary>
    /// Звук исчезновения экрана подсказки
    /// </summary>
    [SerializeField]
    protected string _uiHide = "ui_popup_hide";

    /// <summary>
    /// При свайпе
    /// </summary>
    [SerializeField]
    protected string _swipeSoundKey = "ui_woosh";

    /// <summary>
    /// Путь к swf с фонами леса
    /// </summary>
    protected string _swfPrefix = "Flash/Forest/backs with bush.swf";

    public string firstKey = "isFirst";

    #endregion

    protected int _currentToushId = -1;

    /// <summary>
    /// Проигран ли уже звук приветствия
    /// </summary>
    protected static bool _isStartSoundPlayed = false;

    #region MyMonoBeh

    /// <summary>
    /// Awake
    /// </summary>
    protected virtual void Awake()
    {
        // Single touch is used while in the forest; every path that leaves the scene turns
        // multi-touch back on.
        Input.multiTouchEnabled = false;
        R.currentLevel = "Forest";

        //в playground добавляем префикс
        for (int i = 0; i < _backList.Count; i++)
        {
            // The season prefix goes in front of playground scenes here, so every later lookup by
            // name uses the prefixed form.
            if (_backList[i].ToLower().Contains("playground"))
            {
                _backList[i] = AppManager.SeasonPrefix + _backList[i];
            }
        }

        // не отрезаем сцены, если леса полностью куплены или куплены анимашки
        if (!Purchases.IsFullVersion() && !Purchases.GetItemByName("animals").isInstalled)
        {
            List<string> lstRemoveBacks = new List<string>();
            foreach (string back in _backList)
            {
                // Scenes named with a trailing number above 1, other than playground scenes, are
                // paid content and are dropped when the animals are not bought.
                string[] parts = back.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 1)
                {
                    int tmp = 0; //проверка, чтобы playground не схватило
                    // A non-numeric last part, as in a playground season name, keeps the scene.
                    if (int.TryParse(parts[parts.Length - 1], out tmp))
                    {
                        //смотрим только библиотеку бекграундов, т.к. песочница рабочая
                        if (tmp == 1)
                        {
                            continue;
                        }
                        if (!back.ToLower().Contains("playground"))
                        {
                            lstRemoveBacks.Add(back);
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    continue;
                }
            }
            foreach (string back in lstRemoveBacks)
            {
                _backList.Remove(back);
            }
        }
    }

    /// <summary>
    /// Start 
    /// </summary>
    protected virtual void Start()
    {
        //загружаем текстурки
        MovieClipPlayer.preloadSWFTextures(_swfPrefix);

        //играем музыку, проигрываемую в приложении постоянно
        R.soundManager.AddAndPlay(Ext.Localize("forest_back"), true, true, SoundType.SoundTypes.Music);

        //сортировка и проверка покупок
        Purchases.SortItems();
        _lstGameItem = Purchases.GetItemsByType("mini_game"); //сортированный и проверенный лист минигеймов

        //инициализируем ширины сцен. Динамически заполняется, когда создаем сцену
        _baseWidthOfBacks = new Dictionary<string, float>();

        //нарисовать все
        if (_backList != null && _backList.Count > 0)
        {
            //камера для миниглифов из flash
            MovieClipOverlayCameraBehaviour.overlayCameraName = "MainCamera";
            MovieClipOverlayCameraBehaviour mc = GameObject.Find("MainCamera").GetComponent(typeof(MovieClipOverlayCameraBehaviour)) as MovieClipOverlayCameraBehaviour;

            if (MovieClipOverlayCameraBehaviour.instance != null)
            {
                _scaleX = R.scale;
                _stage = mc.stage;
                _mainLayer = new Layer("main", LayerType.MainLayer); //основной слой сцен в лесу
                _stage.addChild(_mainLayer);

                //с какой сцены мы начали в Лесу
                if (R.currentLocationName != string.Empty)
                {
                    // If the scene name is not found, GetSceneIndex returns 0, the first scene.
                    _activeScene = GetSceneIndex(R.currentLocationName);
                    R.currentLocationName = string.Empty;
                }

                //создаем необходимые сцены
                foreach (int i in new int[] { 0, -1, 1 })
                {
                    CreateScene(i);
                }
            }
            else
            {
                Debug.LogError("Not movieclipcamera");
                return;
            }

            //-воспроизведение звука, соответст. области
            string areaName = string.Empty;
            foreach (string n in _namePlates)
            {
                if (GetSceneName(_activeScene).Contains(n.ToLower()))
                {
                    areaName = n;
                    break;
                }
            }
            StartSoundForBack(areaName);

            //-кнопка Игры, в зависимости от зоны настраиваем
            string sc = GetSceneName(GetRealSceneIndex(_activeScene));

            _btnGame = _uiLayer.getChildByName<MovieClip>("game");
            AddClickEventForBtnGame(_btnGame, sc);

            // инициализируем объекта лоадера уровня, если мы выходили из леса, 
            // если нужно было дополнительно поставить задержку для лоадера
            GameObject lvg = GameObject.Find("MainCameraLoading");
            if (lvg != null)
            {
                lv = lvg.GetComponent(typeof(LoadingLevel)) as LoadingLevel;
            }
        }

        //скипаем, когда возвращаемся в лес
        if (!R.skipTouchBlocker)
        {
            Utils.instance.MovieClips.SetTouchBlocker(_stage);
        }
        else
        {
            D.Log("[Forest] touch blocker skipped");
            R.skipTouchBlocker = false;
        }

        //обновление снежинок
        R.appManager.UpdateSnowflakes(GetSceneName(_activeScene));
    }

    /// <summary>
    /// Update
    /// </summary>
	protected virtual void Update()
    {
        if (lv != null && !lv.isLoadingCompleted)
        {
            if (_preloader != null && !_preloader.isPreloadCompleted)
            {
                return;
            }
            // Setting this flag is what lets the loader go on, and it is set only after the
            // preloader has finished.
            lv.isLoadingCompleted = true; //сигнализируем лоадеру, что можно грузить следующий уровень
            // After returning to the forest, a random idle animal plays its Joy animation every 3
            // s once the loader has finished.
            _waitingTimer = 3; //если возвращаемся в лес, то через 3 секунды начнут приходить сообщения от анимашек
            FirstDoAfterStart();

            //играем звук приветствия
            PlayHiSound();
        }
        else if (lv == null && !_isGameStarted && _welcomeGo == null && _helpScreen == null)
        {
            FirstDoAfterStart();
            //играем звук приветствия
            PlayHiSound();
        }

        //трансформер фоток с бабблами
        Utils.instance.MovieClips.movieClipTransformer.Do(Time.deltaTime);

        //-Двигаем сцену
        if (_isBackMove)
        {
            if (_moveTo == null)
            {
                //лучше считывать таким образом вместо transform.position иначе будет жрать через раз последний кадр перед Up.
                _swipeSum += _currentSwipeDistance;
                // The target is read from the layer's x as an integer rather than from the
                // transform, so the last frame before mouse-up is not lost.
                _moveTo = (int)_mainLayer.x + _currentSwipeDistance;
                _currentMoveCoord = _mainLayer.x;
            }
            //едем на 1 сцену влево или вправо
            if (!_isFullSceneMove)
            {
                // A Lerp with t = 1 returns the target at once, so a drag follows the finger with
                // no easing.
                _mainLayer.x = Mathf.Lerp(_currentMoveCoord.Value, _moveTo.Value, 1f);
                _currentMoveCoord = null;
                _moveTo = null;
                _isBackMove = false;
                _currentSwipeDistance = 0;
            }
            else // двигаем сразу на 1 и больше сцен
            {
                //взятие позиции сцены к округлению в зависимости от того двигаем ли мы влево или вправо
                float x = _swipeSum > 0 ? Mathf.Ceil(_mainLayer.x) : Mathf.Floor(_mainLayer.x);
                //условие закончить плавное листание и перевести все в целочисленные цифры, иначе будет пересчитываться сцена с учетом последнего целого числа относительно до дроби
                //если прибавлять расстояние в целочисленном аналоге, то фрейморейт будет падать из-за частой отрисовки MovieClip(Space).
                if (x != _moveTo || _moveTo == null)
                {
                    _currentMoveCoord = Mathf.SmoothDamp(_currentMoveCoord.Value, _moveTo.Value, ref _movingSpeed, 0.08f, float.PositiveInfinity, Time.deltaTime);
                    _mainLayer.x = Mathf.Round(_currentMoveCoord.Value);
                    int ind = 0;
                    if (_swipeSum > 0)
                    {
                        ind = -1;
                    }
                    else
                    {
                        ind = 1;
                    }
                    string name = GetSceneName(GetRealSceneIndex(_activeScene + ind)); //имя сцены

                    if (!_isSceneReturn)
                    {
                        //обновляем снежинки
                        R.appManager.UpdateSnowflakes(name);
                    }

                    AddClickEventForBtnGame(_btnGame, name);
                    if (_btnBuy != null)
                    {
                        if (!name.Contains("playground"))
                        {
                            //если не купили анимашки, то и тыкать никуда не нужноооо
                            if (!Purchases.GetItemByName("animals").isInstalled)
                            {
                                _btnBuy.visible = true;
                                RefreshBuyButtonProps(_btnBuy, Ext.Localize("add_animals"));
                            }
                            else
                            {
                                _btnBuy.visible = false;
                            }
                        }
                        else
                        {
                            AddClickEventForBtnGame(_btnGame, name);
                            if (!Purchases.IsFullMiniGamePackage())
                            {
                                _btnBuy.visible = true;
                                RefreshBuyButtonProps(_btnBuy, Ext.Localize("add_games"));
                            }
                            else
                            {
                                _btnBuy.visible = false;
                            }
                        }
                    }
                }
                else
                {
                    EndFullSceneMoving();
                }
            }
        }
        //таймер до анимации зверя
        else if (_waitingTimer != null && _dicAreaAnimals != null && _dicAreaAnimals.ContainsKey(GetSceneName(_activeScene)))
        {
            _waitingTimer -= Time.deltaTime;

            if (_waitingTimer != null && _waitingTimer <= 0)
            {
                // A new Random for each pick is seeded from the clock, and repeated picks are only
                // needed every few seconds.
                Random rnd = new Random();
                int res = rnd.Next(_dicAreaAnimals[GetSceneName(_activeScene)].Count);

                AnimalBase ab = R.animals.GetAnimalByName(_dicAreaAnimals[GetSceneName(_activeScene)][res].name);
                // A playing animal is not interrupted, and the timer stays at or below zero, so
                // another pick is made next frame.
                if (!ab.picture.isPlaying)
                {
                    List<AnimalBase.AnimalState> list = new List<AnimalBase.AnimalState>();
                    list.Add(ab.states.Joy);
                    ab.Play(list); //анимация

                    _waitingTimer = 3;
                }
            }
        }

        //в игровой сцене предлагаем новую игру
        string sceneName = GetSceneName(GetRealSceneIndex(_activeScene));
        if (sceneName.ToLower().Contains("playground"))
        {
            InvitePlayNewGame();
        }
    }

    /// <summary>
    /// OnEnable
    /// </summary>
    protected virtual void OnEnable()
    {
        // подписываемся на предложенных покупок и их ошибочности
        StorePlugin.PurchaseSuccessfulEvent += OnPurchaseSuccessfulInternal;
        StorePlugin.PurchaseSuccessfulEvent += BaseParentsScene.OnPurchaseSuccessful;
        StorePlugin.PurchaseCanceledEvent += BaseParentsScene.OnPurchaseCanceled;
        StorePlugin.PurchaseFailedEvent += BaseParentsScene.OnPurchaseFailed;
        StorePlugin.PurchaseRestoredEvent += OnPurchaseRestoredInternal;
        StorePlugin.PurchaseRestoredEvent += BaseParentsScene.OnPurchaseRestored;
        AppManager.HardBackClickedEvent += OnHardBackClicked;
        LoadingLevel.LoadingLevelObjectsDestroyedEvent += OnLoadingLevelObjectsDestroyed;
    }

    /// <summary>
    /// OnDisable
    /// </summary>
    protected virtual void OnDisable()
    {
        // отписываем выполняемые во время полета классы
        StorePlugin.PurchaseSuccessfulEvent -= OnPurchaseSuccessfulInternal;
        StorePlugin.PurchaseSuccessfulEvent -= BaseParentsScene.OnPurchaseSuccessful;
        StorePlugin.PurchaseCanceledEvent -= BaseParentsScene.OnPurchaseCanceled;
        StorePlugin.PurchaseFailedEvent -= BaseParentsScene.OnPurchaseFailed;
        StorePlugin.PurchaseRestoredEvent -= OnPurchaseRestoredInternal;
        StorePlugin.PurchaseRestoredEvent -= BaseParentsScene.OnPurchaseRestored;
        AppManager.HardBackClickedEvent -= OnHardBackClicked;
        LoadingLevel.LoadingLevelObjectsDestroyedEvent -= OnLoadingLevelObjectsDestroyed;
    }

    #endregion

    protected virtual void FirstDoAfterStart()
    {
        //удаляем заглушку, когда все загрузили
        if (_preloader != null && _preloader.gameObject != null)
        {
            DestroyImmediate(_preloader.gameObject);
        }
    }

    /// <summary>
    /// Создает сцену
    /// </summary>
    /// <param name="sceneIndex">Индекс, 0 - исходя из того, какая сцена выбрана в данный момент, 1 и -1, в зависимости от вектора движения персонажа </param>
    /// <returns> Возвращает Layer, созданной сцены, чтобы можно было регулировать перемещение сцены </returns>
    protected virtual Layer CreateScene(int sceneIndex)
    {
        int getInd = GetRealSceneIndex(_activeScene + sceneIndex);
        string scene = _backList[getInd];

        // если такая сцена уже создана - возвращаем ссылку
        if (_mainLayer.ChildLayersContains(scene))
        {
            return _mainLayer.GetChildLayerByName(scene);
        }

        // если сцены не было - создаем новую
        Layer sceneLayer = new Layer(scene, LayerType.MainLayer); // лес, игры, партнерские - слои для каждой сцены
        Layer backgroundLayer = new Layer("background", LayerType.BackLayer); // слой для фона сцены

        MovieClip back = new MovieClip(string.Format("{0}:{1}", _swfPrefix, scene));
        back.name = scene;

        backgroundLayer.AddMovieClip(back);
        back.SetZeroPointOnScreen(-Screen.width / 2, -back.GetSizeOnScreen().y / 2f); //парируем заднюю
        back.SetPositionOnScreen(Screen.width / 2, Screen.height / 2);                //выставляем его на сцену
        // The test uses the width scaled by whichever of scale and 1/scale is larger, so a
        // background over 1000 px by that measure counts as a full scene and gets a name plate.
        if ((back.width * (_scaleX < 1f ? 1f / _scaleX : _scaleX)) > 1000f)
        {
            GetNamePlate(backgroundLayer, backgroundLayer.y, backgroundLayer.width, scene);
        }
        //а теперь в зависимости от документа выставляем на сцену
        sceneLayer.AddChildLayer(backgroundLayer);

        //красиво выставляем относительно активной сцены
        int x = 0;
        if (!_baseWidthOfBacks.ContainsKey(scene))
        {
            _baseWidthOfBacks.Add(scene, sceneLayer.width); //узнаем узнаем ширину сцены
        }

        //лес уже создан одной сценой
        if (_mainLayer.childLayers.Count != 0)
        {
            if (sceneIndex < 0)
            {
                //случай с -1
                x = (int)_mainLayer.GetChildLayerByName(_backList[GetRealSceneIndex(getInd + 1)]).x - (int)_baseWidthOfBacks[scene];
            }
            else
            {
                string tempName = _backList[GetRealSceneIndex(getInd - 1)];
                // A scene to the right starts where the scene before it ends: that scene's x plus
                // its stored width.
                x = (int)_mainLayer.GetChildLayerByName(tempName).x + (int)_baseWidthOfBacks[tempName];
            }
        }
        else //иначе регулируем активную сцену
        {
            // The first scene created becomes active at x = 0, and the others are laid out
            // relative to it.
            _activeScene = getInd;
            x = 0;
        }

        sceneLayer.x = x;

        sceneLayer.mouseChildrenEnabled = true;

        //добавляем сцену в основной слой
        try
        {
            _mainLayer.AddChildLayer(sceneLayer);
        }
        catch (Exception)
        {
            Debug.LogError(string.Format("error. cannot add back '{0}'", back.name));
        }

        // кусты - то, что впереду, находясь на той же сцене ( будет пара нюансов с появлением зверей  )
        // в кусты обязательно должна заходить сцена, во избежании отставания
        // больше слоев - больше фрейморейт
        CreateBushes(backgroundLayer, back);

        //события мыши для переключения фоток 
        sceneLayer.addEventListener(MouseEvent.MOUSE_DOWN, OnBackMouseDown);
        sceneLayer.addEventListener(MouseEvent.MOUSE_MOVE, OnBackMouseMove);
        sceneLayer.addEventListener(MouseEvent.MOUSE_UP, OnBackMouseUp);

        Layer animalsLayer = new Layer("animals", LayerType.GameLayer);
        //создание игровых
        bool notMiniGame = false; //НЕ игровые сцены
        if (!scene.Contains("playground"))
        {
            notMiniGame = true;
            AddAnimals(animalsLayer, back, scene); //добавляем зверей
        }
        else
        {
            notMiniGame = false;
            //читаем карту элементов
            AddGameMenuItems(animalsLayer, back);
            //добавляем дорожку к меню
            CreateFootpath(backgroundLayer, back, animalsLayer.numChildren);
            //добавляем елочку, если есть новогодний сезон
            if (scene.Contains("playground_2"))
            {
                AddXmasTree(animalsLayer, back);
            }
        }

        sceneLayer.AddChildLayer(animalsLayer);

        //создаем именную таблицу для леса
        if (back.width * (_scaleX < 1f ? 1f / _scaleX : _scaleX) > 1000f && _uiLayer == null) //только для первой сцены
        {
            _uiLayer = new Layer("ui", LayerType.UILayer);
            AddButtons(_uiLayer, new MovieClip(string.Format("{0}:{1}", _swfPrefix, "btnMap")));
            if (_btnBuy != null)
            {
                //если купили анимашки вперды, то скрываем кнопочку
                if (Purchases.GetItemByName("animals").isInstalled && notMiniGame)
                {
                    _btnBuy.visible = false;
                }
                //аналогично миниигрки
                if (Purchases.IsFullMiniGamePackage() && !notMiniGame)
                {
                    _btnBuy.visible = false;
                }

                if (notMiniGame)
                {
                    RefreshBuyButtonProps(_btnBuy, Ext.Localize("add_animals"));
                }
                else
                {
                    RefreshBuyButtonProps(_btnBuy, Ext.Localize("add_games"));
                }
            }

            //обработка свайпа, если будет мулить по кнопке управления -.-'
            _uiLayer.addEventListener(MouseEvent.MOUSE_MOVE, OnBackMouseMove);
            _uiLayer.addEventListener(MouseEvent.MOUSE_UP, OnBackMouseUp);

            _stage.addChild(_uiLayer);
        }

        return sceneLayer;
    }

    /// <summary>
    /// Кусты и их размещения регулированная по точкам
    /// </summary>
    /// <param name="target"> Цель - слой, куда добавлять кусты </param>
    /// <param name="back"> Цель - где находятся кусты </param>
    protected virtual void CreateBushes(Layer target, MovieClip back)
    {
        // находим кусты, ближе к концу, чтобы они перекрывали содержимое
        for (int i = 0; i < back.numChildren; ++i)
        {
            MovieClip bush = back.getChildAt<MovieClip>(i);

            // не кусты, и либо такой куст уже есть на сцене обойдемся
            if (bush == null || !bush.name.StartsWith("bush_")) continue;

            try
            {
                // имя куста
                string bushPosString = bush.name.Replace("bush_", string.Empty);
                string[] bushPos = bushPosString.Split('_');
                string bushName = bush.name;

                // 1000 means a scale of 1.0. An optional third part of the name gives the scale
                // times 1000, so 500 halves the bush and that part is cut from the symbol name.
                float scale = 1000f;
                if (bushPos.Length > 2)
                {
                    float.TryParse(bushPos[2], out scale);
                    bushName = bushName.Remove(bush.name.LastIndexOf("_"));
                }

                // получаем куст
                MovieClip b = Utils.instance.MovieClips.GetMovieClip(_swfPrefix, bushName, MovieClipUtils.ScaleType.UIElement);

                // выставляем по месту
                Vector2 percentPos = bush.GetPercentPositionOnScene(R.targetSwfResolution);
                bush.SetPositionOnScreen(Screen.width * percentPos.x, Screen.height * percentPos.y);
                b.x = bush.x;
                b.y = bush.y + target.y;
                b.SetScale(R.interScreenScale, true);
                b.stopAll();

                //субмивижн отключить
                //конструктор был, используем поиск и в меню
                b.mouseChildrenEnabled = false;
                b.buttonMode = true;

                //домасштабировать, если куст нужно уменьшить scale/1000f
                b.SetScale(scale / 1000f, true);

                //внести на сцену слой кустов.
                target.AddMovieClip(b);
            }
            catch (Exception e)
            {
                D.LogWarning(e.ToString());
            }
        }
    }

    /// <summary>
    /// Дорожка к меню минигеймов
    /// </summary>
    /// <param name="target">Цель - сцена, куда добавлять дорожку</param>
    /// <param name="back">Цель - исходя из анкера, судя по названию складируем сюда дорожку </param>
    /// <param name="miniGamesCount"></param>
    protected virtual void CreateFootpath(Layer target, MovieClip back, int miniGamesCount = 1)
    {
        if (!back.name.ToLower().Contains("playground"))
        {
            return;
        }
        //берем из анкера все что отсылается 
        for (int i = 0; i < back.numChildren; ++i)
        {
            MovieClip fp = back.getChildAt<MovieClip>(i);

            if (fp == null || !fp.name.StartsWith("footpath")) continue;

            //получаем спрайт и маштабируем
            MovieClip fps = Utils.instance.MovieClips.GetMovieClip(_swfPrefix, AppManager.SeasonPrefix + fp.name, MovieClipUtils.ScaleType.BackGround);
            // The path frame is chosen by the number of game icons, and the caller passes the
            // count of children in the animals layer.
            fps.gotoAndStop("step_" + miniGamesCount);
            fps.colorTransform = new Color(1f, 1f, 1f, 1f); //при отсутствии - спрайт не видно

            Vector2 percentPos = fp.GetPercentPositionOnScene(R.targetSwfResolution); //позиция анкера по процентам
            target.AddMovieClip(fps);
            fps.SetPositionOnScreen(Screen.width * percentPos.x, Screen.height * percentPos.y);
            fps.scaleY *= R.interScreenScale; //домасштабируем, чтобы адаптировалась 
        }
    }

    /// <summary>
    /// Возвращает индекс сцены по массиву
    /// </summary>
    protected virtual int GetRealSceneIndex(int input)
    {
        // This wraps only one lap below zero: -1 becomes Count - 1, but an input of -Count - 1 or
        // lower stays negative.
        if (input < 0)
        {
            return input + _backList.Count;
        }
        else
        {
            // Positive indices wrap by modulo, so Count maps to 0 and Count + 2 maps to 2.
            return input % _backList.Count;
        }
    }

    /// <summary>
    /// Возвращает имя сцены по ее индексу
    /// </summary>
    protected virtual string GetSceneName(int sceneIndex)
    {
        int ind = GetRealSceneIndex(sceneIndex);
        return _backList[ind];
    }

    /// <summary>
    /// Возвращает индекс сцены по ее имени
    /// </summary>
    protected virtual int GetSceneIndex(string sceneName)
    {
        int index = 0;
        for (int i = 0; i < _backList.Count; ++i)
        {
            if (_backList[i] == sceneName)
            {
                index = i;
                break;
            }
        }
        return index;
    }

    /// <summary>
    /// Удаление сцены
    /// </summary>
    /// <param name="sceneIndex"></param>
    protected virtual void DeleteScene(int sceneIndex)
    {
        if (_mainLayer.ChildLayersContains(GetSceneName(sceneIndex)))
        {
            _mainLayer.DeleteChildLayer(GetSceneName(sceneIndex));
        }
    }

    /// <summary>
    /// Как только выбрали сцену и успешно отобразили и удалить сцены не выбранные остальные
    /// </summary>
    protected virtual void DeleteAdditionalScenes()
    {
        int index = 2;
        while (true)
        {
            // Scenes two or more steps away from the active one are deleted in both directions
            // until neither side holds a created scene; the neighbours at -1, 0 and +1 are kept.
            if (!_mainLayer.ChildLayersContains(GetSceneName(_activeScene + index)) && !_mainLayer.ChildLayersContains(GetSceneName(_activeScene - index)))
            {
                break;
            }
            if (_mainLayer.ChildLayersContains(GetSceneName(_activeScene + index)))
            {
                DeleteScene(_activeScene + index);
                // The animals entry is removed after its layer, so the animation timer never picks
                // an animal from a deleted scene.
                if (_dicAreaAnimals != null && _dicAreaAnimals.ContainsKey(GetSceneName(_activeScene + index)))
                {
                    _dicAreaAnimals.Remove(GetSceneName(_activeScene + index));
                }
            }
            if (_mainLayer.ChildLayersContains(GetSceneName(_activeScene - index)))
            {
                DeleteScene(_activeScene - index);
                if (_dicAreaAnimals != null && _dicAreaAnimals.ContainsKey(GetSceneName(_activeScene - index)))
                {
                    _dicAreaAnimals.Remove(GetSceneName(_activeScene - index));
                }
            }
            index++;
        }
    }

    /// <summary>
    /// Именная табличка вверху
    /// </summary>
    /// <param name="target">Куда действовать</param>
    /// <param name="backY"> Путь до местонахождения таблички</param>
    /// <param name="backWidth">Передаем ширину бекграунда, чтобы именная табличка была по центру</param>
    /// <param name="sceneName">Имя сцены, от которой зависит считывание какую именную табличку загружать</param>
    protected virtual MovieClip GetNamePlate(Layer target, float backY, float backWidth, string sceneName)
    {
        string name = string.Empty;
        //соответствующие буквам области
        foreach (string nat in _namePlates)
        {
            if (sceneName.Contains(nat.ToLower()))
            {
                name = nat;
                break;
            }
        }

        MovieClip ret = null;
        //по человечески
        if (!sceneName.Contains("playground"))
        {

            // Throws if the matched plate name is not an AreaENum member or is empty.
            AnimalBase.AreaENum enumIndex = (AnimalBase.AreaENum)(int)Enum.Parse(typeof(AnimalBase.AreaENum), name);

            ret = R.nameplatesManager.GetNamePlate(name.ToLower(),
                NamePlatesManager.NamePlateType.Top,
                enumIndex, NamePlatesManager.TriangleType.None);
        }
        else //тоже самое, но для игровых сцен
        {
            ret = R.nameplatesManager.GetNamePlate(name.ToLower(),
                NamePlatesManager.NamePlateType.Top,
                AppManager.IsXmas ? AnimalBase.AreaENum.Christmas : AnimalBase.AreaENum.Wood, NamePlatesManager.TriangleType.None);
        }

        //выставляем относительно сцены
        ret.x = Mathf.Round(backWidth / 2f);
        target.AddMovieClip(ret);
        //также по парируем
        ret.y -= target.y / _scaleX;
        ret.y += ret.height / 2f;

        return ret;
    }

    /// <summary>
    /// Для сцен без миниигорек, где нет карты всяких верменей, флажков и тд, но есть znaki - зверюшки
    /// </summary>
    /// <param name="target">Куда будем размещать зверей</param>
    /// <param name="map">Карта, где нужно искать анимашки</param>
    /// <param name="sceneName">Чтобы сохранить в словарь индексы зверей</param>
    protected virtual void AddAnimals(Layer target, MovieClip map, string sceneName)
    {
        // обрабатываем найденных зверей
        for (int i = 0; i < map.numChildren; ++i)
        {
            MovieClip child = map.getChildAt<MovieClip>(i);

            // не зверь
            if (!child.name.StartsWith("animal_")) continue;

            try
            {
                //добавление игрового зверя
                // имя == имени анкера, только без префикса "animal_"
                MovieClip childGame = R.animals.GetAnimalByName(child.name.Replace("animal_", string.Empty)).GetMovieClip();

                // добавляем на сцену
                AddAnimal(target, child, childGame);

                // вешаем клики
                childGame.addEventListener(MouseEvent.CLICK, OnAnimalClick);
                childGame.addEventListener(MouseEvent.MOUSE_DOWN, OnAnimalDown);

                //для анимации по таймеру
                if (_dicAreaAnimals == null)
                {
                    _dicAreaAnimals = new Dictionary<string, List<MovieClip>>();
                }
                if (!_dicAreaAnimals.ContainsKey(sceneName))
                {
                    _dicAreaAnimals.Add(sceneName, new List<MovieClip>());
                }
                _dicAreaAnimals[sceneName].Add(childGame);

            }
            catch (Exception er)
            {
                Debug.LogWarning(er.ToString());
            }
        }

        //чищаем карту
        for (int i = map.numChildren - 1; i >= 0; --i)
        {
            MovieClip child = map.getChildAt<MovieClip>(i);
            if (child.name.StartsWith("animal_"))
            {
                map.removeChildAt(i);
            }
        }
    }

    /// <summary>
    /// Зверей нужно регулировать в данных уровнях, чтобы адаптироваться под пол мира и ставить мивижн офф
    /// </summary>
    /// <param name="target"></param>
    /// <param name="anchor"></param>
    /// <param name="animal"></param>
    protected virtual void AddAnimal(Layer target, MovieClip anchor, MovieClip animal)
    {
        // вычисляет позицию
        Vector2 percentPos = anchor.GetPercentPositionOnScene(R.targetSwfResolution); //позиция где должны быть извержи по процентам
        target.AddMovieClip(animal);
        // перемещает зверя
        animal.SetPositionOnScreen(Screen.width * percentPos.x, Screen.height * percentPos.y);
        animal.SetScale(R.interScreenScale, true); //регулируем раз. 800 * 0.25 => 200 * 1.25 = 250 вертикальная

        //стоп
        animal.stopAll();

        //фиксим события
        //экономим ЦПУ
        animal.mouseChildrenEnabled = false;
        animal.buttonMode = true;

        //hippo watter
        MovieClip hippoWater = null;
        if (animal.name.ToLower().Contains("hippo"))
        {
            hippoWater = Utils.instance.MovieClips.GetMovieClip(_swfPrefix, "hippo_water", MovieClipUtils.ScaleType.UIElement);

            hippoWater.SetScale(0.25f, false);
            hippoWater.SetScale(R.interScreenScale, true);

            if (hippoWater != null)
            {
                //добавляем в слои
                target.AddMovieClip(hippoWater);
            }

            Vector2 posAm = animal.GetPositionOnScreen();
            hippoWater.SetPositionOnScreen(posAm.x - animal.GetSizeOnScreen().x * 0.05f,
                        posAm.y + animal.GetSizeOnScreen().y * 0.35f);
        }
    }

    /// <summary>
    /// Добавляет елочку в фантазийный лес новогодней версии
    /// </summary>
    protected virtual void AddXmasTree(Layer target, MovieClip map)
    {
        if (!AppManager.SeasonPrefix.Contains("xmas"))
        {
            return;
        }

        // определяем на каком анкере это зверь может быть размещен
        MovieClip ch = map.getChildByName<MovieClip>("minigame_4"); //елочку будем размещать против 4 минигоры

        Vector2 percentPos = ch.GetPercentPositionOnScene(R.targetSwfResolution);

        MovieClip child = Utils.instance.MovieClips.GetMovieClip(_swfPrefix, "xmas_tree", MovieClipUtils.ScaleType.BackGround);
        target.AddMovieClip(child);
        child.SetScale(R.interScreenScale, true);
        child.SetPositionOnScreen(Screen.width * percentPos.x, Screen.height * percentPos.y);
    }

    /// <summary>
    /// Игровые конусы
    /// </summary>
    /// <param name="target">Цель</param>
    /// <param name="map">Карта разности</param>
    protected virtual void AddGameMenuItems(Layer target, MovieClip map)
    {
        // по названию сцены определяем позицию
        string[] sceneNameParts = map.name.Split(new char[] { '_' });
        int posInList = -1;

        // должны быть части, последняя - номер, идущий с 1, начинаем мы с -1, где -1 == возвращение назад
        if (sceneNameParts.Length > 1 && !int.TryParse(sceneNameParts[sceneNameParts.Length - 1], out posInList))
            //если возврат назад
            return;

        // The page number in the name counts from 1: page 1 maps to 0 and page 2 to 5.
        posInList = (posInList - 1) * GAME_COUNT_ON_PAGE;
        int end = posInList + GAME_COUNT_ON_PAGE - 1;
        // With 5 items per page, page 2 covers items 5 to 9, and the end is capped at the last
        // item when the list is shorter.
        if (end >= _lstGameItem.Count - 1)
        {
            end = _lstGameItem.Count - 1;
        }
        //для addChild
        DisplayObjectContainer.depreciatedInvalidateMatrixAfterAddChild = true;

        // обрабатываем зверей
        for (int i = 0; i < map.numChildren; ++i)
        {
            // Stops once the page runs out of games, leaving the remaining anchors empty.
            if (posInList > end) break;

            // анкерритус
            MovieClip child = map.getChildAt<MovieClip>(i);

            // не минигейм
            if (!child.name.StartsWith("minigame_")) continue;

            // получаем игрушку, соответствующую анкеру
            //получаем зверя: родительский фоник, проекция и тд
            string goName = _lstGameItem[posInList].name;

            string folder = "i_" + goName;
            if (goName.ToLower().Contains("ABC".ToLower()))
            {
                folder = string.Format("i_abc_{0}", Localization.activeLanguage.pathToFont.ToLower()); //РУС - не _dove_
            }

            MovieClip child2 = Utils.instance.MovieClips.GetMovieClip(_swfPrefix, folder, MovieClipUtils.ScaleType.UIElement);

            // определяет позицию
            Vector2 percentPos = child.GetPercentPositionOnScene(R.targetSwfResolution);

            // добавляет зверя
            target.AddMovieClip(child2);

            // останавливает просчет зверя в ожидании
            child2.stopAll();
            child2.SetScale(R.interScreenScale, true);
            child2.SetPositionOnScreen(Screen.width * percentPos.x, Screen.height * percentPos.y - child2.GetSizeOnScreen().y / 2f);

            // зверька уже неактивным не делать - он же будет как в избранных
            //экономим ЦПУ чуть чуть
            child2.mouseChildrenEnabled = false;
            child2.buttonMode = true;

            child2.name = goName;
            posInList++;

            //если минигейм, а не песочница, то ставим ленточки по флагу при первом появлении
            if (child2.getChildByName<MovieClip>("icon") != null)
            {
                MovieClip anchorRibbon = child2.getChildByName<MovieClip>("icon").getChildByName<MovieClip>("ribbon_anchor");
                if (goName.ToLower().Contains("ABC".ToLower()) && GameSettings.instance.GetBoolean("Ribbons/ABC", false))
                {
                    new RibbonIcon(anchorRibbon, RibbonIcon.Type.CORNER);
                }
                else if (goName.ToLower().Contains("Coloring".ToLower()) && GameSettings.instance.GetBoolean("Ribbons/Coloring", false))
                {
                    new RibbonIcon(anchorRibbon, RibbonIcon.Type.CROSS);
                }
                else if (goName.ToLower().Contains("Digits".ToLower()) && GameSettings.instance.GetBoolean("Ribbons/Digits", false))
                {
                    new RibbonIcon(anchorRibbon, RibbonIcon.Type.CORNER);
                }
            }

            //ставим именные таблички категории игр
            MovieClip nameplateAnchor = child2.getChildByName<MovieClip>("nameplate");
            if (nameplateAnchor != null)
            {
                MovieClip nameplate = R.nameplatesManager.GetNamePlate(goName, NamePlatesManager.NamePlateType.Title,
                    AnimalBase.AreaENum.Wood, NamePlatesManager.TriangleType.None);
                nameplateAnchor.addChild(nameplate);
                nameplate.SetScale(1f, false);
            }

            //вешаем события
            bool isInstalled = Purchases.GetItemByName(child2.name).isInstalled || Purchases.IsFullVersion();
            if (isInstalled)
            {
                child2.addEventListener(MouseEvent.CLICK, StartGame);
            }
            else
            {
                // An alpha below 1 marks a locked game; OnIconDown and OnIconUp use this to choose
                // the parental gate over the tap animation.
                child2.alpha = 0.3f;
                child2.addEventListener(MouseEvent.CLICK, OnParentsClick);
            }

            child2.addEventListener(MouseEvent.MOUSE_DOWN, OnIconDown);
            child2.addEventListener(MouseEvent.MOUSE_UP, OnIconUp);
        }
    }

    /// <summary>
    /// Все кнопочки
    /// </summary>
    /// <param name="target">Куда добавляем</param>
    /// <param name="map">Карта фона, где берем все кнопочки</param>
    protected virtual void AddButtons(Layer target, MovieClip map)
    {
        /* Back - home
         * Game - minigames
         * Next, Back, Tips, Prev
         */
        TryAddButton(target, map, "Prev", MouseEvent.CLICK, OnBtnBackClick);
        TryAddButton(target, map, "Next", MouseEvent.CLICK, OnBtnNextClick);
        TryAddButton(target, map, "Back", MouseEvent.CLICK, OnBtnBackclick);
        TryAddButton(target, map, "Game", MouseEvent.CLICK, OnBtnGameClick);
        TryAddButton(target, map, "Tips", MouseEvent.CLICK, OnBtnTipsClick);
        //кнопка-крошка для покупки
        if (!Purchases.IsFullVersion())
        {
            MovieClip anch = map.getChildByName<MovieClip>("btn_add");
            _btnBuy = Utils.instance.MovieClips.GetMovieClip("Flash/Buttons/buttons_4_2.swf", "addanimals", MovieClipUtils.ScaleType.UIElement);
            _btnBuy.gotoAndStop("button");
            target.AddMovieClip(_btnBuy);
            Vector2 percentPos = anch.GetPercentPositionOnScene(R.targetSwfResolution);
            _btnBuy.SetPositionOnScreen(Screen.width * percentPos.x, Screen.height * percentPos.y);

            _btnBuy.FixMouseEvents();
            _btnBuy.addEventListener(MouseEvent.CLICK, OnParentsClick);
            _btnBuy.addEventListener(MouseEvent.MOUSE_DOWN, OnParentsDown);
            _btnBuy.addEventListener(MouseEvent.MOUSE_UP, OnParentsUp);
        }

        FillMainBacks();

        //кнопки переходов по сценам
        _lstPageBtns = new List<MovieClip>();
        if (Purchases.IsFullVersion())
        {
            for (int i = 0; i < _mainBacks.Count; i++)
            {
                MovieClip b = Utils.instance.MovieClips.GetMovieClip("Flash/Buttons/buttons_4_2.swf", "pageb", MovieClipUtils.ScaleType.UIElement);
                b.gotoAndStop("button");
                // The 0.7 scale is applied first so that sizeX records the spacing width before
                // the scale for this screen replaces it.
                b.SetScale(0.7f, true); //нужно, чтобы старые символы были на своем месте
                _uiLayer.AddMovieClip(b);
                float sizeX = b.GetSizeOnScreen().x;
                b.SetScale(R.interScreenScale, true);
                // The pages are centred as a row: N buttons at the final scale plus N - 1 gaps of
                // the pre-scale width.
                float startPointX = (Screen.width - ((b.GetSizeOnScreen().x * _mainBacks.Count) + (sizeX * (_mainBacks.Count - 1)))) / 2f;
                // Each button is placed at the centre of slot i; with sizeX = 20, a final width of
                // 30 and i = 0, s = start + 50 - 15 - 20 = start + 15.
                float s = startPointX + ((i + 1) * (sizeX + b.GetSizeOnScreen().x)) - b.GetSizeOnScreen().x / 2f - sizeX;
                b.SetPositionOnScreen(s, Screen.height * 0.97f);
                b.addFrameScript("button", StopPageBtnAnim);
                b.gotoAndPlay("fadein");
                _lstPageBtns.Add(b);
            }
            SetPageBtnActive(_activeScene);
        }
    }

    private void StopPageBtnAnim(CEvent e)
    {
        MovieClip pb = e.currentTarget as MovieClip;
        pb.stopAll();
    }

    /// <summary>
    /// Лес есть коренной, а есть добавленный в него из-за баблов
    /// </summary>
    protected virtual void FillMainBacks()
    {
        //заполняем "большие кнопочки" исключая оттуда шарики
        _mainBacks = new List<string>();
        foreach (string sn in _backList)
        {
            // Names with no '_', or with a numeric last part, count as main scenes that get a page
            // dot; other names are bubble scenes.
            if (sn.Contains("_"))
            {
                string[] sns = sn.Split('_');
                int temp = 0;
                if (Int32.TryParse(sns[sns.Length - 1], out temp))
                {
                    _mainBacks.Add(sn);
                }
            }
            else
            {
                _mainBacks.Add(sn);
            }
        }
    }

    /// <summary>
    /// Устанавливает активную кнопку страницы
    /// </summary>
    protected virtual void SetPageBtnActive(int sceneIndex)
    {
        if (!Purchases.IsFullVersion())
        {
            return;
        }

        string sceneName = GetSceneName(GetRealSceneIndex(sceneIndex));

        // A scene that is not a main back, such as a bubble scene without a trailing number, has
        // no page button, so none is lit.
        int pageIndex = _mainBacks.IndexOf(sceneName);
        MovieClip tap = pageIndex < 0 ? null : _lstPageBtns[pageIndex];
        if (tap != null)
            tap.gotoAndStop("tap");

        //дизейблим остальные кнопки
        foreach (MovieClip pb in _lstPageBtns)
        {
            if (pb != tap)
            {
                pb.gotoAndStop("button");
            }
        }
    }

    /// <summary>
    /// Обновление настроек "Добавить анимашки"
    /// </summary>
    /// <param name="button"></param>
    private void RefreshBuyButtonProps(MovieClip button, string buttonText = null)
    {
        if (button == null)
        {
            return;
        }

        const string BTN = "Flash/Buttons/buttons_4_2.swf";

        TextField textToModify = button.getChildByName<MovieClip>("txt").getChildByName<TextField>("txt");
        textToModify.textFormat = Utils.instance.Fonts.Find(textToModify.textFormat);

        if (buttonText != null)
        {
            textToModify.text = buttonText;
        }

        //ставим плюс
        MovieClip plusAnchor = button.getChildByName<MovieClip>("plus_anchor");
        MovieClip plus = plusAnchor.getChildAt<MovieClip>(0);
        if (plus != null)
        {
            plusAnchor.removeChildAt(0);
            plus = null;
        }

        plus = Utils.instance.MovieClips.GetMovieClip(BTN, "plus", MovieClipUtils.ScaleType.None);
        plusAnchor.addChild(plus);

        float generalWindow = plus.width * 0.4f;
        // The plus sits left of the centred text with a gap of 0.4 of its own width.
        plus.x = -(plus.width * 0.5f + generalWindow + textToModify.width / 2f);

        // тень
        MovieClip shadowAnchor = button.getChildByName<MovieClip>("bg_anchor");
        MovieClip shadow = shadowAnchor.getChildAt<MovieClip>(0);
        if (shadow != null)
        {
            shadowAnchor.removeChildAt(0);
            shadow = null;
        }

        shadow = Utils.instance.MovieClips.GetMovieClip(BTN, "addanimals_bg", MovieClipUtils.ScaleType.None);
        shadowAnchor.addChild(shadow);
        if (Debug.isDebugBuild)
        {
            shadow.alpha = 0.5f;
        }
        else
        {
            // In release builds the shadow is all but invisible, and it only widens the hit area.
            shadow.alpha = 0.01f;
        }
        shadow.x = -(plus.width + generalWindow) / 2f;
        // The shadow is centred vertically on the button's bounds, and its width covers the plus,
        // the gap and the text.
        shadow.y = (button.getBounds(button).top + button.getBounds(button).bottom) / 2f;

        shadow.scaleX = (plus.width + generalWindow + textToModify.width) / shadow.width;
        shadow.scaleY = (plus.height / shadow.height);
    }

    /// <summary>
    /// Получить нужную кнопочку
    /// </summary>
    /// <param name="map">Карта</param>
    /// <param name="name">Название</param>
    /// <param name="percentPos">Когда выставляем на сцену, то по процентам выставляем</param>
    protected virtual MovieClip GetButton(MovieClip map, string name, out Vector2 percentPos)
    {
        MovieClip child = null;
        percentPos = Vector2.zero;

        if (map.getChildByName<MovieClip>(string.Format("btn_{0}", name)) != null)
        {
            MovieClip ch = map.getChildByName<MovieClip>(string.Format("btn_{0}", name)); //за ним будут ползать

            // ищет кнопку
            if (name == "Back")
            {
                child = R.buttons.GetButtonByName("home").GetMovieClip();
            }
            else
            {
                child = R.buttons.GetButtonByName(name.ToLower()).GetMovieClip(); //а есть внутренний, отдельный, который будем рисовать
            }

            percentPos = ch.GetPercentPositionOnScene(R.targetSwfResolution);
            child.x = ch.x;
            child.y = ch.y;

            // фиксим события мыши с нативной выборкой по спрайту
            child.FixMouseEvents();
        }
        return child;
    }

    protected virtual void TryAddButton(Layer target, MovieClip map, string name, string type, EventDispatcher.EventCallback evFunc)
    {
        Vector2 percentPos;
        MovieClip child = GetButton(map, name, out percentPos);
        if (child != null)
        {
            child.addEventListener(type, evFunc);
            target.AddMovieClip(child);
            child.SetPositionOnScreen(Screen.width * percentPos.x, Screen.height * percentPos.y);
        }
    }

    /// <summary>
    /// Нажатие на заднюю фотку - фантазийный лес
    /// </summary>
    protected virtual void OnBackMouseDown(CEvent e)
    {
        //стартовый экран скрывает выбор зверей
        if (!_isGameStarted)
        {
            return;
        }

        //Если двигается фон и кто то вдруг решил заново нажать еще раз на другую сцену
        if (_isBackMove)
        {
            // A new press during a move snaps the layer to its target and completes that move
            // first.
            _mainLayer.x = Mathf.Round((float)(int)_moveTo);
            EndFullSceneMoving();
        }

        _isBackMouseDown = true;
        _lastMouseMoveX = (int)((e as MouseEvent).stageX);
    }

    /// <summary>
    /// Перемещение мыши по фоне - фантазийный лес
    /// </summary>
    protected virtual void OnBackMouseMove(CEvent e)
    {
        if (_isBackMouseDown)
        {
            //Сохранение позиции в зависимости от смещении мыши в момент нажатия +> swipe next
            int xPos = Mathf.FloorToInt(((MouseEvent)e).stageX);
            _currentSwipeDistance = Mathf.RoundToInt(xPos - _lastMouseMoveX);

            //регулируем сокрытие при свайпах с кнопок ui
            if (Mathf.Abs(_currentSwipeDistance) < 20 * R.scale && !_isMouseMove)
            {
                return;
            }

            _isMouseMove = true;

            //регулировка плавности анимации по времени
            _movingSpeed = Mathf.Abs(_currentSwipeDistance) / Time.deltaTime;

            // When the scene the drag is heading for is narrower than 1000 px, the one past it is
            // created early so no gap shows.
            if (_swipeSum != 0 && (((DisplayObject)((Layer)_mainLayer.GetChildLayerByName(GetSceneName(_activeScene - (_swipeSum / Mathf.Abs(_swipeSum)))))).width < 1000)) //если билиотечная сцена меньше 1к пикселей
            {
                //создание сцен на 2 позиции дальше
                CreateScene(_swipeSum / Mathf.Abs(_swipeSum) * -2);
            }

            _lastMouseMoveX = xPos;
            _isBackMove = true;
        }
    }

    /// <summary>
    /// Конец запуска мыши фантазийный лес, рвет в клочья смесь типов mouseUp, mouseLeave, mouseUpInside
    /// в том числе от свайпов с главного экрана - фантазийный лес
    /// </summary>
    protected virtual void OnBackMouseUp(CEvent e)
    {
        //таким образом будем регулировать пробивной таймер, если будем юзать и zoom'ать
        if (!_isMouseMove)
        {
            _isBackMouseDown = false;
            _isMouseMove = false;
            return;
        }

        _isBackMouseDown = false;
        _isMouseMove = false;

        //чтобы не листало фон при бомбическом свайпе с сохранением позиционной заторможенности
        // A flick released before Update has added its move to the sum is no swipe yet.
        if (_movingSpeed < 400 || _swipeSum == 0)
        {
            //свайп закончен не у края экрана, либо свайпа не было
            if ((_lastMouseMoveX < _baseWidthOfBacks[GetSceneName(_activeScene)] - 10f && _lastMouseMoveX > 1) || _swipeSum == 0)
            {
                //короткий свайп - возвращаем сцену
                if (Mathf.Abs(_swipeSum) < 300)
                {
                    _isBackMove = true;
                    _isSceneReturn = true;
                    InitializeFullSceneMoving(false);
                }
                else
                {
                    _isBackMove = true;
                    InitializeFullSceneMoving(false);
                }
            }
            else
            {
                _isBackMove = true;
                InitializeFullSceneMoving(false);
            }
        }
        else
        {
            //мощное перемещение свайпом
            _isBackMove = true;
            InitializeFullSceneMoving(false);
        }

        _lastMouseMoveX = 0;
    }

    /// <summary>
    /// Перемещение на 1 и более сцен. По-дефолту сбрасывается лес, но если кнопочками - тогда остается, но в обоих случаях, надо проинициализировать
    /// </summary>
    protected virtual void InitializeFullSceneMoving(bool isBtn)
    {
        //Звук листания радуги бомбическое
        R.soundManager.AddAndPlay(Ext.Localize(_swipeSoundKey), false, false, SoundType.SoundTypes.Sound, true);

        _isFullSceneMove = true;
        if (!_isSceneReturn)
        {
            Clearclickedanimal();
            if (_bubble != null)
            {
                DisplayObjectContainer dc = _bubble.parent;
                dc.removeChild(_bubble);
                // Removed from both the parent and the stage, because the bubble may sit directly
                // on the stage.
                _stage.removeChild(_bubble);
                _bubble = null;
            }
            //чутка генерим других зверюшек
            CreateNecessaryScenes();


            //У нас все сцены = 1, если меньшую сцену (фон) больше 1т пикселей, то если условный индекс 1 сцены меньше 1т, чтобы она не 
            //становилась активной, читаем
            if (_swipeSum > 0)
            {
                // A positive swipe sum means the forest was dragged right, towards the previous
                // scene. The remaining distance is the width of the active scene minus what has
                // already been dragged: a width of 1024 and a sum of 300 gives 724.
                _currentSwipeDistance = (int)_baseWidthOfBacks[GetSceneName(_activeScene)] - _swipeSum;
            }
            else
            {
                // For a leftward drag, with a width of 1024 and a sum of -300, this gives -(1024 -
                // 300) = -724.
                _currentSwipeDistance = -1 * ((int)_baseWidthOfBacks[GetSceneName(_activeScene)] + _swipeSum);
            }

            // A neighbouring scene narrower than 1000 px after scaling cannot become active on its
            // own, so the move is stretched across it as well, and the active index is shifted now
            // by one step.
            if (_baseWidthOfBacks[GetSceneName(_activeScene - (_swipeSum / Mathf.Abs(_swipeSum)))] / _scaleX < 1000f)
            {
                _currentSwipeDistance += (_swipeSum / Mathf.Abs(_swipeSum)) * (int)_baseWidthOfBacks[GetSceneName(_activeScene - (_swipeSum / (Mathf.Abs(_swipeSum))))];
                // EndFullSceneMoving shifts the index by one more step, so the total move covers
                // two scenes.
                _activeScene -= (_swipeSum / Mathf.Abs(_swipeSum));
            }
        }
        else
        {
            // A return undoes exactly what was dragged, bringing the layer back to where it
            // started.
            _currentSwipeDistance = -1 * _swipeSum;
        }

        if (isBtn)
        {
            // Buttons start with a swipe sum of ±1, and this adds that pixel back so the target
            // still lands on the scene edge.
            _currentSwipeDistance += _swipeSum / Mathf.Abs(_swipeSum);
        }
    }

    /// <summary>
    /// Создаем нужные сцены - которые нужны после свайпа
    /// </summary>
    protected virtual void CreateNecessaryScenes()
    {
        //теперь генерим для остальных на сцене слева/справа кого свайпнули
        CreateScene(_swipeSum / Mathf.Abs(_swipeSum) * -2);

        //так как меньшая сцена (фон) больше 1т пикселей, то еще следующая для того, чтобы не было перемещения - становилась активной, если 1 сцены меньше 1т
        if (((((Layer)_mainLayer.GetChildLayerByName(GetSceneName(_activeScene - (_swipeSum / Mathf.Abs(_swipeSum)))))).width < 1000f))
        {
            CreateScene(_swipeSum / Mathf.Abs(_swipeSum) * -3);
        }
    }

    /// <summary>
    /// Завершение перемещения ВСЕЙ сцены, не просто фона
    /// </summary>
    protected virtual void EndFullSceneMoving()
    {
        if (!_isSceneReturn)
        {
            if (_swipeSum > 0)
            {
                _activeScene--;
            }
            else
            {
                _activeScene++;
            }
            _activeScene = GetRealSceneIndex(_activeScene);
        }

        _isBackMove = false;
        _isFullSceneMove = false;
        _currentSwipeDistance = 0;
        _moveTo = null;
        _swipeSum = 0;
        _currentMoveCoord = null;
        _isSceneReturn = false;
        _isMouseMove = false;

        //-звук воспроизведение
        int ind = GetRealSceneIndex(_activeScene);
        string areaName = _backList[ind];
        string aName = string.Empty;
        foreach (string n in _namePlates)
        {
            if (areaName.Contains(n.ToLower()))
            {
                aName = n;
                break;
            }
        }

        //страничка
        SetPageBtnActive(_activeScene);

        StartSoundForBack(aName);
        DeleteAdditionalScenes();

        //обновление снежинок
        R.appManager.UpdateSnowflakes(GetSceneName(_activeScene));
    }

    /// <summary>
    /// Нажатие на зверя - фантазийный лес
    /// </summary>
    protected virtual void OnAnimalDown(CEvent e)
    {
        //стартовый экран скрывает выбор зверей
        if (!_isGameStarted)
        {
            return;
        }

        //кнопка трампопрыгнуть
        if (!_isAnimalOnceClick && _clickedAnimal != null &&
            _clickedAnimal == (e.target as MovieClip) && _clickedAnimal.isPlaying)
        {
            _isAnimalClickCanceled = true;
            return;
        }
        _isAnimalClickCanceled = false;

        //анимация Тык
        AnimalBase ab = R.animals.GetAnimalByName((e.currentTarget as MovieClip).name);
        ab.Play(ab.states.Tap, 1, null, false, true);
    }

    /// <summary>
    /// Нажатие на зверя - фантазийный лес
    /// </summary>
    protected virtual void OnAnimalClick(CEvent e)
    {
        //если перемещение сцены - не важно чем - любым, то нажатия не фиксируем
        // также фиксим скрытие аниашек на начальном экране
        if (_isBackMove || !_isGameStarted)
            return;

        //Звукизм при клике на зверя
        R.soundManager.AddAndPlay(Ext.Localize(_animalTapSoundKey), false, false, SoundType.SoundTypes.Sound, true);

        // 1 клик
        if (!_isAnimalOnceClick)
        {
            //Отмена нажатия, если в этом просекции зверька нажали
            if (_isAnimalClickCanceled)
            {
                return;
            }

            if (_clickedAnimal == null)
            {
                _clickedAnimal = e.target as MovieClip; // зверь
                _isAnimalOnceClick = true;

                //пробивание для 2 клика
                Invoke("OnAnimalClickDo", 0.3f);
            }

            //телеметрия клика по зверю
            R.appManager.LogForestAnimalClicked(_clickedAnimal.name);
        }
        // 2 клик, только если этот -тот же зверь
        else if (_clickedAnimal == (e.target as MovieClip))
        {
            CancelInvoke("OnAnimalClickDo");
            OnAnimalDoubleClick();
        }
        else
        {
            return;
        }
    }

    /// <summary>
    /// 2 клика
    /// </summary>
    protected virtual void OnAnimalDoubleClick()
    {
        _isAnimalOnceClick = false;
        if (_clickedAnimal != null)
        {
            R.currentAnimal = R.animals.GetAnimalByName(_clickedAnimal.name); //сохранение текущего игрового зверя
            R.appManager.LogForestFeedingClicked(_clickedAnimal.name, _isBubbleClicked);
        }
        else if (_bubble != null)
        {
            R.currentAnimal = _bubble._ab;
            R.appManager.LogForestFeedingClicked(_bubble._ab.Name, _isBubbleClicked);
        }
        R.currentLocationName = GetSceneName(_activeScene);
        _isBubbleClicked = false;

        //переход к карточке зверя
        LoadAnimalDetails();
    }

    /// <summary>
    /// Баббл: обработка Пряток - будем прятать препятствия для иллюзий леса
    /// Появление баббла, когда кликнулся на зверя - фантазийный лес
    /// в процессе анимации анимирует Пряточная машина
    /// </summary>
    protected virtual void CreateBubble()
    {
        //защита
        if (_clickedAnimal == null)
        {
            return;
        }

        //если другой зверь
        if (_bubble != null)
        {
            _bubbleContainer.removeChild(_bubble);
            _stage.removeChild(_bubble);
            _bubble = null;
        }

        AnimalBase ab = R.animals.GetAnimalByName(_clickedAnimal.name);
        int index = GetRealSceneIndex(_activeScene);

        //Нужно залить вводу под гиппоню
        MovieClip hw = null;
        if (ab.Name.ToLower().Contains("hippo"))
        {
            hw = ab.picture.parent.getChildByName<MovieClip>("hippo_water");
        }

        string name = _backList[index];
        Layer sceneLayer = _mainLayer.GetChildLayerByName(name);
        Layer animalsLayer = sceneLayer.GetChildLayerByName("animals");//там еще игровые слои есть
        _bubble = new Bubble(ab, animalsLayer, true, OnBubbleClick, true);

        // поднимаем зверя на глубину воды
        if (hw == null)
        {
            // The animal is moved to the top of the layer; a hippo goes one step below its water
            // so the water stays in front.
            animalsLayer.setChildIndex(ab.picture, animalsLayer.numChildren - 1);
        }
        else
        {
            animalsLayer.setChildIndex(hw, animalsLayer.numChildren - 1);
            animalsLayer.setChildIndex(ab.picture, animalsLayer.numChildren - 2);
        }

        _bubbleContainer = animalsLayer;
    }

    /// <summary>
    /// Очищаем кликнутого зверя - фантазийный лес
    /// </summary>
    protected virtual void Clearclickedanimal()
    {
        if (_clickedAnimal != null)
        {
            _clickedAnimal.gotoAndStop("base");
            Utils.instance.MovieClips.ClearAllMcFrameScripts(_clickedAnimal);
            _clickedAnimal = null;
        }
    }

    /// <summary>
    /// Воспроизведение анимации зверя - фантазийный лес
    /// </summary>
    protected virtual void OnAnimalClickDo()
    {
        _isAnimalOnceClick = false;

        // защита от нюхачей
        if (_clickedAnimal == null)
        {
            return;
        }

        AnimalBase ab = R.animals.GetAnimalByName(_clickedAnimal.name);
        if (_bubble != null)
        {
            //нажимаем на другого двойным кликом
            if (_bubble._ab != ab)
            {
                _bubble.BubbleUnShowing();
                // The handlers run after the Hi animation in the order they were added: the name
                // sound, then the bubble, then the selection is cleared. CreateBubble needs
                // _clickedAnimal, so clearing must come last.
                AnimalBase.DoAfterAnim eventListener =
                    new AnimalBase.DoAfterAnim(ab.PlayName);
                AnimalBase.DoAfterAnim eventAnimName =
                    new AnimalBase.DoAfterAnim(CreateBubble); eventListener += eventAnimName;
                AnimalBase.DoAfterAnim eventAnimName2 =
                   new AnimalBase.DoAfterAnim(Clearclickedanimal); eventListener += eventAnimName2;
                ab.Play(ab.states.Hi, 1, eventListener, false, true);
            }
            else
            {
                AnimalBase.DoAfterAnim eventListener =
                    new AnimalBase.DoAfterAnim(ab.PlayName);
                AnimalBase.DoAfterAnim eventAnimName2 =
                   new AnimalBase.DoAfterAnim(Clearclickedanimal); eventListener += eventAnimName2;
                ab.Play(ab.states.Hi, 1, eventListener, false, true);
            }
        }
        else
        {
            AnimalBase.DoAfterAnim eventListener =
                new AnimalBase.DoAfterAnim(ab.PlayName);
            AnimalBase.DoAfterAnim eventAnimName =
                new AnimalBase.DoAfterAnim(CreateBubble); eventListener += eventAnimName;
            AnimalBase.DoAfterAnim eventAnimName2 =
                new AnimalBase.DoAfterAnim(Clearclickedanimal); eventListener += eventAnimName2;
            ab.Play(ab.states.Hi, 1, eventListener, false, true);
        }
    }

    protected virtual void OnBubbleClick(CEvent e)
    {
        _isBubbleClicked = true;
        OnAnimalDoubleClick();
    }

    /// <summary>
    /// Кнопочка хлебушек
    /// </summary>
    protected virtual void OnBtnBackClick(CEvent e)
    {
        if (!_isGameStarted)
        {
            return;
        }

        // The sum is set to ±1 so that InitializeFullSceneMoving sees a direction, just as it
        // would from a finger drag.
        _swipeSum++; _isBackMove = true; InitializeFullSceneMoving(true);
    }

    /// <summary>
    /// Кнопочка дес
    /// </summary>
    protected virtual void OnBtnNextClick(CEvent e)
    {
        if (!_isGameStarted)
        {
            return;
        }

        _swipeSum--; _isBackMove = true; InitializeFullSceneMoving(true);
    }

    /// <summary>
    /// Миниигру звать
    /// </summary>
    protected virtual void OnBtnGameClick(CEvent e)
    {
        if (!_isGameStarted)
        {
            return;
        }

        // The layers are cleared before the scene reloads so that callbacks arriving late do not
        // touch the old display tree.
        _uiLayer = null;
        _mainLayer = null;

        // The reloaded forest opens on the first playground page.
        R.currentLocationName = AppManager.SeasonPrefix + "playground_1";

        Input.multiTouchEnabled = true;

        R.skipTouchBlocker = true;

        Application.LoadLevel("Forest");
    }

    /// <summary>
    /// Звать подсказку
    /// </summary>
    protected virtual void OnBtnTipsClick(CEvent e)
    {
        if (_helpScreen != null)
        {
            return;
        }

        _isGameStarted = false;

        // генерируем стартовый экран
        _helpScreen = Utils.instance.MovieClips.GetMovieClip(_swfPrefix, "hi", MovieClipUtils.ScaleType.UIElement);

        // события
        _stage.addEventListener(MouseEvent.MOUSE_DOWN, OnHelpScreenClick);

        //заглавие
        TextField tf = _helpScreen.getChildByName<MovieClip>("head").getChildByName<TextField>("txt");
        tf.textFormat = Utils.instance.Fonts.Find(tf.textFormat);
        tf.text = Ext.Localize("hi_head");
        //содержимое
        TextField tf2 = _helpScreen.getChildByName<MovieClip>("txt").getChildByName<TextField>("txt");
        tf2.textFormat = Utils.instance.Fonts.Find(tf2.textFormat);
        tf2.text = Ext.Localize("hi_txt");
        tf2.multiline = true;

        //тукан. игровой
        MovieClip childGame = Utils.instance.MovieClips.GetMovieClip(_swfPrefix, AppManager.SeasonPrefix + "toucan", MovieClipUtils.ScaleType.None);
        MovieClip chTu = _helpScreen.getChildByName<MovieClip>("toucan_anchor");
        chTu.addChild(childGame);

        // слой с экраном подсказки
        _uiLayer.AddMovieClip(_helpScreen);
        _helpScreen.SetScale(R.interScreenScale, true);
        _helpScreen.SetPositionOnScreen(Screen.width / 2, Screen.height / 2);

        // маштаб с 0 до 0.6 и обратно до 0.5
        _helpScreen.SetScale(0f, false);
        MCTransform ease = new MCTransform(_helpScreen, MCTransform.MCTransformType.Scale, 3f);
        ease.AddTarget(0.6f);
        ease.AddTarget(0.5f);

        Utils.instance.MovieClips.movieClipTransformer.AddTransform("start_screen", ease);

        //Телеметрия
        R.appManager.LogLocationTipClicked(R.currentLevel);
    }

    /// <summary>
    /// Чтобы при накрутке колеса не схватило клик и не провалился на чужую сцену
    /// </summary>
    protected virtual void AddClickEventForBtnGame(MovieClip btn, string sceneName)
    {
        // Every previous click handler is removed first, so after each scene change the button has
        // exactly one action.
        btn.removeAllEventListeners(MouseEvent.CLICK);
        if (sceneName.StartsWith(AppManager.SeasonPrefix + "playground"))
        {
            // On playground page 1 the game button pages forward, on other playground pages it
            // pages back, and on forest scenes it opens the minigames.
            if (sceneName.Replace(AppManager.SeasonPrefix + "playground_", string.Empty) == "1")
            {
                btn.addEventListener(MouseEvent.CLICK, OnBtnNextClick);
            }
            else
            {
                btn.addEventListener(MouseEvent.CLICK, OnBtnBackClick);
            }
        }
        else
        {
            btn.addEventListener(MouseEvent.CLICK, OnBtnGameClick);
        }
    }

    /// <summary>
    /// Возврат в Меню
    /// </summary>
    protected virtual void OnBtnBackclick(CEvent e)
    {
        if (!_isGameStarted)
        {
            return;
        }

        R.soundManager.StopAndDestroyAll();
        // загружаем меню
        LoadLevel("Menu");
    }

    #region Внутренние заглушки

    // хардварная кнопка назад была в плагине android
    protected virtual void OnHardBackClicked(object sender, HardBackClickedEventArgs args)
    {
        OnBtnBackclick(null);
    }

    // снимает блокиратор нажатий после скрытия лоадера уровня
    protected virtual void OnLoadingLevelObjectsDestroyed()
    {
        Utils.instance.MovieClips.SetTouchBlocker(_stage, false);
    }
    #endregion

    /// <summary>
    /// Включение звука при смене локации - Фантазийный лес
    /// </summary>
    protected virtual void StartSoundForBack(string name)
    {
        string path = string.Empty;
        List<string> pathToStop = new List<string>();
        pathToStop.Add("amb_farm");
        pathToStop.Add("amb_forest");
        pathToStop.Add("amb_polar");
        pathToStop.Add("amb_tropic");

        try
        {
            // Parse throws for an empty or unknown area, and the catch then stops every ambient
            // sound and starts none.
            AnimalBase.AreaENum ind = (AnimalBase.AreaENum)(int)(Enum.Parse(typeof(AnimalBase.AreaENum), name));
            switch (ind)
            {
                case AnimalBase.AreaENum.Farm:
                    path = "Sounds/Ambient/amb_farm";
                    pathToStop.Remove("amb_farm");
                    break;
                case AnimalBase.AreaENum.Wood:
                    path = "Sounds/Ambient/amb_forest";
                    pathToStop.Remove("amb_forest");
                    break;
                case AnimalBase.AreaENum.Polar:
                    path = "Sounds/Ambient/amb_polar";
                    pathToStop.Remove("amb_polar");
                    break;
                case AnimalBase.AreaENum.Tropic:
                    path = "Sounds/Ambient/amb_tropic";
                    pathToStop.Remove("amb_tropic");
                    break;
                default:
                    path = string.Empty;
                    break;
            }
        }
        catch (Exception) { }

        //остановка других файлов и проигрывания джинглов
        foreach (string p in pathToStop)
        {
            R.soundManager.StopByName(p);
        }

        if (!string.IsNullOrEmpty(path))
        {
            AudioClip aud = (AudioClip)Resources.Load(path);
            R.soundManager.AddAndPlay(aud, false, true, SoundType.SoundTypes.Music, false);
        }
    }

    /// <summary>
    /// Маленькие минигрушки
    /// </summary>
    /// <param name="e"></param>
    protected virtual void StartGame(CEvent e)
    {
        R.currentLocationName = GetSceneName(_activeScene);
        if (_isBackMove)
        {
            return;
        }
        R.soundManager.StopAndDestroyAll();

        MovieClip child;
        child = e.currentTarget as MovieClip;

        if ((child != null) && (!string.IsNullOrEmpty(child.name)))
        {
            try
            {
                LoadLevel(child.name);
            }
            catch (Exception)
            {
            }
        }
    }

    protected virtual void OnPurchaseSuccessfulInternal(string productId)
    {
        // Any purchase or restore reloads the forest on the same scene, so locks and buy buttons
        // are rebuilt from the new state.
        R.currentLocationName = GetSceneName(_activeScene);

        _uiLayer = null;
        _mainLayer = null;

        Input.multiTouchEnabled = true;
        R.skipTouchBlocker = true;
        Application.LoadLevel("Forest");
    }

    protected virtual void OnPurchaseRestoredInternal(string productId)
    {
        OnPurchaseSuccessfulInternal(productId);
    }

    /// <summary>
    /// Нажатие на значок игры. Для некупленной игры открывается шлюз для родителей,
    /// для купленной проигрывается анимация тычка
    /// </summary>
    protected virtual void OnIconDown(CEvent e)
    {
        //Звук
        R.soundManager.AddAndPlay(Ext.Localize(_tap), false, false, SoundType.SoundTypes.Sound, true);

        MovieClip icon = e.currentTarget as MovieClip;
        icon.addEventListener(MouseEvent.MOUSE_LEAVE, OnIconUp);

        // Locked icons sit at 0.3 alpha; 0.95 shows the press while the parental gate is open, and
        // OnIconUp puts 0.3 back.
        if (icon.alpha < 1f)
        {
            icon.alpha = 0.95f;
            _parentGate = new ParentGate(icon, ShowModalBanner, new Vector2(0, -icon.height * 0.875f));
        }
        else
        {
            icon.addFrameScript("untap", StopIconTap);
            icon.gotoAndPlay("tap");
        }
    }

    protected virtual void StopIconTap(CEvent e)
    {
        MovieClip icon = (MovieClip)e.currentTarget;
        Utils.instance.MovieClips.ClearAllMcFrameScripts(icon);
        icon.stopAll();
    }

    protected virtual void OnIconUp(CEvent e)
    {
        MovieClip icon = (MovieClip)e.currentTarget;
        icon.removeEventListener(MouseEvent.MOUSE_LEAVE, OnIconUp);
        if (icon.alpha < 1f)
        {
            icon.alpha = 0.3f;
            if (_parentGate != null)
            {
                _parentGate.Close();
            }
        }
        else
        {
            Utils.instance.MovieClips.ClearAllMcFrameScripts(icon);
            icon.addFrameScript("end", StopIconUntap);
            icon.gotoAndPlay("untap");
        }
    }

    protected virtual void StopIconUntap(CEvent e)
    {
        MovieClip icon = (MovieClip)e.currentTarget;
        Utils.instance.MovieClips.ClearAllMcFrameScripts(icon);
        icon.gotoAndStop("button");
    }

    protected virtual void ShowModalBanner()
    {
        new ModalBanner();
    }

    protected virtual void OnParentsClick(CEvent e)
    {
        //начали играть, отменяем, когда находимся в этом состоянии
        if (!_isGameStarted)
        {
            return;
        }

        Debug.Log("OnParentsClick");
    }

    protected virtual void OnParentsDown(CEvent e)
    {
        //начали играть, отменяем, когда находимся в этом состоянии
        if (!_isGameStarted)
        {
            return;
        }

        //Звук
        R.soundManager.AddAndPlay(Ext.Localize(_tap), false, false, SoundType.SoundTypes.Sound, true);

        MovieClip icon = e.currentTarget as MovieClip;

        //положение позиционное нажатия
        icon.gotoAndStop("tap");
        icon.addEventListener(MouseEvent.MOUSE_LEAVE, OnParentsLeave);

        RefreshBuyButtonProps(icon);
        _parentGate = new ParentGate(icon, ShowModalBanner);

        Debug.Log("OnParentsDown");
    }

    /// <summary>
    /// Выход мыши за пределы нажатия по кнопке
    /// </summary>
    protected virtual void OnParentsLeave(CEvent e)
    {
        MovieClip icon = (MovieClip)e.currentTarget;
        icon.gotoAndStop("button");
        icon.removeEventListener(MouseEvent.MOUSE_LEAVE, OnParentsLeave);
        RefreshBuyButtonProps(icon);
        if (_parentGate != null)
        {
            _parentGate.Close();
        }

        Debug.Log("OnParentsLeave");
    }

    protected virtual void OnParentsUp(CEvent e)
    {
        MovieClip icon = (MovieClip)e.currentTarget;
        icon.gotoAndStop("button");
        icon.removeEventListener(MouseEvent.MOUSE_LEAVE, OnParentsLeave);
        RefreshBuyButtonProps(icon);
        if (_parentGate != null)
        {
            _parentGate.Close();
        }

        Debug.Log("OnParentsUp");
    }

    /// <summary>
    /// Выбор джингла по basa
    /// </summary>
    protected virtual void PlayHiSound()
    {
        // The game is always unlocked here; only the first call in the process plays the welcome
        // voice, because the flag is static.
        StartGame(); //в любом случае, начинаем играть как только выбрали

        if (!_isStartSoundPlayed)
        {
            _isStartSoundPlayed = true;
            _welcomeGo = R.soundManager.AddAndPlay(Ext.Localize("forest_welcome"), false, false, SoundType.SoundTypes.Voice, true);
        }
    }

    protected virtual void StartGame()
    {
        _isGameStarted = true;
    }

    protected virtual void OnHelpScreenClick(CEvent e)
    {
        // игра начинаемо
        MCTransform.TransformCallBack startGame = StartGame;
        MCTransform.TransformCallBack hideHelp = ClearHelp;
        MCTransform ease = new MCTransform(_helpScreen, MCTransform.MCTransformType.Scale, 3f, MCTransform.IntervalType.Speed, startGame + hideHelp);
        ease.AddTarget(0.6f);
        ease.AddTarget(0f);
        Utils.instance.MovieClips.movieClipTransformer.AddTransform("startScreenHide", ease);

        R.soundManager.AddAndPlay(Ext.Localize(_uiHide), false, false, SoundType.SoundTypes.Sound);

        _stage.removeEventListener(MouseEvent.MOUSE_DOWN, OnHelpScreenClick);
    }

    protected virtual void ClearHelp()
    {
        if (_helpScreen != null)
        {
            Utils.instance.MovieClips.ClearMovieClip(ref _helpScreen, true);
            // Closing the help screen also counts as the greeting, so the welcome voice will not
            // play later.
            _isStartSoundPlayed = true;
        }
    }

    /// <summary>
    /// Чистим после выхода из сцены
    /// </summary>
    protected virtual void UnloadBeforeQuit(bool isForce)
    {
        LoadingLevel.swfForUnload.Add(_swfPrefix);

        ClearListeners(_stage);
    }

    //переход к карточке зверя
    protected virtual void LoadAnimalDetails()
    {
        if (AppManager.Snowflakes != null)
        {
            AppManager.Snowflakes.SetActive(false);
        }

        R.appManager.LogLocation("AnimalDetails");
        Input.multiTouchEnabled = true;
        UnloadBeforeQuit(true);
        Application.LoadLevel("AnimalDetails");
    }

    //переход к миниигруше
    protected virtual void LoadLevel(string levelName)
    {
        R.nextLoadLevel = levelName;
        Input.multiTouchEnabled = true;
        UnloadBeforeQuit(false);
        Utils.instance.LoadLevel(MovieClipOverlayCameraBehaviour.instance);
    }

    /// <summary>
    /// Удаляет все подписки на события мыши.
    /// </summary>
    protected void ClearListeners(DisplayObjectContainer doc)
    {
        doc.removeAllEventListeners(MouseEvent.MOUSE_DOWN);
        doc.removeAllEventListeners(MouseEvent.MOUSE_UP);
        doc.removeAllEventListeners(MouseEvent.MOUSE_MOVE);
        doc.removeAllEventListeners(MouseEvent.CLICK);

        // Recursion reaches every nested container, so no stale mouse handler remains on any
        // child.
        for (int i = 0; i < doc.numChildren; i++)
        {
            if (doc.getChildAt(i) is DisplayObjectContainer)
            {
                ClearListeners((DisplayObjectContainer)doc.getChildAt(i));
            }
        }
    }

    protected virtual void OnDestroy()
    {
        // The display tree is cleared before the lists are dropped; then assets are unloaded and
        // the GC is run to free SWF memory.
        Utils.instance.MovieClips.ClearMcChildRecursively(_stage);
        _stage = null;
        _backList.ClearAndTrim();
        _backList = null;
        _namePlates.ClearAndTrim();
        _namePlates = null;
        _clickedAnimal = null;
        _baseWidthOfBacks.Clear();
        _baseWidthOfBacks = null;
        _bubble = null;
        if (_dicAreaAnimals != null)
        {
            _dicAreaAnimals.Clear();
        }
        _dicAreaAnimals = null;
        _btnBuy = null;
        _lstGameItem.ClearAndTrim();
        _lstGameItem = null;
        _helpScreen = null;
        Destroy(_welcomeGo);
        if (_lstPageBtns != null)
        {
            _lstPageBtns.ClearAndTrim();
        }
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        System.GC.WaitForPendingFinalizers();
    }

    /// <summary>
    /// Приглашение поиграть в новую игру, показывается один раз
    /// </summary>
    protected virtual void InvitePlayNewGame()
    {
        System.Nullable<bool> prom = AppManager.IsPlaygroundPromoShowed;

        //сюда забегаем только если приглашение еще не показывали
        if (prom == true || prom == null)
        {
            return;
        }

        //добавление
        this._invitePlaysScreen = Utils.instance.MovieClips.GetMovieClip("Flash/Games/nextgame.swf", "next", MovieClipUtils.ScaleType.UIElement);
        _uiLayer.AddMovieClip(_invitePlaysScreen);
        _invitePlaysScreen.SetScale(R.interScreenScale, true);
        _invitePlaysScreen.SetPositionOnScreen(Screen.width / 2, Screen.height / 2);

        Utils.instance.Fonts.LoadFontTextures(Localization.activeLanguage);
        TextField playTxt = _invitePlaysScreen.getChildByName<TextField>("txt");
        playTxt.textFormat = Utils.instance.Fonts.Find(playTxt.textFormat);
        playTxt.text = Ext.Localize("invite_new_game");

        //закрытие
        MovieClip a_btn_close = _invitePlaysScreen.getChildByName<MovieClip>("a_btn_close");
        MovieClip btn_out = Utils.instance.MovieClips.GetMovieClip("Flash/Games/nextgame.swf", "close", MovieClipUtils.ScaleType.UIElement);
        btn_out.x = a_btn_close.x;
        btn_out.y = a_btn_close.y;
        btn_out.mouseEnabled = true;
        btn_out.buttonMode = true;
        btn_out.addEventListener(MouseEvent.MOUSE_DOWN, OnInviteBtnDown);
        btn_out.addEventListener(MouseEvent.MOUSE_UP, OnInviteBtnUp);
        btn_out.addEventListener(MouseEvent.CLICK, OnInviteCloseClick);
        btn_out.addFrameScript("button", Utils.instance.MovieClips.ClearAllMcFrameScripts); //если вдруг успели


        btn_out.gotoAndPlay("fadein");
        _invitePlaysScreen.addChild(btn_out);
        btn_out.play();

        //играть
        MovieClip a_btn_play = _invitePlaysScreen.getChildByName<MovieClip>("a_btn_play");

        MovieClip btn = Utils.instance.MovieClips.GetMovieClip("Flash/Games/nextgame.swf", "play", MovieClipUtils.ScaleType.UIElement);
        btn.x = a_btn_play.x;
        btn.y = a_btn_play.y;
        btn.mouseEnabled = true;
        btn.buttonMode = true;
        btn.addEventListener(MouseEvent.MOUSE_DOWN, OnInviteBtnDown);
        btn.addEventListener(MouseEvent.MOUSE_UP, OnInviteBtnUp);
        btn.addEventListener(MouseEvent.CLICK, OnInvitePlayClick);
        btn.addFrameScript("button", Utils.instance.MovieClips.ClearAllMcFrameScripts); //если вдруг успели

        btn.gotoAndPlay("fadein");
        _invitePlaysScreen.addChild(btn);
        btn.play();

        //цифробуквы
        string folder = string.Empty;

        // If neither version check matches, the folder stays empty.
        if (R.appManager.TestActualVersions(new string[] { "1.2.1", "1.2.2" }))
        {
            folder = string.Format("i_abc_{0}", Localization.activeLanguage.pathToFont.ToLower()); //РУС - не _dove_
        }



        if (R.appManager.TestActualVersions(new string[] { "1.2.5", "1.2.6" }))
        {
            folder = "i_" + "Digits".ToLower();
        }

        MovieClip childGame = Utils.instance.MovieClips.GetMovieClip(_swfPrefix, folder, MovieClipUtils.ScaleType.UIElement);
        childGame.SetScale(1.3f, true);

        //включение событий
        childGame.addEventListener(MouseEvent.CLICK, OnInvitePlayClick);
        childGame.addEventListener(MouseEvent.MOUSE_DOWN, OnIconDown);
        childGame.addEventListener(MouseEvent.MOUSE_UP, OnIconUp);
        childGame.stopAll();
        _invitePlaysScreen.getChildByName<MovieClip>("icon").addChild(childGame); //держится именем

        // The flag is set at the end; Update calls this every frame on a playground scene, so the
        // screen is built only once.
        AppManager.IsPlaygroundPromoShowed = true; //больше не показываем
    }

    /// <summary>
    /// Нажатие вниз
    /// </summary>
    private void OnInviteBtnDown(CEvent e)
    {
        MovieClip b = e.currentTarget as MovieClip;

        R.soundManager.AddAndPlay(Ext.Localize("ui_tap"), false, false, SoundType.SoundTypes.Sound);
        //влючение анимаций
        b.addFrameScript("untap", Utils.instance.MovieClips.ClearAllMcFrameScripts);
        b.addEventListener(MouseEvent.MOUSE_LEAVE, OnInviteBtnLeave);
        b.gotoAndPlay("tap");
    }

    /// <summary>
    /// Нажатие вверх
    /// </summary>
    private void OnInviteBtnUp(CEvent e)
    {
        MovieClip b = e.currentTarget as MovieClip;

        Utils.instance.MovieClips.ClearAllMcFrameScripts(b);
        b.gotoAndPlay("untap");
        b.removeEventListener(MouseEvent.MOUSE_LEAVE, OnInviteBtnLeave);
    }

    /// <summary>
    /// Смещение мыши за пределы нажатия
    /// </summary>
    private void OnInviteBtnLeave(CEvent e)
    {
        MovieClip b = e.currentTarget as MovieClip;

        if (b.currentLabel == "untap") //на случай, если успел довести до другого этапа быстрее аниматора - перестраховка
        {
            Utils.instance.MovieClips.ClearAllMcFrameScripts(b);
            b.addFrameScript("fadeout", StopPlayOnLeave);
            b.gotoAndPlay("untap");
        }
        b.removeEventListener(MouseEvent.MOUSE_LEAVE, OnInviteBtnLeave);
    }

    /// <summary>
    /// Перекрытие рамки fadeout
    /// </summary>
    private void StopPlayOnLeave(CEvent e)
    {
        MovieClip b = e.currentTarget as MovieClip;
        Utils.instance.MovieClips.ClearAllMcFrameScripts(b);
        b.gotoAndStop("button");
    }

    /// <summary>
    /// Закрытие окна
    /// </summary>
    private void OnInviteCloseClick(CEvent e)
    {
        //звукозакрытие
        R.soundManager.AddAndPlay(Ext.Localize("ui_tap"), false, false, SoundType.SoundTypes.Sound);

        //уничтожить экран
        _uiLayer.removeChild(_invitePlaysScreen);
        // Removed from both parents, in the same way as the bubble.
        _stage.removeChild(_invitePlaysScreen);
        _invitePlaysScreen = null;
    }

    /// <summary>
    /// Нажатие на кнопку игры в экране приглашения
    /// </summary>
    protected virtual void OnInvitePlayClick(CEvent e)
    {
        MovieClip b = e.currentTarget as MovieClip;

        Utils.instance.MovieClips.ClearAllMcFrameScripts(b);
        b.gotoAndStop("button");

        if (Purchases.IsFullVersion())
        {
            R.currentLocationName = GetSceneName(_activeScene);
            R.soundManager.StopAndDestroyAll();
            LoadLevel("ABC");
        }
        else
        {
            OnParentsClick(null);
            OnInviteCloseClick(null);
        }
    }
}
