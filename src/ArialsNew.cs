/*
 * Runs a game in which two random areas share the screen, left and right, and each area holds the
 * same number of animals, some of which are swapped so the player must drag each one back to the
 * half of its home area. Start picks the areas and the animals. It then builds the backgrounds, a
 * centre stick with two name plates, and the game layer, whose map markers give animal spots and
 * free slots mirrored across the screen centre. StartGame calls Remix, which swaps animals and
 * sets _isGameStarted. Update then spins every animal on a circle until each returns to its spot
 * or the player clicks. OnAnimalDown, OnAnimalMouseMove and OnAnimalMouseUp share _movedAnimal and
 * the drag offsets, and each drop updates _dicAreaAndAnimals and _dicAreaSlots, rebuilds the ok
 * and bug marker rows and checks for victory.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using System.Linq;
using System.Xml.XPath;

using TinyJSON;

using pumpkin.display;
using pumpkin.events;
using pumpkin.geom;
using pumpkin.text;
using pumpkin.system;
using pumpkin.ui;
using pumpkin.media;
using pumpkin.swf;
using pumpkin.utils;

public class ArialsNew : GameSceneBase
{
	/// <summary>
	/// Asset path of the swf holding the area backgrounds, the stick, the map, the ok and bug
	/// markers and the slot ring; clips taken from it are registered for unload.
	/// </summary>
	private string _swfPrefix = "Flash/Games/Arials/ArialsNew.swf";
	private Dictionary<AnimalBase.AreaENum, MovieClip> _dicAreas;
	/// <summary>
	/// Animals currently standing in each area's half, which may differ from their home area in
	/// AnimalBase.area; victory needs every list to hold only animals of its own key.
	/// </summary>
	private Dictionary<AnimalBase.AreaENum, List<AnimalBase>> _dicAreaAndAnimals;
	/// <summary>
	/// Row of marker clips per area, one per animal there, named "ok" or "bug"; MakeBullets
	/// rebuilds it from scratch.
	/// </summary>
	private Dictionary<AnimalBase.AreaENum, List<MovieClip>> _dicAreasAndBullet;
	/// <summary>
	/// The two chosen areas in draw order; index 0 is placed on the left half and index 1 on the
	/// mirrored right half.
	/// </summary>
	private List<AnimalBase.AreaENum> _lstAreas;
	/// <summary>
	/// Every animal in play, used by OnAnimalDown to map a pressed clip back to its AnimalBase.
	/// </summary>
	private List<AnimalBase> _lstAnimals;
	
	/// <summary>
	/// Box that SetPropertyForAnimal fits each animal picture into before applying the 0.65 cap.
	/// </summary>
	[SerializeField]
	public float
		_maxAnimalWidth,
		_maxAnimalHeight;
	
	private float? _baseScale;
	/// <summary>
	/// Animals per area: 2, 3 or 4 by level type, set in SetCountOfAnimals.
	/// </summary>
	private int _counOfRequiredAnimals;
	
	/// <summary>
	/// Seconds until the bug markers replay their waiting animation; while null, lifted arithmetic
	/// and comparison on float? yield null and false, so Update's timer block stays idle.
	/// </summary>
	private float? _waitingTimer;
	
	//Work with rotation all animals
	private float _X0;
	private float _Y0;
	
	/// <summary>
	/// central is an empty clip at the screen centre and serves as the spin centre; anchorMarker is
	/// only a temporary clip used to turn map positions into game-layer coordinates.
	/// </summary>
	private MovieClip
		central,
		anchorMarker;
	
	/// <summary>
	/// Current angle in degrees of each animal still spinning; null means the spin has not been set
	/// up yet, which Update uses as its trigger.
	/// </summary>
	private Dictionary<AnimalBase, float> _alphas;
	/// <summary>
	/// Spot each animal had before spinning, which StopRotation tweens it back to.
	/// </summary>
	private Dictionary<AnimalBase, Vector2> _targetXY;
	private List<AnimalBase> _lstForRemove;
	
	/// <summary>
	/// Degrees every animal has travelled since the spin began; all advance by the same step, so
	/// above 360 each has made a full turn.
	/// </summary>
	private float _pathFromNull;
	/// <summary>
	/// Spin radius in game-layer units and angular speed in degrees per second; at 160 a full turn
	/// takes 2.25 seconds.
	/// </summary>
	private float
		_rad = 250, 
		_speed = 160;
	
	/// <summary>
	/// For each animal, the angle, in 5-degree steps, of the circle point closest to its own spot,
	/// near which it leaves the spin.
	/// </summary>
	private Dictionary<AnimalBase, float> _animalAndNearestPoinOnCircle;
	
	/// <summary>
	/// Free positions per area in game-layer coordinates; a drop takes one from the target area and
	/// gives the vacated start spot to the other area.
	/// </summary>
	private Dictionary<AnimalBase.AreaENum, List<Vector2>> _dicAreaSlots = new Dictionary<AnimalBase.AreaENum, List<Vector2>>();
	
	/// <summary>
	/// Scale each animal got in SetPropertyForAnimal, the reference for ResizeAnimal's grow, shrink
	/// and pulse.
	/// </summary>
	private Dictionary<AnimalBase, float> _animalBaseScale;
	
	//For animals move
	private bool _isAnimalMove;
	/// <summary>
	/// Offset from the pointer to the dragged picture in game-layer units, kept so the animal does
	/// not jump onto the pointer.
	/// </summary>
	private float _xAnimalEpsilon;
	private float _yAnimalEpsilon;
	/// <summary>
	/// Picture position at press time, used for the drag dead zone and to snap back after a missed
	/// drop.
	/// </summary>
	private float _xStartAnimal;
	private float _yStartAnimal;
	private float _epsilon = 15;//15 px on scene
	private AnimalBase _movedAnimal;
	
	/// <summary>
	/// True between a press on an animal and the next handled mouse up; only then does mouse move
	/// drag.
	/// </summary>
	private bool _isAnimalDown;
	/// <summary>
	/// Ring and arrow clips shown over the free slots of the area the grabbed animal can go to.
	/// </summary>
	private List<MovieClip>
		_lstArrows,
		_lstRings;
	/// <summary>
	/// Animal the helping hand demonstrates with; MakeArrowsForHelping reads it when the hand taps.
	/// </summary>
	private AnimalBase _helpingAb;
	
	protected override void Awake ()
	{
		R.currentLevel = "Arials";
		base.Awake ();	
	}
	protected override void Start ()
	{
		// The order below matters: the count must be set before GetAnimals, _dicAreaAndAnimals
		// must exist before GetRandomArea adds a list per area, and animals must be drawn before
		// CreateGameLayer places them.
		base.Start ();
		
		//Clear dict
		_dicAreaSlots = new Dictionary<AnimalBase.AreaENum, List<Vector2>>();
		
		// _alphas is reset to null so Update sets up the spin again when the scene starts anew.
		if(_alphas != null)
			_alphas.Clear();
		_alphas = null;
		
		_dicAreas = new Dictionary<AnimalBase.AreaENum, MovieClip>();
		_lstAreas = new List<AnimalBase.AreaENum>();
		SetCountOfAnimals();
		
		_dicAreaAndAnimals = new Dictionary<AnimalBase.AreaENum, List<AnimalBase>>();
		_dicAreasAndBullet = new Dictionary<AnimalBase.AreaENum, List<MovieClip>>();
		_lstAnimals = new List<AnimalBase>();
		
		_helpingAb = null;
		
		GetRandomArea();
		GetAnimals();
		
		CreateBackLayer();
		MakeStick(_backLayer);
		_mainLayer.AddChildLayer (CreateGameLayer());
		CreateUILayer();
		
		// Pointer moves over the UI layer also drive the drag.
		_uiLayer.addEventListener(MouseEvent.MOUSE_MOVE, OnAnimalMouseMove);
		
		DestroyLoadingLevel(GetCount);
	}
	protected override void Update ()
	{
		#region _waitingTimer
		// Stays null until Remix sets it to 3; from then on it counts down each frame.
		_waitingTimer = _waitingTimer - Time.deltaTime;
		
		if(_waitingTimer <= 0 && _dicAreasAndBullet != null)
		{	
			// Every 3 seconds each bug marker plays its waiting loop, and its fadeout frame script
			// returns it to the base frame.
			foreach (AnimalBase.AreaENum a in _dicAreasAndBullet.Keys)
			{
				foreach (MovieClip mc in _dicAreasAndBullet[a])
				{
					if(mc.name == "bug")
					{
						mc.addFrameScript("fadeout", StopBulletWaitingAnim);
						mc.gotoAndPlay("waiting");
					}
				}
			}
			// The fadeout script is then removed from the first marker of the first area, or of
			// the second area when the first has no markers.
			if(_dicAreasAndBullet.ContainsKey(_lstAreas[0]) && _dicAreasAndBullet[_lstAreas[0]].Count != 0)
				_dicAreasAndBullet[_lstAreas[0]][0].addFrameScript("fadeout", null);
			else
				_dicAreasAndBullet[_lstAreas[1]][0].addFrameScript("fadeout", null);
			
			_waitingTimer = 3;
			
			// Collects animals standing outside their home area; when help is on, one of them at
			// random plays its sorrow state as a hint.
			List<AnimalBase> emot = new List<AnimalBase>();
			foreach (AnimalBase.AreaENum a in _dicAreaAndAnimals.Keys)
			{
				foreach (AnimalBase ab in _dicAreaAndAnimals[a])
				{
					if(a != ab.area)
						emot.Add(ab);
				}
			}
			
			if(emot != null && emot.Count != 0 && _isHelpRequired)
			{	
				int rand = _rand.Next(emot.Count);
				emot[rand].Play(emot[rand].states.Sorrow, 1, null, false, true);
			}
		}
		#endregion
		
		// Runs from Remix setting _isGameStarted until ActivateGame; in that time the animals spin
		// around central.
		if(_isGameStarted && !_isGameActive)
		{	
			#region пролог вращения мальков
			if(_alphas == null)
			{
				// central sits on the unscaled back layer; the animals circle in game-layer units.
				_X0 = central.x / R.scale;
				_Y0 = central.y / R.scale;
				_pathFromNull = 0;
				
				_alphas = new Dictionary<AnimalBase, float>();
				_targetXY = new Dictionary<AnimalBase, Vector2>();
				_lstForRemove = new List<AnimalBase>();
				
				_animalAndNearestPoinOnCircle = new Dictionary<AnimalBase, float>();
				
				foreach(AnimalBase.AreaENum area in _dicAreaAndAnimals.Keys)
				{
					foreach (AnimalBase ab in _dicAreaAndAnimals[area])
					{
						// Start angles are spread evenly with integer division: Easy has 4
						// animals, 360 / 4 = 90, giving 0, 90, 180 and 270; Medium steps by 60 and
						// Hard by 45.
						_alphas.Add(ab, (360 / (_counOfRequiredAnimals * 2 )) * _alphas.Count);
						
						Vector2 vector = new Vector2(ab.picture.x, ab.picture.y);
						_targetXY.Add(ab, vector);
						
						// Samples the circle every 5 degrees from 0 to 360 and keeps the angle
						// whose point is closest to the animal's spot.
						float minDistance = 9999;
						float min = 0;
						for (int i = 0; i <= 360; i+=5) 
						{					
							float x = _X0 + _rad * Mathf.Cos(i * Mathf.Deg2Rad);
							float y = _Y0 + _rad * Mathf.Sin(i * Mathf.Deg2Rad);
							if(Mathf.Sqrt(Mathf.Pow(ab.picture.x - x, 2) + Mathf.Pow(ab.picture.y - y, 2)) < minDistance)
							{
								min = i;
								minDistance = Mathf.Sqrt(Mathf.Pow(ab.picture.x - x, 2) + Mathf.Pow(ab.picture.y - y, 2));
							}
						}
						_animalAndNearestPoinOnCircle.Add(ab, min);
					}
				}
				
				// From here a click anywhere on the main layer ends the spin at once.
				_mainLayer.addEventListener(MouseEvent.CLICK, ForceStopRotation);
			}
			#endregion
			
			_pathFromNull += _speed * Time.deltaTime;
			
			#region work with rotation
			foreach(AnimalBase.AreaENum area in _dicAreaAndAnimals.Keys)
			{
				foreach (AnimalBase ab in _dicAreaAndAnimals[area])
				{
					if(!_alphas.ContainsKey(ab))
						continue;
					
					// Each frame every spinning animal advances speed times deltaTime degrees,
					// e.g. 160 * 0.02 = 3.2 degrees at 50 frames per second.
					_alphas[ab] += _speed * Time.deltaTime;
					
					ab.picture.x = _X0 + _rad * Mathf.Cos(_alphas[ab] * Mathf.Deg2Rad);
					ab.picture.y = _Y0 + _rad * Mathf.Sin(_alphas[ab] * Mathf.Deg2Rad);
					
					// An animal leaves the spin only after a full turn and when its angle modulo
					// 360 is within 30 degrees of its nearest sample angle; a nearest angle of 90
					// means anywhere from 60 to 120.
					if(_pathFromNull > 360  && 
						_animalAndNearestPoinOnCircle[ab] - 30 <= _alphas[ab] % 360 &&
						_animalAndNearestPoinOnCircle[ab] + 30 >= _alphas[ab] % 360)
					{
						_lstForRemove.Add(ab);
					}
				}
			}
			
			// Each animal is removed from _alphas before its StopRotation, so for the last one the
			// non-forced call sees _alphas empty and attaches the helping-hand callback.
			if(_lstForRemove.Count >= 1)
			{
				foreach (AnimalBase ab in _lstForRemove)
				{
					_alphas.Remove(ab);
					if(_alphas.Count == 0)
						ActivateGame();
					StopRotation(false, ab);
				}
				_lstForRemove.Clear();
			}
			#endregion
		}
		
		base.Update();
	}
	
	/// <summary>
	/// Click handler that ends the spin for all animals; the null or empty check makes later clicks
	/// do nothing.
	/// </summary>
	private void ForceStopRotation(CEvent e)
	{
		if(_alphas == null || _alphas.Count == 0)
			return;
		
		_alphas.Clear();
		ActivateGame();
		// StopRotation's forced path reads only _targetXY, so nulling _alphas here does not affect
		// it.
		_alphas = null;
		
		// Every animal, including ones that already left the spin, is tweened back with the short
		// forced time.
		foreach (AnimalBase ab in _targetXY.Keys)
		{
			StopRotation(true, ab);
		}
	}
	
	/// <summary>
	/// Tweens the picture back to its stored spot over 0.1 s when forced, 0.3 s otherwise. Only the
	/// final animal's X tween gets a callback, which starts the helping hand when help is on: when
	/// forced, the last key of _targetXY; otherwise the call made just as _alphas empties.
	/// </summary>
	private void StopRotation(bool force, AnimalBase animal)
	{
		float time = force ? 0.1f : 0.3f;
		MCTransform.TransformCallBack callBack = null;
		
		if((force && animal == _targetXY.Last().Key) || (!force && _alphas.Count == 0))
		{
			if(_isHelpRequired)
				callBack = StartHelpingHand;
		}
		
		MCTransform mt1 = new MCTransform(animal.picture, MCTransform.MCTransformType.CoordX, time, MCTransform.IntervalType.Timer, callBack);
		mt1.AddTarget(_targetXY[animal].x);
		MCTransform mt2 = new MCTransform(animal.picture, MCTransform.MCTransformType.CoordY, time);
		mt2.AddTarget(_targetXY[animal].y);
		
		// Keys built from the picture name register each animal's X and Y tweens under separate
		// names.
		Utils.instance.MovieClips.movieClipTransformer.AddTransform (animal.picture.name + "movex", mt1);
		Utils.instance.MovieClips.movieClipTransformer.AddTransform (animal.picture.name + "movey", mt2);
	}
	
	/// <summary>
	/// Demonstrates one move: a semi-transparent static copy of the first misplaced animal is laid
	/// over it, and the hand travels from the left edge at the animal's height, taps, drags the
	/// copy to the nearest free slot of the other area and lifts.
	/// </summary>
	protected override void StartHelpingHand ()
	{
		base.StartHelpingHand ();
		
		Utils.instance.ChangeUIBlocked(MovieClipOverlayCameraBehaviour.instance);
		
		_helpingAb = null;
		// Picks the first animal, in list order, whose home area differs from the area it stands
		// in.
		foreach(AnimalBase.AreaENum area in _dicAreaAndAnimals.Keys)
		{
			if(_helpingAb != null)
				break;
			
			foreach (AnimalBase ab in _dicAreaAndAnimals[area])
			{
				if(ab.area != area)
				{
					_helpingAb = ab;
					break;
				}
			}
		}
		
		MovieClip helpingObject = Utils.instance.MovieClips.GetMovieClip("Flash/Animals/Static/Static_animals.swf", _helpingAb.name, MovieClipUtils.ScaleType.None);
		
		helpingObject.SetScale(_helpingAb.picture.scaleX * 4, false);
		
		helpingObject.x = _helpingAb.picture.x;
		helpingObject.y = _helpingAb.picture.y;
		helpingObject.alpha = 0.6f;
		_uiLayer.AddMovieClip(helpingObject);
		
		HelpingHand hh = new HelpingHand(new HelpingHand.HelpingHandCallback(Utils.instance.ChangeUIBlocked), new Vector2(0, _helpingAb.picture.y), _uiLayer, helpingObject);
		
		// hs1 moves the hand to the animal and, on arrival, plays the tap and shows the slot
		// markers.
		HelpingHand.State hs1 = new HelpingHand.State();
		hs1.time = 0.5f;
		hs1.endPosition = new Vector2(_helpingAb.picture.x, _helpingAb.picture.y);
		hs1.name = "state0";
		hs1.callback = new MCTransform.TransformCallBack(hh.PlayHandTap) + new MCTransform.TransformCallBack(MakeArrowsForHelping);
		
		// hs11 holds at the animal briefly after a 0.2 s delay.
		HelpingHand.State hs11 = new HelpingHand.State();
		hs11.time = 0.1f;
		hs11.endPosition = new Vector2(_helpingAb.picture.x, _helpingAb.picture.y);
		hs11.name = "state01";
		hs11.delay = 0.2f;
		
		// The target is the free slot of the opposite area nearest the animal.
		Vector2 targetPosition = FindNearestEmptyPoint(_helpingAb, GetCurrentAreaForanimal(_helpingAb) == _lstAreas[0] ? _lstAreas[1] : _lstAreas[0]);
		
		// hs2 drags over 1.5 s with the copy following and growing by 1.2, then untaps and hides
		// the markers; hs3 undoes the growth with 1/1.2.
		HelpingHand.State hs2 = new HelpingHand.State();
		hs2.time = 1.5f;
		hs2.endPosition = targetPosition;
		hs2.name = "state1";
		hs2.callback = new MCTransform.TransformCallBack(hh.PlayHandUntap) + new MCTransform.TransformCallBack(DestroyArrows);
		hs2.helpingObject = helpingObject;
		hs2.hsEndPosition = targetPosition;
		hs2.hoScale = 1.2f;
		hs2.delay = 0.2f;
		
		HelpingHand.State hs3 = new HelpingHand.State();
		hs3.time = 0.1f;
		hs3.endPosition = targetPosition;
		hs3.name = "state2";
		hs3.delay = 0.1f;
		hs3.helpingObject = helpingObject;
		hs3.hsEndPosition = targetPosition;
		hs3.hoScale = 1/1.2f;
		
		HelpingHand.State hs4 = new HelpingHand.State();
		hs4.time = 0.5f;
		// hs4 moves the hand 300 units right and 300 * R.targetSwfAspect down, away from the slot.
		hs4.endPosition = new Vector2(targetPosition.x + 300 , targetPosition.y + 300 * R.targetSwfAspect);
		hs4.name = "state3";
		hs4.helpingObject = helpingObject;
		hs4.hsEndPosition = targetPosition;
		
		hh.AddDelayState();
		hh.AddState(hs1);
		hh.AddState(hs11);
		hh.AddState(hs2);
		hh.AddState(hs3);
		hh.AddState(hs4);
		
		hh.Start();
	}
	
	/// <summary>
	/// Called by hs1's callback; marks the free slots of the area opposite the one the demo animal
	/// stands in.
	/// </summary>
	void MakeArrowsForHelping ()
	{
		if(_helpingAb != null)
			MakeArrows(GetCurrentAreaForanimal(_helpingAb) == _lstAreas[0] ? _lstAreas[1] : _lstAreas[0]);
	}
	private void GetRandomArea()
	{
		// Draws random areas until two distinct ones are found, retrying on repeats. Christmas has
		// no animals of its own, so only the areas before it are drawn.
		while(_dicAreas.Count != 2)
		{			
			int rand = _rand.Next(0, (int)AnimalBase.AreaENum.Christmas);
			AnimalBase.AreaENum area =  (AnimalBase.AreaENum)rand;
			if(!_dicAreas.ContainsKey(area))
			{
				// Each area's background is the clip named after its enum value, scaled as a
				// background.
				MovieClip mc = Utils.instance.MovieClips.GetMovieClip(_swfPrefix, area.ToString(), MovieClipUtils.ScaleType.BackGround);
				
				RegisterForUnload(_swfPrefix);
				
				_dicAreas.Add(area, mc);
				// Adding to _lstAreas here fixes which area goes left (first drawn) and which goes
				// right.
				_lstAreas.Add(area);
				
				_dicAreaAndAnimals.Add(area, new List<AnimalBase>());
			}
		}
	}
	
	protected override void CreateBackLayer ()
	{
		
		Layer backLayer = new Layer("backLayer", LayerType.BackLayer);
		
		int i = 0;
		// The first area's background is placed at x 0 and the second at half the screen width,
		// both at mid height.
		foreach (AnimalBase.AreaENum a in _dicAreas.Keys)
		{
			backLayer.AddMovieClip (_dicAreas[a]);
			_dicAreas[a].SetPositionOnScreen(i%2 * UnityEngine.Screen.width/2, UnityEngine.Screen.height/2);
			i++;
		}
		
		// Releases over the backgrounds also reach OnAnimalMouseUp, so a drop away from any animal
		// is still handled.
		backLayer.addEventListener(MouseEvent.MOUSE_MOVE, OnAnimalMouseMove);
		backLayer.addEventListener(MouseEvent.MOUSE_UP, OnAnimalMouseUp);
		
		_backLayer = backLayer;
		
		_mainLayer.AddChildLayer (_backLayer);
		
		// central only marks the screen centre; Update reads its position as the spin centre.
		central = MovieClipUtils.instance.CreateEmpty();
		_backLayer.addChild(central);
		central.SetPositionOnScreen(Screen.width/2, Screen.height/2);
	}
	
	/// <summary>
	/// Adds the centre stick and two triangle name plates labelled with the lowercase area names,
	/// both in the Farm style.
	/// </summary>
	private void MakeStick(Layer target)
	{
		MovieClip mc = Utils.instance.MovieClips.GetMovieClip(_swfPrefix, "Stick", MovieClipUtils.ScaleType.UIElement);
		RegisterForUnload(_swfPrefix);
		MovieClip leftArrow = R.nameplatesManager.GetNamePlate(_lstAreas[0].ToString().ToLower(), NamePlatesManager.NamePlateType.Triangle,  AnimalBase.AreaENum.Farm, NamePlatesManager.TriangleType.LeftArrow);
		MovieClip rightArrow = R.nameplatesManager.GetNamePlate(_lstAreas[1].ToString().ToLower(), NamePlatesManager.NamePlateType.Triangle,  AnimalBase.AreaENum.Farm, NamePlatesManager.TriangleType.RightArrow);
		target.AddMovieClip(mc);
		target.AddMovieClip(leftArrow);
		target.AddMovieClip(rightArrow);
		
		mc.SetScale(R.interScreenScale, true);
		// The stick is centred horizontally and lowered by half the vertical space left over after
		// its own height.
		mc.SetPositionOnScreen(Screen.width/2, Screen.height/2 + (Screen.height - mc.GetSizeOnScreen().y) / 2 );
		
		// The plate for the left area sits right of the stick centre at 0.6 of the stick width,
		// pulled back by half its own width; the right area's plate mirrors this on the other
		// side.
		float xl = mc.GetPositionOnScreen().x + mc.GetSizeOnScreen().x * 0.6f - leftArrow.GetSizeOnScreen().x * 0.5f;
		// Random vertical offsets of 0.4 to 0.7 and 0.65 to 0.95 of each plate's height, measured
		// from the stick's y minus half its height, keep the two plates at different heights.
		float yl = mc.GetPositionOnScreen().y - mc.GetSizeOnScreen().y * 0.5f + leftArrow.GetSizeOnScreen().y * UnityEngine.Random.Range(0.4f, 0.7f);
		
		leftArrow.SetPositionOnScreen(xl, yl);
		
		float xr = mc.GetPositionOnScreen().x - mc.GetSizeOnScreen().x * 0.6f + rightArrow.GetSizeOnScreen().x * 0.5f;
		float yr = mc.GetPositionOnScreen().y - mc.GetSizeOnScreen().y * 0.5f + rightArrow.GetSizeOnScreen().y * UnityEngine.Random.Range(0.65f, 0.95f);
		
		rightArrow.SetPositionOnScreen(xr, yr);
	}
	
	private void SetCountOfAnimals()
	{
		// Animals per area by difficulty; any other level type falls back to 2.
		switch(_levelType)
		{
			case GameSceneBase.LevelType.Easy:
				_counOfRequiredAnimals = 2;
				break;
			case GameSceneBase.LevelType.Medium:
				_counOfRequiredAnimals = 3;
				break;
			case GameSceneBase.LevelType.Hard:
				_counOfRequiredAnimals = 4;
				break;
			default:
				_counOfRequiredAnimals = 2;
				break;
		}
	}
	
	/// <summary>
	/// Hooks the pointer handlers, scales the picture to fit the max box with a cap of 0.65, and
	/// records that scale as the animal's base.
	/// </summary>
	private void SetPropertyForAnimal(AnimalBase ab, bool isLeft, MovieClip anchor)
	{
		MovieClip animal = ab.GetMovieClip(true);
		
		animal.addEventListener(MouseEvent.CLICK, OnAnimalClick);
		animal.addEventListener(MouseEvent.MOUSE_DOWN, OnAnimalDown);
		animal.addEventListener(MouseEvent.MOUSE_UP, OnAnimalMouseUp);
		animal.addEventListener(MouseEvent.MOUSE_MOVE, OnAnimalMouseMove);
		
		float scale = 0; 
		Vector2 size = animal.GetSourceSize();
		
		// When either side overflows, the smaller of the two fit ratios is used so both sides fit;
		// e.g. 1000 by 200 against a 300 by 300 box gives ratios 0.3 and 1.5, so 0.3.
		if((size.x * animal.scaleX > _maxAnimalWidth) || (size.y * animal.scaleY > _maxAnimalHeight))
		{
			if ((_maxAnimalWidth / (size.x * animal.scaleX) < (_maxAnimalHeight / (size.y * animal.scaleY ))))
				scale = _maxAnimalWidth / (size.x * animal.scaleX);
			else
				scale = _maxAnimalHeight / (size.y * animal.scaleY);
		}
		else
		{
			scale = 0.65f;
		}
		// The cap also applies to fitted scales: 400 by 200 in a 300 by 300 box fits at 0.75 but
		// ends at 0.65.
		if(scale > 0.65f)
			scale = 0.65f;
		animal.SetScale(scale, true);
		
		if(_animalBaseScale == null)
			_animalBaseScale = new Dictionary<AnimalBase, float>();
		
		// Dictionary.Add throws on a repeated animal, so each animal can be set up only once until
		// RestartGame drops the dictionary.
		_animalBaseScale.Add(ab, animal.scaleX);
		
		// This map-local position is overwritten right after by SetPositionOnScreen in
		// CreateGameLayer.
		animal.x = anchor.x;
		animal.y = anchor.y;
}		
	
	/// <summary>
	/// Builds the game layer from the Map clip's children whose names contain "animal" and the
	/// lowercase level type, read in child order.
	/// </summary>
	private Layer CreateGameLayer()
	{
		_gameLayer = new Layer("gameLayer", LayerType.GameLayer);
		MovieClip map = new MovieClip(_swfPrefix, "Map");
		
		int countRequiredAnimals = 0;
		
		for(int i = 0; i < map.numChildren; i++)
		{
			MovieClip child = map.getChildAt<MovieClip>(i);
			if(child.name.Contains("animal") && child.name.Contains(_levelType.ToString().ToLower()))
			{
				Vector2 coords = child.GetPercentPositionOnScene(R.targetSwfResolution);
				
				// The first _counOfRequiredAnimals markers not ending in "empty" each place one
				// animal per area, the right one mirrored across the centre: a marker at 0.2 of a
				// 1000-pixel-wide screen puts the animals at 200 and 800.
				if(countRequiredAnimals < _counOfRequiredAnimals && !child.name.EndsWith("empty"))
				{			
					AnimalBase ab0 = _dicAreaAndAnimals[_lstAreas[0]][countRequiredAnimals];
					SetPropertyForAnimal(ab0, true, child);				
					
					_gameLayer.AddMovieClip(ab0.picture);
					
					ab0.picture.SetPositionOnScreen(Screen.width * coords.x, Screen.height * coords.y);
					
					AnimalBase ab1 = _dicAreaAndAnimals[_lstAreas[1]][countRequiredAnimals++];
					SetPropertyForAnimal(ab1, false, child);						
					
					_gameLayer.AddMovieClip(ab1.picture);	
					
					ab1.picture.SetPositionOnScreen(Screen.width - Screen.width * coords.x, Screen.height * coords.y);
				}
				else
				{
					// Every other matching marker becomes a free slot in both areas, mirrored the
					// same way.
					if(_dicAreaSlots.Count == 0)
					{	
						_dicAreaSlots.Add(_lstAreas[0], new List<Vector2>());
						_dicAreaSlots.Add(_lstAreas[1], new List<Vector2>());
					}	
					
					// A throwaway empty clip turns the screen position into game-layer x and y,
					// the units the slot lists store and the drop code compares.
					anchorMarker = MovieClipUtils.instance.CreateEmpty();
					
					_gameLayer.AddMovieClip(anchorMarker);					
					anchorMarker.SetPositionOnScreen(Screen.width * coords.x, Screen.height * coords.y);
					
					_dicAreaSlots[_lstAreas[0]].Add(new Vector2(anchorMarker.x, anchorMarker.y));
					
					anchorMarker.SetPositionOnScreen(Screen.width - Screen.width * coords.x, Screen.height * coords.y);
					
					_dicAreaSlots[_lstAreas[1]].Add(new Vector2(anchorMarker.x, anchorMarker.y));
					
					_gameLayer.removeChild(anchorMarker);
					anchorMarker = null;
				}
			}		
		}
		
		return _gameLayer;
	}
	
	private void GetAnimals()
	{
		foreach (AnimalBase.AreaENum a in _dicAreaAndAnimals.Keys)
		{
			// Keeps drawing random animals, skipping duplicates, until the area has the required
			// count.
			while(_dicAreaAndAnimals[a].Count != _counOfRequiredAnimals)
			{
				// Each area must offer at least _counOfRequiredAnimals distinct animals for this
				// loop to finish; accepted ones also go into _lstAnimals.
				AnimalBase ab = R.animals.GetRandomAnimalByArea(a);
				
				if(!_dicAreaAndAnimals[a].Contains(ab))
				{
					_dicAreaAndAnimals[a].Add(ab);
					_lstAnimals.Add(ab);
				}
				else
				{
					continue;
				}
			}
		}
	}
	
	
	/// <summary>
	/// Swaps a random subset of left animals with distinct right animals, both on screen and in the
	/// area lists, then starts the game.
	/// </summary>
	private void Remix()
	{
		Dictionary<int, int> indexes = new Dictionary<int, int>();
		foreach (AnimalBase ab in _dicAreaAndAnimals[_lstAreas[0]])
		{	
			// Each left animal is chosen by a coin flip; a chosen one draws right-side indexes
			// until one not already used by another pair turns up.
			bool doRemix = Convert.ToBoolean(_rand.Next(0,2));
			
			if(doRemix)
			{	
				indexes.Add(_dicAreaAndAnimals[_lstAreas[0]].IndexOf(ab), -1);
				while(indexes[_dicAreaAndAnimals[_lstAreas[0]].IndexOf(ab)] == -1)
				{
					int randIndex = _rand.Next(0, _dicAreaAndAnimals[_lstAreas[1]].Count);
					bool continued = false;
					foreach (int ind in indexes.Keys)
					{
						if (indexes[ind] == randIndex)
						{
							continued = true;
							break;
						}
					}	
					
					if(!continued)
						indexes[_dicAreaAndAnimals[_lstAreas[0]].IndexOf(ab)] = randIndex;
				}
			}
		}

		// With no animal chosen there is nothing to swap, so the draw is repeated.
		if(indexes.Count == 0)
		{
			Remix();
		}
		
		// Example: left A,B,C and right X,Y,Z with pairs 0 to 2 and 2 to 0. A and Z trade places,
		// then C and X, leaving Z,B,X on the left and C,Y,A on the right.
		foreach (int index in indexes.Keys)
		{
			AnimalBase ab = _dicAreaAndAnimals[_lstAreas[0]][index];
			
			float abStartX = ab.picture.x;
			float abStartY = ab.picture.y;
			
			AnimalBase ab2 = _dicAreaAndAnimals[_lstAreas[1]][indexes[index]];
			
			ab.picture.x = ab2.picture.x;
			ab.picture.y = ab2.picture.y;
			
			ab2.picture.x = abStartX;
			ab2.picture.y = abStartY;
			
			// RemoveAt followed by Insert at the same index keeps every other index valid for the
			// remaining pairs.
			_dicAreaAndAnimals[_lstAreas[0]].RemoveAt(index);
			_dicAreaAndAnimals[_lstAreas[1]].RemoveAt(indexes[index]);
			
			_dicAreaAndAnimals[_lstAreas[1]].Insert(indexes[index], ab);
			_dicAreaAndAnimals[_lstAreas[0]].Insert(index, ab2);
			
			AlignmentAnimal(ab.picture);
			AlignmentAnimal(ab2.picture);
		}
		
		SetAnimalChildIndexOnGameLayer();
		MakeBullets();
		// _isGameStarted with the game still inactive is what makes Update start the spin, and the
		// timer starts the bug hints.
		_isGameStarted = true;
		_waitingTimer = 3;
	}
	
	/// <summary>
	/// Shifts the clip left by the centre of its own bounds times scaleX, so its drawn centre falls
	/// on the swapped-in x; bounds from -20 to 60 at scale 0.5 move it 10 units left.
	/// </summary>
	private void AlignmentAnimal(MovieClip mc)
	{
		float dxLeft = 0;
		
		Rectangle rect = mc.getBounds(mc);

		dxLeft = (rect.right + rect.left) / 2 * mc.scaleX;

		mc.x -= dxLeft;
	}
	
	/// <summary>
	/// Sorts each area's list by descending y and stacks them so animals lower on screen are drawn
	/// over higher ones; the sort also reorders the area lists in place.
	/// </summary>
	private void SetAnimalChildIndexOnGameLayer()
	{
		foreach (AnimalBase.AreaENum a in _dicAreaAndAnimals.Keys)
		{			
			_dicAreaAndAnimals[a].Sort(new Comparison<AnimalBase>(CompareAnimalByY));
			for (int i = 0; i < _dicAreaAndAnimals[a].Count; i++)
			{
				_gameLayer.setChildIndex(_dicAreaAndAnimals[a][i].picture, _gameLayer.numChildren - i - 1);
			}
		}
	}
	
	
	private void OnAnimalClick(CEvent e)
	{
		if(!_isGameStarted) 
			return;
	}
	
	/// <summary>
	/// Returns the first area when its list holds the animal and otherwise the second, without
	/// checking the second list.
	/// </summary>
	private AnimalBase.AreaENum GetAreaForAnimal(AnimalBase animal)
	{
		return _dicAreaAndAnimals[_lstAreas[0]].Contains(animal) ? _lstAreas[0] : _lstAreas[1];
	}
	
	/// <summary>
	/// Returns at the first animal standing outside its home area; otherwise every marker shakes
	/// right by a quarter of its width, left by an eighth and back, over 0.15 s.
	/// </summary>
	private void CheckedVictory()
	{
		foreach (AnimalBase.AreaENum a in _dicAreaAndAnimals.Keys)
		{
			foreach (AnimalBase ab in _dicAreaAndAnimals[a])
			{			
				if(ab.area != a)
				{
					return;
				}
			}
		}			
	
		foreach (AnimalBase.AreaENum a in _dicAreasAndBullet.Keys)
		{
			MCTransform.TransformCallBack callback = null;
			foreach (MovieClip mc in _dicAreasAndBullet[a])
			{
				// Only the last marker of the last area in _lstAreas carries StartWin, so the win
				// runs once after that shake.
				if(_lstAreas.IndexOf(a) == _lstAreas.Count - 1
					&& _dicAreasAndBullet[a].IndexOf(mc) == _dicAreasAndBullet[a].Count - 1)
					callback = this.StartWin;
				
				MCTransform mt = new MCTransform(mc, MCTransform.MCTransformType.CoordX, 0.15f, MCTransform.IntervalType.Timer, callback);
				mt.AddTarget(mc.x + mc.width/4);
				mt.AddTarget(mc.x - mc.width/8);
				mt.AddTarget(mc.x);
				
				Utils.instance.MovieClips.movieClipTransformer.AddTransform(mc.name + a.ToString() + _dicAreasAndBullet[a].IndexOf(mc), mt); 
			}
		}
		
		// Clearing _isGameStarted makes OnAnimalDown and OnAnimalMouseUp ignore further input.
		_isGameStarted = false;
	}
	
	protected override void StartWin ()
	{
		
		foreach (AnimalBase.AreaENum a in _dicAreaAndAnimals.Keys)
		{
			foreach (AnimalBase ab in _dicAreaAndAnimals[a])
			{
				ab.Play(ab.states.Joy, 3, null, false, true);
			}		
		}
		
		base.StartWin ();
	}
	
	/// <summary>
	/// Judges a drop by the area the animal lands in: its home area plays the success sound and joy
	/// then hi, any other adds a fail and plays sorrow.
	/// </summary>
	private void ChangeAnimationEmotion(AnimalBase ab, AnimalBase.AreaENum area)
	{
		if(ab.area == area)
		{
			R.soundManager.AddAndPlay(Ext.Localize(_successAction), false, false, SoundType.SoundTypes.Sound, true);
			List<AnimalBase.AnimalState> states = new List<AnimalBase.AnimalState>();
			states.Add(ab.states.Joy);
			states.Add(ab.states.Hi);
			ab.Play(states);
		}
		else
		{
			R.soundManager.AddAndPlay(Ext.Localize(_failAction), false, false, SoundType.SoundTypes.Sound, true);
			AddFailCount();
			ab.Play(ab.states.Sorrow, 1, null, false, true);
		}
	}
	
	/// <summary>
	/// true tweens to 1.2 times the base scale, false back to the base, and null pulses down to
	/// base / 1.2 then up to base * 1.2; with base 0.5 that is 0.6, 0.5, or about 0.417 then 0.6.
	/// </summary>
	private void ResizeAnimal(AnimalBase ab, bool? increase, MCTransform.TransformCallBack callback = null)
	{
		float scale = 0;
		if(increase != null)
		{
			scale = increase.Value ? _animalBaseScale[ab] * 1.2f : (float)_animalBaseScale[ab];
			MCTransform mt = new MCTransform(ab.picture, MCTransform.MCTransformType.Scale, 0.25f, MCTransform.IntervalType.Speed, callback);
			mt.AddTarget(scale);	
			
			// The key includes the direction, so a grow and a shrink on the same animal are
			// registered under different names.
			Utils.instance.MovieClips.movieClipTransformer.AddTransform(ab.picture.name + "res" + increase.Value.ToString(), mt); 
		}
		else
		{
			scale = ab.picture.scaleX;
			
			MCTransform mt = new MCTransform(ab.picture, MCTransform.MCTransformType.Scale, 0.25f, MCTransform.IntervalType.Speed, callback);
			mt.AddTarget((float)_animalBaseScale[ab] / 1.2f);
			mt.AddTarget((float)_animalBaseScale[ab] * 1.2f);
			
			Utils.instance.MovieClips.movieClipTransformer.AddTransform(ab.picture.name + "res", mt); 
		}
		
	}
	
	/// <summary>
	/// Rebuilds each area's marker row: one marker per animal there, the first as many as stand at
	/// home being ok and the rest bug.
	/// </summary>
	private void MakeBullets()
	{
		if(_dicAreasAndBullet.Count > 0)
			DestroyBullets();
		
		foreach (AnimalBase.AreaENum a in _dicAreaAndAnimals.Keys)
		{			
			int countOfTruth = 0;
			
			foreach (AnimalBase ab in _dicAreaAndAnimals[a])
			{
				if(!_dicAreasAndBullet.ContainsKey(a))
					_dicAreasAndBullet.Add(a, new List<MovieClip>());
				
				if(ab.area == a)
					countOfTruth++;
			}
			
			for (int i = 0; i < _dicAreaAndAnimals[a].Count; i++)
			{
				MovieClip bullet = null;
				
				if(i <= countOfTruth - 1)
					bullet = GetBullet("Ok");
				else
					bullet = GetBullet("Bug");
				
				_dicAreasAndBullet[a].Add(bullet);
			}
		}
		
		foreach (AnimalBase.AreaENum a in _dicAreasAndBullet.Keys)
		{
			foreach (MovieClip b in _dicAreasAndBullet[a])
			{
				_gameLayer.AddMovieClip(b);
				_gameLayer.setChildIndex(b, _gameLayer.numChildren - 1);
				
				float padding = b.GetSizeOnScreen().x / 2;
				float w = b.GetSizeOnScreen().x;
				float h = b.GetSizeOnScreen().y;
				float currentX = 0;
				// Markers are w wide with w/2 gaps and centred in their half. With a 1000-pixel
				// screen, w 40 and 3 markers: total 3*40 + 2*20 = 160, first at 20 + (500 - 160) /
				// 2 = 190, then 250 and 310; the right area adds 500.
				float totalWidth = _dicAreasAndBullet[a].Count * _dicAreasAndBullet[a][0].GetSizeOnScreen().x + (_dicAreasAndBullet[a].Count-1) * padding;
				
				if(_dicAreasAndBullet[a].IndexOf(b) == 0)
				{
					currentX = w/2 + (Screen.width/2f - totalWidth)/2;
					if (a != _lstAreas[0])
						currentX += Screen.width/2f;
					b.SetPositionOnScreen(currentX, Screen.height - h);
				}
				else
				{
					// Later markers are placed from the previous marker's on-screen x, so they
					// must be positioned in list order.
					b.SetPositionOnScreen(currentX, Screen.height - h);
					MovieClip temp = _dicAreasAndBullet[a][_dicAreasAndBullet[a].IndexOf(b) - 1];
					float posX = temp.GetPositionOnScreen().x + w / 2 + padding + w / 2;
					
					b.SetPositionOnScreen(posX, Screen.height - h);
				}
				
				// StopBulletAnim halts the clip once the fade-in reaches the base frame.
				b.addFrameScript("base", StopBulletAnim);
				b.gotoAndPlay("fadein");
			}
		}
	}
	
	/// <summary>
	/// Detaches every marker from the stage and the game layer, then starts a fresh dictionary.
	/// </summary>
	private void DestroyBullets()
	{
		foreach (AnimalBase.AreaENum a in _dicAreasAndBullet.Keys)
		{
			foreach (MovieClip mc in _dicAreasAndBullet[a])
			{
				_stage.removeChild (mc);
				_gameLayer.removeChild (mc);
			}
		}
		
		_dicAreasAndBullet = new Dictionary<AnimalBase.AreaENum, List<MovieClip>>();
	}
	
	private MovieClip GetBullet(string type)
	{
		MovieClip button = Utils.instance.MovieClips.GetMovieClip(_swfPrefix, type, MovieClipUtils.ScaleType.UIElement);
		button.SetScale(0.85f, true);
		
		// The lowercase name, "ok" or "bug", is what Update matches to pick clips for the waiting
		// animation.
		button.name = type.ToLower();
		
		button.gotoAndStop("base");
		
		return button;
	}
	
	/// <summary>
	/// Frame script on the base frame: removes the button and fadein scripts and calls stopAll on
	/// the marker.
	/// </summary>
	private void StopBulletAnim(CEvent e)
	{
		(e.currentTarget as MovieClip).addFrameScript("button", null);
		(e.currentTarget as MovieClip).addFrameScript("fadein", null);
		(e.currentTarget as MovieClip).stopAll();
	}
	
	/// <summary>
	/// Fadeout frame script of the waiting animation: parks the marker on its base frame.
	/// </summary>
	private void StopBulletWaitingAnim(CEvent e)
	{
		MovieClip m = e.currentTarget as MovieClip;
		m.gotoAndStop("base");
	}
	
	protected override void RestartGame()
	{
		// Nulling _waitingTimer stops the hint block in Update; _animalBaseScale is dropped below
		// so SetPropertyForAnimal can add the same animals again.
		_waitingTimer = null;
		_stage.removeChild(_mainLayer);
		_mainLayer = null;
		
		_dicAreasAndBullet.Clear();
		_dicAreaAndAnimals.Clear();
		_dicAreas.Clear();
		
		_stage.removeChild(_countMc);
		_stage.removeChild(_helpMc);
		
		_countMc = null;
		_helpMc = null;
		
		_helpingAb = null;
		
		_animalBaseScale.Clear();
		_animalBaseScale = null;
		
		base.RestartGame();
	}
	
	protected override void StartGame ()
	{
		base.StartGame();
		// Swapping and then the spin begin only after the base start.
		Remix();
	}
	
	/// <summary>
	/// Press on an animal: finds its AnimalBase by picture, restacks, plays tap and the select
	/// sound, grows it and shows the free slots of the opposite area.
	/// </summary>
	private void OnAnimalDown(CEvent e)
	{
		if(!_isGameStarted || _isGamePaused || !_isGameActive)
			return;
		
		if(e.currentTarget is MovieClip)
		{		
			MovieClip current = e.currentTarget as MovieClip;
			
			AnimalBase ab = null;
			foreach (AnimalBase abTemp in _lstAnimals)
			{
				if(abTemp.picture == current)
				{
					ab = abTemp;
					break;
				}
			}
			if(ab == null)
				return;
			
			SetAnimalChildIndexOnGameLayer();
			ab.Play(ab.states.Tap, 1, null, false, true);
			
			R.soundManager.AddAndPlay(Ext.Localize(_selectSoundKey), false, false, SoundType.SoundTypes.Sound, true);
			
			// Any earlier grab is dropped, so the press always takes the pressed animal.
			if(_movedAnimal != null)
				_movedAnimal = null;
			
			if(_movedAnimal == null)
			{
				_movedAnimal = ab;
				
				ResizeAnimal(ab, true);
				
				MakeArrows(GetCurrentAreaForanimal(_movedAnimal) == _lstAreas[0] ? _lstAreas[1] : _lstAreas[0]);
				
				// The grabbed picture moves to the top of the game layer so it draws over
				// everything while dragged.
				int childIndex = _gameLayer.numChildren;
				_gameLayer.setChildIndex(_movedAnimal.picture, childIndex - 1);
			}
			
			_isAnimalDown = true;
			
			// Mouse up is also taken from the UI layer while pressed; OnAnimalMouseUp removes this
			// listener again at its end.
			_uiLayer.addEventListener(MouseEvent.MOUSE_UP, OnAnimalMouseUp);
			
			_xStartAnimal = _movedAnimal.picture.x;
			_yStartAnimal = _movedAnimal.picture.y;
			
			// Stage coordinates are divided by R.scale to get game-layer units.
			_xAnimalEpsilon = _movedAnimal.picture.x - (e as MouseEvent).stageX / R.scale;
			_yAnimalEpsilon = _movedAnimal.picture.y - (e as MouseEvent).stageY / R.scale;
		}
	}
	
	/// <summary>
	/// Dragging begins only once the picture would move _epsilon * R.scale or more on either axis
	/// from its start; after that it follows the pointer with no dead zone until release.
	/// </summary>
	private void OnAnimalMouseMove(CEvent e)
	{
		if(_isAnimalDown)
		{	
			float x = (e as MouseEvent).stageX / R.scale;
			float y = (e as MouseEvent).stageY / R.scale;
			
			if(Mathf.Abs(_xStartAnimal - (x + _xAnimalEpsilon)) < _epsilon * R.scale &&
				Mathf.Abs(_yStartAnimal - (y + _yAnimalEpsilon)) < _epsilon * R.scale && 
				!_isAnimalMove)
				return;
				
			_isAnimalMove = true;
			
			_movedAnimal.picture.x = x + _xAnimalEpsilon;
			_movedAnimal.picture.y = y + _yAnimalEpsilon;
		}
	}
	
	/// <summary>
	/// Release handler, reached from the picture, the back layer, the UI layer, rings and arrows.
	/// </summary>
	private void OnAnimalMouseUp(CEvent e)
	{
		if(!_isGameStarted || _isGamePaused || !_isGameActive)
			return;
		
		if(_movedAnimal == null)
			return;
		
		if(_isAnimalMove)
		{		
			// The only allowed destination is the area opposite the one the animal stands in.
			AnimalBase.AreaENum currentArea = GetCurrentAreaForanimal(_movedAnimal) == _lstAreas[0] ? _lstAreas[1] : _lstAreas[0];                               
			AnimalBase animalUnderOtherAnimal = null;

			
			foreach (AnimalBase ab in _dicAreaAndAnimals[currentArea])
			{
				// The drop point is the picture's registration point, tested against each animal's
				// bounds in game-layer coordinates.
				if(ab.picture.getBounds (_gameLayer).contains(_movedAnimal.picture.x, _movedAnimal.picture.y))
				{
					animalUnderOtherAnimal = ab;
					break;
				}
			}
			
			MovieClip temp = _dicAreas[GetCurrentAreaForanimal(_movedAnimal) == _lstAreas[0] ? _lstAreas[1] : _lstAreas[0]];
			
			// A drop outside the opposite area's background keeps the animal where it was: a fail
			// if it stands outside its home, a success if it is home, and it snaps back.
			if(!temp.getBounds (_gameLayer).contains(_movedAnimal.picture.x, _movedAnimal.picture.y))
			{
				if(_movedAnimal.area != GetCurrentAreaForanimal(_movedAnimal))
				{
					R.soundManager.AddAndPlay(Ext.Localize(_failAction), false, false, SoundType.SoundTypes.Sound, true);
					AddFailCount();
				}
				else
				{
					R.soundManager.AddAndPlay(Ext.Localize(_successAction), false, false, SoundType.SoundTypes.Sound, true);
				}
				
				ResizeAnimal(_movedAnimal, false);
				
				_movedAnimal.picture.x = _xStartAnimal;
				_movedAnimal.picture.y = _yStartAnimal;
				
				DestroyArrows();
			}
			else
			{
				AnimalBase.AreaENum targetArea;
				
				Vector2 targetPosition;
				// Dropping on an animal swaps them: the dragged one takes that spot, and the one
				// below tweens over 0.5 s to the nearest free slot of its area and restacks when
				// done.
				if(animalUnderOtherAnimal != null)
				{	
					targetArea = GetCurrentAreaForanimal(animalUnderOtherAnimal);
					targetPosition = FindNearestEmptyPoint(animalUnderOtherAnimal, targetArea);
							
					_movedAnimal.picture.x = animalUnderOtherAnimal.picture.x;
					_movedAnimal.picture.y = animalUnderOtherAnimal.picture.y;
					
					MCTransform mt1 = new MCTransform(animalUnderOtherAnimal.picture, MCTransform.MCTransformType.CoordX, 0.5f);
					mt1.AddTarget(targetPosition.x);
					MCTransform mt2 = new MCTransform(animalUnderOtherAnimal.picture, MCTransform.MCTransformType.CoordY, 0.5f, MCTransform.IntervalType.Timer, this.SetAnimalChildIndexOnGameLayer);
					mt2.AddTarget(targetPosition.y);
					
					Utils.instance.MovieClips.movieClipTransformer.AddTransform (animalUnderOtherAnimal.Name + "tonearestPointX", mt1);
					Utils.instance.MovieClips.movieClipTransformer.AddTransform (animalUnderOtherAnimal.Name + "tonearestPointY", mt2);
				}
				else
				{
					// Otherwise the animal jumps to the free slot of the target area nearest to
					// where it was dropped.
					targetArea = GetTargetArea(_movedAnimal);
					
					targetPosition = FindNearestEmptyPoint(_movedAnimal, targetArea);
					
					_movedAnimal.picture.x = targetPosition.x;
					_movedAnimal.picture.y = targetPosition.y;
				}
				
				DestroyArrows();
				
				ResizeAnimal(_movedAnimal, false);
				
				// The emotion is judged by the target area before the lists change.
				ChangeAnimationEmotion(_movedAnimal, targetArea);
				
				// The animal moves to the target list, the used slot leaves the target's free list
				// and the vacated start spot becomes free in the other area, so slots plus animals
				// per area stay constant.
				_dicAreaAndAnimals[GetCurrentAreaForanimal(_movedAnimal)].Remove(_movedAnimal);
				_dicAreaAndAnimals[targetArea].Add(_movedAnimal);
				
				// Vector2 equality finds the slot because targetPosition was taken from this same
				// list.
				_dicAreaSlots[targetArea].Remove(targetPosition);
				_dicAreaSlots[targetArea == _lstAreas[0] ? _lstAreas[1] : _lstAreas[0]].Add(new Vector2(_xStartAnimal, _yStartAnimal));
				
				_movedAnimal = null;
				
				// Markers are rebuilt before the victory check, which then shakes the new ones.
				MakeBullets();
				CheckedVictory();
				
				SetAnimalChildIndexOnGameLayer();
			}
		}
		else
		{
			// A press without a drag only shrinks the animal back and removes the slot markers.
			if(_movedAnimal != null)
			{
				ResizeAnimal(_movedAnimal, false);
				
				DestroyArrows();
				SetAnimalChildIndexOnGameLayer();
			}
		}
		
		// Drag state is reset for every handled release, whether or not the animal moved.
		_uiLayer.removeEventListener(MouseEvent.MOUSE_UP, OnAnimalMouseUp);
		
		_isAnimalMove = false;
		_xAnimalEpsilon = 0;
		_yAnimalEpsilon = 0;
		
		_isAnimalDown = false;
	}
	
	/// <summary>
	/// Returns the area whose list holds the animal, or its home area when no list does.
	/// </summary>
	private AnimalBase.AreaENum GetCurrentAreaForanimal(AnimalBase animal)
	{
		AnimalBase.AreaENum target = animal.area;
		foreach (AnimalBase.AreaENum a in _dicAreaAndAnimals.Keys)
		{
			foreach (AnimalBase ab in _dicAreaAndAnimals[a])
			{
				if(ab == animal)
				{
					target = a;
				}
			}
		}
		
		return target;
	}
	
	/// <summary>
	/// Shows a ring and a bouncing arrow on each free slot of the area, the arrow raised by half
	/// its height plus 16.
	/// </summary>
	private void MakeArrows(AnimalBase.AreaENum area)
	{
		// The lists are replaced, so DestroyArrows must run before the next call or the earlier
		// markers stay on the layer.
		_lstArrows = new List<MovieClip>();
		_lstRings = new List<MovieClip>();
		foreach (Vector2 pos in _dicAreaSlots[area])
		{
			MovieClip ring = Utils.instance.MovieClips.GetMovieClip("Flash/Games/Arials/ArialsNew.swf", "ring", MovieClipUtils.ScaleType.UIElement);
			RegisterForUnload("Flash/Games/Arials/ArialsNew.swf");
			this._gameLayer.AddMovieClip(ring);
			
			MovieClip arrow = Utils.instance.MovieClips.GetMovieClip("Flash/Games/Arials/arrow_2.swf", "arrow", MovieClipUtils.ScaleType.UIElement);
			RegisterForUnload("Flash/Games/Arials/arrow_2.swf");
			this._gameLayer.AddMovieClip(arrow);
			
			ring.x = pos.x;
			ring.y = pos.y; 
			
			arrow.x = pos.x;
			arrow.y = pos.y - (arrow.height/2) - 16;
			
			// Both clips forward mouse up, so a release over a marker still ends the drag.
			arrow.addEventListener(MouseEvent.MOUSE_UP, this.OnAnimalMouseUp);
			ring.addEventListener(MouseEvent.MOUSE_UP, this.OnAnimalMouseUp);
			arrow.play();
			
			_lstArrows.Add(arrow);
			_lstRings.Add(ring);
		}
	}
	/// <summary>
	/// Removes every ring and arrow from the stage and the game layer; does nothing when no markers
	/// are shown.
	/// </summary>
	private void DestroyArrows()
	{
		if(_lstRings != null)
		{
			foreach (MovieClip ring in _lstRings)
			{
				_stage.removeChild(ring);
				_gameLayer.removeChild(ring);
			}			
		}
		_lstRings = null;
		
		if(_lstArrows != null)
		{
			foreach (MovieClip arrow in _lstArrows)
			{
				_stage.removeChild(arrow);
				_gameLayer.removeChild(arrow);
			}
		}
		_lstArrows = null;
	}
	
	/// <summary>
	/// Returns the slot of the area closest to the animal's picture by straight-line distance, the
	/// first one winning ties; a single slot is returned directly and an empty list gives (0, 0).
	/// </summary>
	private Vector2 FindNearestEmptyPoint(AnimalBase animal, AnimalBase.AreaENum targetArea)
	{
		Vector2 target = new Vector2(0,0);
		
		if(_dicAreaSlots[targetArea].Count == 1)
		{
			target = _dicAreaSlots[targetArea][0];
		}
		else
		{
			float length = 100000;
			
			foreach (Vector2 point in _dicAreaSlots[targetArea])
			{
				if(Mathf.Sqrt(Mathf.Pow(animal.picture.x - point.x, 2) + Mathf.Pow(animal.picture.y - point.y, 2)) < length)
				{
					length = Mathf.Sqrt(Mathf.Pow(animal.picture.x - point.x, 2) + Mathf.Pow(animal.picture.y - point.y, 2));
						target = point;
				}
			}
		}
		return target;
	}
	
	/// <summary>
	/// The area opposite the one the animal currently stands in.
	/// </summary>
	private AnimalBase.AreaENum GetTargetArea(AnimalBase animal)
	{
		return GetCurrentAreaForanimal(animal) == _lstAreas[0] ? _lstAreas[1] : _lstAreas[0];
	}
	
	/// <summary>
	/// Orders by descending y; equal y returns 1 rather than 0.
	/// </summary>
	private int CompareAnimalByY(AnimalBase x, AnimalBase y)
	{
		if(x.picture.y > y.picture.y)
			return -1;
		else
			return 1;
	}
	
	/// <summary>
	/// Clears the stage tree and every collection, drops references, then unloads unused assets and
	/// forces a garbage collection.
	/// </summary>
	protected override void OnDestroy()
	{	
		Utils.instance.MovieClips.ClearMcChildRecursively(_stage);
		 _stage = null;
		
		_dicAreas.SafetyClear(); _dicAreas = null;
		_dicAreaAndAnimals.SafetyClear(); _dicAreaAndAnimals = null;
		_dicAreasAndBullet.SafetyClear(); _dicAreasAndBullet = null;
		_lstAreas.ClearAndTrim(); _lstAreas = null;
		_lstAnimals.ClearAndTrim(); _lstAnimals = null;
		
		central = null;
		anchorMarker = null;
		
		_alphas.SafetyClear(); _alphas = null;
		_targetXY.SafetyClear(); _targetXY = null;
		_lstForRemove.ClearAndTrim(); _lstForRemove = null;

		_animalAndNearestPoinOnCircle.SafetyClear(); _animalAndNearestPoinOnCircle = null;
		
		_animalBaseScale.SafetyClear (); _animalBaseScale = null;
		
		_movedAnimal = null;
		_dicAreaSlots.SafetyClear();_dicAreaSlots = null;
		
		_lstArrows.ClearAndTrim(); _lstArrows = null;
		_lstRings.ClearAndTrim(); _lstRings = null;
		
		Resources.UnloadUnusedAssets();
		GC.Collect();
		GC.WaitForPendingFinalizers();
	}
}
