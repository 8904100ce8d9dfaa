/*
 * A spelling mini-game. It picks a random animal whose localized name fits the difficulty's letter
 * limit and shows the animal over a background chosen by the animal's area. The last word of the
 * name is shuffled into draggable, colour-coded cards along the bottom. The name is laid out above
 * as rows of cards, whose last row holds placeholders. Dropping a card on the placeholder with the
 * same letter locks it there; when no draggable cards remain, the animal's name audio plays, then
 * a greeting animation, then the win. The mouse down, move and up handlers share the drag fields,
 * and StartWin records each won animal so later picks avoid repeats.
 */
using UnityEngine;
using pumpkin.events;
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.text;
using pumpkin.tweener;
using pumpkin.swf;
using System;

public class ABC : GameSceneBase
{
  /// <summary>
  /// Path of the SWF that holds the background symbols; combined with one entry of _backNames when
  /// the background is built.
  /// </summary>
  [SerializeField]
  private string _backSwfPrefix;

  /// <summary>
  /// Background symbol names; only those starting with the animal's area (case-insensitive) are
  /// candidates, so each area in use needs at least one match for the random pick to index into.
  /// </summary>
  [SerializeField]
  private List<string> _backNames;

  /// <summary>
  /// Upper bound on the length of the word to be spelled, set by Init from the level type.
  /// </summary>
  private int _maxCountLetters;
  private AnimalBase _animal;
  private MovieClip _table;
  /// <summary>
  /// Shuffled characters of the last word of the animal name.
  /// </summary>
  private char[] _abcArray;
  private float _topTableY;
  /// <summary>
  /// Cards still waiting to be dropped; a card leaves this list when it lands on its placeholder,
  /// and an empty list means the word is complete.
  /// </summary>
  private List<MovieClip> _activeLetters;
  /// <summary>
  /// Slots of the last name row; a filled slot has its userData set to an empty string, so it can
  /// never match a second card with the same letter.
  /// </summary>
  private List<MovieClip> _placeHolderLetters;
  private string _animalName;
  /// <summary>
  /// Static cards for every word of the name except the last; stays null for a one-word name.
  /// </summary>
  private List<MovieClip> _lstAdditionalLetter;
  private MovieClip _activeMc;
  private bool _isLetterDown;
  /// <summary>
  /// Card position at mouse down, used to send the card back after a failed drop.
  /// </summary>
  private Vector2 _letterStart;
  /// <summary>
  /// Offset from pointer to card in unscaled stage units, added on every move so the card does not
  /// jump to the pointer.
  /// </summary>
  private Vector2 _letterEpsilon;
  /// <summary>
  /// Becomes true once the pointer leaves the dead zone and stays true until release; false at
  /// release means the gesture was a tap.
  /// </summary>
  private bool _isLetterMove;
  /// <summary>
  /// Dead zone size, multiplied by R.scale when compared.
  /// </summary>
  private float _epsilon = 15f;
  /// <summary>
  /// Card colours by letter class: vowels, voiced consonants, unvoiced consonants and signs;
  /// letters in no class, and the static rows, use _staticLetterColor.
  /// </summary>
  private Color _vowelsColor = new Color(0.78f, 0.008f, 0.008f);
  private Color _vcColor = new Color(0f, 0.4f, 0.6f);
  private Color _uvcColor = new Color(0.149f, 0.565f, 0.024f);
  private Color _signsColor = new Color(0.545f, 0.369f, 0.722f);
  private Color _staticLetterColor = new Color(0.557f, 0.247f, 0.071f);
  private Color _placeholderColor = Color.black;
  /// <summary>
  /// Localized strings listing the letters of each class; membership is tested with Contains.
  /// </summary>
  private string _vowels;
  private string _voicedConsonants;
  private string _unvoicedConsonants;
  private string _signs;
  /// <summary>
  /// Names of animals already won; null until the first win.
  /// </summary>
  private List<string> _lstPrevAnimalNames;
  /// <summary>
  /// Rounds won at the current difficulty, used by StartWin to decide whether the level may rise.
  /// </summary>
  private int _currentRoundOfLevelType;

  protected override void Awake()
  {
    // Set before base.Awake so it is already in place when the base runs.
    R.currentLevel = "ABC";
    base.Awake();
    AppManager.IsPlaygroundPromoShowed = true;
    GameSettings.instance.SetBoolean("Ribbons/ABC", false);
  }

  protected override void Start()
  {
    // Assigned before base.Start so the base sees this game's level button pattern.
    _lvlBtnPattern = "abclvl{0}";
    base.Start();
    // Init must come before GetRandomAnimal, which filters on _maxCountLetters, and
    // InitTypeOfLetter must come before the cards are coloured in CreateGameLayer.
    Init();
    InitTypeOfLetter();
    // GetRandomAnimal loops only while _animal is null, so it is cleared first.
    _animal = null;
    GetRandomAnimal();
    _animalName = _animal.Name.Localize().ToLower();
    // The back layer is created before the game layer because CreateGameLayer attaches drag
    // listeners to _backLayer.
    CreateBackLayer();
    CreateGameLayer();
    CreateUILayer();
    // Move and release over the UI layer still feed the drag handlers, so a drag does not stall
    // when the pointer crosses UI elements.
    _uiLayer.addEventListener(MouseEvent.MOUSE_UP, OnLetterMouseUp);
    _uiLayer.addEventListener(MouseEvent.MOUSE_MOVE, OnLetterMouseMove);
    DestroyLoadingLevel(StartGame);
    D.Log(string.Format("[ABC] {0}", _levelType));
  }

