/*
 * Runs a memory card-matching scene in which face-down cards in a grid are turned over two at a
 * time and matched by their animal. Start sizes the grid from the level type and deals each chosen
 * animal onto exactly two cards. It then places the cards one screen width to the left, and Update
 * slides them in along a small arc. Mouse down, up and leave handlers turn cards, with at most two
 * in play at once. Frame scripts on the card timelines then compare the pair, either removing both
 * or turning them back, and the game is won once every grid cell is null. A hint sequence can also
 * overlay a translucent copy of a card and flip it without touching game state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using pumpkin.swf;
using pumpkin.display;
using pumpkin.events;

public class Memory : GameSceneBase
{
    #region Variablse
    private int _rows;
    private int _columns;

    /// <summary>
    /// Each count goes from 0 to 2 while cards are dealt; an animal reaches 2 once its pair is
    /// complete.
    /// </summary>
    private Dictionary<AnimalBase, int> _animalsAndCount; // K - Animal's MC, V - count of   this animal

    private float _cardScale;
    /// <summary>
    /// The first card turned in the current pair; null when no card is waiting for a partner.
    /// </summary>
    private Card _firstAnimal;
    /// <summary>
    /// Cards pressed or turned but not yet resolved. OnCardDown keeps this at most 2, and leave,
    /// success and failure each give a slot back.
    /// </summary>
    private int _counOfActiveCard;
    /// <summary>
    /// Indexed [row, column]. Matched cards are set to null, so an all-null grid means the game is
    /// won.
    /// </summary>
    private Card[,] _matrix;
    #endregion

    // cards moving
    private bool _isCardMoving;
    private float _distEpsilon = 0.01f;
    private int _finalMovePhase;
    private float _movingSpeed = 1500;

    /// <summary>
    /// The real card the hint points at, which is hidden while its copy flips.
    /// </summary>
    private Card _helpingCard;

    private string _swfPrefix = "Flash/Games/Memory/Cards.swf";

    /// <summary>
    /// The translucent overlay used by the hint. Stop checks for it first so that its flip never
    /// counts as a turn.
    /// </summary>
    private Card copyCard;

    #region ############################### MEMORY FUNCTIONS ###################################
    protected override void Awake()
    {
        R.currentLevel = "Memory";
        base.Awake();
    }

    protected override void Start()
    {
        // The grid size must be set before CreateGameLayer, because MakeCardsMatrix sizes the
        // matrix and the deal from _rows and _columns.
        base.Start();
        SetRowsColumnsNumber();
        CreateBackLayer();
        CreateGameLayer();
        CreateUILayer();
        DestroyLoadingLevel(StartGame);
    }



    protected override void Update()
    {

        base.Update();

        // The slide runs only after StartGame has set _isGameStarted, even though CreateGameLayer
        // has already raised _isCardMoving.
        if (_isCardMoving && _isGameStarted)
        {
            for (int i = 0; i < _rows; i++)
            {   
                for (int j = _columns - 1; j >= 0; j--)
                {
                    Card c = _matrix[i, j];

                    _movingSpeed = 1000;
                    // Every card moves right by the same frame-rate-independent step, and the
                    // clamp stops it exactly on its final x.
                    float step = _movingSpeed * Time.deltaTime;
                    c.x += step;
                    c.x = Mathf.Clamp(c.x, Mathf.NegativeInfinity, c.finalPos.x);

                    // From x = 0 up to the row's first final x, the card rises by a total of
                    // Width/2. Between the first and second final x it falls back by the same
                    // amount, and anywhere else it is pinned to its final y. The result is an arc
                    // as cards enter.
                    if (c.x >= 0 && c.x < _matrix[i, 0].finalPos.x)
                    {
                        c.y -= (c.Width / 2) / _matrix[i, 0].finalPos.x * step;
                    }
                    else if (c.x > _matrix[i, 0].finalPos.x && c.x < _matrix[i, 1].finalPos.x)
                    {
                        if (c.y < c.finalPos.y)
                            c.y += c.Width / 2 * (step / (_matrix[i, 1].finalPos.x - _matrix[i, 0].finalPos.x));
                    }
                    else
                    {
                        c.y = c.finalPos.y;
                    }
                }
            }

            // The slide ends once the bottom-right card reaches its final x. Only then may a
            // pending hint begin, so the hint finds the cards in place.
            if (_matrix[_rows - 1, _columns - 1].x + _distEpsilon >= _matrix[_rows - 1, _columns - 1].finalPos.x)
            {
                _isCardMoving = false;

                if (_isHelpRequired)
                {
                    StartHelpingHand();
                }
            }
        }
    }

    protected override void StartHelpingHand()
    {
        // The inner break leaves only one column loop, but any non-null cell is enough to set the
        // flag.
        bool isAnySlots = false;
        for (int r = 0; r < _rows; r++)
            for (int c = 0; c < _columns; c++)
                if (_matrix[r, c] != null)
                {
                    isAnySlots = true;
                    break;
                }

        base.StartHelpingHand();

        // The base hint logic still runs with an empty grid; only this card-specific part is
        // skipped.
        if (!isAnySlots)
            return;

        Utils.instance.ChangeUIBlocked(MovieClipOverlayCameraBehaviour.instance);

        _helpingCard = null;

        // Picks the first remaining card in row-major order, for example [0,1] if [0,0] is already
        // matched.
        for (int r = 0; r < _rows; r++)
        {
            if (_helpingCard != null)
                break;
            for (int c = 0; c < _columns; c++)
                if (_matrix[r, c] != null)
                {
                    _helpingCard = _matrix[r, c];
                    break;
                }
        }

        // A separate card built from the same symbol. Its animal is a static clip, and it sits on
        // the UI layer over the real card at 60% opacity.
        copyCard = new Card(string.Format("{0}:{1}", _swfPrefix, "Card"));
        copyCard.Animal = Utils.instance.MovieClips.GetMovieClip("Flash/Animals/Static/Static_animals.swf", _helpingCard.Animal.name, MovieClipUtils.ScaleType.UIElement);
        if (ZenmeNix.Helpers.GetQuality() != "Low")
        {
            copyCard.Animal.SetScale(4, true);
        }
        RegisterForUnload("Flash/Animals/Static/Static_animals.swf");

        copyCard.x = _helpingCard.x;
        copyCard.y = _helpingCard.y;
        copyCard.alpha = 0.6f;
        copyCard.SetScale(_helpingCard.scaleX, false);
        _uiLayer.AddMovieClip(copyCard);

        Vector2 endPos = new Vector2(0, _uiLayer.height * 1.2f);
        HelpingHand hand = new HelpingHand(Utils.instance.ChangeUIBlocked, endPos, _uiLayer, null, 1);

        // Step 1 moves the hand onto the card and taps it. AnimHelpingCard then flips the copy and
        // hides the real card. Step 2 untaps after 0.4 s, and step 3 moves the hand 300 units
        // right and down (scaled by aspect) and removes the copy.
        HelpingHand.State state1 = new HelpingHand.State 
        {
            time = 0.5f, 
            endPosition =  new Vector2(_helpingCard.x, _helpingCard.y), 
            name = "state1",
            callback = new MCTransform.TransformCallBack(hand.PlayHandTap) + AnimHelpingCard,
            helpingObject = copyCard,
            hsEndPosition = new Vector2(_helpingCard.x, _helpingCard.y)
        };

        HelpingHand.State state2 = new HelpingHand.State 
        {
            time = 0.1f,
            endPosition = new Vector2(_helpingCard.x, _helpingCard.y), 
            name = "state2",
            callback = hand.PlayHandUntap,
            helpingObject = copyCard,
            hsEndPosition = new Vector2(_helpingCard.x, _helpingCard.y),
            delay = 0.4f
        };
        
        HelpingHand.State state3 = new HelpingHand.State 
        { 
            time = 0.5f, 
            endPosition = new Vector2(_helpingCard.x + 300, _helpingCard.y + 300 * R.targetSwfAspect), 
            name = "state3",
            helpingObject = copyCard,
            hsEndPosition = new Vector2(_helpingCard.x, _helpingCard.y),
            callback = DeleteHelpingCard
        };
        
        hand.AddDelayState();
        hand.AddState(state1);
        hand.AddState(state2);
        hand.AddState(state3);
        hand.Start();
    }

    /// <summary>
    /// The "success" script is Stop, which returns at once for the copy, so the flip ends without
    /// any pair check.
    /// </summary>
    protected void AnimHelpingCard()
    {
        copyCard.addFrameScript("success", Stop);
        copyCard.play();
        copyCard.AddAnimal();
        _helpingCard.visible = false;
    }

    /// <summary>
    /// Undoes AnimHelpingCard. It drops the overlay and its frame scripts, then shows the real card
    /// again.
    /// </summary>
    protected void DeleteHelpingCard()
    {
        _uiLayer.removeChild(copyCard);
        Utils.instance.MovieClips.ClearAllMcFrameScripts(copyCard);
        copyCard = null;
        _helpingCard.visible = true;
    }

    private void OnCardDown(CEvent e)
    {
        if (!_isGameStarted || _isGamePaused)
        {
            return;
        }

        Card c = e.currentTarget as Card;
        if (c != null)
        {
            // Pressing an already active or turned card only clears its active flag and does not
            // take a new slot.
            if (c.active || c.clicked)
            {
                c.active = false;
                return;
            }

            // A third press is refused while two cards are still unresolved.
            if ((_counOfActiveCard + 1) <= 2)
            {
                _counOfActiveCard++;
                c.active = true;
            }
            else
            {
                return;
            }

            // The "click" script halts the press animation at that frame until the release
            // continues it.
            c.addFrameScript("click", StopTap);
            c.play();
        }
    }

    private void OnCardUp(CEvent e)
    {
        if (!_isGameStarted || _isGamePaused)
        {
            return;
        }

        Card c = e.currentTarget as Card;
        if (c == null)
        {
			return;
		}

        // Only a card whose press was accepted, and not cancelled by leaving, can be turned on
        // release.
        if (!c.active)
        {
            return;
        }

        // The first card released in a pair is remembered. The second one is compared against it
        // when its "success" frame runs Stop.
        if (_firstAnimal == null)
        {
            _firstAnimal = c;
        }

        AudioClip select_sound;
        select_sound = (AudioClip)Resources.Load("Sounds/GamePlay/gp_select");
        R.soundManager.AddAndPlay(select_sound, false, false, SoundType.SoundTypes.Sound, true, null);

        c.clicked = true;
        // Replacing the "click" script lets the timeline play through to "success", where Stop
        // decides the pair.
        c.addFrameScript("success", Stop);
        c.addFrameScript("click", null);
        c.play();
        c.AddAnimal();
    }

    /// <summary>
    /// Leaving a pressed card before release cancels the press. The card goes back to "tap" and its
    /// slot is freed.
    /// </summary>
    private void OnCardLeave(CEvent e)
    {
        Card c = e.currentTarget as Card;
        if (c != null && c.active && !c.clicked)
        {
            c.addFrameScript("click", null);
            c.gotoAndStop("tap");
            _counOfActiveCard--;
            c.active = false;
        }
    }

    private void Stop(CEvent e)
    {
        Card c = e.currentTarget as Card;
        c.stop();

        if (c == copyCard)
            return;

        // The first card of a pair just waits face up. The decision is made when the second card
        // reaches "success".
        if (c == _firstAnimal)
            return;

        // Cards match by the name of their animal clip, and both cards share the same animal
        // because GetRandomAnimal deals each animal twice.
        if (c.Animal.name == _firstAnimal.Animal.name)
        {
            c.addFrameScript("unsuccess", SuccessStop);
            _firstAnimal.addFrameScript("unsuccess", SuccessStop);

            AudioClip sound_success;
            sound_success = (AudioClip)Resources.Load("Sounds/GamePlay/gp_action_win_ding");
            R.soundManager.AddAndPlay(sound_success, false, false, SoundType.SoundTypes.Sound, false, null);
                
            c.play();
            _firstAnimal.play();
        }
        else
        {
            // On a mismatch, both timelines play from "unsuccess" to "fade", where UnSuccessStop
            // turns each card back.
            c.addFrameScript("unsuccess", null);
            _firstAnimal.addFrameScript("unsuccess", null);

            c.addFrameScript("fade", UnSuccessStop);
            _firstAnimal.addFrameScript("fade", UnSuccessStop);

            AudioClip sound_fail;
            sound_fail = (AudioClip)Resources.Load("Sounds/GamePlay/gp_action_fail");
            R.soundManager.AddAndPlay(sound_fail, false, false, SoundType.SoundTypes.Sound, false, null);

            AddFailCount();

            c.gotoAndPlay("unsuccess");
            _firstAnimal.gotoAndPlay("unsuccess");
        }
    }

    private void StopTap(CEvent e)
    {
        Card c = e.currentTarget as Card;
        c.stop();
        c.addFrameScript("click", null);
    }

    private void SuccessStop(CEvent e)
    {
        Card c = e.currentTarget as Card;
        
		c.stop();
        _gameLayer.removeChild(c);

        // Each card of a matched pair runs this once. Clearing the matrix cell and the slot for
        // each card takes the count from 2 back to 0.
        if (c == _firstAnimal)
        {
            _firstAnimal = null;
        }
        _matrix[c.rowNumber, c.columnNumber] = null;
        c = null;
        _counOfActiveCard--;

        //concludes the game if there are no cards left
        for (int r = 0; r < _rows; r++) {
            for (int s = 0; s < _columns; s++) {
                if (_matrix[r, s] != null)
                    return;
            }
		}

		StartWin();
    }

    private void UnSuccessStop(CEvent e)
    {
        Card c = e.currentTarget as Card;
        c.stop();
        // Turns the card face down again and makes it selectable. Each card of the pair frees one
        // slot.
        c.gotoAndStop("tap");

        if (c == _firstAnimal)
        {
            _firstAnimal = null;
        }
        _counOfActiveCard--;
        c.active = false;
        c.clicked = false;
        c.RemoveAnimal();
    }

    private Card[,] MakeCardsMatrix(Layer gameLayer, int animalCount)
    {
        _matrix = new Card[_rows, _columns];

        _animalsAndCount = new Dictionary<AnimalBase, int>();

        // Chooses animalCount/2 distinct animals and retries on repeats. For example, the Easy 2x3
        // grid needs 3 animals. R.animals must be able to supply that many distinct animals, or
        // this loop never finishes.
        for (int i = 0; i < animalCount / 2; i++)
        {
            AnimalBase animal = R.animals.GetRandomAnimal();
            if (!_animalsAndCount.ContainsKey(animal))
                _animalsAndCount.Add(animal, 0);
            else
            {
                --i;
                continue;
            }
        }

        List<AnimalBase> animals = new List<AnimalBase>();

        foreach (AnimalBase animal in _animalsAndCount.Keys)
        {
            animals.Add(animal);
        }

		RegisterForUnload (_swfPrefix);
        for (int i = 0; i < _rows; i++)
        {
            for (int j = 0; j < _columns; j++)
            {
                Card card = new Card(string.Format("{0}:{1}", _swfPrefix, "Card"));

                card.rowNumber = i;
                card.columnNumber = j;
                // Each animal is dealt twice and then leaves the list. With 6 cells and 3 animals,
                // the list becomes empty exactly at the last cell.
                card.Animal = GetRandomAnimal(animals, card);
                card.addEventListener(MouseEvent.MOUSE_DOWN, OnCardDown);
                card.addEventListener(MouseEvent.MOUSE_UP, OnCardUp);
                card.addEventListener(MouseEvent.MOUSE_LEAVE, OnCardLeave);
                _matrix[i, j] = card;
                gameLayer.AddMovieClip(card);

                // scale before placing
                card.SetScale(R.scale, true);

                Vector2 newCardScale = Vector2.one;

                // The grid is fitted into 70% of the screen and only ever shrunk by Clamp01. For
                // example, 5 columns of 200 px with 50 px gaps give 1200 px; against 896 px (70%
                // of 1280) the scale becomes about 0.75. The smaller of the two axis factors keeps
                // cards proportional.
                float levelAreaWidth = Screen.width * 0.7f;
                float widthOfAreaWithCards = _columns * card.GetSizeOnScreen().x + (_columns - 1) * card.GapX;

                float levelAreaHeight = Screen.height * 0.7f;
                float heightOfAreaWithCards = _rows * card.GetSizeOnScreen().y + (_rows - 1) * card.GapY;


                newCardScale.x = Mathf.Clamp01(levelAreaWidth / widthOfAreaWithCards);
                newCardScale.y = Mathf.Clamp01(levelAreaHeight / heightOfAreaWithCards);

                float commonScale = Mathf.Min(newCardScale.x, newCardScale.y);
                card.SetScale(commonScale, true);

                // The left and top margins that center the grid on screen.
                float screenX = (Screen.width - (card.GetSizeOnScreen().x * _columns + card.GapX * (_columns - 1))) / 2;
                float screenY = (Screen.height - (card.GetSizeOnScreen().y * _rows + card.GapY * (_rows - 1))) / 2;

                // This works out to the margin plus j*(size+gap) plus size/2, which is the center
                // of column j. Each y is then pushed down by half the top margin.
                float x = screenX + (j + 1) * (card.GapX + card.GetSizeOnScreen().x) - card.GetSizeOnScreen().x / 2 - card.GapX;
                float y = screenY + (i + 1) * (card.GapY + card.GetSizeOnScreen().y) - card.GetSizeOnScreen().y / 2 - card.GapY;  
                y += screenY * 0.5f;
                card.SetPositionOnScreen(x - Screen.width * 0, y);
                // The on-screen slot is stored as finalPos, and the card is left one screen width
                // to the left at startPos, where Update's slide begins.
                card.finalPos = new Vector2(card.x, card.y);
                card.SetPositionOnScreen(x - Screen.width * 1, y);
                card.startPos = new Vector2(card.x, card.y);
            }
        }

        return _matrix;
    }

    private MovieClip GetRandomAnimal(List<AnimalBase> animals, Card card)
    {
        // Uses the scene's shared random generator. Low quality uses a static clip; other
        // qualities use the animal's own clip.
        int rand = _rand.Next(0, animals.Count);
        AnimalBase animal = animals[rand];
        _animalsAndCount[animal]++;

        MovieClip animClip;
        if (ZenmeNix.Helpers.GetQuality() == "Low")
        {
            animClip = Utils.instance.MovieClips.GetMovieClip("Flash/Animals/Static/Static_animals.swf", animal.name, MovieClipUtils.ScaleType.UIElement);
            RegisterForUnload("Flash/Animals/Static/Static_animals.swf");
        }
        else
        {
            animClip = animal.GetMovieClip(false);
        }

        // Once an animal has been dealt twice it is removed, so it can never appear on a third
        // card.
        if (_animalsAndCount[animal] == 2)
        {
            animals.Remove(animal);
        }
        return animClip;
    }

    private void SetRowsColumnsNumber()
    {
        // Hard is 4x5 (10 pairs), Medium is 3x4 (6 pairs), and Easy or any other value is 2x3 (3
        // pairs). Every size has an even number of cells.
        switch(_levelType)
        {
            case LevelType.Hard:
                _rows = 4;
                _columns = 5;
                break;
            case LevelType.Medium:
                _rows = 3;
                _columns = 4;
                break;
            case LevelType.Easy:
            default:
                _rows = 2;
                _columns = 3;
                break;
        }
    }

    private void CreateGameLayer()
    {
        _gameLayer = new Layer("gameLayer", LayerType.GameLayer);
        _mainLayer.AddChildLayer(_gameLayer);
        _gameLayer.SetPositionOnScreen(0, 0);
        
        int animalsCount = _rows * _columns;
        MakeCardsMatrix(_gameLayer, animalsCount);

        // Update's slide is armed here but only starts once the game is started.
        _isCardMoving = true;
    }

    protected override void RestartGame()
    {
        // The cards leave the game layer before the layer and the main layer are discarded. The
        // pair state is reset so that a new deal starts with no pending card or slots.
        for (int r = 0; r < _rows; r++)
            for (int c = 0; c < _columns; c++)
                _gameLayer.removeChild(_matrix[r, c]);

        _mainLayer.DeleteChildLayer("gameLayer");
        _firstAnimal = null;
        _counOfActiveCard = 0;

        _stage.removeChild(_mainLayer);
        _mainLayer = null;

		_isGameStarted = false;

        base.RestartGame();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Drops references to the grid and cards, then asks Unity and the runtime to release
        // unused assets and memory.
        _animalsAndCount.Clear();
        _animalsAndCount = null;
        _firstAnimal = null;
        _matrix = null;
        Resources.UnloadUnusedAssets();
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }
    #endregion

    #region CARD_CLASS
    /// <summary>
    /// A card movie clip whose frame labels ("tap", "click", "success", "unsuccess", "fade") drive
    /// the turn animations. The animal clip is shown inside its child named "animal".
    /// </summary>
    private class Card : MovieClip
    {
        private MovieClip _animal;
        public int columnNumber { get; set; }
        public int rowNumber { get; set; }
        public Vector2 startPos { get; set; }
        public Vector2 finalPos { get; set; }
        public bool active { get; set; }
        public bool clicked { get; set; }

        public Card(string path)
            : base(path)
        {
            // Every card starts on the "tap" frame.
            gotoAndStop("tap");
        }

        public MovieClip Animal 
        {
            get
            {
                return _animal;
            }
            set
            {
                _animal = value;
                
                // Fits the animal to the card width, times 4 at Low quality and then times 0.9,
                // taking the smaller axis factor. The clip is then centered horizontally. For
                // example, with scale 1 and bounds -60 to 20, it shifts right by 20 and ends at
                // -40 to 40.
                Vector2 scale = new Vector2(width / Ext.GetSourceSize(_animal).x, width / Ext.GetSourceSize(_animal).y);
                if (ZenmeNix.Helpers.GetQuality() == "Low")
                    scale *= 4;
                scale *= 0.9f;
                _animal.SetScale(Mathf.Min(scale.x, scale.y), false);
                float leftSize = Math.Abs(_animal.getBounds(_animal).left * _animal.scaleX);
                float rightSize = Math.Abs(_animal.getBounds(_animal).right * _animal.scaleX);
                if (leftSize > rightSize)
                {
                    _animal.x += (leftSize - rightSize) / 2;
                }
                else
                {
                    _animal.x -= (rightSize - leftSize) / 2;
                }
            }
        }

        public void AddAnimal()
        {
            // The animal is added only when the child has no clip of that name, so repeated calls
            // do not stack copies.
            MovieClip container = getChildByName<MovieClip>("animal");
            if (container != null)
            {
                if (container.getChildByName(_animal.name) == null)
                {
                    container.addChild(_animal);
                    _animal.stopAll();
                }
            }
        }

        public void RemoveAnimal()
        {
            MovieClip container = getChildByName<MovieClip>("animal");
            DisplayObject child = container.getChildByName(_animal.name);
            if (child != null)
            {
                container.removeChild(child);
            }
        }

        public float Height
        {
            get
            {
                return base.height * scaleY;
            }
        }

        public float Width
        {
            get
            {
                return base.width * scaleX;
            }
        }

        /// <summary>
        /// Gaps are a quarter of the on-screen card size, so the layout spacing scales with the
        /// cards.
        /// </summary>
        public float GapX
        {
            get
            {
                float gap = this.GetSizeOnScreen().x / 4;
                return gap;
            }
        }

        public float GapY
        {
            get
            {
                float gap = this.GetSizeOnScreen().y / 4;
                return gap;
            }
        }
    }
    #endregion
}
