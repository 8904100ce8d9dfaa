using System;
using System.Collections.Generic;

using UnityEngine;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using pumpkin.swf;
using pumpkin.tweener;

/// <summary>
/// основной класс для всех игр. обеспечивает работу подсказок, экран выбора уровня и т.д.
/// </summary>
public class GameSceneBase : MonoBehaviour
{
    #region поля
    /// <summary>
    /// имя игры
    /// </summary>
    [SerializeField]
    protected string _sceneName;

    /// <summary>
    /// имя экрана с которого была запущена игра
    /// </summary>
    [SerializeField]
    protected string _prevSceneName;

    /// <summary>
    /// файл swf с фоном игры
    /// </summary>
    [SerializeField]
    protected string _backgroundSwf;

    /// <summary>
    /// символ на котором находится фон видеоигры
    /// </summary>
    [SerializeField]
    protected string _backgroundSymbol;

    /// <summary>
    /// ключ к переводу подсказки в данной игре
    /// </summary>
    [SerializeField]
    protected string _helpTextKey;

    /// <summary>
    /// ключ к переводу текста 'удачи' в данной игре
    /// </summary>
    [SerializeField]
    protected string _goodLuckKey;

    /// <summary>
    /// Нужны ли кнопки выбора уровней
    /// </summary>
    [SerializeField]
    protected bool _isLvlBtnNeed;

    /// <summary>
    /// Шаблон для кнопок уровней {0} путь до уровня, необходим если требуются кнопки уровней
    /// </summary>
    protected string _lvlBtnPattern;

    /// <summary>
    /// ключ к переводу фоновой музыки
    /// </summary>
    [SerializeField]
    protected string _backGroundSoundKey;

    /// <summary>
    /// основная сцена pumpkin
    /// </summary>
    protected Stage _stage;

    /// <summary>
    /// основной слой игры
    /// </summary>
    protected Layer _mainLayer;

    /// <summary>
    /// слой игрового поля
    /// </summary>
    protected Layer _uiLayer;

    /// <summary>
    /// слой с игровым интерфейсом
    /// </summary>
    protected Layer _gameLayer;

    /// <summary>
    /// источник данных всплывающей подсказки
    /// </summary>
    protected MovieClip _helpMc;

    /// <summary>
    /// источних данных анимации отсчета перед запуском игрвого процесса
    /// </summary>
    protected MovieClip _countMc;

    /// <summary>
    /// источник данных для всплывающего экрана победы
    /// </summary>
    protected MovieClip _winMc;

    /// <summary>
    /// источних данных для фоновой карты на экранах игры
    /// </summary>
    protected MovieClip _uiMap;

    /// <summary>
    /// источник данных для кнопки паузы
    /// </summary>
    protected MovieClip _pauseMc;

    /// <summary>
    /// слой с фоном игры
    /// </summary>
    protected Layer _backLayer;

    /// <summary>
    /// имя фона с muvie clip-на с кнопками
    /// </summary>
    protected string _ui_map_name;

    /// <summary>
    /// был ли начат игровой процесс?
    /// </summary>
    protected bool _isGameStarted;

    /// <summary>
    /// игра на паузе?
    /// </summary>
    protected bool _isGamePaused;

    /// <summary>
    /// игра отсчитала 3 2 1 и можно кликать на игровые предметы
    /// </summary>
    protected bool _isGameActive;

    /// <summary>
    /// выводить ли подсказку при старте игры?
    /// </summary>
    protected bool _isHelpRequired;

    /// <summary>
    /// выводить ли анимацию счета при старте требуется?
    /// </summary>
    [SerializeField]
    protected bool _isCountRequired;

    /// <summary>
    /// будет ли запущен рестарт игро?
    /// </summary>
    protected bool _isRestart;

    /// <summary>
    /// куплена ли игра?
    /// </summary>
    protected bool _isBought;

    private static List<string> _playedGames = null;
   
    private MovieClip _changeGameMc = null;
    private string _nextGame = null;

    #region Sound keys
    protected string _selectSoundKey = "gp_select";
    protected string _successAction = "gp_success_action";
    protected string _failAction = "gp_fail_action";
    protected string _gameWin = "gp_game_win";
    protected string _uiPopup = "ui_popup";
    protected string _uiHide = "ui_popup_hide";
    protected string _uiTap = "ui_tap";
    #endregion

    /// <summary>
    /// Время в минутах минимальное для выбывания флага для перезапуска игры
    /// </summary>
    [SerializeField]
    protected float _gwMinBeforeWin = 3f;

    /// <summary>
    /// Время в минутах максимальное для выбывания флага для перезапуска игры
    /// </summary>
    [SerializeField]
    protected float _gwMaxTimer = 5.0f;

    /// <summary>
    /// время с начала игрового процесса
    /// </summary>
    protected float _timeFromStartGame = 0f;

    /// <summary>
    /// Генератор случайных чисел
    /// </summary>
    protected System.Random _rand = new System.Random();

    /// <summary>
    /// флаг перезапуска игры после победы
    /// </summary>
    protected bool _isNextGameAfterWin = false;
    
    /// <summary>
    /// Список доступных для перехода на следующую игру
    /// </summary>
    private List<Purchases.PurchaseItem> _lstAvailableGames = null;
    
    /// <summary>
    /// список файлов для выгрузки
    /// </summary>
    protected List<string> swfForUnload = new List<string>();
    
    /// <summary>
    /// Является ли окно главным экраном игры? Для того чтобы объяснение 'одень одежду' не запускалось!
    /// </summary>
    [SerializeField]
    protected bool _isMainGameScreen = true;

    /// <summary>
    /// тип/уровень игры
    /// </summary>
    protected LevelType _levelType = LevelType.Easy;

    /// <summary>
    /// Тип/уровень игры
    /// </summary>
    protected enum LevelType
    {
        Easy = 0,
        Medium = 1,
        Hard = 2
    }

    /// <summary>
    /// game object под которым играется подсказка
    /// </summary>
    protected GameObject _welcomeGo = null;

    private GameObject _nextGameGo = null;

    // время для запуска помощи, если игрок ничего не делал
    private float? _timeInactionBeforeHelpHand = null;
    // время в секундах для запуска помощи, по умочанию
    private float _timeInActionBeforeHelpHandDefaultVal = 15f;
    // текущее количество неудачных попыток
    private int _currentCountOfFails = 0;
    // количество неудачных попыток перед тем,как запускать помощь доигрывания, по-умочанию
    private int _defaultCountOfFails = 5;
    //название звука помощи
    protected string _helpSoundKey;
    #endregion

    #region monobehaviour-pattern functions
    /// <summary>
    /// подписка на все необходимые эвенты
    /// </summary>
    protected virtual void Awake()
    {
        _isHelpRequired = true;

        // The launch count for each level is stored under a key built from the level name with its
        // first letter in upper case.
        int launchedCount = R.settings.GetInt("game_was_opened_" + Ext.UppercaseFirst(R.currentLevel), 0);
        launchedCount++;

        R.settings.SetInt("game_was_opened_" + Ext.UppercaseFirst(R.currentLevel), launchedCount);

        R.appManager.ReportFingerprintProgress(R.currentLevel, false);
    }


