/*
 * Runs a find-the-item scene: it fills the play area with distinct animal and food clips, asks for
 * one target on a mission card, and reacts to taps until enough targets are found. Start calls
 * Initialize for the counts, then CreateGameLayer to place the clips, then StartGame. StartGame
 * leads to CreateMissionHelp, then MissionHidden, then CreateMissionMini, with an optional helping
 * hand. A tap goes to OnObjectClick. A hit runs DoSucAction and AnimalAnigilate, then DelObject,
 * which swaps in a new clip and calls StartGame again, or StartWin once the round's quota is met.
 * _currentClickedObj works as a tap lock, and _mainRects must stay index-parallel to _lstObjects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using pumpkin.display;
using pumpkin.geom;
using pumpkin.events;
using pumpkin.swf;
using pumpkin.text;

public partial class Searching : GameSceneBase
{
	/// <summary>
	/// Number of clips to place, set per difficulty in Initialize. CreateGameLayer keeps generating
	/// until the list holds exactly this many.
	/// </summary>
	private int _countOfObjects;
	/// <summary>
	/// Every placed clip, sorted by area from largest down. Names are kept unique by TestContains,
	/// and entry i pairs with _mainRects[i] once placed.
	/// </summary>
	private List<MovieClip> _lstObjects;
	/// <summary>
	/// The large mission card. While it is non-null, OnObjectClick ignores taps.
	/// </summary>
	private MovieClip _mission;
	/// <summary>
	/// The small target card at the top. It is null until the first large card hides, and being
	/// non-null switches CreateMissionHelp into tip mode.
	/// </summary>
	private MovieClip _missionMini;
	private MovieClip _findingObj;
	/// <summary>
	/// Difficulty scale given to each new animal; food gets 90% of it.
	/// </summary>
	private float _scale;
	/// <summary>
	/// Round counter. Initialize treats 0 as 1, and StartWin resets it to 0 after round 9.
	/// </summary>
	private int _currentRound;
	private int _countObjectsForWin;
	/// <summary>
	/// Correct taps so far; StartGame treats 0 as the opening run.
	/// </summary>
	private int _currentFindedObject;
	/// <summary>
	/// The clip currently animating after a tap. While it is set, further taps are ignored, until
	/// ClearCurrSelect or DelObject clears it.
	/// </summary>
	private MovieClip _currentClickedObj;
	
	/// <summary>
	/// _startX and _startY are the left and top edges of the play area; _width and _height are its
	/// right and bottom edge coordinates, not sizes. All four are in game layer space, set by
	/// SetInnerPercentBounds.
	/// </summary>
	private float _width;
	private float _height;
	private float _startX;
	private float _startY;
	/// <summary>
	/// Occupied rectangles, index-parallel to _lstObjects, read by IsNoCollision.
	/// </summary>
	private List<Rectangle> _mainRects;
	/// <summary>
	/// Resting scale of each placed clip. The tap pulses and the regrow in DelObject animate
	/// relative to it.
	/// </summary>
	private Dictionary<MovieClip, float> _animalBaseScale;
	
	/// <summary>
	/// The level name is set before base.Awake runs.
	/// </summary>
	protected override void Awake()
	{
		R.currentLevel = "Searching";
		base.Awake();
	}
	protected override void Start()
	{
		base.Start();
		
		// The order matters: the collections and Initialize's counts must exist before
		// CreateGameLayer uses them. StartGame is passed as the callback that runs once loading
		// ends.
		CreateBackLayer();
		_currentFindedObject = 0;
		
		_lstObjects = new List<MovieClip>();
		
		_currentClickedObj = null;
		
		_animalBaseScale = new Dictionary<MovieClip, float>();
		
		
		_mission = null;
		_missionMini = null;
		
		Initialize();
		CreateGameLayer();
		
		CreateUILayer();
		DestroyLoadingLevel(StartGame);
	}
	protected override void Update()
	{
		base.Update();
	}
	
	/// <summary>
	/// Converts screen fractions to game layer coordinates by moving a temporary empty clip and
	/// reading its position back. On a 1000x800 screen, (0.1, 0.15, 0.9, 0.9) probes screen points
	/// (100, 120) and (900, 720). _gameLayer must already exist.
	/// </summary>
	private void SetInnerPercentBounds(float leftX, float topY, float rightX, float bottomY)
	{
		MovieClip mc = MovieClipUtils.instance.CreateEmpty();
		_gameLayer.AddMovieClip(mc);
		Ext.SetPositionOnScreen(mc, Screen.width * leftX, Screen.height * topY);
		_startX = mc.x;
		_startY = mc.y;
		Ext.SetPositionOnScreen(mc, Screen.width * rightX, Screen.height * bottomY);
		_width = mc.x;
		_height = mc.y;
		_gameLayer.removeChild(mc);
		mc = null;
	}
	
	/// <summary>
	/// Index 0 is top-left, 1 top-right, 2 bottom-left and 3 bottom-right; any other index keeps
	/// the current position. The clamp then treats the position as the clip's centre and insets it
	/// by half the scaled size. A 200-wide clip at scale 0.5 with _startX 100 gets x of at least
	/// 150.
	/// </summary>
	private void MagnetizeToCorner(MovieClip mc, int cornerIndex)
	{
		switch (cornerIndex)
		{
			case 0:
				mc.x = _startX ;
				mc.y = _startY ;
				break;
			case 1:
				mc.x = _width ;
				mc.y = _startY;
				break;
			case 2:
				mc.x = _startX;
				mc.y = _height;
				break;
			case 3:
				mc.x = _width;
				mc.y = _height;
				break;
		}
		Vector2 mcSize = Ext.GetSourceSize(mc);
		mc.x = Mathf.Clamp(mc.x, _startX + mcSize.x * mc.scaleX / 2, _width - mcSize.x * mc.scaleX / 2);
		mc.y = Mathf.Clamp(mc.y,  _startY + mcSize.y * mc.scaleY / 2, _height - mcSize.y * mc.scaleY / 2);
	}
	
	private void CreateGameLayer()
	{
		_gameLayer = new Layer("gamelayer", LayerType.GameLayer);
		
		int countAnimals = 0;
		
		SetInnerPercentBounds(0.1f, 0.15f, 0.9f,  0.9f);
		
		// Animals are chosen while countAnimals is under 65% of the total. On Easy, 8 × 0.65 =
		// 5.2, so six animals are accepted (counts 0 to 5), then two foods. Null clips and
		// repeated names are rejected and retried, so the loop ends only when enough distinct
		// clips exist.
		while (_lstObjects.Count != _countOfObjects)
		{	
			bool isAnimal = false;
			if (countAnimals < _countOfObjects * 0.65f)
				isAnimal = true;
			
			MovieClip mc = null;
			if (isAnimal)
			{
				AnimalBase animal = R.animals.GetRandomAnimal();
				mc = animal.GetMovieClip();
				Ext.SetScale(mc, _scale, true);
			}
			else
			{
				int foodIndex = _rand.Next(0, Enum.GetNames(typeof(AnimalBase.FoodENum)).Length);
				AnimalBase.FoodENum currFood = (AnimalBase.FoodENum)foodIndex;
				mc = Utils.instance.MovieClips.GetFood(currFood);
				RegisterForUnload("Flash/Food/Foods.swf");
				Ext.SetScale(mc, _scale * 0.9f, true);
			}
			
			if (mc == null)
				continue;
			
			if (TestContains(mc))
				continue;

			_lstObjects.Add(mc);
			
			if (isAnimal)
				countAnimals++;
		}
		
		// Sorting puts the largest clips at indexes 0 to 3, which go to the corners.
		_lstObjects.Sort(CompareMcByS);
		_mainRects = new List<Rectangle>();
		
		List<MovieClip> firstFour = new List<MovieClip>();
		
		// Only indexes 0 to 3 are handled here; each is snapped to the corner matching its index,
		// shown, and made tappable.
		foreach (MovieClip mc in _lstObjects)
		{
			if (_lstObjects.IndexOf(mc) > 3)
				continue;
			
			MagnetizeToCorner(mc, _lstObjects.IndexOf(mc));
			
			_gameLayer.AddMovieClip(mc);
			mc.addEventListener(MouseEvent.CLICK, OnObjectClick);
			
			firstFour.Add(mc);
		}
		
		// Each pair of corner clips is tested. While the centre of their intersection rectangle is
		// not at zero, both clips are set to the absolute scale 1 - upMax (1.0, 0.95, 0.90 and so
		// on) and re-snapped to their corners. This ignores _scale from the first pass on.
		for (int i = 0; i < firstFour.Count; i++)
		{
			MovieClip mc = firstFour[i];
			Rectangle rect = mc.getBounds(_gameLayer);
			// The width and height from getBounds are replaced with source size times scale. The
			// rectangles used for overlap in this file are measured that way; only their origin
			// comes from getBounds.
			rect.width = mc.GetSourceSize().x * mc.scaleX;
			rect.height = mc.GetSourceSize().y * mc.scaleY;
			
			for (int j = 0; j < firstFour.Count; j++)
			{
				if (i == j)
					continue;
				
				MovieClip coll = firstFour[j];
				Rectangle rectCol = coll.getBounds(_gameLayer);
				rectCol.width = coll.GetSourceSize().x * coll.scaleX;
				rectCol.height = coll.GetSourceSize().y * coll.scaleY;
				
				float upMax = 0;

				while (rectCol.intersection(rect).rect.center != Vector2.zero)
				{
					Ext.SetScale(mc, 1 - upMax, true);
					rect = mc.getBounds(_gameLayer);
					rect.width = mc.GetSourceSize().x * mc.scaleX;
					rect.height = mc.GetSourceSize().y * mc.scaleY;
					
					Ext.SetScale(coll, 1 - upMax, true);
					rectCol = coll.getBounds(_gameLayer);
					rectCol.width = coll.GetSourceSize().x * coll.scaleX;
					rectCol.height = coll.GetSourceSize().y * coll.scaleY;
					
					upMax += 0.05f;
					upMax = Mathf.Clamp01(upMax);
					
					MagnetizeToCorner(mc, i);
					MagnetizeToCorner(coll, j);
				}
			}
		}
		
		// Records rectangles and base scales for the corner clips, so _mainRects[0..3] lines up
		// with _lstObjects[0..3].
		foreach (MovieClip mc in firstFour)
		{
			
			Rectangle rect = mc.getBounds(_gameLayer);
			
			rect.width = mc.GetSourceSize().x * mc.scaleX;
			rect.height = mc.GetSourceSize().y * mc.scaleY;
			
			_mainRects.Add(rect);
			
			_animalBaseScale.Add(mc, mc.scaleX);
		}
		firstFour = null;
		
		// The remaining clips are scattered in list order. Each accepted rectangle is appended, so
		// _mainRects stays index-parallel to _lstObjects.
		foreach (MovieClip mc in _lstObjects)
		{
			if (_lstObjects.IndexOf(mc) <= 3)
				continue;
			
			bool isNotFound = false;
			int doMax = 0;
			float min = 0;
			
			Vector2 mcSize = mc.GetSourceSize();
			
			while (!isNotFound)
			{
				if ((doMax > 10) && (doMax / 100 > min))
				{
					min = doMax/100;
					Ext.SetScale(mc, 1-min, true);
				}
				
				// contains keeps a retried clip from being added to the layer twice.
				if (!_gameLayer.contains(mc))
					_gameLayer.AddMovieClip(mc);
				
				// A random point inside the bounds is clamped so the whole scaled clip stays
				// inside.
				mc.x = UnityEngine.Random.Range(_startX, _width);
				mc.y = UnityEngine.Random.Range(_startY, _height);
				
				mc.x = Mathf.Clamp(mc.x, _startX + mcSize.x * mc.scaleX / 2, 
					_width - mcSize.x * mc.scaleX / 2);
				mc.y = Mathf.Clamp(mc.y,  _startY + mcSize.y * mc.scaleY / 2, 
					_height - mcSize.y * mc.scaleY / 2);
				
				bool alredyGenerated = false;
				// A try is rejected if the clip's centre falls inside any occupied rectangle, and
				// then if IsNoCollision finds an overlap.
				foreach (Rectangle rect in _mainRects)
				{
					if (rect.contains(mc.x, mc.y))
					{
						alredyGenerated = true;
						break;
					}
				}
				
				if (alredyGenerated)
				{
					doMax++;
					continue;
				}
				
				bool isNoColOnMc = IsNoCollision(mc);
				if (!isNoColOnMc)
					doMax++;
				
				isNotFound = isNoColOnMc;
				
				if (isNotFound)
				{
					Rectangle setRect = mc.getBounds(_gameLayer);
					
					// Only animals have their rectangle size replaced with source size times
					// scale; food keeps the getBounds size.
					if (R.animals.GetAnimalByName(mc.getSymbolName()) != null)
					{
						setRect.width = mcSize.x * mc.scaleX;
						setRect.height = mcSize.y * mc.scaleY;
					}
					
					_mainRects.Add(setRect);
					
					mc.addEventListener(MouseEvent.CLICK, OnObjectClick);
					_animalBaseScale.Add(mc, mc.scaleX);
				}
			}
		}
		
		// Placement ran at real sizes so the overlap tests saw true extents. Every clip is then
		// shrunk to 0.001, and its resting scale stays in _animalBaseScale.
		foreach (MovieClip mc in _lstObjects)
		{
			Ext.SetScale(mc, 0.001f, false);
		}
		
		_mainLayer.AddChildLayer(_gameLayer);
	}

	/// <summary>
	/// Taps are ignored while another tap is animating, before the small card exists, while paused,
	/// or while the large card is shown.
	/// </summary>
	void OnObjectClick(CEvent e)
	{
		if ((_currentClickedObj != null) || (_missionMini == null))
			return;
		
		if (_isGamePaused)
			return;
		
		if (_mission != null)
			return;
		
		MovieClip mc = e.currentTarget as MovieClip;

		// Animals play their own voice clip; other clips play the localized key made from their
		// lowercased name plus "_sound".
		AnimalBase animal = R.animals.GetAnimalByName(mc.name);
		if (animal != null)
		{
			R.soundManager.AddAndPlay(animal.animalAudio.Name, false, false, SoundType.SoundTypes.Voice, true);
		}
		else
		{
			R.soundManager.AddAndPlay(Ext.Localize(mc.name.ToString().ToLower()  + "_sound"), false, false, 
				SoundType.SoundTypes.Voice, true);
		}

		// Names are compared case-insensitively to decide between a hit and a miss.
		if (mc.name.ToLower() == _findingObj.name.ToLower())
		{
			R.soundManager.AddAndPlay(Ext.Localize(_successAction), false, false, 
				SoundType.SoundTypes.Sound, true);
			
			_currentClickedObj = mc;
			
			float upScale = _animalBaseScale[mc] * 1.1f;
			
			_gameLayer.setChildIndex(mc, _gameLayer.numChildren - 1);
			
			// On a hit, the small card's press handlers are replaced by the after-win handler. The
			// card then plays, and StotPlayWinMiniMis holds it when it reaches "end".
			_missionMini.removeAllEventListeners(MouseEvent.CLICK);
			_missionMini.removeAllEventListeners(MouseEvent.MOUSE_DOWN);
			_missionMini.removeAllEventListeners(MouseEvent.MOUSE_UP);
			
			_missionMini.addEventListener(MouseEvent.CLICK, OnMiniMissionClickAfterWin);
			_missionMini.addFrameScript("end", StotPlayWinMiniMis);
			_missionMini.play();
			
			// The clip pulses to 110% of its base scale and back over a 0.125 timer, then runs
			// DoSucAction. A base of 0.7 peaks at 0.77.
			MCTransform resSz = new MCTransform(mc, MCTransform.MCTransformType.Scale,
			                                    0.125f, MCTransform.IntervalType.Timer, 
			                                    DoSucAction);
			resSz.AddTarget(upScale);
			resSz.AddTarget(_animalBaseScale[mc]);
			
			Utils.instance.MovieClips.movieClipTransformer.AddTransform(mc.name + "res", resSz);
			
			// The found clip stops taking taps.
			mc.removeEventListener(MouseEvent.CLICK, OnObjectClick);	
		}
		else
		{
			// A miss adds a fail count and plays the same pulse, then runs DoUnSucAction, which
			// releases the lock.
			R.soundManager.AddAndPlay(Ext.Localize(_failAction), false, false, SoundType.SoundTypes.Sound, true);
			AddFailCount();
			
			_currentClickedObj = mc;
			
			float upScale = _animalBaseScale[mc] * 1.1f;
			
			_gameLayer.setChildIndex(mc, _gameLayer.numChildren - 1);
			
			MCTransform resSzFail = new MCTransform(mc, MCTransform.MCTransformType.Scale,
			                                    0.125f, MCTransform.IntervalType.Timer, DoUnSucAction);
			
			resSzFail.AddTarget(upScale);
			resSzFail.AddTarget(_animalBaseScale[mc]);
			
			Utils.instance.MovieClips.movieClipTransformer.AddTransform(mc.name + "resfail", resSzFail);
		}
	}
	
	/// <summary>
	/// Steps back one frame from "end" and stops, so the card holds its last frame before that
	/// label.
	/// </summary>
	void StotPlayWinMiniMis(CEvent e)
	{
		_missionMini.gotoAndStop(_missionMini.currentFrame - 1);
		_missionMini.stopAll();
	}
	
	/// <summary>
	/// Counts the hit. An animal plays Joy then Hi before AnimalAnigilate; any other clip goes to
	/// AnimalAnigilate at once.
	/// </summary>
	void DoSucAction()
	{
		_currentFindedObject++;
		
		if (R.animals.GetAnimalByName(_currentClickedObj.name) != null)
		{
			AnimalBase actionAnimal = R.animals.GetAnimalByName(_currentClickedObj.name);
			actionAnimal.picture = _currentClickedObj;
			
			List<AnimalBase.AnimalState> seq = new List<AnimalBase.AnimalState>();
			seq.Add(actionAnimal.states.Joy);
			seq.Add(actionAnimal.states.Hi);
			actionAnimal.Play(seq, AnimalAnigilate);
		}
		else
		{
			AnimalAnigilate();
		}
	}
	
	/// <summary>
	/// Shrinks the found clip to 0 over a 0.25 timer. It then calls StartWin when the hit count
	/// equals the quota, and DelObject otherwise.
	/// </summary>
	private void AnimalAnigilate()
	{
		MCTransform.TransformCallBack postAction = null;
		if (_currentFindedObject == _countObjectsForWin)
			postAction = StartWin;
		else
			postAction = DelObject;
		
		MCTransform resSzDown = new MCTransform(_currentClickedObj, MCTransform.MCTransformType.Scale,
		                                    0.25f, MCTransform.IntervalType.Timer, postAction);
		resSzDown.AddTarget(0);
		
		Utils.instance.MovieClips.movieClipTransformer.AddTransform(_currentClickedObj.name + "resDown", resSzDown);
	}
	
	/// <summary>
	/// An animal plays Sorrow once and then releases the lock. Any other clip wobbles +10, -20 and
	/// +20 degrees around its rotation, returns to it at speed 270, and then releases.
	/// </summary>
	void DoUnSucAction()
	{	
		if (R.animals.GetAnimalByName(_currentClickedObj.name) != null)
		{
			AnimalBase animal = R.animals.GetAnimalByName(_currentClickedObj.name);
			animal.picture = _currentClickedObj;
			animal.Play(animal.states.Sorrow, 1, ClearCurrSelect, false, true);
			return;
		}
		
		float rotationValue = _currentClickedObj.rotation;
		
		MCTransform rotate = new MCTransform(_currentClickedObj, MCTransform.MCTransformType.Rotation,
		                                         270, MCTransform.IntervalType.Speed, ClearCurrSelect);
		
		rotate.AddTarget(rotationValue + 10);
		rotate.AddTarget(rotationValue - 20);
		rotate.AddTarget(rotationValue + 20);
		rotate.AddTarget(rotationValue);
		
		Utils.instance.MovieClips.movieClipTransformer.AddTransform(_currentClickedObj.name + "rotate", rotate);
	}
	
	void ClearCurrSelect()
	{
		_currentClickedObj = null;
	}
	
	/// <summary>
	/// Easy, Medium and Hard give 8, 16 and 22 clips at scales 1.0, 0.7 and 0.65. Any other level
	/// type uses the Easy values.
	/// </summary>
	private void Initialize()
	{
		switch (_levelType)
		{
		case LevelType.Easy:
			_countOfObjects = 8;
			_scale = 1.0f;
			break;
		case LevelType.Medium:
			_countOfObjects = 16;
			_scale = 0.7f;
			break;
		case LevelType.Hard:
			_countOfObjects = 22;
			_scale = 0.65f;
			break;
		default:
			_countOfObjects = 8;
			_scale = 1.0f;
			break;
		}
		
		if (_currentRound == 0)
			_currentRound++;
		
		// The quota rises every three rounds: rounds 1 to 3 need 1, rounds 4 to 6 need 2, rounds 7
		// to 9 need 3.
		_countObjectsForWin = (_currentRound - 1) / 3 + 1;
	}
	
	/// <summary>
	/// Two clips count as duplicates when their names match, even if they are different instances.
	/// </summary>
	private bool TestContains(MovieClip mc)
	{
		foreach (MovieClip cmp in _lstObjects)
		{
			if (cmp.name == mc.name)
				return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Removes the layers, counters, cards and target before base.RestartGame runs.
	/// </summary>
	protected override void RestartGame()
	{
		_stage.removeChild(_mainLayer);
		_mainLayer = null;
		
		_lstObjects.Clear();
		_lstObjects = null;
		
		_stage.removeChild(_countMc);
		_stage.removeChild(_helpMc);
		
		_countMc = null;
		_helpMc = null;
		
		_backLayer = null;
		
		if (_mission != null)
			Utils.instance.MovieClips.ClearMovieClip(ref _mission);
		if (_findingObj != null)
		{
			_stage.removeChild(_findingObj);
			_gameLayer.removeChild(_findingObj);
			_findingObj = null;
		}
		if (_missionMini != null)
		{
			Utils.instance.MovieClips.ClearMovieClip(ref _missionMini);
		}
		
		base.RestartGame();
	}
	
	/// <summary>
	/// Sorts by area in descending order. Equal sizes give 0.
	/// </summary>
	private int CompareMcByS(MovieClip x, MovieClip y)
	{
		// Area uses the current width and height, so scaling clips before a sort changes their
		// order.
		if ((x.width * x.height) > (y.width * y.height))
			return -1;
		if ((x.width * x.height) < (y.width * y.height))
			return 1;
		
		return 0;
	}
	
	/// <summary>
	/// Builds a random animal at the difficulty scale. If its name is new, it replaces a random
	/// entry at index 3 up to, but not including, 65% of the count. With 8 clips that is index 3 or
	/// 4, so the four largest are never chosen. The list is then re-sorted.
	/// </summary>
	private void IncreaseSOfObjects()
	{
		AnimalBase animal = R.animals.GetRandomAnimal();
		MovieClip mc = animal.GetMovieClip();

		Ext.SetScale(mc, _scale, true);
		
		if (!TestContains(mc))
		{
			int idealRemoveIndex = _rand.Next(3, (int)(_lstObjects.Count * 0.65f));
			_lstObjects.RemoveAt(idealRemoveIndex);
			_lstObjects.Add(mc);
		}
		
		_lstObjects.Sort(CompareMcByS);
	}
	
	/// <summary>
	/// Clears any help clip, the "transformer" object, both cards and the target reference. It then
	/// calls base.StartGame.
	/// </summary>
	protected override void StartGame()
	{
		if (_helpMc != null)
			Utils.instance.MovieClips.ClearMovieClip(ref _helpMc);

		GameObject transformer = GameObject.Find("transformer");
		GameObject.DestroyImmediate(transformer);

		if (_mission != null)
			Utils.instance.MovieClips.ClearMovieClip(ref _mission);
		if (_findingObj != null)
		{
			_stage.removeChild(_findingObj);
			_gameLayer.removeChild(_findingObj);
			_findingObj = null;
		}
		if (_missionMini != null)
		{
			Utils.instance.MovieClips.ClearMovieClip(ref _missionMini);
		}
		
		base.StartGame();
		
		// The opening run starts the Done coroutine; later runs, after DelObject, go straight to a
		// new mission card.
		if (_currentFindedObject == 0)
		{
			StartCoroutine(Done());
		}
		else
		{
			CreateMissionHelp();
		}
	}
	
	private void CreateMissionHelp()
	{
		// The game stays paused until MissionHidden runs.
		_isGamePaused = true;
		
		if ((_findingObj == null) && (_helpMc == null))
		{
			GameObject transformer = GameObject.Find("transformer");
			GameObject.DestroyImmediate(transformer);
		}
		
		_mission = Utils.instance.MovieClips.GetMovieClip("Flash/Games/Searching/mission_search.swf", "mission",
			MovieClipUtils.ScaleType.UIElement);
		RegisterForUnload("Flash/Games/Searching/mission_search.swf");
		_mission.name = "mis" + _rand.Next();
		
		float finalScaleValue = 0.5f;
		MCTransform.TransformCallBack lowScale = null;
		// With a small card present this is tip mode: the same target is shown and a tap calls
		// OnTipsClick1. Without one, a new target is drawn, and a tap or the end of the grow calls
		// MissionHidden.
		if (_missionMini != null)
			_mission.addEventListener(MouseEvent.CLICK, OnTipsClick1);
		else
		{
			_mission.addEventListener(MouseEvent.CLICK, OnMissionClick);
			lowScale = MissionHidden;
			finalScaleValue = 0.7f;
			
			float currScale = 0;
			// Draws again while the chosen clip has scale 0, so a clip shrunk to zero is not
			// picked as the target.
			while (currScale == 0)
			{
				_findingObj = _lstObjects[_rand.Next(0, _lstObjects.Count)];
				currScale = _findingObj.scaleX;
			}
		}
		
		TextField missionTxt = _mission.getChildByName<MovieClip>("title").getChildByName<TextField>("find");
		missionTxt.textFormat = Utils.instance.Fonts.Find(missionTxt.textFormat);
		missionTxt.text = Ext.Localize("find");
		
		TextField missionName = _mission.getChildByName<MovieClip>("text").getChildByName<TextField>("animal_name");
		missionName.textFormat = Utils.instance.Fonts.Find(missionName.textFormat);
		
		// The card shows a fresh clip of the target's symbol, captioned with the localized
		// lowercased name.
		MovieClip tmpMC = null;
		if (R.animals.GetAnimalByName(_findingObj.getSymbolName()) != null)
			tmpMC = R.animals.GetAnimalByName(_findingObj.getSymbolName()).GetMovieClip();
		else
			tmpMC = Utils.instance.MovieClips.GetFood(_findingObj.getSymbolName());
		
		missionName.text = Ext.Localize(tmpMC.name.ToLower() );
			
		MovieClip animalAnchor = _mission.getChildByName<MovieClip>("animalAnchor");
		_gameLayer.AddMovieClip(_mission);
		Ext.SetScale(_mission, R.interScreenScale, true);
		
		Ext.SetPositionOnScreen(_mission, Screen.width/2, Screen.height/2);
		float tmpScale = 1;
		Vector2 tmpMCSize = Ext.GetSourceSize(tmpMC);
		
		// The picture is fitted to 90% of the card's width or 90% of its upper half, whichever is
		// smaller, then divided by the card's scale because it becomes the card's child. For a
		// 400x600 card at scale 2 and a 100x100 picture at scale 1, that is min(3.6, 2.7) / 2 =
		// 1.35.
		if ((_mission.width * 0.9f / (tmpMCSize.x * tmpMC.scaleX)) < (_mission.height / 2 * 0.9f / (tmpMCSize.y  * tmpMC.scaleY)))
			tmpScale = (_mission.width * 0.9f / (tmpMCSize.x * tmpMC.scaleX)) / _mission.scaleX;
		else	
			tmpScale = (_mission.height / 2 * 0.9f / (tmpMCSize.y  * tmpMC.scaleY)) / _mission.scaleY;
			
		Ext.SetScale(tmpMC, tmpScale, true);
		
		tmpMC.x = animalAnchor.x;
		tmpMC.y = animalAnchor.y;
		
		_mission.addChild(tmpMC);
		
		// The card grows from 0 to 0.6 at speed 2. A random suffix gives each transform its own
		// key.
		Ext.SetScale(_mission, 0, false);
		
		MCTransform missionTr = new MCTransform(_mission, MCTransform.MCTransformType.Scale,
		                                        2, MCTransform.IntervalType.Speed, lowScale);
		missionTr.AddTarget(0.6f);
		
		AnimalBase currAinal =  R.animals.GetAnimalByName(_findingObj.name);
		if (currAinal != null)
		{
			R.soundManager.AddAndPlay(currAinal.animalAudio.Name, false, false, SoundType.SoundTypes.Voice, false);
		}
		else
		{
			R.soundManager.AddAndPlay(Ext.Localize(_findingObj.name.ToString().ToLower()  + "_sound"), 
				false, false, SoundType.SoundTypes.Voice, false);
		}

		// New-target mode then goes to 0.5 (with the extra argument 5) and on to 0.7, then calls
		// MissionHidden. Tip mode settles at 0.5 with no callback.
		if (_missionMini == null)
		{
			missionTr.AddTarget(0.5f, 5);
			missionTr.AddTarget(finalScaleValue);
		}
		else
		{
			missionTr.AddTarget(0.5f);
		}
		
		Utils.instance.MovieClips.movieClipTransformer.AddTransform("mission" + _rand.Next().ToString(), 
		                                                            missionTr);
	}
	
	private void MissionHidden()
	{
		// A card hides once, whether tapped or at the end of its grow; a hiding card takes no taps.
		if (_mission == null || !_mission.mouseEnabled)
			return;
		_mission.mouseEnabled = false;
		_isGamePaused = false;
		
		// The card shrinks to 0 while sliding to y 50. The first time this leads to
		// CreateMissionMini; in tip mode it leads to ClearMission.
		MCTransform.TransformCallBack postAction = null;
		if (_missionMini != null)
			postAction = ClearMission;
		else
			postAction = CreateMissionMini;
		
		MCTransform missionSc = new MCTransform(_mission, MCTransform.MCTransformType.Scale,
		                                        2, MCTransform.IntervalType.Speed, postAction);
		missionSc.AddTarget(0);
		
		Utils.instance.MovieClips.movieClipTransformer.AddTransform("missionScaleUp" + _rand.Next().ToString(), missionSc);
		
		
		MCTransform missionY = new MCTransform(_mission, MCTransform.MCTransformType.CoordY,
		                                        900, MCTransform.IntervalType.Speed);
		missionY.AddTarget(50);
		
		Utils.instance.MovieClips.movieClipTransformer.AddTransform("missionYUp" + _rand.Next().ToString(), missionY);
	}
	
	private void CreateMissionMini()
	{
		// Replaces the large card with the small one at top centre, y 60. The small card has
		// click, press and release handlers.
		_gameLayer.removeChild (_mission);
		_stage.removeChild(_mission);
		_mission = null;
		
		MovieClip tmpMC = null;
		if (R.animals.GetAnimalByName(_findingObj.getSymbolName()) != null)
			tmpMC = R.animals.GetAnimalByName(_findingObj.getSymbolName()).GetMovieClip();
		else
			tmpMC = Utils.instance.MovieClips.GetFood(_findingObj.getSymbolName());
		
		_missionMini = Utils.instance.MovieClips.GetMovieClip("Flash/Games/Searching/mission_search.swf", 
			"mission_small", MovieClipUtils.ScaleType.UIElement);
		_missionMini.name = _missionMini.name + _rand.Next().ToString();
		_missionMini.stopAll();	
		MovieClip animalAnchor = _missionMini.getChildByName<MovieClip>("animalAnchor");
		_gameLayer.AddMovieClip(_missionMini);
		
		Ext.SetPositionOnScreen(_missionMini, Screen.width / 2, 0);
		_missionMini.y = 60;
		
		_missionMini.addEventListener(MouseEvent.CLICK, OnMiniMissionClick);
		_missionMini.addEventListener(MouseEvent.MOUSE_DOWN, MissionMiniDown);
		_missionMini.addEventListener(MouseEvent.MOUSE_UP, OnMissionMiniUp);
		
		float tmpScale = 1;
		Vector2 tmpMCSize = Ext.GetSourceSize(tmpMC);
		
		// The picture's longer source side is fitted to 80% of the card's matching side, divided
		// by the card's scale because it is a child of the card.
		if (tmpMCSize.x > tmpMCSize.y)
			tmpScale = (_missionMini.width * 0.8f / (tmpMCSize.x * tmpMC.scaleX)) / _missionMini.scaleX;
		else	
			tmpScale = (_missionMini.height * 0.8f / (tmpMCSize.y * tmpMC.scaleY)) / _missionMini.scaleY;
		
		Ext.SetScale(tmpMC, tmpScale, true);
		
		animalAnchor.addChild(tmpMC);
		
		Ext.SetScale(_missionMini, 0, false);
		
		// The small card grows to 0.6 and settles at 0.5. If help is required, StartHelpingHand
		// runs after that.
		MCTransform.TransformCallBack continueStart = null;
		if (_isHelpRequired)
				continueStart = StartHelpingHand;
		
		MCTransform missionMiniTr = new MCTransform(_missionMini, MCTransform.MCTransformType.Scale,
		                                        2, MCTransform.IntervalType.Speed, continueStart);
		missionMiniTr.AddTarget(0.6f);
		missionMiniTr.AddTarget(0.5f);
		
		Utils.instance.MovieClips.movieClipTransformer.AddTransform("missionMini" + _rand.Next().ToString(), 
		                                                            missionMiniTr);
	}
	
	/// <summary>
	/// Blocks the UI and lays a 60% alpha ghost of the target over it. Animals come from the static
	/// swf at four times the target's scale. The real target is hidden meanwhile.
	/// </summary>
	protected override void StartHelpingHand()
	{
		base.StartHelpingHand();
		
		Utils.instance.ChangeUIBlocked();
		
		Vector2 vecHelpMc = new Vector2(0, 0);
		
		MovieClip helpingMc = null;
		if (R.animals.GetAnimalByName(_findingObj.getSymbolName()) != null)
		{
			helpingMc = Utils.instance.MovieClips.GetMovieClip("Flash/Animals/Static/Static_animals.swf", _findingObj.getSymbolName(),
				MovieClipUtils.ScaleType.None);
			Ext.SetScale(helpingMc, _findingObj.scaleX * 4, false);
		}
		else
		{
			helpingMc = Utils.instance.MovieClips.GetFood(_findingObj.getSymbolName());
			Ext.SetScale(helpingMc, _findingObj.scaleX, false);
		}
		
		helpingMc.x = _findingObj.x;
		helpingMc.y = _findingObj.y;
		helpingMc.alpha = 0.6f;
		
		ToggleVisibleOfFindingObj();
		
		_uiLayer.AddMovieClip(helpingMc);
		HelpingHand hp = new HelpingHand(Utils.instance.ChangeUIBlocked ,vecHelpMc,
		                                 _uiLayer, helpingMc, 1 );
		
		// The hand moves to the target and taps, pulses the ghost to 1.1, untaps, and scales by
		// 0.909…, which times 1.1 gives about 1. It then moves off by 300 (vertical offset scaled
		// by the aspect ratio), and that last state makes the target visible again.
		HelpingHand.State state1 = new HelpingHand.State {
			time = 0.5f, 
			endPosition = new Vector2(_findingObj.x , _findingObj.y), 
			name = "state1",
			callback = hp.PlayHandTap, 
			helpingObject = helpingMc, 
			hsEndPosition = new Vector2(_findingObj.x , _findingObj.y) };
		
		
		HelpingHand.State state01 = new HelpingHand.State {
			time = 0.1f,
			endPosition = new Vector2(_findingObj.x, _findingObj.y),
			name = "state01",
			helpingObject = helpingMc, 
			hsEndPosition = new Vector2(_findingObj.x, _findingObj.y),
			hoScale = 1.1f,
			delay = 0.2f
			};
		
		HelpingHand.State state2 = new HelpingHand.State {
			time = 0.1f,
			endPosition = new Vector2(_findingObj.x, _findingObj.y),
			name = "state2",
			helpingObject = helpingMc, 
			hsEndPosition = new Vector2(_findingObj.x, _findingObj.y),
			delay = 0.1f,
			callback = hp.PlayHandUntap
			};
		
		HelpingHand.State state3 = new HelpingHand.State {
			time = 0.1f,
			endPosition = new Vector2(_findingObj.x, _findingObj.y),
			name = "state3",
			helpingObject = helpingMc, 
			hsEndPosition = new Vector2(_findingObj.x, _findingObj.y),
			hoScale = 0.909090926f,
			delay = 0.2f
			};
		
		HelpingHand.State state4 = new HelpingHand.State {
			time = 0.5f,
			endPosition = new Vector2(_findingObj.x + 300, _findingObj.y + 300 * R.targetSwfAspect),
			name = "state4",
			helpingObject = helpingMc, 
			hsEndPosition = new Vector2(_findingObj.x, _findingObj.y),
			callback = ToggleVisibleOfFindingObj
			};
		
		hp.AddDelayState();
		
		hp.AddState(state1);
		hp.AddState(state01);
		hp.AddState(state2);
		hp.AddState(state3);
		hp.AddState(state4);
		
		hp.Start();
	}
	
	/// <summary>
	/// Called twice per help run, before and at the end, so the target ends up visible.
	/// </summary>
	void ToggleVisibleOfFindingObj()
	{
		_findingObj.visible = !_findingObj.visible;
	}
	
	/// <summary>
	/// Replays the target's sound and opens a tip card if none is shown.
	/// </summary>
	private void OnMiniMissionClick(CEvent e)
	{
		AnimalBase animal =  R.animals.GetAnimalByName(_findingObj.name);
		if (animal != null)
		{
			R.soundManager.AddAndPlay(animal.animalAudio.Name, false, false, SoundType.SoundTypes.Voice, false);
		}
		else
		{
			R.soundManager.AddAndPlay(Ext.Localize(_findingObj.name.ToString().ToLower() + "_sound"), false, false, 
				SoundType.SoundTypes.Voice, false);
		}

		if (_mission == null)
			CreateMissionHelp();
	}
	
	/// <summary>
	/// Replaces the small card's tap handler after a hit; it only replays the target's sound.
	/// </summary>
	private void OnMiniMissionClickAfterWin (CEvent e)
	{
		AnimalBase animal = R.animals.GetAnimalByName(_findingObj.name);
		if (animal != null)
		{
			R.soundManager.AddAndPlay(animal.animalAudio.Name, false, false, SoundType.SoundTypes.Voice, false);
		}
		else
		{
			R.soundManager.AddAndPlay(Ext.Localize(_findingObj.name.ToString().ToLower() + "_sound"), false, 
				false, SoundType.SoundTypes.Voice, false);
		}
	}
	
	private void OnMissionClick(CEvent e)
	{
		MissionHidden();
	}
	
	/// <summary>
	/// Advances the round. Through round 9 it changes level; after that the counter resets to 0,
	/// which Initialize turns into 1.
	/// </summary>
	protected override void StartWin()
	{
		base.StartWin();
		
		_currentRound++;
		if (_currentRound <= 9)
			ChangeLevel();
		else
			_currentRound = 0;
	}
	
	/// <summary>
	/// Compares mc's rectangle only with clips already on the layer, other than itself. It looks up
	/// each rectangle by the clip's index in _lstObjects, which relies on the two lists being
	/// parallel. Any non-zero field in the intersection counts as an overlap.
	/// </summary>
	private bool IsNoCollision(MovieClip mc)
	{
		
		foreach (MovieClip col in _lstObjects)
		{
			if (!_gameLayer.contains(col))
				continue;
			
			if (mc == col)
				continue;
			
			Rectangle mcRect = mc.getBounds(_gameLayer);
			
			if (R.animals.GetAnimalByName(mc.getSymbolName()) != null)
			{
				Vector2 mcSize = mc.GetSourceSize();
				mcRect.width = mcSize.x * mc.scaleX;
				mcRect.height = mcSize.y * mc.scaleY;
			}
			
			Rectangle rect = mcRect.intersection(_mainRects[_lstObjects.IndexOf(col)]);
			
			if (rect.x != 0 || rect.y != 0 || rect.width != 0 || rect.height != 0)
				return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Removes the found clip and puts a new clip of the same kind in its place. An animal is
	/// replaced by an animal and a food by a food.
	/// </summary>
	private void DelObject()
	{
		GameObject transformer = GameObject.Find("transformer");
		GameObject.DestroyImmediate(transformer);
		
		bool isAnimal = false;
		AnimalBase currAnimal = R.animals.GetAnimalByName(_currentClickedObj.name);
		if (currAnimal != null)
			isAnimal = true;
		else
			isAnimal = false;
		
		float currOldX = _currentClickedObj.x;
		float currOldY = _currentClickedObj.y;
		
		_stage.removeChild(_currentClickedObj);
		_gameLayer.removeChild(_currentClickedObj);
	
		// The rectangle is removed by index before the clip leaves the list, because IndexOf needs
		// the clip still present. This keeps both lists parallel.
		_mainRects.RemoveAt(_lstObjects.IndexOf(_currentClickedObj));
		_animalBaseScale.Remove(_currentClickedObj);
		
		_lstObjects.Remove(_currentClickedObj);
		_currentClickedObj = null;
		
		bool fined = false;
		MovieClip mc = null;

		// Retries until a non-null clip with a new name is drawn. It is appended to the list,
		// matching the rectangle appended below.
		while (!fined)
		{
			if (isAnimal)
			{
				AnimalBase animal = R.animals.GetRandomAnimal();
				mc = animal.GetMovieClip();
				Ext.SetScale(mc, _scale, true);
			}
			else
			{
				int foodIndex = _rand.Next(0, Enum.GetNames(typeof(AnimalBase.FoodENum)).Length);
				AnimalBase.FoodENum currFood = (AnimalBase.FoodENum)foodIndex;
				mc = Utils.instance.MovieClips.GetFood(currFood);
				Ext.SetScale(mc, _scale * 0.9f, true);
			}
			
			if (mc == null)
				continue;
			
			if (TestContains(mc))
				continue;
			
			_lstObjects.Add(mc);
			fined = true;
		}
		
		
		int doMax = 0;
		mc.x = currOldX;
		mc.y = currOldY;
		
		if (!_gameLayer.contains(mc))
			_gameLayer.AddMovieClip(mc);
		
		Vector2 mcSize = mc.GetSourceSize();
		
		bool fDo = false;
		// Starting at the old position, the new clip's absolute scale drops by 1% per try (1.0,
		// then 0.99, and so on) and it is re-clamped into bounds. This stops at the first try with
		// no overlap, or after 100 tries.
		while (!fDo)
		{
			if (doMax < 100)
				Ext.SetScale(mc, 1 - (doMax / 100f), true);
			else
				break;
			
			mc.x = Mathf.Clamp(mc.x, _startX + mcSize.x * mc.scaleX / 2, 
			                   _width - mcSize.x * mc.scaleX / 2);
			mc.y = Mathf.Clamp(mc.y,  _startY + mcSize.y * mc.scaleY / 2, 
			                   _height - mcSize.y * mc.scaleY / 2);

			fDo = IsNoCollision(mc);
			doMax++;
		}
		
		Rectangle rect = mc.getBounds(_gameLayer);
		
		if (isAnimal)
		{
			rect.width = mcSize.x * mc.scaleX;
			rect.height = mcSize.y * mc.scaleY;
		}
		
		_mainRects.Add(rect);
		mc.addEventListener(MouseEvent.CLICK, OnObjectClick);
		_animalBaseScale.Add(mc, mc.scaleX);
		
		// Shows the clip from 0 up to 130% of its base and back: animals at speed 1, others at 2.
		// The small card is cleared first, so the StartGame that follows opens a new-target card.
		Ext.SetScale(mc, 0, false);
		
		Utils.instance.MovieClips.ClearMovieClip(ref _missionMini);
		
		float speedUpPerSek = 2;
		if (R.animals.GetAnimalByName(mc.name) != null)
			speedUpPerSek = 1;
		
		MCTransform upScale = new MCTransform(mc, MCTransform.MCTransformType.Scale,
		                                      speedUpPerSek, MCTransform.IntervalType.Speed, StartGame);
		upScale.AddTarget(_animalBaseScale[mc] * 1.3f);
		upScale.AddTarget(_animalBaseScale[mc]);
		
		
		Utils.instance.MovieClips.movieClipTransformer.AddTransform(mc.name + "res_start___", upScale);
	}
	
	/// <summary>
	/// Plays the localized select sound.
	/// </summary>
	private void PlayTep()
	{
		R.soundManager.AddAndPlay(Ext.Localize("gp_select"), false, false, SoundType.SoundTypes.Sound, true);
	}

	/// <summary>
	/// Does nothing before the game has started. Otherwise it pauses and opens the tip card, or
	/// hides the card already shown.
	/// </summary>
	protected void OnTipsClick1(CEvent e)
	{
		if (!_isGameStarted)
			return;
		
		if (_mission == null)
		{
			SwitchGamePause();
			CreateMissionHelp();
		}
		else
		{
			MissionHidden();
		}
	}
	
	protected void ClearMission()
	{
		Utils.instance.MovieClips.ClearMovieClip(ref _mission);
	}
	
	/// <summary>
	/// Plays the press animation from "tap". Reaching "untap" clears the card's frame scripts, and
	/// leaving the card is watched until release.
	/// </summary>
	protected void MissionMiniDown(CEvent e)
	{
		_missionMini.addFrameScript("untap", Utils.instance.MovieClips.ClearAllMcFrameScripts);
		_missionMini.gotoAndPlay("tap");
		_missionMini.addEventListener(MouseEvent.MOUSE_LEAVE, OnMissionMiniLeave);
	}
	
	/// <summary>
	/// If the press has reached "untap", the release animation plays and stops at "win" via
	/// StopPlay. The leave listener is removed either way.
	/// </summary>
	private void OnMissionMiniLeave(CEvent e)
	{
		if (_missionMini.currentLabel == "untap")
		{
			Utils.instance.MovieClips.ClearAllMcFrameScripts(_missionMini);
			_missionMini.addFrameScript("win", StopPlay);
			_missionMini.gotoAndPlay("untap");
		}
		
		_missionMini.removeEventListener(MouseEvent.MOUSE_LEAVE, OnMissionMiniLeave);
	}
	
	/// <summary>
	/// The same release path as a leave, taken on mouse up.
	/// </summary>
	private void OnMissionMiniUp(CEvent e)
	{
		Utils.instance.MovieClips.ClearAllMcFrameScripts(_missionMini);
		_missionMini.addFrameScript("win", StopPlay);
		_missionMini.gotoAndPlay("untap");
		
		_missionMini.removeEventListener(MouseEvent.MOUSE_LEAVE, OnMissionMiniLeave);
	}
	
	/// <summary>
	/// Returns the card to its "button" frame and drops its frame scripts.
	/// </summary>
	private void StopPlay(CEvent e)
	{
		_missionMini.gotoAndStop("button");
		
		Utils.instance.MovieClips.ClearAllMcFrameScripts(_missionMini);
	}
	
	/// <summary>
	/// Drops the clip references and collections, then asks Unity to unload unused assets and runs
	/// a garbage collection.
	/// </summary>
	override protected void OnDestroy()
	{
		base.OnDestroy();
		_lstObjects.Clear();
		_lstObjects.TrimExcess();
		_lstObjects = null;
		_mission = null;
		_missionMini = null;
		_findingObj = null;
		_currentClickedObj = null;
		
		if (_mainRects != null)
		{
			_mainRects.Clear();
			_mainRects.TrimExcess();
			_mainRects = null;
		}
		
		if (_animalBaseScale != null)
		{
			_animalBaseScale.Clear();
			_animalBaseScale = null;
		}
		
		Resources.UnloadUnusedAssets();
		GC.Collect();
		GC.WaitForPendingFinalizers();
	}
}