  private void CreateGameLayer()
  {
    _gameLayer = new Layer("gameLayer", LayerType.GameLayer);
    _mainLayer.AddChildLayer(_gameLayer);
    // Empty entries are dropped so repeated spaces give no empty word; only the last word is
    // spelled, e.g. "red fox" gives words {"red","fox"} and shuffled cards from "fox".
    var words = _animalName.Split(new char[] { ' ' },
      System.StringSplitOptions.RemoveEmptyEntries);
    _abcArray = GetShuffleCharArray(words[words.Length - 1]);
    var movieClip = _animal.GetMovieClip(true);
    var animalMcSize = movieClip.GetSourceSize();
    // The animal is fitted into a square of 30% of screen width; taking the smaller ratio keeps
    // its aspect, e.g. maxDim 300 and a 500x250 source at scale 1 gives min(0.6, 1.2) = 0.6.
    float maxDim = Screen.width * 0.3f * R.interScreenScale;
    float animalScaleX = movieClip.scaleX;
    animalScaleX = Mathf.Min(maxDim / (animalMcSize.x * (movieClip.scaleX)), maxDim / (animalMcSize.y * (movieClip.scaleY)));
    movieClip.SetScale(animalScaleX / R.scale);
    movieClip.addEventListener(MouseEvent.CLICK, OnAnimalClick);
    _gameLayer.AddMovieClip(movieClip);
    // A single word longer than 7 letters moves the animal to the top centre so the name row can
    // use the full width; otherwise the animal sits on the left.
    if (_abcArray.Length > 7 && words.Length == 1)
      movieClip.SetPositionOnScreen(Screen.width * 0.5f, Screen.height * 0.3f);
    else
      movieClip.SetPositionOnScreen(Screen.width * 0.18f, Screen.height * 0.45f);
    movieClip.stopAll();
    _activeLetters = new List<MovieClip>();
    // Draggable cards form one row in the band from 72% of screen height to the bottom, across the
    // full width.
    PlaceLetters(
      _gameLayer,
      new string[] { new string(_abcArray) },
      new Vector2(0, Screen.height * 0.72f),
      new Vector2(Screen.width, Screen.height),
      true);
    // Each card listens for down, move and up, and the game and back layers also take move and up,
    // so a fast drag keeps working after the pointer slips off the card.
    foreach (var item in _activeLetters)
    {
      item.addEventListener(MouseEvent.MOUSE_DOWN, OnLetterMouseDown);
      item.addEventListener(MouseEvent.MOUSE_MOVE, OnLetterMouseMove);
      item.addEventListener(MouseEvent.MOUSE_UP, OnLetterMouseUp);
    }
    _gameLayer.addEventListener(MouseEvent.MOUSE_MOVE, OnLetterMouseMove);
    _gameLayer.addEventListener(MouseEvent.MOUSE_UP, OnLetterMouseUp);
    _backLayer.addEventListener(MouseEvent.MOUSE_MOVE, OnLetterMouseMove);
    _backLayer.addEventListener(MouseEvent.MOUSE_UP, OnLetterMouseUp);
    // && binds tighter than ||, so this branch covers a single word of at most 7 letters or any
    // name with several words; the name rows then start at the animal's horizontal centre and span
    // 24% to 70% of screen height.
    if (words.Length == 1 && words[0].Length <= 7 || words.Length > 1)
    {
      var positionOnScreen = movieClip.GetPositionOnScreen();
      var sizeOnScreen = movieClip.GetSizeOnScreen();
      var mainPosition = new Vector2(
        positionOnScreen.x + 0.5f * sizeOnScreen.x,
        Screen.height * 0.24f);
      var bottom = new Vector2(
        Screen.width,
        Screen.height * 0.7f);
      PlaceLetters(
        _gameLayer,
         words,
        mainPosition,
        bottom);
    }
    else
    {
      // For a long single word the row spans the full width, starting half the animal's on-screen
      // height below its position.
      float y = movieClip.GetPositionOnScreen().y + 0.5f * movieClip.GetSizeOnScreen().y;
      PlaceLetters(
        _gameLayer,
        words,
        new Vector2(0f, y),
        new Vector2(Screen.width, Screen.height * 0.7f));
    }
    // Static letters become tappable only if one of the four class strings contains them; any
    // other character stays inert.
    if (_lstAdditionalLetter != null)
    {
      foreach (var item in _lstAdditionalLetter)
      {
        string letter = (string)item.userData;
        if (_unvoicedConsonants != null && _unvoicedConsonants.Contains(letter)
          || _vowels != null && _vowels.Contains(letter)
          || _signs != null && _signs.Contains(letter)
          || _voicedConsonants != null && _voicedConsonants.Contains(letter))
          item.addEventListener(MouseEvent.CLICK, OnLetterMouseClick);
      }
    }
    // Intro animation: each card is reflected about the bottom edge (screen y becomes 2H - y, e.g.
    // H 800, y 650 gives 950), hidden during the jump, then tweened back to its stored y over 0.8
    // s.
    foreach (var item1 in _activeLetters)
    {
      TweenerObj.Callback callback = null;
      if (item1 == _activeLetters[_activeLetters.Count - 1] && _isHelpRequired) //start helping hand after addend
        callback = StartHelpingHand;
      item1.visible = false;
      var pos = new Vector2(item1.x, item1.y);
      item1.SetPositionOnScreen(item1.GetPositionOnScreen().x,
                                (2 * Screen.height) - (item1.GetPositionOnScreen().y));
      item1.visible = true;
      Tweener.removeTweens(item1);
      Tweener.addTween(item1, Tweener.Hash("time", 0.8f, "y", pos.y, "transition", "easeInOutBack")).OnComplete(callback);
    }
  }