    /// <summary>
    /// начало всех игр, оставлено как образец
    /// </summary>
    protected virtual void Start()
    {
        _isGamePaused = false;

        // The played list is static, so it survives scene reloads and collects every game launched
        // in this process.
        if (_playedGames == null)
        {
            _playedGames = new List<string>();
        }

        if (!_playedGames.Contains(_sceneName.ToLower()))
        {
            _playedGames.Add(_sceneName.ToLower());

            //если все игры сыграны
            if (_playedGames.Count == Purchases.GetItemsByType("mini_game").Count)
            {
                _playedGames = new List<string>();
                _playedGames.Add(_sceneName.ToLower());
            }
        }
        _isNextGameAfterWin = false;

        try 
        {
            // If the purchase lookup throws, for example because no item matches the name, the
            // exception is swallowed and _isBought keeps its previous value.
            _isBought = Purchases.GetItemByName(_sceneName.ToLower()).isInstalled || Purchases.IsFullVersion();
        } 
        catch { }

        //если игра была перезапущена - отменить запуск подсказки
        if (_isRestart)
        {
            UndoTimeInaction();
        }

        //загружаются ресурсы шрифтов для разного языка
        Utils.instance.Fonts.LoadFontTextures(Localization.activeLanguage);

        MovieClipOverlayCameraBehaviour.overlayCameraName = "MainCamera";
        MovieClipOverlayCameraBehaviour mocb = GameObject.Find("MainCamera").GetComponent(typeof(MovieClipOverlayCameraBehaviour)) as MovieClipOverlayCameraBehaviour;

        if (MovieClipOverlayCameraBehaviour.instance != null)
        {
            _stage = mocb.stage;
            _mainLayer = new Layer("mainLayer", LayerType.MainLayer);

            _stage.addChild(_mainLayer);
            

            R.soundManager.AddAndPlay(Ext.Localize(_backGroundSoundKey), true, true, SoundType.SoundTypes.Music);
        }
        else
        {
            D.LogError("Camera not found!");
        }
    }


    /// <summary>
    /// каждый кадр
    /// </summary>
    protected virtual void Update()
    {
        Utils.instance.MovieClips.movieClipTransformer.Do(Time.deltaTime);

        //на экран выведено окно с подсказкой => обратный отсчет не требуется
        //экран победы также выведен => обратный отсчет не требуется
        if (_changeGameMc == null && _winMc == null)
        {
            // The session timer runs only while neither the next-game invite nor the win popup is
            // on screen. After _gwMaxTimer minutes (5 by default, so 300 seconds) the next-game
            // invite is shown.
            _timeFromStartGame += Time.deltaTime;

            // OnChangeGame does nothing while the invite is already shown, so reaching the limit
            // triggers the invite only once.
            if (_timeFromStartGame >= _gwMaxTimer * 60)
            {
                OnChangeGame();
            }
        }
        //если был клик мыши - без разницы на что - отменить запуск подсказки-руки
        if (Input.GetKeyDown("mouse 0"))
        {
            _timeInactionBeforeHelpHand = null;
        }

        //если игрок долго не мог найти сердечки
        if (_currentCountOfFails == _defaultCountOfFails)
        {
            StartHelpingHand();
        }

        //если время для запуска подсказки было установлено
        if (_timeInactionBeforeHelpHand != null)
        {
            _timeInactionBeforeHelpHand -= Time.deltaTime;

            if (_timeInactionBeforeHelpHand <= 0)
            {
                StartHelpingHand();
            }
        }
    }


    /// <summary>
    /// дополнительная подписка на эвенты
    /// </summary>
    protected virtual void OnEnable()
    {
        AppManager.HardBackClickedEvent += OnHardBackClicked;
    }


    /// <summary>
    /// дополнительная отписка от эвентов
    /// </summary>
    protected virtual void OnDisable()
    {
        AppManager.HardBackClickedEvent -= OnHardBackClicked;
    }


    /// <summary>
    /// создание фонового слоя
    /// </summary>
    protected virtual void CreateBackLayer()
    {
        // If the background swf or symbol is empty, _backLayer stays null and that null is still
        // handed to AddChildLayer.
        if (_backLayer != null) return;
        else if (!string.IsNullOrEmpty(_backgroundSwf) && !string.IsNullOrEmpty(_backgroundSymbol))
        {
            _backLayer = new Layer("backLayer", LayerType.BackLayer);
            MovieClip back = Utils.instance.MovieClips.GetMovieClip(_backgroundSwf, _backgroundSymbol, MovieClipUtils.ScaleType.BackGround);
            _backLayer.AddMovieClip(back);
            RegisterForUnload(_backgroundSwf);
        }
        _mainLayer.AddChildLayer(_backLayer);
    }


    /// <summary>
    /// создание слоя с кнопками
    /// </summary>
    protected virtual void CreateUILayer()
    {
        // Once the UI layer exists, the method returns before adding the layer again or looking up
        // the pause button.
        if (_uiLayer != null) return;
        else
        {
            _uiLayer = new Layer("uiLayer", LayerType.UILayer);
            _uiMap = null;

            //если отсутствует имя текстуры с фоном и кнопками - ставим значение по-умолчанию
            //иначе используем то имя, которое определено в _backgroundSymbol
            if (string.IsNullOrEmpty(_ui_map_name))
            {
                _uiMap = Utils.instance.MovieClips.GetMovieClip("Flash/Forest/backs with bush.swf", "mapUI", MovieClipUtils.ScaleType.BackGround);
            }
            else
            {
                _uiMap = Utils.instance.MovieClips.GetMovieClip("Flash/Forest/backs with bush.swf", _ui_map_name, MovieClipUtils.ScaleType.BackGround);
            }

            CreateButtonFromMap(false, _uiMap);

            if (_isLvlBtnNeed)
            {
                CreateLvlBtnsFromMap(_uiMap);
            }
        }
        // The pause button can only be looked up after CreateButtonFromMap has added the buttons
        // to the layer.
        _mainLayer.AddChildLayer(_uiLayer);
        _pauseMc = _uiLayer.getChildByName<MovieClip>("pause");
        RegisterForUnload("Flash/Forest/backs with bush.swf");
    }


    protected virtual void DestroyLoadingLevel(LoadingLevel.StartLoadedLevel callback) 
    {
        // While the loading screen camera exists, the callback is handed to the loader to run when
        // loading finishes; without it, the callback runs straight away.
        GameObject mcam = GameObject.Find("MainCameraLoading");
        if (mcam != null)
        {
            LoadingLevel ll = mcam.GetComponent(typeof(LoadingLevel)) as LoadingLevel;
            ll.startLevel = callback;
            ll.isLoadingCompleted = true;
        }
        else
        {
            if (callback != null)
            {
                callback();
            }
        }
    }


    /// <summary>
    /// задать уровень для игры
    /// </summary>
    /// <param name="level"></param>
    protected void SetLevel(LevelType level)
    {
        _levelType = level;
    }


    /// <summary>
    /// вызывается перед рестартом игры - меняет уровень 
    /// </summary>
    /// <param name="isUp">true - уровень повыше, false - нижеr</param>
    protected void ChangeLevel(bool isUp)
    {
        R.appManager.ReportFingerprintProgress(R.currentLevel, true);

        switch (_levelType)
        {
            case LevelType.Easy:
                _levelType = isUp ? LevelType.Medium : LevelType.Easy;
                break;
            case LevelType.Medium:
                _levelType = isUp ? LevelType.Hard : LevelType.Easy;
                break;
            case LevelType.Hard:
                _levelType = isUp ? LevelType.Hard : LevelType.Medium;
                break;
        }
    }


    /// <summary>
    /// перегрузка функции ChangeLevel
    /// </summary>
    /// <param name="level">уровень</param>
    protected void ChangeLevel(LevelType level)
    {
        _levelType = level;
    }


