/*
 * A counting game scene that shows one random kind of animal repeated 1 to N times in rows above a
 * table, with five number cards below it; one card matches the count. In the first phase the
 * press, move and release handlers share _activeCard, _isCardDown, _isCardMove and _cardStart to
 * tell a tap (speak the number) from a drag. Dropping a card off the table judges the guess. A
 * right guess wins. A wrong one bounces the card back, and the animals' sorrow animation then
 * calls ChangePhase. ChangePhase slides the table away and switches to counting, where each tapped
 * animal gets the next number until _currentCounting reaches _curCountAnimals. A helping-hand demo
 * exists for each phase, chosen by _isFirstPhase.
 */
using UnityEngine;
using System.Collections.Generic;

using pumpkin.display;
using pumpkin.swf;
using pumpkin.events;
using System;
using pumpkin.geom;
using pumpkin.text;

public class Digits : GameSceneBase
{
	#region Properties
	#region private fields
	[SerializeField]
	private string _backSwfPrefix;
	/// <summary>
	/// Candidate background clip names; CreateBackLayer keeps those that start, ignoring case, with
	/// the chosen animal's area, so at least one name must match each area or the random index into
	/// the filtered list is out of range.
	/// </summary>
	[SerializeField]
	private List<string> _backNames;
	/// <summary>
	/// Upper bound for the animal count, set by Init from the level: 3, 6 or 10.
	/// </summary>
	private int _maxCountAnimals;
	private List<MovieClip> _animals;
	private AnimalBase _animal;
	private MovieClip _table;
	/// <summary>
	/// Table y in layer units after it is placed; the background is hung above it and the answer
	/// cards are centred below it.
	/// </summary>
	private float _topTableY;
	/// <summary>
	/// The right answer, from 1 to _maxCountAnimals; it is also the number on exactly one of the
	/// cards.
	/// </summary>
	private int _curCountAnimals;
	private List<MovieClip> _lstCard;
	private MovieClip _resultCard;
	/// <summary>
	/// Card under the pointer during a press; set on mouse down and cleared to null on every
	/// mouse-up path that handles it.
	/// </summary>
	private MovieClip _activeCard;
	/// <summary>
	/// Animals tapped so far in the counting phase; 0 means none, which makes a result-card click
	/// show the count help instead of speaking a number.
	/// </summary>
	private int _currentCounting;
	private bool _isCardDown;
	/// <summary>
	/// Card position at press time; a card dropped on the table or a failed guess is put back here.
	/// </summary>
	private Vector2 _cardStart;
	/// <summary>
	/// Offset from pointer to card in layer units, so the card keeps its grip point instead of
	/// jumping its origin to the pointer.
	/// </summary>
	private Vector2 _cardEpsilon;
	/// <summary>
	/// Becomes true once the pointer leaves the dead zone; mouse up uses it to tell a tap from a
	/// drop.
	/// </summary>
	private bool _isCardMove;
	private int _countOfCards = 5;
	/// <summary>
	/// Dead-zone size, multiplied by R.scale before it is compared.
	/// </summary>
	private float _epsilon = 15f;
	private bool _isFirstPhase;
	/// <summary>
	/// Cleared by StartHelpingHand for the matching phase, so each help demo is started
	/// automatically once.
	/// </summary>
	private bool _isGuessHelpRequired;
	private bool _isCountHelpRequired;
	private MovieClip _countHelpCard;
	private MovieClip back;
	private int _winCount;
	/// <summary>
	/// Formatted with "guess" or "count" to build the welcome and help voice keys.
	/// </summary>
	private string _helpSoundKeyPattern = "digits_welcome_{0}";
	private GameObject _countHelpSound;
	private GameObject _guessHelpSound;
	/// <summary>
	/// False until the first Update plays the result card's entrance animation.
	/// </summary>
	private bool _isResCardFade;
	/// <summary>
	/// Countdown to the "?" animation on the result card; see Update and RestartQuTimer.
	/// </summary>
	private float _questionAnimStartTimer = 2f;
	/// <summary>
	/// Card shown on the result card after a wrong guess, and its own scale, both restored by
	/// PlayFailAndReturnCard.
	/// </summary>
	private MovieClip _cardForFail;
	private float _failScale;
	#endregion

	#endregion

	#region Methods

	#region Overrides of GameSceneBase

	protected override void Awake()
	{
		_winCount = 0;
		// Set before base.Awake, which runs with the current level already named.
		R.currentLevel = "Digits";
		_isGuessHelpRequired = true;
		_isCountHelpRequired = true;
		base.Awake();
		GameSettings.instance.SetBoolean("Ribbons/Digits", false);
	}

	protected override void Start()
	{
		_isResCardFade = false;
		base.Start();
		// Order matters: Init sets _maxCountAnimals, which GetRandomAnimals needs.
		// GetRandomAnimals picks _animal, whose area CreateBackLayer uses. CreateBackLayer sets
		// _topTableY, which CreateGameLayer uses to place the cards.
		Init();
		GetRandomAnimals();
		CreateBackLayer();
		CreateGameLayer();
		CreateUILayer();

		// Move and up listeners on all three layers keep a drag tracking and releasing even when
		// the pointer outruns the card.
		_uiLayer.addEventListener(MouseEvent.MOUSE_MOVE, OncardMouseMove);
		_gameLayer.addEventListener(MouseEvent.MOUSE_MOVE, OncardMouseMove);
		_backLayer.addEventListener(MouseEvent.MOUSE_MOVE, OncardMouseMove);
		_uiLayer.addEventListener(MouseEvent.MOUSE_UP, OnCardMouseUp);
		_gameLayer.addEventListener(MouseEvent.MOUSE_UP, OnCardMouseUp);
		_backLayer.addEventListener(MouseEvent.MOUSE_UP, OnCardMouseUp);
		_isFirstPhase = true;
		// The guess welcome voice plays here only when the guess help is no longer required and no
		// such voice is already playing.
		if (!_isGuessHelpRequired && _guessHelpSound == null)
		{
			_guessHelpSound = R.soundManager.AddAndPlay(string.Format(_helpSoundKeyPattern, "guess").Localize(), false, false, SoundType.SoundTypes.Voice, false);
		}

		DestroyLoadingLevel(StartGame);
		D.Log(_levelType);
		// The "?" animation first starts two seconds after the scene starts.
		_questionAnimStartTimer = 2f;
	}

	private void Init()
	{
		// Example: Medium gives up to 6 animals; any other value falls back to 3.
		switch (_levelType)
		{
			case LevelType.Easy:
				_maxCountAnimals = 3;
				break;
			case LevelType.Medium:
				_maxCountAnimals = 6;
				break;
			case LevelType.Hard:
				_maxCountAnimals = 10;
				break;
			default:
				_maxCountAnimals = 3;
				break;
		}
	}