  /// <summary>
  /// Hint animation: a translucent copy of a random active card is tapped, dragged to the first
  /// placeholder with the same letter and released, then the hand moves away. Filled placeholders
  /// have empty userData and are skipped. A match exists because active cards and placeholders come
  /// from the same word and leave play together. The UI is blocked here, and the same
  /// ChangeUIBlocked is handed to HelpingHand.
  /// </summary>
  protected override void StartHelpingHand()
  {
    base.StartHelpingHand();
    // Nothing to hint once every card is placed.
    if (_activeLetters == null || _activeLetters.Count == 0)
      return;
    Utils.instance.ChangeUIBlocked();
    var letter = _activeLetters.GetRandomItem<MovieClip>();
    var handLetter = letter.newInstance();
    SetLetterForCard(handLetter,
                     ((string)letter.userData)[0],
                     GetColorInLetter((string)letter.userData));
    handLetter.SetScale(letter.scaleX, false);
    var rect = letter.getBounds(_uiLayer).rect;
    handLetter.x = rect.center.x;
    handLetter.y = rect.center.y;
    handLetter.alpha = 0.6f;
    handLetter.stopAll();
    MovieClip placeHolderLetter = null;
    foreach (var item in _placeHolderLetters)
      if ((string)item.userData == (string)letter.userData)
      {
        placeHolderLetter = item;
        break;
      }
    // The hand starts at screen-left level with the chosen card.
    HelpingHand hs = new HelpingHand(Utils.instance.ChangeUIBlocked, new Vector2(0f, letter.y), _uiLayer, handLetter);
    HelpingHand.State state0 = new HelpingHand.State
    {
      time = 0.5f, endPosition = new Vector2(letter.x, letter.y), name = "state0",
      callback = hs.PlayHandTap
    };
    HelpingHand.State state1 = new HelpingHand.State
    {
      time = 0.1f, endPosition = new Vector2(letter.x, letter.y), name = "state1",
      delay = 0.2f
    };
    // State order: initial delay, move to the card and tap, short pause, carry the copy to the
    // slot over 1.5 s and untap, hold, then leave 300 units right and 300 times the aspect down.
    var endPosition = new Vector2(placeHolderLetter.x, placeHolderLetter.y);
    HelpingHand.State state2 = new HelpingHand.State
    {
      time = 1.5f, endPosition = endPosition, name = "state2", callback = hs.PlayHandUntap,
      helpingObject = handLetter, hsEndPosition = endPosition, delay = 0.2f
    };
    HelpingHand.State state3 = new HelpingHand.State
    {
      time = 0.1f, endPosition = endPosition, name = "state3", delay = 0.1f,
      helpingObject = handLetter, hsEndPosition = endPosition
    };
    HelpingHand.State state4 = new HelpingHand.State
    {
      time = 0.5f, endPosition = new Vector2(endPosition.x + 300f, endPosition.y + 300f * R.targetSwfAspect),
      name = "state4", helpingObject = handLetter, hsEndPosition = endPosition
    };
    hs.AddDelayState();
    hs.AddState(state0);
    hs.AddState(state1);
    hs.AddState(state2);
    hs.AddState(state3);
    hs.AddState(state4);
    hs.Start();
  }

  protected override void CreateBackLayer()
  {
    _backLayer = new Layer("backLayer", LayerType.BackLayer);
    MovieClip movieClip = null;
    _mainLayer.AddChildLayer(_backLayer);
    List<string> _backNamesSortedByAnimalAreaENum = new List<string>();
    // Case-insensitive prefix match of each background name against the animal's area.
    foreach (string _backNam in _backNames)
    {
      if (_backNam.ToLower().StartsWith(_animal.area.ToLowerString()))
      {
        _backNamesSortedByAnimalAreaENum.Add(_backNam);
      }
    }


    movieClip = Utils.instance.MovieClips
      .GetMovieClip(_backSwfPrefix, _backNamesSortedByAnimalAreaENum[_rand.Next(0, _backNamesSortedByAnimalAreaENum.Count)], MovieClipUtils.ScaleType.BackGround);
    _backLayer.AddMovieClip(movieClip);
    // The table is taken from another game's SWF, so that file is registered for unloading with
    // this scene.
    _table = Utils.instance.MovieClips.GetMovieClip("Flash/Games/Feeding/feeding.swf", "table", MovieClipUtils.ScaleType.UIElement);
    RegisterForUnload("Flash/Games/Feeding/feeding.swf");
    _backLayer.AddMovieClip(_table);
    // Same drop-in as the cards: reflect below the screen, then a linear tween back to the stored
    // y over 0.4 s.
    _table.SetPositionOnScreen(Screen.width * 0.5f, Screen.height * 0.7f);

    _table.visible = false;
    var pos = new Vector2(_table.x, _table.y);
    _table.SetPositionOnScreen(_table.GetPositionOnScreen().x,
                              (2 * Screen.height) - (_table.GetPositionOnScreen().y));
    _table.visible = true;
    Tweener.removeTweens(_table);
    Tweener.addTween(_table, Tweener.Hash("time", 0.4f, "y", pos.y, "transition", "linear"));
  }