    /// <summary>
    /// запуск озвучивания вступительной подсказки
    /// </summary>
    protected virtual void StartHelpText()
    {
        if (!_isRestart && _isMainGameScreen)
        {
            _welcomeGo = R.soundManager.AddAndPlay(Ext.Localize(string.Format("{0}_welcome", _sceneName.ToLower())), false, false, SoundType.SoundTypes.Voice, true);
        }
    }


    /// <summary>
    /// ключ к назанию звука подсказки
    /// должен быть определен в каждой игре в виде свойства, иначе воспроизведется значение по-умолчанию
    /// </summary>
    protected virtual void StartHelpingHand()
    {
        _isHelpRequired = false;

        // Any voice hint that is still playing is destroyed first, so two hints never overlap.
        if (_welcomeGo != null)
        {
            Destroy(_welcomeGo);
        }

        // Without a game-specific help sound key, the "<scene>_welcome" voice line is played
        // again.
        if (string.IsNullOrEmpty(_helpSoundKey))
        {
            _welcomeGo = R.soundManager.AddAndPlay(Ext.Localize(string.Format("{0}_welcome", _sceneName.ToLower())), false, false, SoundType.SoundTypes.Voice, true);
        }
        else
        {
            _welcomeGo = R.soundManager.AddAndPlay(Ext.Localize(_helpSoundKey), false, false, SoundType.SoundTypes.Voice, true);
        }

        // запуск руки-подсказки реализован в derived-классах
        _timeInactionBeforeHelpHand = _timeInActionBeforeHelpHandDefaultVal + 1f;
        _currentCountOfFails = 0;
    }


    /// <summary>
    /// скрывает руку-подсказку
    /// </summary>
    protected virtual void UndoTimeInaction()
    {
        _timeInactionBeforeHelpHand = null;
    }


    /// <summary>
    /// добавление количества неудачных сердечек (на подбор)
    /// </summary>
    protected virtual void AddFailCount()
    {
        _currentCountOfFails++;
        Debug.Log(string.Format("fail count : {0}", _currentCountOfFails));
    }


    /// <summary>
    /// вывести подсказку
    /// </summary>
    protected virtual void GetHelp()
    {
        _helpMc = Utils.instance.MovieClips.GetMovieClip("Flash/Games/Arials/help_2.swf", "Help", MovieClipUtils.ScaleType.UIElement);
        _helpMc.name = "helpMc";
        RegisterForUnload("Flash/Games/Arials/help_2.swf");

        MovieClip tucan = Utils.instance.MovieClips.GetMovieClip("Flash/Games/Arials/help_2.swf", AppManager.SeasonPrefix + "toucan", MovieClipUtils.ScaleType.None);
        MovieClip helpAnchor = _helpMc.getChildByName<MovieClip>("toucan_anchor");
        helpAnchor.addChild(tucan);

        _stage.addEventListener(MouseEvent.MOUSE_DOWN, OnHelpTipClose);

        TextField _helpText = _helpMc.getChildByName<TextField>("txt");
        _helpText.textFormat = Utils.instance.Fonts.Find(_helpText.textFormat);
        _helpText.text = Ext.Localize(_helpTextKey);
        _helpMc.getChildByName<TextField>("txt").multiline = true;

        TextField _adviceText = _helpMc.getChildByName<TextField>("advice");
        _adviceText.textFormat = Utils.instance.Fonts.Find(_adviceText.textFormat);
        _adviceText.text = Ext.Localize(string.Format("{0}_advice", _sceneName.ToLower()));
        _helpMc.getChildByName<TextField>("advice").multiline = true;

        //задаем текст удачи 
        _helpMc.getChildByName<TextField>("othertxt").textFormat =
            Utils.instance.Fonts.Find(_helpMc.getChildByName<TextField>("othertxt").textFormat);
        _helpMc.getChildByName<TextField>("othertxt").text = Ext.Localize(_goodLuckKey);

        _helpMc.x = R.screenWidth / R.scale / 2;
        _helpMc.y = R.screenHeight / R.scale / 2;

        _uiLayer.AddMovieClip(_helpMc);
        Ext.SetScale(_helpMc, 0f);

        MCTransform transHelp = new MCTransform(_helpMc, MCTransform.MCTransformType.Scale, 3, MCTransform.IntervalType.Speed, OnHelpTipPopup);
        transHelp.AddTarget(0.6f);
        transHelp.AddTarget(0.5f);
        Utils.instance.MovieClips.movieClipTransformer.AddTransform("help", transHelp);
    }


    private void OnHelpTipPopup()
    {
        R.soundManager.AddAndPlay(Ext.Localize(_uiPopup), false, false, SoundType.SoundTypes.Sound);
    }


    private void OnHelpTipClose(CEvent e)
    {
        // When the hide animation finishes, the combined delegate runs StartHelpingHand first and
        // then ClearHelpMc, so closing the tip also plays the voice hint.
        MCTransform.TransformCallBack cb =ClearHelpMc;
        MCTransform.TransformCallBack cb1 =StartHelpingHand;

        // The listener is removed right away so that a second press cannot start another hide
        // transform.
        _stage.removeEventListener(MouseEvent.MOUSE_DOWN, OnHelpTipClose);
        MCTransform transHelp = new MCTransform(_helpMc, MCTransform.MCTransformType.Scale, 3, MCTransform.IntervalType.Speed, cb1 + cb);
        transHelp.AddTarget(0.6f);
        transHelp.AddTarget(0f);
        Utils.instance.MovieClips.movieClipTransformer.AddTransform("helpHide", transHelp);
        // Unpauses only when the pause button is visible, meaning the pause menu is not open, or
        // when no pause button exists.
        if (_pauseMc == null || _pauseMc.visible)
        {
            _isGamePaused = false;
        }
    }


    /// <summary>
    /// вывести анимацию счета перед запуском игры
    /// </summary>
    protected virtual void GetCount()
    {
        //убираем подсказку, если она была настойчиво показана перед игроком
        if (_helpMc != null)
        {
            Utils.instance.MovieClips.ClearMovieClip(ref _helpMc, true);
        }

        _countMc = Utils.instance.MovieClips.GetMovieClip("Flash/Games/Arials/help_2.swf", "CountBox", MovieClipUtils.ScaleType.UIElement);
        _countMc.x = R.screenWidth / R.scale / 2;
        _countMc.y = R.screenHeight / R.scale / 2;
        
        _uiLayer.AddMovieClip(_countMc);

        MovieClip mcToucan = Utils.instance.MovieClips.GetMovieClip("Flash/Games/Arials/help_2.swf", "CountNumbers", MovieClipUtils.ScaleType.None);
        mcToucan.x = 0;
        mcToucan.y = 0;
        
        _countMc.addChild(mcToucan);

        // The box starts playing only once its scale-in transform completes.
        MCTransform transHelp = new MCTransform(_countMc, MCTransform.MCTransformType.Scale, 3, MCTransform.IntervalType.Speed, _countMc.play);
        transHelp.AddTarget(0.6f);
        transHelp.AddTarget(0.5f);

        Utils.instance.MovieClips.movieClipTransformer.AddTransform("count", transHelp);

        // The count is stopped on the last frame of the numbers animation, and the hide transform
        // that follows calls StartGame.
        mcToucan.addFrameScript(mcToucan.totalFrames - 1, StopCountAnim);
    }