	#region Overrides of UnityEngine.MonoBehaviour
	/// <summary>
	/// Update is called every frame, if the MonoBehaviour is enabled.
	/// </summary>
	protected override void Update()
	{
		base.Update();
		// Runs once: the result card starts at rotation 90 and scale 0.1. It turns to -15 then 0,
		// and grows to 110% of its own scale then settles. rotScale is read before the shrink, so
		// the targets use the card's real size.
		if (!_isResCardFade)
		{
			_resultCard.rotation = 90f;
			float rotScale = _resultCard.scaleX;
			Ext.SetScale(_resultCard, 0.1f);
			MCTransform transform1 = new MCTransform(_resultCard, MCTransform.MCTransformType.Rotation, 200,
				MCTransform.IntervalType.Speed, null);
			transform1.AddTarget(-15f);
			transform1.AddTarget(0f);
			Utils.instance.MovieClips.movieClipTransformer.AddTransform(
				"res_card_start_rot" + _rand.Next().ToString(), transform1);
			MCTransform transform2 = new MCTransform(_resultCard, MCTransform.MCTransformType.Scale, 1.7f,
				MCTransform.IntervalType.Speed, null);
			transform2.AddTarget(rotScale * 1.1f);
			transform2.AddTarget(rotScale);
			Utils.instance.MovieClips.movieClipTransformer.AddTransform(
				"res_card_start_scale" + _rand.Next().ToString(), transform2);
			_isResCardFade = true;
		}
		_questionAnimStartTimer -= Time.deltaTime;
		// When the countdown ends, the "?" clip plays once. Setting 100 keeps it from restarting
		// mid-play. The frame script on its last frame calls RestartQuTimer, which re-arms the 2 s
		// wait.
		if (_questionAnimStartTimer <= 0f)
		{
			MovieClip mcContainer = _resultCard.getChildByName<MovieClip>("container");
			if (mcContainer != null)
			{
				MovieClip mcQestion = mcContainer.getChildByName<MovieClip>("question");
				if (mcQestion != null)
				{
					mcQestion.gotoAndPlay(1);
					mcQestion.addFrameScript(mcQestion.totalFrames - 1, RestartQuTimer);
				}
			}
			_questionAnimStartTimer = 100f;
		}
	}

	/// <summary>
	/// Frame-script target: rewinds the "?" clip to its first frame and schedules the next play two
	/// seconds later.
	/// </summary>
	private void RestartQuTimer(CEvent e)
	{
		(e.currentTarget as MovieClip).gotoAndStop(1);
		_questionAnimStartTimer = 2f;
	}

	#endregion

	private void GetRandomAnimals()
	{
		_animal = R.animals.GetRandomAnimal();
		// The upper bound of Next is exclusive, so with a maximum of 3 the count is 1, 2 or 3.
		_curCountAnimals = _rand.Next(1, _maxCountAnimals + 1);
		D.Log(_curCountAnimals);
		for (int i = 0; i < _curCountAnimals; i++)
		{
			if (_animals == null)
				_animals = new List<MovieClip>();
			// Every clip comes from the same _animal, so the scene shows copies of one kind.
			_animals.Add(_animal.GetMovieClip());
		}
	}

	protected override void CreateBackLayer()
	{
		// back layer
		_backLayer = new Layer("backLayer", LayerType.BackLayer);
		back = null;
		_mainLayer.AddChildLayer(_backLayer);

		List<string> lstAreaNames = new List<string>();
		foreach (string name in _backNames)
		{
			if (name.ToLower().StartsWith(_animal.area.ToLowerString()))
			{
				lstAreaNames.Add(name);
			}
		}
		// The background is a random pick among the clips filtered for the animal's area.
		back = Utils.instance.MovieClips.GetMovieClip(_backSwfPrefix, lstAreaNames[_rand.Next(0, lstAreaNames.Count)], MovieClipUtils.ScaleType.BackGround);
		RegisterForUnload(_backSwfPrefix);
		_backLayer.AddMovieClip(back);
		
		_table = Utils.instance.MovieClips.GetMovieClip("Flash/Games/Feeding/feeding.swf", "table", MovieClipUtils.ScaleType.UIElement);
		RegisterForUnload("Flash/Games/Feeding/feeding.swf");
		_backLayer.AddMovieClip(_table);
		// The table sits at 70% of screen height. The background is lifted so its bottom reaches
		// 99% of its height below the top, overlapping the table edge slightly.
		Ext.SetPositionOnScreen(_table, Screen.width * 0.5f, Screen.height * 0.7f);
		_topTableY = _table.y;
		back.y = _topTableY - back.height * 0.99f;
	}