  private void Init()
  {
    // Hard's 125 leaves practically no limit; an unknown level type falls back to the Easy limit
    // of 4.
    switch (_levelType)
    {
      case (LevelType.Easy):
        {
          _maxCountLetters = 4;
          break;
        }
      case (LevelType.Medium):
        {
          _maxCountLetters = 7;
          break;
        }
      case (LevelType.Hard):
        {
          _maxCountLetters = 125;
          break;
        }
      default:
        _maxCountLetters = 4;
        break;
    }
  }

  /// <summary>
  /// Accepts an animal when the last word of its localized name has at most _maxCountLetters
  /// characters, e.g. limit 4 with "red fox" tests "fox", 3 letters, and passes.
  /// </summary>
  private bool TestAnimalForLevel(AnimalBase ab)
  {
    bool result = false;
    string name = ab.Name.Localize();
    string typeName = string.Empty;
    // For a name with a space, the length test uses the last word, which the game shuffles.
    if (name.Contains(" "))
    {
      string[] words = name.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
      typeName = words[words.Length - 1];
    }
    else
      typeName = name;
    if (typeName.Length <= _maxCountLetters)
      result = true;
    return result;
  }
  private void GetRandomAnimal() 
  {  
    // Counts only candidates that fit the level but were already won; candidates that are too long
    // are discarded without counting.
    int maxTries = 0;  
    while(_animal == null)  
    {  
       _animal = R.animals.GetRandomAnimal();  
         if(TestAnimalForLevel(_animal))  
         {  
            // This check runs before the repeat check, so once more than 40 repeats have been
            // seen, the next fitting animal is kept even if already won, and the history restarts
            // empty.
            if (maxTries > 40)
              {
                 _lstPrevAnimalNames.Clear();
              
                 _lstPrevAnimalNames = new List<string>();
                 break;   
              }
            // Before the first win the history is null, so the first fitting animal is taken at
            // once.
            if(_lstPrevAnimalNames == null || !_lstPrevAnimalNames.Contains(_animal.Name))  
            {  
                   break;  
               }  
              else  
              {  
                   maxTries++;  
                   _animal = null;  
              }  
         }  
         else  
         {  
              _animal = null;  
         }
     }
  }

  private char[] GetShuffleCharArray(string str)
  {
    char[] array = str.ToCharArray();
    Shuffle(array);
    return array;
  }

  /// <summary>
  /// Fisher-Yates shuffle in place: each position from the end swaps with a random index at or
  /// below it, so every order is possible, including the original one.
  /// </summary>
  private void Shuffle<T>(T[] a)
  {
    System.Random random = new System.Random();
    for (int i = a.Length - 1; i > 0; i--)
    {
      int rIndex = random.Next(0, i + 1);
      T val = a[i];
      a[i] = a[rIndex];
      a[rIndex] = val;
    }
  }

  /// <summary>
  /// Width of n cards in a row with n - 1 gaps, each gap a fraction of a card, e.g. 3 cards of 100
  /// with gap 0.01 give 100 * (3 + 0.02) = 302.
  /// </summary>
  private float GetLetterStringScreenSize(float strLength, float cardSize, float cardGapPercent)
  {
    return cardSize * (strLength + (strLength - 1f) * cardGapPercent);
  }