    private void StopCountAnim(CEvent e)
    {
        MovieClip mcToucan = e.currentTarget as MovieClip;
        Utils.instance.MovieClips.ClearAllMcFrameScripts(mcToucan);
        mcToucan.stopAll();

        MCTransform transHelp = new MCTransform(_countMc, MCTransform.MCTransformType.Scale, 3, MCTransform.IntervalType.Speed, StartGame);
        transHelp.AddTarget(0.6f);
        transHelp.AddTarget(0f);
        Utils.instance.MovieClips.movieClipTransformer.AddTransform("countHide", transHelp);
    }


    /// <summary>
    /// вывести анимацию выиграша при победе 
    /// </summary>
    protected virtual void StartWin()
    {
        R.appManager.LogLocationWon(R.currentLevel, _isBought);

        if (_isBought)
        {
            //если уровень повышается - было пройдено достаточно ходов
            if (_levelType != LevelType.Hard)
            {
                ChangeLevel(true);
            }

            //запоминаем что уровень закончен
            GameSettings.instance.SetBoolean(string.Format("{0}_firstCompleted", _sceneName), true);
            GameSettings.instance.Save();

            // After a win, a locked button for the new level plays its unlock animation; at its
            // "fadein" frame UnLockLvlBtn swaps it for the unlocked button.
            if (this._uiLayer.getChildByName<MovieClip>(string.Format("lvl{0}Lock", _levelType.ToString())) != null)
            {
                this._uiLayer.getChildByName<MovieClip>(string.Format("lvl{0}Lock", _levelType.ToString())).addFrameScript("fadein", this.UnLockLvlBtn);
                this._uiLayer.getChildByName<MovieClip>(string.Format("lvl{0}Lock", _levelType.ToString())).play();
            }
        }
        else //если не куплена - игра с таким именем символа (карты 'озолоти клиента') есть только у 'Cards'
        {
            // For an unpaid player the game is only marked as tried, with no level progress saved.
            R.settings.SetBoolean("try_" + _sceneName.ToLower(), true);
        }

        _winMc = Utils.instance.MovieClips.GetMovieClip("Flash/Games/Memory/Cards.swf", "Final", MovieClipUtils.ScaleType.UIElement);
        RegisterForUnload("Flash/Games/Memory/Cards.swf");

        _winMc.getChildByName<MovieClip>("message_box").getChildByName<TextField>("txt").textFormat = 
            Utils.instance.Fonts.Find(_winMc.getChildByName<MovieClip>("message_box").getChildByName<TextField>("txt").textFormat);
        _winMc.getChildByName<MovieClip>("message_box").getChildByName<TextField>("txt").text = Ext.Localize("win");

        MovieClip mcToucan = Utils.instance.MovieClips.GetMovieClip("Flash/Games/Memory/Cards.swf", AppManager.SeasonPrefix + "toucan", MovieClipUtils.ScaleType.None);
        MovieClip toucanAnchor = _winMc.getChildByName<MovieClip>("message_box").getChildByName<MovieClip>("toucan_anchor");
        toucanAnchor.addChild(mcToucan);

        _uiLayer.AddMovieClip(_winMc);
        _winMc.visible = false;
        Ext.SetScale(_winMc, R.interScreenScale, true);
        Ext.SetPositionOnScreen(_winMc, Screen.width / 2, Screen.height / 2);
        // The popup is placed at the screen centre first to record its final position, then moved
        // to the mirrored y so it slides in from above.
        Vector2 endPosYWin = new Vector2(_winMc.x, _winMc.y);

        R.soundManager.AddAndPlay(Ext.Localize(_gameWin), false, false, SoundType.SoundTypes.Sound);

        _winMc.y = -_winMc.y;
        _winMc.visible = true;

        Tweener.removeTweens(_winMc);
        Tweener.addTween(_winMc, Tweener.Hash("time", 1f, "y", endPosYWin.y, "transition", "easeInOutBack")).OnComplete(RemoveWin);
    }


    private void RemoveWin()
    {
        TweenerObj.Callback cb = null;
        
        if (_isBought)
        {
            //если прошло достаточно времени - запускать следующую игру
            if (_timeFromStartGame > _gwMinBeforeWin * 60)
            {
                cb = OnChangeGame;
                _isNextGameAfterWin = true;
            }
            else
            {
                cb = RestartGame;
            }
        }
        else
        {
            cb = ReturnToPurchase;
        }

        // After a 1.4 second hold the popup slides back out to the mirrored y before the chosen
        // continuation runs.
        Tweener.addTween(_winMc, Tweener.Hash("delay", 1.4f, "time", 0.8f, "y", -_winMc.y, "transition", "easeInOutBack")).OnComplete(cb);
    }


    /// <summary>
    /// имитация начала игрового процесса
    /// </summary>
    protected virtual void StartGame()
    {
        _isGameStarted = true;

        if (_countMc != null)
        {
            Utils.instance.MovieClips.ClearMovieClip(ref _countMc, true);
        }

        if (_helpMc != null)
        {
            Utils.instance.MovieClips.ClearMovieClip(ref _helpMc, true);
        }
    }


    /// <summary>
    /// определяет что игра отсчитала 3 2 1, и можно кликать по игровым объектам
    /// </summary>
    protected virtual void ActivateGame()
    {
        _isGameActive = true;
    }


    /// <summary>
    /// переключает паузу игры
    /// </summary>
    protected virtual void SwitchGamePause()
    {
        //убираем подсказку, если она была настойчиво показана перед игроком
        if (_helpMc != null)
        {
            Utils.instance.MovieClips.ClearMovieClip(ref _helpMc, true);
        }

        _isGamePaused = !_isGamePaused;
    }


    private void ClearHelpMc()
    {
        if (_helpMc != null)
        {
            Utils.instance.MovieClips.ClearMovieClip(ref _helpMc, true);
        }
    }


    /// <summary>
    /// перезапуск игры - вызывается при Обновлении, а также победе
    /// </summary>
    protected virtual void RestartGame()
    {
        if (_winMc != null)
        {
            Utils.instance.MovieClips.ClearMovieClip(ref _winMc, true);
        }
        // The layers are set to null so that Start and the CreateXxxLayer methods build them
        // again; their null guards would otherwise return early.
        _mainLayer = null;
        _uiLayer = null;
        _backLayer = null;

        // The stored level defaults to "Easy". A stored value that is not a LevelType name makes
        // Enum.Parse throw.
        LevelType lastLevel = (LevelType)System.Enum.Parse(typeof(LevelType), GameSettings.instance.GetString(string.Format("{0}_lastLevel", _sceneName), "Easy"));

        // Only a higher level is saved, so the highest level reached is kept and buttons up to it
        // stay unlocked.
        if (_levelType > lastLevel)
        {
            GameSettings.instance.SetString(string.Format("{0}_lastLevel", _sceneName), _levelType.ToString());
            GameSettings.instance.Save();
        }

        _isGameStarted = false;
        _isGameActive = false;

        GameObject gTransformer = GameObject.Find("transformer");
        DestroyImmediate(gTransformer);
        // _isRestart is set before Start runs again, so the inactivity hint is cancelled and the
        // welcome voice is skipped.
        _isRestart = true;
        // A forced unload frees the animal picture swfs; the files registered with
        // RegisterForUnload stay in the list.
        UnloadBeforeQuit(true);
        Start();
    }


    /// <summary>
    /// возвратиться в окно покупки, если игра не куплена
    /// </summary>
    protected void ReturnToPurchase()
    {
        R.soundManager.StopAndDestroyAll();

        R.nextLoadLevel = "Extend";
        UnloadBeforeQuit(false);
        Utils.instance.LoadLevel(MovieClipOverlayCameraBehaviour.instance);
    }