	private void CreateGameLayer()
	{
		_gameLayer = new Layer("gameLayer", LayerType.GameLayer);
		// Row sizes for the current count; for example 7 animals gives rows of 3, 3 and 1.
		int[] placMas = GetPlacementVar();
		int animalInd = 0;
		for (int i = 0; i < placMas.Length; i++)
		{
			for (int j = 0; j < placMas[i]; j++)
			{
				MovieClip animal = _animals[animalInd];
				animal.addEventListener(MouseEvent.CLICK, OnAnimalClick);
				_gameLayer.AddMovieClip(animal);
				Vector2 animalSize = Ext.GetSourceSize(animal);
				// The larger on-layer side of the clip is used as a square cell size.
				float animalScale = Mathf.Max(animalSize.x * animal.scaleX, animalSize.y * animal.scaleY);
				Vector2 koefs = Vector2.one;
				float widthGameArea = Screen.width * 0.6f;
				float hSpace = animalScale / 6;
				float vSpace = animalScale / 6;
				// Example with rows {3,2} and cell 100: hSpace is about 16.7, maxWidth =
				// 3*100+2*16.7 ≈ 333, and fullHeight = 2*100+16.7 ≈ 217. Each fit factor is
				// clamped to 0..1.5, and the smaller one scales the animal.
				float maxWidth = Ext.Max<int>(placMas) * animalScale + (Ext.Max<int>(placMas) - 1) * hSpace;
				float maxHeight = Screen.height * 0.5f;
				float fullHeight = (float)placMas.Length * animalScale + ((float)placMas.Length - 1) * vSpace;
				koefs.x = Mathf.Clamp(widthGameArea / R.scale / maxWidth, 0f, 1.5f);
				koefs.y = Mathf.Clamp(maxHeight / R.scale / fullHeight, 0f, 1.5f);
				float koef = Mathf.Min(koefs.x, koefs.y);
				Ext.SetScale(animal, koef);
				// The cell and gaps are recomputed after scaling so that positions use the new
				// size.
				animalScale = Mathf.Max(animalSize.x * animal.scaleX, animalSize.y * animal.scaleY);
				hSpace = animalScale / 6;
				vSpace = animalScale / 6;

				// x centres this row in the left 60% of the screen, then shifts it right by 7%. y
				// centres all rows in a 50% band that starts at 15% of the height.
				float x = (Screen.width * 0.6f / R.scale - (animalScale * (float)placMas[i] + hSpace * ((float)placMas[i] - 1))) / 2;
				x += Screen.width * 0.07f / R.scale;
				float y = (Screen.height * 0.5f / R.scale - (animalScale * (float)placMas.Length + vSpace * ((float)placMas.Length - 1))) / 2;
				y += Screen.height * 0.15f / R.scale;
				// This equals x + j*(cell+gap) + cell/2, the centre of cell j. Row i uses the same
				// formula vertically.
				float offsetX = x + ((float)j + 1) * (hSpace + animalScale) - animalScale / 2 - hSpace;
				float offsetY = y + ((float)i + 1) * (vSpace + animalScale) - animalScale / 2 - vSpace;
				Ext.SetPositionOnScreen(animal, offsetX * R.scale, offsetY * R.scale);
				animalInd++;
			}
		}
		// The fit scale is taken from the first card only, so all five cards share it. Clamp01
		// means cards only ever shrink to fit 90% of the screen width.
		float? scale = null;
		for (int i = 0; i < _countOfCards; i++)
		{
			MovieClip card = Utils.instance.MovieClips.GetMovieClip("Flash/Games/ABC/letter.swf", "card", MovieClipUtils.ScaleType.UIElement);
			RegisterForUnload("Flash/Games/ABC/letter.swf");
			_gameLayer.AddMovieClip(card);
			card.gotoAndStop("button");
			float hSpace = Ext.GetSizeOnScreen(card).x * 0.1f;
			float maxWidth = Screen.width * 0.9f;
			float topMostY = _topTableY * R.scale;
			float fullWidth = (float)_countOfCards * (Ext.GetSizeOnScreen(card).x) + ((float)_countOfCards - 1) * hSpace;
			if (scale == null)
			{
				Vector2 koefs = Vector2.one;
				koefs.x = Mathf.Clamp01(maxWidth / fullWidth);
				scale = koefs.x;
			}
			Ext.SetScale(card, scale.Value, true);
			Ext.SetScale(card, R.interScreenScale, true);
			// The cards are centred as one row in screen pixels, using the same cell-centre
			// formula as the animals.
			float x = ((float)Screen.width - ((Ext.GetSizeOnScreen(card).x) * (float)_countOfCards + hSpace * ((float)_countOfCards - 1))) / 2;
			float offsetX = x + ((float)i + 1) * (hSpace + (Ext.GetSizeOnScreen(card).x)) - (Ext.GetSizeOnScreen(card).x) / 2 - hSpace;
			// The cards sit halfway between the table top on screen and the bottom edge.
			float offSetY = (Screen.height - topMostY) / 2 + topMostY;
			Ext.SetPositionOnScreen(card, offsetX, offSetY);
			if (_lstCard == null)
			{
				_lstCard = new List<MovieClip>();
			}
			_lstCard.Add(card);
		}

		// The list holds the answer first and four distinct other numbers. Sorting puts the cards
		// in ascending order, so the answer's position follows its value and is not always first.
		List<int> lstDigits = GetRandomNumbers();
		lstDigits.Sort(CompareDigits);
		foreach (MovieClip card in _lstCard)
		{
			SetNumberForCard(lstDigits[_lstCard.IndexOf(card)], card);
			// The card's number is kept in userData; later handlers read it back with ToString or
			// Convert.ToInt32.
			card.userData = lstDigits[_lstCard.IndexOf(card)];
			card.FixMouseEvents();
			card.addEventListener(MouseEvent.MOUSE_DOWN, OnCardMouseDown);
			card.addEventListener(MouseEvent.MOUSE_UP, OnCardMouseUp);
			card.addEventListener(MouseEvent.CLICK, OnCardMouseClick);
			card.addEventListener(MouseEvent.MOUSE_MOVE, OncardMouseMove);
		}

		// The result card uses ScaleType None and is then scaled to 0.75 and R.interScreenScale.
		// It shows the "?" clip and sits near the right edge at 42.5% of screen height.
		_resultCard = Utils.instance.MovieClips.GetMovieClip("Flash/Games/ABC/letter.swf", "card", MovieClipUtils.ScaleType.None);
		_resultCard.gotoAndStop("button");
		_gameLayer.AddMovieClip(_resultCard);
		Ext.SetScale(_resultCard, 0.75f);
		Ext.SetScale(_resultCard, R.interScreenScale);
		_resultCard.FixMouseEvents();
		Color resColor = new Color(0.8f, 0.2f, 0);
		_resultCard.gotoAndStop("transparency");
		SetTextForCard(_resultCard, "?", resColor);
		Ext.SetPositionOnScreen(_resultCard, Screen.width - Ext.GetSizeOnScreen(_resultCard).x / 2 - Ext.GetSizeOnScreen(_resultCard).x * 0.3f, Screen.height / 2 - Screen.height * 0.15f / 2f);
		_mainLayer.AddChildLayer(_gameLayer);
	}

	private void OnCardMouseDown(CEvent e)
	{
		// Presses before the game starts, while paused, or on a non-clip target are ignored.
		if (!_isGameStarted || _isGamePaused)
		{
			return;
		}
		if (_lstCard == null || _lstCard.Count == 0)
		{
			return;
		}
		if (e.currentTarget == null)
		{
			return;
		}
		if (!(e.currentTarget is MovieClip))
		{
			return;
		}
		var mc = e.currentTarget as MovieClip;
		_activeCard = mc;
		_isCardDown = true;
		// Moving the card to the top index draws it above the other cards while it is dragged.
		_gameLayer.setChildIndex(_activeCard, _gameLayer.numChildren - 1);


		R.soundManager.AddAndPlay(_uiTap.Localize(), false, false, SoundType.SoundTypes.Sound, true);
		_cardStart = new Vector2(_activeCard.x,_activeCard.y);
		_cardEpsilon = new Vector2(_activeCard.x - (e as MouseEvent).stageX / R.scale, _activeCard.y - (e as MouseEvent).stageY / R.scale);
		
		// A leave listener and the "untap" frame script are set up for this press. StopTap freezes
		// the tap animation when it reaches "untap".
		mc.addEventListener(MouseEvent.MOUSE_LEAVE, OnCardMouseLeave);
		mc.addFrameScript("untap", StopTap);
		mc.gotoAndPlay("tap");


	}

	/// <summary>
	/// Stops further input on animals, cards and the result card once a guess or the count is
	/// finished. The layer-level move and up listeners remain.
	/// </summary>
	private void RemoveEventListeners()
	{
		D.Log("[Digits] start remove events list for animal");
		foreach (var animal in _animals)
		{
			animal.removeAllEventListeners(MouseEvent.CLICK);
			animal.removeAllEventListeners(MouseEvent.MOUSE_DOWN);
			animal.removeAllEventListeners(MouseEvent.MOUSE_UP);
		}
		D.Log("[Digits] event list removed for animal");
		D.Log("[Digits] start remove events list for card");
		foreach (var card in _lstCard)
		{
			card.removeAllEventListeners(MouseEvent.MOUSE_DOWN);
			card.removeAllEventListeners(MouseEvent.MOUSE_UP);
			card.removeAllEventListeners(MouseEvent.CLICK);
			card.removeAllEventListeners(MouseEvent.MOUSE_LEAVE);
		}
		D.Log("[Digits] event list removed for card");

		_resultCard.removeAllEventListeners(MouseEvent.MOUSE_DOWN);
		_resultCard.removeAllEventListeners(MouseEvent.MOUSE_UP);
		_resultCard.removeAllEventListeners(MouseEvent.CLICK);
	}