  /// <summary>
  /// Lays strings out as rows of square cards that fit the box from topLeft to bottomRight. The
  /// card size is the smaller of the sizes that fit the widest row and the row count inside 5%
  /// margins, and the block is then centred. Rows are filled in order and each card is created,
  /// scaled, placed, lettered and given its resting frame.
  /// </summary>
  private void PlaceLetters(Layer targetLayer, string[] strArray, Vector2 topLeft, Vector2 bottomRight, bool isActiveLetters = false)
  {
    string longestStr = string.Empty;
    foreach (var item in strArray)
      if (item.Length > longestStr.Length)
        longestStr = item;
    int cols = longestStr.Length;
    int colsGapCount = cols - 1;
    int rows = strArray.Length;
    int rowsGapCount = rows - 1;
    Vector2 gapPercent = new Vector2(0.01f, 0.1f);
    var maxStageSize = new Vector2(bottomRight.x - topLeft.x, bottomRight.y - topLeft.y);
    var minGap = new Vector2(maxStageSize.x * 0.05f, maxStageSize.y * 0.05f);
    var cardSize = Vector2.zero;
    // E.g. a box 1000 wide with 5 columns: margin 50, card width (1000 - 100) / (5 + 4 * 0.01) ≈
    // 178.6.
    cardSize.x = (maxStageSize.x - 2f * minGap.x) / (cols + colsGapCount * gapPercent.x);
    cardSize.y = (maxStageSize.y - 2f * minGap.y) / (rows + rowsGapCount * gapPercent.y);
    var minVal = Mathf.Min(cardSize.x, cardSize.y);
    var longestStrScreenSize = GetLetterStringScreenSize((float)longestStr.Length, minVal, gapPercent.x);
    // Margins are recomputed from the final square card size so the whole block is centred in the
    // box.
    minGap.x = (maxStageSize.x - GetLetterStringScreenSize((float)longestStr.Length, minVal, gapPercent.x)) / 2.0f;
    minGap.y = (maxStageSize.y - GetLetterStringScreenSize((float)rows, minVal, gapPercent.y)) / 2.0f;
    for (int currStrIndex = 0; currStrIndex < strArray.Length; ++currStrIndex)
    {
      string str = strArray[currStrIndex];
      float addendStrLetterGap = 0.0f;
      if (str.Length < longestStr.Length)
        addendStrLetterGap = (longestStrScreenSize - GetLetterStringScreenSize((float)str.Length, minVal, gapPercent.x)) / 2.0f;
      List<MovieClip> targetList = new List<MovieClip>();
      // Which list a row fills depends on its position: with isActiveLetters every row becomes the
      // active cards; otherwise every row but the last joins the static extra letters and the
      // last row becomes the placeholders.
      if (isActiveLetters)
        _activeLetters = targetList;
      else if (currStrIndex < strArray.Length - 1)
      {
        // The first non-last row starts a new list and later ones reuse it, so all the extra words
        // share one list.
        if (currStrIndex > 0)
          targetList = _lstAdditionalLetter;
        _lstAdditionalLetter = targetList;
      }
      else
        _placeHolderLetters = targetList;
      for (int index = 0; index < str.Length; ++index)
      {
        char col = str[index];
        MovieClip mc = Utils.instance.MovieClips.GetMovieClip("Flash/Games/ABC/letter.swf", "card",
                                                              MovieClipUtils.ScaleType.UIElement);
        RegisterForUnload("Flash/Games/ABC/letter.swf");
        mc.FixMouseEvents();
        targetLayer.addChild(mc);
        // Scales the card so its on-screen height equals the square size.
        mc.SetScale(minVal / mc.GetSizeOnScreen().y);
        // Card centre: s * (0.5 + i + g * i), e.g. s 100, g 0.01, index 2 gives 150 + 102 = 252.
        float x = addendStrLetterGap + minGap.x + 0.5f * minVal * (index + 1) +
                  (gapPercent.x * minVal + 0.5f * minVal) * index;
        float y = minGap.y + 0.5f * minVal * (currStrIndex + 1) +
                  (gapPercent.y * minVal + 0.5f * minVal) * currStrIndex;
        mc.SetPositionOnScreen(topLeft.x + x, topLeft.y + y);
        string currLabel = string.Empty;
        // Every labelled frame of the card holds its own text field, so the letter is written once
        // per label change while stepping through all frames; the card then rests on the state
        // chosen below.
        for (int frame = 1; frame <= mc.totalFrames; ++frame)
        {
          mc.gotoAndStop(frame);
          if (mc.currentLabel != currLabel)
          {
            currLabel = mc.currentLabel;
            var currColor = _staticLetterColor;
            // The colour follows the list the row fills: static grey-brown for extra words, class
            // colour for active cards, black for placeholders.
            if (targetList != null)
              if (targetList == _lstAdditionalLetter)
                currColor = _staticLetterColor;
              else if (targetList == _activeLetters)
                currColor = GetColorInLetter(col.ToString());
              else if (targetList == _placeHolderLetters)
                currColor = _placeholderColor;
            SetLetterForCard(mc, col, currColor);
          }
        }
        // Placeholders rest on the "transparency" frame; extra-word and active cards rest on
        // "button".
        if (!isActiveLetters)
        {
          if (currStrIndex < strArray.Length - 1)
            mc.gotoAndStop("button");
          else
            mc.gotoAndStop("transparency");
        }
        else
          mc.gotoAndStop("button");
        if (targetList != null)
        {
          // userData holds the lowercase letter and is what drops, hints and sounds match on.
          mc.userData = col.ToLowerString();
          targetList.Add(mc);
        }
      }
    }
  }

  protected override void RestartGame()
  {
    // Each object is detached from its parent and from the stage before the reference is dropped,
    // then the base restart runs.
    if (_animal != null && _animal.picture != null)
    {
      this._animal.picture.parent.removeChild(this._animal.picture);
      this._stage.removeChild(this._animal.picture);
    }
    _animal = null;
    if (_table != null)
    {
      this._table.parent.removeChild(this._table);
      this._stage.removeChild(this._table);
    }
    _table = null;
    _abcArray = null;
    RemoveMovieClip(_activeLetters);
    RemoveMovieClip(_placeHolderLetters);
    RemoveMovieClip(_lstAdditionalLetter);
    this._stage.removeChild(this._mainLayer);
    _mainLayer = null;
    this._stage.removeChild(this._countMc);
    this._stage.removeChild(this._helpMc);
    _countMc = null;
    _helpMc = null;
    _activeMc = null;
    base.RestartGame();
  }