    /// <summary>
    /// реакция на обновление игры
    /// </summary>
    /// <param name="e">event</param>
    protected void OnUpdClick(CEvent e)
    {
        R.appManager.LogLocationReloadClicked(R.currentLevel);
        StopAllCoroutines();
        RestartGame();
    }

    
    /// <summary>
    /// реакция на нажатие на аппаратную кнопку 'назад'
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    protected virtual void OnHardBackClicked(object sender, HardBackClickedEventArgs args)
    {
        // The pause menu is open while the pause button is hidden; the help tip pauses without it.
        if (_isGamePaused && !_pauseMc.visible)
        {
            OnPlayclick(null);
        }
        else
        {
            OnPauseClick(null);
        }
    }

    /// <summary>
    /// реакция на нажатие на кнопку возврата в предыдущее окно
    /// </summary>
    /// <param name="e">event</param>
    protected virtual void OnBackClick(CEvent e)
    {
        Utils.instance.MovieClips.movieClipTransformer.Clear();
        R.nextLoadLevel = _prevSceneName;

        if (string.IsNullOrEmpty(_prevSceneName))
        {
            R.nextLoadLevel = "Forest";
        }

        UnloadBeforeQuit(false);
        Utils.instance.LoadLevel(MovieClipOverlayCameraBehaviour.instance);
    }


    /// <summary>
    /// реакция на запуск подсказки
    /// </summary>
    /// <param name="e">event</param>
    protected virtual void OnTipsClick(CEvent e)
    {
        // Tips are ignored until the countdown has finished and the game has started.
        if (!_isGameStarted)
        {
            return;
        }
        // Help opens only when no help popup exists. The removeChild calls then receive null.
        if (_helpMc == null)
        {
            _stage.removeChild(_helpMc);
            _mainLayer.removeChild(_helpMc);
            _uiLayer.removeChild(_helpMc);
            _helpMc = null;
            _isGamePaused = true;
            GetHelp();
            R.appManager.LogLocationTipClicked(R.currentLevel);
        }
    }


    /// <summary>
    /// реакция на нажатие на кнопку паузы
    /// </summary>
    /// <param name="e">event</param>
    protected void OnPauseClick(CEvent e)
    {
        MovieClip mc = Utils.instance.MovieClips.GetMovieClip("Flash/Buttons/buttons_4_2.swf", "menu", MovieClipUtils.ScaleType.UIElement);

        mc.gotoAndStop("button");

        // Both coordinates use scaleX, so this assumes the menu is scaled evenly.
        mc.x = mc.width * mc.scaleX / 2;
        mc.y = mc.height * mc.scaleX / 2;
        
        _uiLayer.AddMovieClip(mc);
        
        // Index 0 puts the pause menu backdrop under the buttons that CreateButtonFromMap adds
        // next.
        _uiLayer.setChildIndex(mc, 0);

        mc.addFrameScript("button", StopPauseMenu);
        mc.gotoAndPlay("fadein");

        _pauseMc.visible = false;
        CreateButtonFromMap(true, _uiMap);
        _isGamePaused = true;
    }


    /// <summary>
    /// реакция на нажатие на кнопку продолжения игры после паузы
    /// </summary>
    /// <param name="e">event</param>
    protected void OnPlayclick(CEvent e)
    {
        MovieClip mc = _uiLayer.getChildByName<MovieClip>("menu");

        mc.addFrameScript("end", StopPauseMenu);

        mc.gotoAndPlay("fadeout");
        RemovePausedButtons(_uiMap);
        _pauseMc.visible = true;
        _isGamePaused = false;
    }


    /// <summary>
    /// реакция на нажатие на кнопку перехода к игровому меню
    /// </summary>
    /// <param name="e">event</param>
    protected virtual void OnGameClick(CEvent e)
    {
        R.soundManager.StopAndDestroyAll();

        Utils.instance.MovieClips.movieClipTransformer.Clear();
        R.nextLoadLevel = _prevSceneName;
        UnloadBeforeQuit(false);

        Utils.instance.LoadLevel(MovieClipOverlayCameraBehaviour.instance);
    }


    /// <summary>
    /// реакция на нажатие на кнопку настроек - сбрасывает сохраненные настройки
    /// </summary>
    /// <param name="e">event</param>
    protected void OnSettingClick(CEvent e)
    {
        // This clears every PlayerPrefs key, including launch counts and saved levels.
        PlayerPrefs.DeleteAll();
    }


    /// <summary>
    /// убирает знание о всех функциях остановленного фрейма
    /// </summary>
    /// <param name="e">event</param>
    protected void StopPauseMenu(CEvent e)
    {
        MovieClip mc = e.currentTarget as MovieClip;
        Utils.instance.MovieClips.ClearAllMcFrameScripts(mc);
        mc.stopAll();
    }


    /// <summary>
    /// подписаться на нажатие общие кнопки в оболочке игры
    /// </summary>
    /// <param name="btn">MovieClip с кнопкой</param>
    protected void AddClickFunctionForBtn(MovieClip btn)
    {
        if (!string.IsNullOrEmpty(btn.name))
        {
            switch (btn.name)
            {
                case "update":
                    btn.addEventListener(MouseEvent.CLICK, OnUpdClick);
                    break;

                case "tips":
                    btn.addEventListener(MouseEvent.CLICK, OnTipsClick);
                    break;

                case "pause":
                    btn.addEventListener(MouseEvent.CLICK, OnPauseClick);
                    break;

                case "play":
                    btn.addEventListener(MouseEvent.CLICK, OnPlayclick);
                    break;

                case "game":
                    btn.addEventListener(MouseEvent.CLICK, OnGameClick);
                    break;

                case "setting":
                    btn.addEventListener(MouseEvent.CLICK, OnSettingClick);
                    break;

                case "back":
                    btn.addEventListener(MouseEvent.CLICK, OnBackClick);
                    break;
            }
        }
    }


    /// <summary>
    /// создает кнопки при запуске экрана на основании фоновой подложки
    /// </summary>
    /// <param name="isPausedBtns">обычные кнопки или меню паузы</param>
    /// <param name="map"></param>
    protected void CreateButtonFromMap(bool isPausedBtns, MovieClip map)
    {
        string prefix = isPausedBtns ? "paused_button_" : "button_";

        for (int i = 0; i < map.numChildren; i++)
        {
            MovieClip mBtn = map.getChildAt<MovieClip>(i);
            // Only map children whose names carry the prefix become buttons; the rest of the name,
            // in lower case, picks both the button and the click handler in
            // AddClickFunctionForBtn.
            if (mBtn.name.StartsWith(prefix))
            {
                // The position is stored as a fraction of the swf resolution, so buttons land in
                // the same relative place at any screen size.
                Vector2 position = Ext.GetPercentPositionOnScene(mBtn, R.targetSwfResolution);
                string actionName = mBtn.name.Replace(prefix, string.Empty).ToLower();

                MovieClip btn = R.buttons.GetButtonByName(actionName).GetMovieClip();

                _uiLayer.AddMovieClip(btn);
                Ext.SetPositionOnScreen(btn, Screen.width * position.x, Screen.height * position.y);
                btn.buttonMode = true;
                AddClickFunctionForBtn(btn);
            }
        }
    }