	private void OnCardMouseUp(CEvent e)
	{
		if (!_isGameStarted || _isGamePaused)
		{
			return;
		}
		// Cleared before the null check, so a release always ends dragging.
		_isCardDown = false;
		if (_activeCard == null)
			return;
		// Cancels the press-time scripts and plays "untap", which StopUntap halts at "button".
		_activeCard.removeAllEventListeners(MouseEvent.MOUSE_LEAVE);
		Utils.instance.MovieClips.ClearAllMcFrameScripts(_activeCard);
		_activeCard.addFrameScript("transparency", StopUntap);
		_activeCard.gotoAndPlay("untap");
		// Without movement past the dead zone the release is a tap: the card's number is spoken
		// and nothing else changes.
		if (!_isCardMove)
		{
			string currentDigits = _activeCard.userData.ToString();
			
			R.soundManager.AddAndPlay(string.Format("{0}_sound", currentDigits).Localize(), false, false, SoundType.SoundTypes.Voice, false);
			_activeCard = null;
			return;
		}
		_isCardMove = false;
		// The card's own x and y, not its whole area, is tested against the table bounds in
		// game-layer coordinates.
		bool isInTable = _table.getBounds(_gameLayer).contains(_activeCard.x, _activeCard.y);
		bool isDigitsRight = Convert.ToInt32(_activeCard.userData) == _curCountAnimals;
		// Only a drop away from the table is judged as an answer.
		if (!isInTable)
		{
			if (isDigitsRight)
			{
				// Right answer: input stops and the number is spoken, with StartWin run when the
				// voice ends. The card hides and the result card shows the digit in its colour.
				// The animals loop "joy", because PlayJoy restarts it each time "sorrow" is
				// reached.
				RemoveEventListeners();
				_winCount++;
				string currentDigits = _activeCard.userData.ToString();
				R.soundManager.AddAndPlay(string.Format("{0}_sound", currentDigits).Localize(), false, false, SoundType.SoundTypes.Voice, true, StartWin);
				_activeCard.visible = false;
				_activeCard.userData = null;
				_activeCard = null;
				_resultCard.gotoAndStop("static");
				SetTextForCard(_resultCard, currentDigits.ToString(), GetColor(Convert.ToInt32(currentDigits)));

				RotateCard(_resultCard);

				foreach (MovieClip animal in _animals)
				{
					Utils.instance.MovieClips.ClearAllMcFrameScripts(animal);
					animal.addFrameScript("sorrow", PlayJoy);
					animal.gotoAndPlay("joy");
				}
			}
			else
			{
				// Wrong answer: the card is set onto the result card at the result card's scale
				// and wiggles. After the voice, PlayFailAndReturnCard sends it back. The animals
				// play "sorrow"; at "eat" the last animal starts the counting phase.
				RemoveEventListeners();
				string currentDigits = _activeCard.userData.ToString();
                _cardForFail = _activeCard;
				_cardForFail.gotoAndStop("static");
				_failScale = _cardForFail.scaleX;
				Ext.SetScale(_cardForFail, _resultCard.scaleX, false);
				R.soundManager.AddAndPlay(string.Format("{0}_sound", currentDigits).Localize(), false, false,
					SoundType.SoundTypes.Voice, false, PlayFailAndReturnCard);
				_activeCard.x = _resultCard.x;
				_activeCard.y = _resultCard.y;
				_activeCard = null;
				RotateCard(_cardForFail);
				foreach (MovieClip animal in _animals)
				{
					Utils.instance.MovieClips.ClearAllMcFrameScripts(animal);
					animal.gotoAndStop("base");
					animal.addFrameScript("eat", StopSorrowAndChangePhase);
					animal.gotoAndPlay("sorrow");
				}
			}
		}
		else
		{
			// Dropped on the table: the number is spoken and the card snaps back to where it was
			// pressed.
			string currentDigits = _activeCard.userData.ToString();
			
			R.soundManager.AddAndPlay(string.Format("{0}_sound", currentDigits).Localize(), false, false, SoundType.SoundTypes.Voice, true);
			_activeCard.x = _cardStart.x;
			_activeCard.y = _cardStart.y;
			_activeCard = null;
		}
	}

	private void PlayFailAndReturnCard()
	{
		R.soundManager.AddAndPlay(_failAction.Localize(), false, false, SoundType.SoundTypes.Sound, true); 
		// _cardStart still holds the press position of the failed card, since no later press can
		// happen after input is removed.
		Ext.SetScale(_cardForFail, _failScale, false);
        _cardForFail.x = _cardStart.x;
		_cardForFail.y = _cardStart.y;
		_cardForFail.gotoAndStop("button");
		Debug.Log("card returned");
	}

	private void ChangePhase()
	{
		// The win counter restarts for the counting phase, which affects StartWin's level logic.
		_winCount = 0;
		foreach (MovieClip card in _lstCard)
		{
			card.stage.removeChild(card);
			card.parent.removeChild(card);
		}
		// All answer cards leave the display and the list is emptied.
		Ext.ClearAndTrim(_lstCard);
		// The table first rises to 95% of its y, then drops a full screen height off view.
		MCTransform transform1 = new MCTransform(_table, MCTransform.MCTransformType.CoordY, 600f, MCTransform.IntervalType.Speed,null);
		transform1.AddTarget(_table.y * 0.95f);
		transform1.AddTarget(_table.y + R.screenHeight);
		Utils.instance.MovieClips.movieClipTransformer.AddTransform("tablemoveydown", transform1);
		// The vertical offset that brings the result card's centre to mid-screen; the animals get
		// the same offset so the group moves together.
		float offset = Screen.height / 2 - Ext.GetPositionOnScreen(_resultCard).y;

		MCTransform transform2 = new MCTransform(_resultCard, MCTransform.MCTransformType.CoordY, 600f, MCTransform.IntervalType.Speed, null);
		transform2.AddTarget(_resultCard.y + offset);
		Utils.instance.MovieClips.movieClipTransformer.AddTransform("res_card_trans", transform2);

		MCTransform transform3 = new MCTransform(back, MCTransform.MCTransformType.CoordY, 600f, MCTransform.IntervalType.Speed, null);
		// The background slides so its bottom meets the screen bottom.
		transform3.AddTarget((Screen.height - Ext.GetSizeOnScreen(back).y) / R.scale);
		Utils.instance.MovieClips.movieClipTransformer.AddTransform("back_trans", transform3);

		foreach (MovieClip animal in _animals)
		{
			MCTransform.TransformCallBack callback = null;
			// Only the last animal's move gets a callback, so the count help starts once after the
			// move. If help is no longer needed, the count welcome voice plays instead, replacing
			// the guess voice.
			if (_animals.IndexOf(animal) == _animals.Count - 1)
			{
				if (_isCountHelpRequired)
					callback = StartHelpingHand;
				else if (_countHelpSound == null)
				{
					if (_guessHelpSound != null)
					{
						Destroy(_guessHelpSound);
					}
					_countHelpSound = R.soundManager.AddAndPlay(string.Format(_helpSoundKeyPattern, "count").Localize(), false, false, SoundType.SoundTypes.Voice, false);
				}
					
			}
			MCTransform transform4 = new MCTransform(animal, MCTransform.MCTransformType.CoordY, 600f, MCTransform.IntervalType.Speed, callback);
			transform4.AddTarget(animal.y + offset);
			Utils.instance.MovieClips.movieClipTransformer.AddTransform("mc_card_trans" + _animals.IndexOf(animal), transform4);
		}

		foreach (var t in _animals)
		{
			t.removeAllEventListeners(MouseEvent.CLICK);
			// Animal taps now count instead of waving.
			t.addEventListener(MouseEvent.CLICK, OnAnimalClickForCount);
		}
		_isFirstPhase = false;
		_currentCounting = 0;
		_resultCard.addEventListener(MouseEvent.CLICK, OnResCardClickWhenCount);
	}