  private void RemoveMovieClip(List<MovieClip> lst)
  {
    if (lst != null)
    {
      foreach (var item in lst)
      {
        // Detaches each card from its parent and from the stage.
        item.parent.removeChild(item);
        this._stage.removeChild(item);
      }
    }
    lst.ClearAndTrim();
  }

  private void OnLetterMouseDown(CEvent e)
  {
    // Drags start only during play and while cards remain.
    if (!_isGameStarted || _isGamePaused)
      return;
    if (_activeLetters == null || _activeLetters.Count == 0)
      return;
    if (e.currentTarget == null)
      return;
    if (!(e.currentTarget is MovieClip))
      return;
    _activeMc = e.currentTarget as MovieClip;
    _isLetterDown = true;
    // Raises the dragged card above all siblings so it draws over other cards.
    _gameLayer.setChildIndex(_activeMc, _gameLayer.numChildren - 1);
    R.soundManager.AddAndPlay(_uiTap.Localize(), false);
    _letterStart = new Vector2(_activeMc.x, _activeMc.y);
    // Offset in unscaled units, e.g. card at (200,300), pointer (420,610), R.scale 2 gives
    // (-10,-5).
    _letterEpsilon = new Vector2(_activeMc.x - (e as MouseEvent).stageX / R.scale, _activeMc.y - (e as MouseEvent).stageY / R.scale);
    _activeMc.addEventListener(MouseEvent.MOUSE_LEAVE, OnLetterMouseLeave);
    // The "untap" label script stops the tap animation when it reaches that frame.
    _activeMc.addFrameScript("untap", StopTap);
    _activeMc.gotoAndPlay("tap");
  }

  private void StopTap(CEvent e)
  {
    MovieClip mc = e.currentTarget as MovieClip;
    mc.stopAll();
    Utils.instance.MovieClips.ClearAllMcFrameScripts(mc);
  }

  private void OnLetterMouseMove(CEvent e)
  {
    if (_isLetterDown)
    {
      float x = (e as MouseEvent).stageX / R.scale;
      float y = (e as MouseEvent).stageY / R.scale;
      // Until the first real move, motion below _epsilon * R.scale on both axes is ignored, e.g.
      // 10 units with epsilon 15 and scale 1 stays a tap; once past it, the flag latches and the
      // card follows the pointer.
      if (Mathf.Abs(_letterStart.x - (x + _letterEpsilon.x)) < (_epsilon * R.scale)
        && Mathf.Abs(_letterStart.y - (y + _letterEpsilon.y)) < (_epsilon * R.scale)
        && !_isLetterMove)
      {
        _isLetterMove = false;
        return;
      }
      _isLetterMove = true;
      _activeMc.x = x + _letterEpsilon.x;
      _activeMc.y = y + _letterEpsilon.y;
    }
    else
      return;
  }

  private void OnLetterMouseUp(CEvent e)
  {
    if (!_isGameStarted || _isGamePaused)
      return;
    _isLetterDown = false;
    if (_activeMc == null)
      return;
    // The drag has ended, so the leave listener and the tap frame script are removed before the
    // untap animation plays.
    _activeMc.removeAllEventListeners(MouseEvent.MOUSE_LEAVE);
    Utils.instance.MovieClips.ClearAllMcFrameScripts(_activeMc);
    _activeMc.addFrameScript("transparency", StopUntap);
    _activeMc.gotoAndPlay("untap");
    // The sound key is the transliterated letter plus "_sound".
    var trans = GetTranslit((string)_activeMc.userData);
    // A release without movement only speaks the letter.
    if (!_isLetterMove)
    {
      R.soundManager.AddAndPlay(string.Format("{0}_sound", trans).Localize(), false, false, SoundType.SoundTypes.Voice, false);
      // _activeMc is cleared on every path, so any further delivery of the same release, through
      // the layer listeners, stops at the null check.
      _activeMc = null;
      return;
    }
    _isLetterMove = false;
    MovieClip placeHolder = null;
    foreach (var item in _placeHolderLetters) 
    {
      // A drop counts when the card's position lies inside a placeholder's bounds in game-layer
      // space and the letters match.
      if (item.getBounds(_gameLayer).contains(this._activeMc.x, this._activeMc.y) && item.userData.ToString() == _activeMc.userData.ToString())
      {
        placeHolder = item;
        break;
      }
    }
    if (placeHolder != null)
    {
      if (!_animal.picture.isPlaying)
        _animal.Play(_animal.states.Joy, 1);
      _activeMc.x = placeHolder.x;
      _activeMc.y = placeHolder.y;
      // Clearing the slot's letter stops it from matching again.
      placeHolder.userData = string.Empty;
      _activeMc.gotoAndStop("static");
      _activeMc.SetScale(placeHolder.scaleX, false);
      // A placed card can no longer be dragged; it answers only taps.
      _activeMc.removeAllEventListeners(MouseEvent.MOUSE_DOWN);
      _activeMc.removeAllEventListeners(MouseEvent.MOUSE_MOVE);
      _activeMc.removeAllEventListeners(MouseEvent.MOUSE_UP);
      _activeMc.addEventListener(MouseEvent.CLICK, OnLetterMouseClick);
      _activeLetters.Remove(_activeMc);
      _activeMc = null;
      _isLetterMove = false;
      _letterStart = Vector2.zero;
      _letterEpsilon = Vector2.zero;
      MySoundManager.SoundCallback callback = null;
      // When the last card is placed, the letter's sound is followed by PlayFinalWord.
      if (_activeLetters.Count == 0)
        callback = PlayFinalWord;
      R.soundManager.AddAndPlay(string.Format("{0}_sound", trans).Localize(), false, false, SoundType.SoundTypes.Voice, true, callback);
    }
    else
    {
      R.soundManager.AddAndPlay(string.Format("{0}_sound", trans).Localize(), false, false, SoundType.SoundTypes.Voice, true);
      R.soundManager.AddAndPlay(_failAction.Localize(), false);
      // A wrong drop wiggles the card and returns it to where the drag began.
      RotateLetter(_activeMc);
      if (!_animal.picture.isPlaying)
        _animal.Play(_animal.states.Sorrow, 1);
      _activeMc.x = _letterStart.x;
      _activeMc.y = _letterStart.y;
      _activeMc = null;
    }
  }