    /// <summary>
    /// создает кнопки уровней при запуске экрана на основании фоновой подложки
    /// </summary>
    /// <param name="map">фоновая карта</param>
    protected void CreateLvlBtnsFromMap(MovieClip map)
    {
        LevelType lastLevel = (LevelType)System.Enum.Parse(typeof(LevelType), GameSettings.instance.GetString(string.Format("{0}_lastLevel", _sceneName), "Easy"));
        string pattern = string.Empty;

        if (string.IsNullOrEmpty(_lvlBtnPattern))
        {
            pattern = "lvl{0}";
        }
        else
        {
            pattern = _lvlBtnPattern;
        }

        for (int i = 0; i < map.numChildren; i++)
        {
            MovieClip btn = map.getChildAt<MovieClip>(i);
            if (btn.name.StartsWith("btn_lvl_"))
            {
                //находим имя символа и создаем экземпляр
                string strLvlType = btn.name.Replace("btn_lvl_", string.Empty).ToLower();
                // The suffix after "btn_lvl_" must be a LevelType name, compared without regard to
                // case, or Enum.Parse throws.
                LevelType lvlType = (LevelType)System.Enum.Parse(typeof(LevelType), strLvlType, true);
                MovieClip btnLvl = null;

                // Levels up to the highest saved one get a clickable button; higher levels get the
                // "Lock" symbol with no click listeners.
                if (lvlType <= lastLevel)
                {
                    btnLvl = Utils.instance.MovieClips.GetMovieClip("Flash/Buttons/buttons_4_2.swf", string.Format(pattern, lvlType.ToString()), MovieClipUtils.ScaleType.UIElement);
                    
                    btnLvl.addEventListener(MouseEvent.CLICK, LvlBtnClick);
                    btnLvl.addEventListener(MouseEvent.MOUSE_DOWN, LvlButtonDown);
                    btnLvl.addEventListener(MouseEvent.MOUSE_UP, LvlButtonUp);
                }
                else
                {
                    btnLvl = Utils.instance.MovieClips.GetMovieClip("Flash/Buttons/buttons_4_2.swf", string.Format(pattern + "Lock", lvlType.ToString()), MovieClipUtils.ScaleType.UIElement);
                }


                btnLvl.x = btn.x;
                btnLvl.y = btn.y;

                Utils.instance.MovieClips.ClearAllMcFrameScripts(btnLvl);
                // The button for the current level stops on "active" through SkipTapForLvlBtn; the
                // others come to rest on their normal button frame.
                if (lvlType != this._levelType)
                {
                    btnLvl.addFrameScript("button", Utils.instance.MovieClips.ClearAllMcFrameScripts);
                    btnLvl.play();
                }
                else
                {
                    btnLvl.addFrameScript("button", SkipTapForLvlBtn);
                    btnLvl.play();
                }
                btnLvl.buttonMode = true;
                AddClickFunctionForBtn(btnLvl);

                _uiLayer.AddMovieClip(btnLvl);
            }
        }
    }


    protected void RemovePausedButtons(MovieClip map)
    {
        for (int i = 0; i < map.numChildren; i++)
        {
            MovieClip btn = map.getChildAt<MovieClip>(i);
            if (btn.name.StartsWith("paused_button_"))
            {
                string actionName = btn.name.Replace("paused_button_", string.Empty).ToLower();
                _uiLayer.removeChild(_uiLayer.getChildByName<MovieClip>(actionName));
            }
        }
    }
    
    /// <summary>
    /// Разблокирует кнопку уровня после победы на уровне
    /// </summary>
    /// <param name="e">CEvent</param>
    protected void UnLockLvlBtn(CEvent e) 
    {
        MovieClip btn = e.target as MovieClip;
        _uiLayer.removeChild(btn);
        Utils.instance.MovieClips.ClearAllMcFrameScripts(btn);

        MovieClip btnLvl = Utils.instance.MovieClips.GetMovieClip("Flash/Buttons/buttons_4_2.swf", string.Format("lvl{0}", _levelType.ToString()), MovieClipUtils.ScaleType.UIElement);
        btnLvl.x = btn.x;
        btnLvl.y = btn.y;
        
        _uiLayer.AddMovieClip(btnLvl);
        
        btnLvl.addFrameScript("button", Utils.instance.MovieClips.ClearAllMcFrameScripts);
        btnLvl.play();
    }
    
    
    /// <summary>
    /// Вызывается при клике на кнопку перехода к уровню. Изменяет уровень и перезапускает игру
    /// </summary>
    /// <param name="e">CEvent</param>
    protected void LvlBtnClick(CEvent e)
    {
        string pattern = string.Empty;

        if (string.IsNullOrEmpty(_lvlBtnPattern))
        {
            pattern = "lvl{0}";
        }
        else
        {
            pattern = _lvlBtnPattern;
        }

        // The level name is recovered by stripping the pattern with an empty argument and any
        // "Lock" suffix from the button name. Example: with "lvl{0}", "lvlMedium" gives "Medium".
        LevelType cliked = (LevelType)System.Enum.Parse(typeof(LevelType), (e.target as MovieClip).name.Replace(string.Format(pattern, string.Empty), string.Empty).Replace("Lock", string.Empty), true);
        ChangeLevel(cliked);
        RestartGame();
    }

    /// <summary>
    /// пропуск 'Тапа' 
    /// </summary>
    /// <param name="e"></param>
    protected void SkipTapForLvlBtn(CEvent e)
    {
        MovieClip lvlBtn = e.target as MovieClip;
        Utils.instance.MovieClips.ClearAllMcFrameScripts(lvlBtn);
        lvlBtn.gotoAndStop("active");
    }


    /// <summary>
    /// реакция на "нажатие" на кнопку уровня
    /// </summary>
    /// <param name="e">event</param>
    protected void LvlButtonDown(CEvent e)
    {
        R.soundManager.AddAndPlay(Ext.Localize(_uiTap), false, false, SoundType.SoundTypes.Sound);

        MovieClip lvlBtn = e.target as MovieClip;
        lvlBtn.addFrameScript("untap", Utils.instance.MovieClips.ClearAllMcFrameScripts);
        lvlBtn.gotoAndPlay("tap");
        lvlBtn.addEventListener(MouseEvent.MOUSE_LEAVE, LvlButtonLeave);
    }


    /// <summary>
    /// реакция на "отпускание" кнопки уровня
    /// </summary>
    /// <param name="e">event</param>
    protected void LvlButtonUp(CEvent e)
    {
        MovieClip lvlBtn = e.target as MovieClip;
        Utils.instance.MovieClips.ClearAllMcFrameScripts(lvlBtn);

        // Because this uses a substring test, a button whose name contains the current level's
        // name returns to the "active" frame after the tap.
        if (lvlBtn.name.ToLower().Contains(_levelType.ToString().ToLower()))
        {
            lvlBtn.addFrameScript("active", UnTapForActive);
        }
        else
        {
            lvlBtn.addFrameScript("active", UnTap);
        }
        lvlBtn.gotoAndPlay("untap");
        lvlBtn.removeEventListener(MouseEvent.MOUSE_LEAVE, LvlButtonLeave);
    }


    /// <summary>
    /// остановить MC на определенном фрейме
    /// </summary>
    /// <param name="mc">MovieClip</param>
    /// <param name="gotoFrame">метка фрейма</param>
    protected void StopPlaying(MovieClip mc, string gotoFrame)
    {
        mc.stopAll();
        Utils.instance.MovieClips.ClearAllMcFrameScripts(mc);
        mc.gotoAndStop(gotoFrame);
    }