	private void OnResCardClickWhenCount(CEvent e)
	{
		var mc = e.currentTarget as MovieClip;
		// After at least one tap the current count is spoken, and the card wiggles only if it is
		// at rest at rotation 0. Before any tap the count help starts, unless a help clip is
		// already present.
		if (_currentCounting != 0)
		{
			R.soundManager.AddAndPlay(string.Format("{0}_sound", _currentCounting).Localize(), false, false, SoundType.SoundTypes.Voice, false);
			if (mc.rotation == 0f)
			{
				RotateCard(e.currentTarget as MovieClip);
			}
		}
		else
		{
			if (_helpMc == null)
			{
				StartCountHelp();
			}
		}
	}

	private void OncardMouseMove(CEvent e)
	{
		if (_isCardDown)
		{
			float x = (e as MouseEvent).stageX / R.scale;
			float y = (e as MouseEvent).stageY / R.scale;
			// Dead zone: until a drag begins, a card position within _epsilon*R.scale of the start
			// on both axes is ignored. With _epsilon 15 and R.scale 1, a 10-unit move is ignored
			// and 20 starts the drag. After that the card follows even back inside the zone.
			if (Mathf.Abs(_cardStart.x - (x + _cardEpsilon.x)) < _epsilon * R.scale && Mathf.Abs(_cardStart.y - (y + _cardEpsilon.y)) < _epsilon * R.scale && !_isCardMove)
			{
				_isCardMove = false;
				return;
			}
			_isCardMove = true;
			_activeCard.x = x + _cardEpsilon.x;
			_activeCard.y = y + _cardEpsilon.y;
		}
	}

	private void OnCardMouseClick(CEvent e)
	{
		var mc = e.currentTarget as MovieClip;
		if(mc == null || mc.rotation != 0f)
			return;
		Debug.Log("CLICK!");
	}

	private void OnCardMouseLeave(CEvent e)
	{
		// Leaving the card mid-press plays the untap animation but keeps _isCardDown, so the drag
		// continues.
		var mc = e.currentTarget as MovieClip;
		mc.addFrameScript("transparency", StopUntap);
		mc.gotoAndPlay("untap");
		mc.removeAllEventListeners(MouseEvent.MOUSE_LEAVE);
	}

	protected override void StartHelpingHand()
	{
		string phase = string.Empty;
		// Marks the current phase's help as done, sets the help voice key, and stops any welcome
		// voice before the base helper runs.
		if (_isFirstPhase)
		{
			_isGuessHelpRequired = false;
			phase = "guess";
		}
		else
		{
			_isCountHelpRequired = false;
			phase = "count";
		}
		_helpSoundKey = string.Format(_helpSoundKeyPattern, phase);
		if (_guessHelpSound != null)
		{
			Destroy(_guessHelpSound);
		}
		// Uses Unity's object truth test, which is false for null or destroyed objects.
		if (_countHelpSound)
		{
			Destroy(_countHelpSound);
		}
		base.StartHelpingHand();
		if (_isFirstPhase)
		{
			StartGuessHelp();
		}
		else
		{
			StartCountHelp();
		}
	}

	private void StartGuessHelp()
	{
		if (_lstCard == null && _lstCard.Count == 0)
		{
			return;
		}
		Utils.instance.SetUIActive(false);
		// The welcome voice object is kept as the guess help sound so later Destroy calls stop it.
		_guessHelpSound = _welcomeGo;
		MovieClip rightCard = null;
		// Finds the card whose number equals the answer. After a right guess its userData is null,
		// so none is found and the help ends with the UI enabled again.
		foreach (MovieClip card in _lstCard)
		{
			if (card.userData != null)
			{
				int digit = 0;
				if (Int32.TryParse(card.userData.ToString(), out digit))
				{
					if (digit == _curCountAnimals)
					{
						rightCard = card;
						break;
					}
				}
			}
		}
		if (rightCard == null)
		{
			Utils.instance.SetUIActive(true);
			return;
		}
		// A 60%-transparent copy of the right card is what the hand carries to the result card.
		MovieClip helpingObject = rightCard.newInstance();
		helpingObject.gotoAndStop("button");
		SetTextForCard(helpingObject, rightCard.userData.ToString(), GetColor(Convert.ToInt32(rightCard.userData.ToString())));
		Ext.SetScale(helpingObject, rightCard.scaleX, false);
		Vector2 position = rightCard.getBounds(_uiLayer).rect.center;
		helpingObject.x = position.x;
		helpingObject.y = position.y;
		helpingObject.alpha = 0.6f;
		HelpingHand helpingHand = new HelpingHand(Utils.instance.ChangeUIBlocked, new Vector2(0, rightCard.y), _uiLayer,
			helpingObject);
		HelpingHand.State firstState = new HelpingHand.State()
		{
			time = 0.5f,
			endPosition = new Vector2(rightCard.x, rightCard.y),
			name = "state0",
			callback = helpingHand.PlayHandTap
		};
		HelpingHand.State secondState = new HelpingHand.State()
		{
			time = 0.1f,
			endPosition = new Vector2(rightCard.x, rightCard.y),
			name = "state1",
			delay = 0.2f
		};
		HelpingHand.State thirdState = new HelpingHand.State()
		{
			time = 1.5f,
			endPosition = new Vector2(_resultCard.x, _resultCard.y),
			name = "state2",
			callback = helpingHand.PlayHandUntap,
			helpingObject = helpingObject,
			hsEndPosition = new Vector2(_resultCard.x, _resultCard.y),
			delay = 0.2f
		};
		HelpingHand.State fourthState = new HelpingHand.State()
		{
			time = 0.1f,
			endPosition = new Vector2(_resultCard.x, _resultCard.y),
			name = "state3",
			delay = 0.1f,
			helpingObject = helpingObject,
			hsEndPosition = new Vector2(_resultCard.x, _resultCard.y)
		};
		HelpingHand.State fivthState = new HelpingHand.State()
		{
			time = 0.5f,
			endPosition = new Vector2(_resultCard.x + 300, _resultCard.y + 300 * R.targetSwfAspect),
			name = "state4",
			helpingObject = helpingObject,
			hsEndPosition = new Vector2(_resultCard.x, _resultCard.y)
		};
		// Sequence: wait, move to the card and tap, pause, carry the copy to the result card and
		// release, pause, then move the hand 300 right and 300*aspect down while the copy stays
		// put.
		helpingHand.AddDelayState();
		helpingHand.AddState(firstState);
		helpingHand.AddState(secondState);
		helpingHand.AddState(thirdState);
		helpingHand.AddState(fourthState);
		helpingHand.AddState(fivthState);
		helpingHand.Start();
	}