  private void OnLetterMouseClick(CEvent e)
  {
    MovieClip mc = e.currentTarget as MovieClip;
    // A tap is ignored on the card being dragged and while a wiggle is running, since rotation is
    // then nonzero.
    if (mc != null && mc != _activeMc && mc.rotation == 0)
    {
      var trans = GetTranslit((string)mc.userData);
      R.soundManager.AddAndPlay("ui_tap3".Localize(), false, false, SoundType.SoundTypes.Sound, false);
      RotateLetter(mc);
      R.soundManager.AddAndPlay(string.Format("{0}_sound", trans).Localize(), false, false, SoundType.SoundTypes.Voice, false);
    }
  }

  /// <summary>
  /// Wiggles the card +10, -10, +10 degrees around its current angle and back, at speed 270; the
  /// random suffix keeps transform keys for the same card apart.
  /// </summary>
  private void RotateLetter(MovieClip mc)
  {
    float rotation = mc.rotation;
    MCTransform transform = new MCTransform(mc, MCTransform.MCTransformType.Rotation, 270, MCTransform.IntervalType.Speed);
    transform.AddTarget(rotation + 10);
    transform.AddTarget(rotation - 10);
    transform.AddTarget(rotation + 10);
    transform.AddTarget(rotation);
    Utils.instance.MovieClips.movieClipTransformer.AddTransform(mc.name + "rotate" + _rand.Next(), transform);
  }

  /// <summary>
  /// When the pointer leaves the card the untap animation plays, but the drag state is kept, so the
  /// layers can still move and release it.
  /// </summary>
  private void OnLetterMouseLeave(CEvent e)
  {
    MovieClip mc = e.currentTarget as MovieClip;
    mc.addFrameScript("transparency", StopUntap);
    mc.gotoAndPlay("untap");
    mc.removeAllEventListeners(MouseEvent.MOUSE_LEAVE);
  }

  /// <summary>
  /// After untapping the card rests on "button" and its frame scripts are cleared.
  /// </summary>
  private void StopUntap(CEvent e)
  {
    MovieClip mc = e.currentTarget as MovieClip;
    mc.stopAll();
    mc.gotoAndStop("button");
    Utils.instance.MovieClips.ClearAllMcFrameScripts(mc);
  }

  private void PlayFinalWord()
  {
    // The animal's name audio plays and its completion starts AnimToWin.
    R.soundManager.AddAndPlay(_animal.animalAudio.Name, false, false, SoundType.SoundTypes.Voice, true, AnimToWin);
  }

  /// <summary>
  /// Writes a letter into a card, whose text field is either "txt" directly or "txt" inside "cont".
  /// Letters found in the map are drawn as named symbols from the letter SWF, tinted, matched to
  /// the alpha of "cont" and raised by 10% of their height. Every other letter goes into the text
  /// field with the colour and a matching font. Font textures for the active language are loaded
  /// first.
  /// </summary>
  private void SetLetterForCard(MovieClip card, char letter, Color color)
  {
    Utils.instance.Fonts.LoadFontTextures(Localization.activeLanguage);
    TextField _tf = card.getChildByName<TextField>("txt");
    MovieClip cont = null;
    if (_tf == null)
    {
      cont = card.getChildByName<MovieClip>("cont");
      if (cont != null)
        _tf = cont.getChildByName<TextField>("txt");
    }
    if (_tf != null)
    {
      Dictionary<string, string> specLetters = new Dictionary<string, string>
      {
        {"â", "a4"},
        {"é", "e1"},
        {"ё", "e2"},
        {"è", "e3"},
        {"ú", "u1"},
        {"ü", "u2"},
        {"ó", "o1"},
        {"í", "i1"}
      };
      foreach (var item in specLetters)
        if (letter.ToString().ToLower() == item.Key.ToString().ToLower())
        {
          _tf.text = string.Empty;
          MovieClip spec = Utils.instance.MovieClips.GetMovieClip("Flash/Games/ABC/letter.swf", item.Value, MovieClipUtils.ScaleType.None);
          RegisterForUnload("Flash/Games/ABC/letter.swf");
          spec.colorTransform = color;
          if (cont != null)
            spec.alpha = cont.alpha;
          spec.y -= 0.1f * spec.height;
          card.getChildByName<MovieClip>("container").addChild(spec);
          card.getChildByName<MovieClip>("container").setChildIndex(spec, card.getChildByName<MovieClip>("container").numChildren - 1);
          return;
        }
      _tf.textFormat.color = color;
      _tf.textFormat = Utils.instance.Fonts.Find(_tf.textFormat);
      _tf.multiline = true;
      // This lowercase letter is shown with a substitute glyph instead of itself.
      if (letter.ToString().ToLower() == "л")
        _tf.text = "Λ";
      else
       _tf.text = letter.ToString();
    }
  }