    protected void UnTapForActive(CEvent e)
    {
        StopPlaying(e.target as MovieClip, "active");
    }


    protected void UnTap(CEvent e)
    {
        StopPlaying(e.target as MovieClip, "button");
    }


    /// <summary>
    /// реакция на уход курсора мыши с кнопки уровня
    /// </summary>
    /// <param name="e">event</param>
    protected void LvlButtonLeave(CEvent e)
    {
        MovieClip lvlBtn = e.target as MovieClip;
        Utils.instance.MovieClips.ClearAllMcFrameScripts(lvlBtn);

        // Only a button already in its untap phase is made to finish the release animation; in any
        // other state the leave event just drops the listener.
        if (lvlBtn.currentLabel == "untap")
        {
            if (lvlBtn.name.ToLower().Contains(_levelType.ToString().ToLower()))
            {
                lvlBtn.addFrameScript("active", UnTapForActive);
            }
            else
            {
                lvlBtn.addFrameScript("active", UnTap);
            }
            lvlBtn.gotoAndPlay("untap");
        }
        lvlBtn.removeEventListener(MouseEvent.MOUSE_LEAVE, LvlButtonLeave);
    }


    /// <summary>
    /// содержит алгоритм для определения уровня следующей игры
    /// </summary>
    protected void OnChangeGame()
    {
        if (_changeGameMc == null)
        {
            _nextGame = GetNextGame();
            InviteChangeGame(_nextGame);
        }
    }

    /// <summary>
    /// выводит анимацию с предложением перейти на следующую игру
    /// или вернуться в игру
    /// </summary>
    /// <param name="gameName">название игры(символа)</param>
    protected void InviteChangeGame(string gameName)
    {
        // The session timer starts again whenever the invite is shown.
        _timeFromStartGame = 0;
        _changeGameMc = Utils.instance.MovieClips.GetMovieClip("Flash/Games/nextgame.swf", "next", MovieClipUtils.ScaleType.UIElement);
        RegisterForUnload("Flash/Games/nextgame.swf");
        _changeGameMc.x = R.screenWidth / R.scale / 2;
        _changeGameMc.y = R.screenHeight / R.scale / 2;

        Utils.instance.Fonts.LoadFontTextures(Localization.activeLanguage);

        
        TextField text = _changeGameMc.getChildByName<TextField>("txt");
        text.textFormat = Utils.instance.Fonts.Find(text.textFormat);
        text.text = Ext.Localize("next_game");

        //закрыть всплывашку
        MovieClip closeButtonMc = _changeGameMc.getChildByName<MovieClip>("a_btn_close");
        MovieClip closeButtonMcInst = Utils.instance.MovieClips.GetMovieClip("Flash/Games/nextgame.swf", "close", MovieClipUtils.ScaleType.UIElement);
        closeButtonMcInst.x = closeButtonMc.x;
        closeButtonMcInst.y = closeButtonMc.y;
        closeButtonMcInst.mouseEnabled = true;
        closeButtonMcInst.buttonMode = true;

        closeButtonMcInst.addEventListener(MouseEvent.MOUSE_DOWN, OnInviteBtnDown);
        closeButtonMcInst.addEventListener(MouseEvent.MOUSE_UP, OnInviteBtnUp);
        
        closeButtonMcInst.addEventListener(MouseEvent.CLICK, OnInviteCloseClick);
        
        closeButtonMcInst.addFrameScript("button", Utils.instance.MovieClips.ClearAllMcFrameScripts);
        closeButtonMcInst.gotoAndPlay("fadein");
        _changeGameMc.addChild(closeButtonMcInst);
        closeButtonMcInst.play();

        //запуск новой игры
        MovieClip playButtonMc = _changeGameMc.getChildByName<MovieClip>("a_btn_play");
        MovieClip playButtonMcInst = Utils.instance.MovieClips.GetMovieClip("Flash/Games/nextgame.swf", "play", MovieClipUtils.ScaleType.UIElement);
        playButtonMcInst.x = playButtonMc.x;
        playButtonMcInst.y = playButtonMc.y;
        playButtonMcInst.mouseEnabled = true;
        playButtonMcInst.buttonMode = true;

        playButtonMcInst.addEventListener(MouseEvent.MOUSE_DOWN, OnInviteBtnDown);
        playButtonMcInst.addEventListener(MouseEvent.MOUSE_UP, OnInviteBtnUp);
        
        playButtonMcInst.addEventListener(MouseEvent.CLICK, OnInvitePlayClick);
        
        playButtonMcInst.addFrameScript("button", Utils.instance.MovieClips.ClearAllMcFrameScripts);
        playButtonMcInst.gotoAndPlay("fadein");
        _changeGameMc.addChild(playButtonMcInst);
        playButtonMcInst.play();

        string iconName = "i_" + gameName;

        // ABC games use a language-specific icon, built from the active language's font path.
        if (gameName.ToLower().Contains("abc"))
        {
            iconName = string.Format("i_abc_{0}", Localization.activeLanguage.pathToFont.ToLower());
        }

        MovieClip icon = Utils.instance.MovieClips.GetMovieClip("Flash/Forest/backs with bush.swf", iconName, MovieClipUtils.ScaleType.UIElement);
        RegisterForUnload("Flash/Forest/backs with bush.swf");
        Ext.SetScale(icon, 1.3f, true);
        icon.addEventListener(MouseEvent.CLICK,OnInvitePlayClick );
        icon.addEventListener(MouseEvent.MOUSE_DOWN, OnIconDown);
        icon.addEventListener(MouseEvent.MOUSE_UP, OnIconUp);
        icon.stopAll();


        _changeGameMc.getChildByName<MovieClip>("icon").addChild(icon);

        R.soundManager.AddAndPlay(Ext.Localize(_uiPopup), false, false, SoundType.SoundTypes.Sound, true);
        _nextGameGo = R.soundManager.AddAndPlay(Ext.Localize("next_game_sound"), false, false, SoundType.SoundTypes.Voice, true);

        _uiLayer.AddMovieClip(_changeGameMc);
    }


    protected void OnChangeGameOk(CEvent e)
    {
    }


    protected void OnChangeGameCancel(CEvent e)
    {
    }

    private void OnInviteBtnDown(CEvent e)
    {
        MovieClip mc = e.currentTarget as MovieClip;

        R.soundManager.AddAndPlay(Ext.Localize(_uiTap), false, false, SoundType.SoundTypes.Sound);

        mc.addFrameScript("untap", Utils.instance.MovieClips.ClearAllMcFrameScripts);
        mc.addEventListener(MouseEvent.MOUSE_LEAVE, OnInviteBtnLeave);
        mc.gotoAndPlay("tap");
    }


    private void OnInviteBtnUp(CEvent e)
    {
        MovieClip mc = e.currentTarget as MovieClip;

        Utils.instance.MovieClips.ClearAllMcFrameScripts(mc);
        mc.gotoAndPlay("untap");
        mc.removeEventListener(MouseEvent.MOUSE_LEAVE, OnInviteBtnLeave);
    }


    private void OnInviteBtnLeave(CEvent e)
    {
        MovieClip mc = e.currentTarget as MovieClip;

        //если кнопка не была отпущена, а курсор просто вышел за ее пределы
        if (mc.currentLabel == "untap")
        {
            Utils.instance.MovieClips.ClearAllMcFrameScripts(mc);
            mc.addFrameScript("fadeout", StopPlayOnLeave);
            mc.gotoAndPlay("untap");
        }

        mc.removeEventListener(MouseEvent.MOUSE_LEAVE, OnInviteBtnLeave);
    }