	private void StartCountHelp()
	{
		Utils.instance.SetUIActive(false);
		_countHelpSound = _welcomeGo;
		MovieClip helpingObject = null;
		// The help targets the first animal with no number yet, meaning one that has not been
		// counted.
		foreach (MovieClip animal in _animals)
		{
			if (animal.userData == null)
			{
				helpingObject = animal;
				break;
			}
		}
		if (helpingObject == null || _currentCounting == _curCountAnimals)
		{
			Utils.instance.SetUIActive(true);
			return;
		}
		_countHelpCard = Utils.instance.MovieClips.GetMovieClip("Flash/Games/ABC/letter.swf", "card", MovieClipUtils.ScaleType.UIElement);
		_countHelpCard.FixMouseEvents();
		_uiLayer.AddMovieClip(_countHelpCard);
		// With isHelp set, the help card shows the next number without changing the result card.
		SetPropertyForCountCard(_countHelpCard, helpingObject, _currentCounting + 1, true);
		_countHelpCard.alpha = 0.6f;
		_countHelpCard.visible = false;
		HelpingHand helpingHand = new HelpingHand(Utils.instance.ChangeUIBlocked, new Vector2(0, helpingObject.y), _uiLayer,
			null);
		HelpingHand.State firstState = new HelpingHand.State()
		{
			time = 0.5f,
			endPosition = new Vector2(helpingObject.x, helpingObject.y),
			name = "state0",
			callback = helpingHand.PlayHandTap
		};
		HelpingHand.State secondState = new HelpingHand.State()
		{
			time = 0.1f,
			endPosition = new Vector2(helpingObject.x, helpingObject.y),
			name = "state1",
			delay = 0.2f
		};
		// Both delegates run when the third state ends: the hand untaps and the help card appears.
		MCTransform.TransformCallBack tapCallback = helpingHand.PlayHandUntap;
		tapCallback += ShowCountHelpCard;
		HelpingHand.State thirdState = new HelpingHand.State()
		{
			time = 0.1f,
			endPosition = new Vector2(helpingObject.x, helpingObject.y),
			name = "state2",
			callback = tapCallback
		};
		HelpingHand.State fourthState = new HelpingHand.State()
		{
			time = 0.1f,
			endPosition = new Vector2(helpingObject.x, helpingObject.y),
			name = "state3",
			delay = 0.1f
		};
		HelpingHand.State fivthState = new HelpingHand.State()
		{
			time = 0.5f,
			endPosition = new Vector2(helpingObject.x + 300, helpingObject.y + 300 * R.targetSwfAspect),
			name = "state4",
			callback = HideCountHelpCard
		};
		helpingHand.AddDelayState();
		helpingHand.AddState(firstState);
		helpingHand.AddState(secondState);
		helpingHand.AddState(thirdState);
		helpingHand.AddState(fourthState);
		helpingHand.AddState(fivthState);
		helpingHand.Start();
	}

	private void ShowCountHelpCard()
	{
		if (_countHelpCard != null)
		{
			_countHelpCard.visible = true;
		}
	}

	private void HideCountHelpCard()
	{
		if (_countHelpCard != null)
		{
			// The help card is removed when the hand leaves, and the field is cleared so a later
			// call does nothing.
			_countHelpCard.parent.removeChild(_countHelpCard);
			_countHelpCard = null;
		}
	}

	/// <summary>
	/// Frame script that ends an animal animation by parking it on "base".
	/// </summary>
	private void StopPlay(CEvent e)
	{
		MovieClip mc = e.currentTarget as MovieClip;
		mc.gotoAndStop("base");
		mc.stopAll();
	}

	private void StopPlayForCounting(CEvent e)
	{
		MovieClip mc = e.currentTarget as MovieClip;
		mc.gotoAndStop("base");
		mc.stopAll();
		int digit = 0;
		// userData holds the animal's count number. With 4 animals, the fourth tapped animal holds
		// 4, and reaching the "sorrow" label on it starts the win.
		if (Int32.TryParse(mc.userData.ToString(), out digit))
		{
			if (digit == _curCountAnimals)
			{
				StartWin();
			}
		}
	}

	private void PlayJoy(CEvent e)
	{
		var mc = e.currentTarget as MovieClip;
		// The script is added again and "joy" replays, so the joy animation loops.
		mc.addFrameScript("sorrow", PlayJoy);
		mc.gotoAndPlay("joy");
	}

	private void StopUntap(CEvent e)
	{
		MovieClip mc = e.currentTarget as MovieClip;
		mc.stopAll();
		mc.gotoAndStop("button");
		Utils.instance.MovieClips.ClearAllMcFrameScripts(mc);
	}

	private void StopTap(CEvent e)
	{
		MovieClip mc = e.currentTarget as MovieClip;
		mc.stopAll();
		Utils.instance.MovieClips.ClearAllMcFrameScripts(mc);
	}

	/// <summary>
	/// Each sorrowing animal lands here. Only the last one in the list triggers ChangePhase, so it
	/// runs once.
	/// </summary>
	private void StopSorrowAndChangePhase(CEvent e)
	{
		MovieClip mc = e.currentTarget as MovieClip;
		mc.stopAll();
		mc.gotoAndStop("base");
		if (_animals.IndexOf(mc) == _animals.Count - 1)
		{
			ChangePhase();
		}
	}

	private void StartWin(CEvent e)
	{
		// Clears the finished clip's frame scripts before running the win.
		Utils.instance.MovieClips.ClearAllMcFrameScripts(e.currentTarget as MovieClip);
		StartWin();
	}

	private void OnAnimalClick(CEvent e)
	{
		MovieClip mc = e.currentTarget as MovieClip;
		if (mc != null)
		{
			// Clicks on a clip that is still animating are ignored. The "joy" label marks where
			// the greeting stops.
			if (mc.isPlaying)
				return;
			_animal.picture = mc;
			_animal.Play(_animal.states.Hi, 1, null, false, true);
			_animal.picture.addFrameScript("joy", StopPlay);
		}
	}