  /// <summary>
  /// Plays the greeting state, then StartWin.
  /// </summary>
  private void AnimToWin()
  {
    List<AnimalBase.AnimalState> _animStates = new List<AnimalBase.AnimalState>();
    _animStates.Add(_animal.states.Hi);
    _animal.Play(_animStates, StartWin);
  }

  /// <summary>
  /// Builds the sound key base: lowercases the letter, and for the "ru" language replaces each
  /// character in the table with its Latin string in one pass in table order; other languages keep
  /// the lowercase letter.
  /// </summary>
  private string GetTranslit(string s)
  {
    string res = s.ToLower();
    if (Localization.activeLanguage.prefix.ToLower() == "ru")
    {
      res = res.ToLower();
      char[] rus =
      {
        'а', 'б', 'в', 'г', 'д', 'е', 'ё', 'ж', 'з',
        'и', 'й', 'к', 'л', 'м', 'н', 'о', 'п', 'р',
        'с', 'т', 'у', 'ф', 'х', 'ц', 'ч', 'ш', 'щ',
        'ъ', 'ы', 'ь', 'э', 'ю', 'я'
      };
      string[] eng =
      {
        "a", "b", "v", "g", "d", "e", "yo", "zh", "z",
        "i", "j", "k", "l", "m", "n", "o", "p", "r",
        "s", "t", "u", "f", "h", "c", "ch", "sh", "sch",
        "tz", "y", "mz", "ua", "yu", "ya"
      };
      for (int i = 0; i < rus.Length; ++i)
        res = res.Replace(rus[i].ToString(), eng[i]);
    }
    return res;
  }
  /// <summary>
  /// Must run before any card is coloured, because GetColorInLetter calls Contains on these
  /// strings.
  /// </summary>
  private void InitTypeOfLetter()
  {
    _vowels = "vowels".Localize();
    _voicedConsonants = "voiced_consonants".Localize();
    _unvoicedConsonants = "unvoiced_consonants".Localize();
    _signs = "signs".Localize();
  }

  /// <summary>
  /// The first class containing the letter wins, checked in the order vowels, voiced, unvoiced,
  /// signs; otherwise the static colour is used.
  /// </summary>
  private Color GetColorInLetter(string letter)
  {
    if (_vowels.Contains(letter))
      return _vowelsColor;
    else
      if (_voicedConsonants.Contains(letter))
        return _vcColor;
      else
        if (_unvoicedConsonants.Contains(letter))
          return _uvcColor;
        else
          if (_signs.Contains(letter))
            return _signsColor;
          else
            return _staticLetterColor;
  }

  protected override void StartWin()
  {
    // The animal is recorded before the base win runs, so the next pick avoids it.
    if(_lstPrevAnimalNames==null)
        _lstPrevAnimalNames = new List<string>();
    _lstPrevAnimalNames.Add(_animal.Name);
    // The base raises no level on Hard, so there is nothing to undo there.
    bool isHard = _levelType == LevelType.Hard;
    base.StartWin();
    _currentRoundOfLevelType++;
    // Each difficulty plays three rounds; the first two undo the base level-up. After the third,
    // the counter resets except on Hard, where it keeps counting.
    if (_currentRoundOfLevelType < 3 && !isHard)
      ChangeLevel(false);
    else
      if(_levelType != LevelType.Hard)
         _currentRoundOfLevelType = 0;
  }

  private void OnAnimalClick(CEvent e)
  {
    // The animal greets on tap only while idle and while letters remain to place.
    if (_animal != null && !_animal.picture.isPlaying && _activeLetters != null && _activeLetters.Count != 0)
      _animal.Play(_animal.states.Hi, 1);
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();
    // Releases the lists and references, then unloads unused assets and forces a collection with
    // finalizers.
    _backNames.ClearAndTrim();
    _animal = null;
    _table = null;
    _activeLetters.ClearAndTrim();
    _placeHolderLetters.ClearAndTrim();
    _lstAdditionalLetter.ClearAndTrim();
    _activeMc = null;
    _lstPrevAnimalNames.ClearAndTrim();
    Resources.UnloadUnusedAssets();
    System.GC.Collect();
    System.GC.WaitForPendingFinalizers();
  }
}