    private void StopPlayOnLeave(CEvent e)
    {
        MovieClip mc = e.currentTarget as MovieClip;
        Utils.instance.MovieClips.ClearAllMcFrameScripts(mc);
        mc.gotoAndStop("button");
    }


    private void OnInviteCloseClick(CEvent e)
    {
        _timeFromStartGame = 0;

        R.soundManager.AddAndPlay(Ext.Localize(_uiTap), false, false, SoundType.SoundTypes.Sound);

        // _changeGameMc is set to null here, which lets the Update timer count again.
        _uiLayer.removeChild(_changeGameMc);
        _stage.removeChild(_changeGameMc);
        
        _nextGame = null;
        _changeGameMc = null;

        R.soundManager.AddAndPlay(Ext.Localize(_uiHide), false, false, SoundType.SoundTypes.Sound, true);

        if (_nextGameGo != null)
        {
            _nextGameGo.audio.Stop();
        }

        //если время для выбора истекло - перезапустить игру
        if (_isNextGameAfterWin)
        {
            RestartGame();
        }
        else 
        {
            //если после победы клик был по окошку с предложением перейти дальше - обновить счечик времени
            _timeFromStartGame = 0;
        }
    }


    /// <summary>
    /// переходим к следующей игре
    /// переопределяется для игр, которые находятся в разных сборках
    /// </summary>
    /// <param name="e">event</param>
    protected virtual void OnInvitePlayClick(CEvent e)
    {
        if (!string.IsNullOrEmpty(_nextGame))
        {
            R.soundManager.AddAndPlay(Ext.Localize(_uiHide), false, false, SoundType.SoundTypes.Sound, true);

            if (_nextGameGo != null)
            {
                _nextGameGo.audio.Stop();
            }

            Utils.instance.MovieClips.movieClipTransformer.Clear();
            R.nextLoadLevel = _nextGame;

            UnloadBeforeQuit(false);
            Utils.instance.LoadLevel(MovieClipOverlayCameraBehaviour.instance);
        }
    }

    private void OnIconDown(CEvent e)
    {
        R.soundManager.AddAndPlay(Ext.Localize(_uiTap), false, false, SoundType.SoundTypes.Sound, true);
        MovieClip icon = e.currentTarget as MovieClip;
        icon.addEventListener(MouseEvent.MOUSE_LEAVE, OnIconUp);
        icon.addFrameScript("untap", StopIconTap);
        icon.gotoAndPlay("tap");
    }

    private void StopIconTap(CEvent e)
    {
        MovieClip icon = e.currentTarget as MovieClip;
        Utils.instance.MovieClips.ClearAllMcFrameScripts(icon);
        icon.stopAll();
    }

    private void OnIconUp(CEvent e)
    {
        MovieClip icon = e.currentTarget as MovieClip;
        Utils.instance.MovieClips.ClearAllMcFrameScripts(icon);
        icon.addFrameScript("end", StopIconUntap);
        icon.removeEventListener(MouseEvent.MOUSE_LEAVE, OnIconUp);
        icon.gotoAndPlay("untap");
    }

    private void StopIconUntap(CEvent e) 
    {
        MovieClip icon = e.currentTarget as MovieClip;
        Utils.instance.MovieClips.ClearAllMcFrameScripts(icon);
        icon.gotoAndStop("button");
    }

    /// <summary>
    /// возвращает имя символа для следующей игры
    /// </summary>
    private string GetNextGame()
    {
        string retVal = string.Empty;

        // The list of available games is built once per scene instance and is not refreshed if a
        // purchase happens while the scene is open.
        if (_lstAvailableGames == null)
        {
            _lstAvailableGames = new List<Purchases.PurchaseItem>();

            foreach (Purchases.PurchaseItem item in Purchases.items)
            {
                if (item.type == "mini_game")
                {
                    if (item.defaultInst
                        || item.isInstalled
                        || Purchases.IsFullVersion())
                    {
                        _lstAvailableGames.Add(item);
                    }
                }
            }
        }

        // With one or zero available games there is nothing to switch to, so an empty name is
        // returned and OnInvitePlayClick then does nothing.
        if (_lstAvailableGames != null && _lstAvailableGames.Count > 1)
        {
            //если все доступные игры уже сыграны - выбираем из сыгранных
            bool hasUnplayed = _lstAvailableGames.Exists(g => g.name.ToLower() != _sceneName.ToLower() && !_playedGames.Contains(g.name.ToLower()));

            while (string.IsNullOrEmpty(retVal))
            {
                string name = _lstAvailableGames[_rand.Next(0, _lstAvailableGames.Count)].name;

                // Accepts a random pick only if it is not the current game and, while unplayed
                // games remain, not already played; with every other game played, any other game
                // qualifies. The loop needs at least one available entry with a different name,
                // otherwise it never ends.
                if (name.ToLower() != _sceneName.ToLower() && (!hasUnplayed || !_playedGames.Contains(name.ToLower())))
                {
                    retVal = name;
                }
            }
        }

        return retVal;
    }


    /// <summary>
    /// освобождает память на определенных экранах 
    /// </summary>
    /// <param name="isForce"></param>
    protected void UnloadBeforeQuit(bool isForce)
    {
        if (isForce)
        {
            foreach (AnimalBase animal in R.animals.animals)
            {
                if (animal.picture != null)
                {
                    animal.picture = null;
                    // Drops each animal's loaded picture and unloads that animal's storage swf.
                    this.UnloadSwf(string.Format("{0}", "Flash/Animals/Storage/AnimalsStorage_" + animal.name + ".swf"));
                }
            }
        }
        else
        {
            // The registered swfs are passed to the loading screen, which unloads them; the local
            // list is then emptied so they are not handed over twice.
            foreach (string file in swfForUnload)
            {
                LoadingLevel.swfForUnload.Add(file);
            }

            swfForUnload.Clear();
        }
    }


    /// <summary>
    /// выгружает swf по имени
    /// </summary>
    private void UnloadSwf(string name)
    {
        TextureManager.instance.clearTextureMatchingPrefix(name);
        MovieClipPlayer.unloadSwf(name);
        MovieClipPlayer.rootResourceLoader.unloadSWF(name);
    }


    /// <summary>
    /// регистрация файла для выгрузки при таймауте и выходе из игр
    /// </summary>
    /// <param name="name">название swf файла</param>
    protected void RegisterForUnload(string name)
    {
        swfForUnload.Add(name);
    }


    protected virtual void OnDestroy()
    {
        Utils.instance.MovieClips.ClearMcChildRecursively(_stage);
        _stage = null;
        _mainLayer = null;
        _uiLayer = null;
        _gameLayer = null;
        _backLayer = null;
        _helpMc = null;
        _countMc = null;
        _uiMap = null;
        _pauseMc = null;
        _changeGameMc = null;

        if (_lstAvailableGames != null)
        {
            _lstAvailableGames.Clear();
            _lstAvailableGames.TrimExcess();
        }
        _lstAvailableGames = null;

        // Both voice objects are destroyed even when null.
        Destroy(_welcomeGo);
        Destroy(_nextGameGo);

        if (swfForUnload != null)
        {
            swfForUnload.Clear();
            swfForUnload.TrimExcess();
        }
        swfForUnload = null;

        // Unused assets are released and a full garbage collection is forced when the scene is
        // torn down.
        Resources.UnloadUnusedAssets();
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }
    #endregion
}