	private void OnAnimalClickForCount(CEvent e)
	{
		var mc = e.currentTarget as MovieClip;
		if (mc == null)
			return;
		// Any counting tap stops the count welcome voice.
		if (_countHelpSound != null)
		{
			Destroy(_countHelpSound);
		}
		// An animal that already has a number does not change the count; it plays the fail sound
		// and a sorrow animation.
		if (mc.userData != null)
		{
			R.soundManager.AddAndPlay(_failAction.Localize(), false, false, SoundType.SoundTypes.Sound, true);
			_animal.picture = mc;
			if (_animal.picture.isPlaying)
				return;
			_animal.Play(_animal.states.Sorrow, 1, null, false, true);
			_animal.picture.addFrameScript("eat", StopPlay);
			return;
		}
		// A new animal takes the next number in userData, and that number is spoken.
		_currentCounting++;
		R.soundManager.AddAndPlay(_uiTap.Localize(), false, false, SoundType.SoundTypes.Sound, true);
		_animal.picture = mc;
		_animal.Play(_animal.states.Joy, 1, null, false, true);
		// The final tap ends input. StopPlayForCounting, at this animal's "sorrow" label, then
		// starts the win.
		if (_currentCounting == _curCountAnimals)
		{
			RemoveEventListeners();
		}
		_animal.picture.addFrameScript("sorrow", StopPlayForCounting);
		_animal.picture.addFrameScript("eat", StopPlay);
		_animal.picture.userData = _currentCounting;
		PlayCurrentCountingSound(_animal.picture);

		if (_resultCard.rotation == 0f)
		{
			float resRot = _resultCard.rotation;
			MCTransform mcTransform2 = new MCTransform(_resultCard, MCTransform.MCTransformType.Rotation, 270f, MCTransform.IntervalType.Speed, null);
			mcTransform2.AddTarget(resRot + 10);
			mcTransform2.AddTarget(resRot - 10);
			mcTransform2.AddTarget(resRot + 10);
			mcTransform2.AddTarget(resRot);
			Utils.instance.MovieClips.movieClipTransformer.AddTransform("result_card-rotate" + _rand.Next().ToString(), mcTransform2);
		}

		// A small number card is laid over the tapped animal by SetPropertyForCountCard.
		MovieClip card = Utils.instance.MovieClips.GetMovieClip("Flash/Games/ABC/letter.swf", "card", MovieClipUtils.ScaleType.UIElement);
		card.FixMouseEvents();
		_gameLayer.AddMovieClip(card);

		if (_currentCounting == 1)
		{
			_resultCard.gotoAndStop("button");
		}

		SetPropertyForCountCard(card, mc, _currentCounting);
	}

	/// <summary>
	/// Fits a number card to half the animal's size and pins it to the animal's bottom-left corner.
	/// Unless isHelp is set, the same number is also shown on the result card.
	/// </summary>
	private void SetPropertyForCountCard(MovieClip card, MovieClip animal, int number, bool isHelp = false)
	{
		card.gotoAndStop("static");
		SetTextForCard(card, number.ToString(), GetColor(number));
		if (!isHelp)
		{
			_resultCard.gotoAndStop("static");
			SetTextForCard(_resultCard, number.ToString(), GetColor(number));
		}
		Vector2 scaleInd = Vector2.one;
		Vector2 animalSize = animal.GetSourceSize();
		// Example: an animal of 200x160 and a card of 100x120 give 1.0 and 0.667, so the smaller
		// factor 0.667 is used and the card keeps its proportions.
		scaleInd.x = (animalSize.x * animal.scaleX) / Ext.GetSizeOnScreen(card).x * 0.5f;
		scaleInd.y = (animalSize.y * animal.scaleY) / Ext.GetSizeOnScreen(card).y * 0.5f;
		float ind = Mathf.Min(scaleInd.x, scaleInd.y);
		Ext.SetScale(card, ind * R.scale);
		Ext.SetScale(card, R.interScreenScale);
		// The card's centre is half a card in from the animal's left and bottom edges.
		card.x = (animal.x - animalSize.x * animal.scaleX / 2 + Ext.GetSizeOnScreen(card).x / 2 / R.scale);
		card.y = (animal.y + animalSize.y * animal.scaleY / 2 - Ext.GetSizeOnScreen(card).y / 2 / R.scale);
	}

	private void StopPlayWithCountingSound(CEvent e)
	{
		MovieClip mc = e.currentTarget as MovieClip;
		mc.gotoAndStop("base");
		mc.stop();
		PlayCurrentCountingSound(mc);
	}


	/// <summary>
	/// Speaks "{n}_sound" for the number stored in the clip's userData.
	/// </summary>
	private void PlayCurrentCountingSound(MovieClip mc)
	{
		MySoundManager.SoundCallback callback = null;
		R.soundManager.AddAndPlay(string.Format("{0}_sound", mc.userData.ToString()).Localize(), false, false, SoundType.SoundTypes.Voice, true, callback);
	}

	/// <summary>
	/// Wiggles a clip by +10, -10, +10 and back to its starting rotation; the random key suffix
	/// keeps repeated wiggles apart.
	/// </summary>
	private void RotateCard(MovieClip mc)
	{
		float rot = mc.rotation;
		MCTransform mcTransform = new MCTransform(mc, MCTransform.MCTransformType.Rotation, 270f, MCTransform.IntervalType.Speed, null);
		mcTransform.AddTarget(rot + 10);
		mcTransform.AddTarget(rot - 10);
		mcTransform.AddTarget(rot + 10);
		mcTransform.AddTarget(rot);
		Utils.instance.MovieClips.movieClipTransformer.AddTransform(mc.name + "rotate" + _rand.Next().ToString(), mcTransform);
	}

	/// <summary>
	/// Detaches every clip and layer this scene created and drops the references before the base
	/// restart.
	/// </summary>
	protected override void RestartGame()
	{
		_animal = null;
		RemoveMovieClip(_animals);
		RemoveMovieClip(_lstCard);
		if (_table != null)
		{
			_table.parent.removeChild(_table);
			_stage.removeChild(_table);
		}
		_table = null;
		if (_resultCard != null)
		{
			_resultCard.parent.removeChild(_resultCard);
			_resultCard.removeChild(_resultCard);
		}
		_resultCard = null;
		if (_activeCard != null)
		{
			_activeCard.parent.removeChild(_activeCard);
			_activeCard.removeChild(_activeCard);
		}
		_activeCard = null;
		if (_countHelpCard != null)
		{
			_countHelpCard.parent.removeChild(_countHelpCard);
			_countHelpCard.removeChild(_countHelpCard);
		}
		_countHelpCard = null;
		if (back != null)
		{
			back.parent.removeChild(back);
			back.removeChild(back);
		}
		back = null;
		_stage.removeChild(_mainLayer);
		_mainLayer = null;
		_stage.removeChild(_countMc);
		_stage.removeChild(_helpMc);
		_countMc = null;
		_helpMc = null;
		if (_countHelpSound != null)
		{
			Destroy(_countHelpSound);
		}
		base.RestartGame();
	}

	/// <summary>
	/// Row sizes always add up to the count for 1 to 10. Any other count gets a single animal, so
	/// CreateGameLayer reads only as many clips as the rows hold.
	/// </summary>
	private int[] GetPlacementVar()
	{
		int[] mas;
		switch (_curCountAnimals)
		{
			case 1:
				mas = new int[] { 1 };
				break;
			case 2:
				mas = new int[] { 2 };
				break;
			case 3:
				mas = new int[] { 2, 1 };
				break;
			case 4:
				mas = new int[] { 2, 2 };
				break;
			case 5:
				mas = new int[] { 3, 2 };
				break;
			case 6:
				mas = new int[] { 3, 3 };
				break;
			case 7:
				mas = new int[] { 3, 3, 1 };
				break;
			case 8:
				mas = new int[] { 4, 4 };
				break;
			case 9:
				mas = new int[] { 3, 3, 3 };
				break;
			case 10:
				mas = new int[] { 4, 4, 2 };
				break;
			default:
				mas = new int[] { 1 };
				break;
		}
		return mas;
	}

	/// <summary>
	/// Returns the answer followed by four distinct numbers from 1 to 10, since the upper bound is
	/// exclusive. The loop ends only while _countOfCards is at most 10.
	/// </summary>
	private List<int> GetRandomNumbers()
	{
		List<int> lstInts = new List<int>();
		lstInts.Add(_curCountAnimals);
		while (lstInts.Count < _countOfCards)
		{
			int i = _rand.Next(1, 11);
			if (lstInts.Contains(i))
			{
				continue;
			}
			lstInts.Add(i);
		}
		return lstInts;
	}

	/// <summary>
	/// Fisher-Yates shuffle: walking n down from the end, each slot swaps with a random index from
	/// 0 to n. For example, with 5 items the first swap picks from indices 0-4 for slot 4.
	/// </summary>
	private void Shuffle<T>(List<T> list)
	{
		System.Random rng = new System.Random();
		int n = list.Count;
		while (n > 1)
		{
			n--;
			int k = rng.Next(0, n + 1);
			T value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
	}

	private void SetNumberForCard(int number, MovieClip card)
	{
		string label = string.Empty;
		string startlabel = card.currentLabel;
		Color color = GetColor(number);
		// Every frame is visited, and the text is written each time the label changes, so each
		// labelled frame's own text field shows the number. The card then returns to its starting
		// label.
		for (int i = 1; i <= card.totalFrames; i++)
		{
			card.gotoAndStop(i);
			if (card.currentLabel != label)
			{
				label = card.currentLabel;
				SetTextForCard(card, number.ToString(), color);
			}
		}
		card.gotoAndStop(startlabel);
	}

	private void SetTextForCard(MovieClip card, string text, Color color)
	{
		TextField tf = null;
		// The text field is looked up directly as "txt", or inside a "cont" child.
		tf = card.getChildByName<TextField>("txt");
		MovieClip mcCont = null;
		if (tf == null)
		{
			mcCont = card.getChildByName<MovieClip>("cont");
			if (mcCont != null)
			{
				tf = mcCont.getChildByName<TextField>("txt");
			}
		}
		if (tf != null)
		{
			// "?" clears the text and adds a "qu" clip named "question" to the card's "container".
			// Update later finds it by that name. A card without "container" fails here.
			if (text == "?")
			{
				tf.text = string.Empty;

				MovieClip question = Utils.instance.MovieClips.GetMovieClip("Flash/Games/ABC/letter.swf", "qu", MovieClipUtils.ScaleType.None);
				Ext.SetScale(question, 0.5f);
				question.stopAll();
				question.name = "question";
				RegisterForUnload("Flash/Games/ABC/letter.swf");
				MovieClip container = card.getChildByName<MovieClip>("container");
				container.addChild(question);
				container.setChildIndex(question, container.numChildren - 1);
				return;
			}
			// The colour is set on the format first, then the format is replaced by the font
			// lookup's result.
			tf.textFormat.color = color;
			tf.textFormat = Utils.instance.Fonts.Find(tf.textFormat);
			tf.multiline = true;
			tf.text = text;
		}
	}

	/// <summary>
	/// Gives a fixed colour to each of the numbers 1 to 10 and black to anything else; the "?"
	/// colour set up in CreateGameLayer equals the colour for 1.
	/// </summary>
	private Color GetColor(int i)
	{
		Color color = Color.white;
		switch (i)
		{
			case 1:
				color = new Color(0.8f, 0.2f, 0);
				break;
			case 2:
				color = new Color(.92f, .76f, .05f);
				break;
			case 3:
				color = new Color(0.25f, 0.44f, 0.82f);
				break;
			case 4:
				color = new Color(.91f, .43f, .02f);
				break;
			case 5:
				color = new Color(.53f, .73f, .07f);
				break;
			case 6:
				color = new Color(.52f, .45f, .72f);
				break;
			case 7:
				color = new Color(.31f, .65f, .82f);
				break;
			case 8:
				color = new Color(.1f, .63f, .31f);
				break;
			case 9:
				color = new Color(.93f, .42f, .57f);
				break;
			case 10:
				color = new Color(.53f, .29f, .12f);
				break;
			default:
				color = Color.black;
				break;
		}
		return color;
	}

	private void RemoveMovieClip(List<MovieClip> lst)
	{
		if (lst != null)
		{
			foreach (MovieClip mc in lst)
			{
				mc.parent.removeChild(mc);
				_stage.removeChild(mc);
			}
		}
		Ext.ClearAndTrim(lst);
	}

	/// <summary>
	/// Each win undoes the base level-up through ChangeLevel(false) until three wins have been
	/// counted; after that the counter is reset except on Hard, where it keeps growing, so Hard
	/// goes on taking the else branch on every later win. The base raises no level on Hard, so
	/// there is nothing to undo there.
	/// </summary>
	protected override void StartWin()
	{
		// Read before base.StartWin, because the base level-up can change _levelType.
		bool isHard = _levelType == LevelType.Hard;
		base.StartWin();
		if (_winCount < 3 && !isHard)
		{
			ChangeLevel(false);
		}
		else
		{
			if (_levelType != LevelType.Hard)
				_winCount = 0;
		}
		// Any welcome or help voice still playing stops at a win.
		if (_guessHelpSound != null)
		{
			Destroy(_guessHelpSound);
		}
		if (_countHelpSound != null)
		{
			Destroy(_countHelpSound);
		}
	}
	#region Overrides of GameSceneBase

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// The stage's children are cleared and every list and reference is dropped. Unused assets
		// are then unloaded and a full garbage collection runs.
		Utils.instance.MovieClips.ClearMcChildRecursively(_stage);
		_stage = null;
		if (_backNames != null)
		{
			Ext.ClearAndTrim(_backNames);
			_backNames = null;
		}
		if (_animals != null)
		{
			Ext.ClearAndTrim(_animals);
			_animals = null;
		}
		_animal = null;
		_table = null;
		if (_lstCard != null)
		{
			_lstCard.Clear();
			_lstCard = null;
		}
		_resultCard = null;
		_activeCard = null;
		_countHelpCard = null;
		back = null;
		Destroy(_countHelpSound);
		Destroy(_guessHelpSound);
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
	}
	#endregion
	#region Comparing

	/// <summary>
	/// Ascending order for the card numbers: negative when x is smaller, zero when equal, positive
	/// when larger.
	/// </summary>
	int CompareDigits(int x, int y)
	{
		if (x == y)
		{
			return 0;
		}
		else if (x > y)
		{
			return 1;
		}
		else
			return -1;
	}
	#endregion
	#endregion
	#endregion
}
