/*
 * Runs a drag-and-drop scene where each animal must be dragged onto the area it belongs to. Start
 * picks 2, 3 or 4 random areas by difficulty and one random animal per area, then lays them out at
 * named placeholder clips in the background. Update then raises the animals from below the screen.
 * Pointer handlers share the dragged clip, its start point and its pointer offset. Releasing the
 * animal inside its area marks it placed and swaps its listeners. The win runs when the placed
 * count equals the area count, and a scripted helping hand can demonstrate one move.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using pumpkin.events;
using pumpkin.display;
using pumpkin.swf;


public class Homes : GameSceneBase
{
        #region fields


		/// <summary>
		/// One area clip per chosen area, filled by GetRandomArea; its key count is the number of
		/// animals to place.
		/// </summary>
		private Dictionary<AnimalBase.AreaENum, MovieClip> _dicAreas;

		/// <summary>
		/// The animal assigned to each area key, filled by GetRandomAnimal after the areas exist.
		/// </summary>
		private Dictionary<AnimalBase.AreaENum, AnimalBase> _dicAnimals;

        /// <summary>
        /// Areas whose animal is already placed; MakeArrows skips these.
        /// </summary>
        private List<AnimalBase.AreaENum> _lstSucAreas;

        /// <summary>
        /// Clip being dragged, set on mouse down and cleared on mouse up; the null check in
        /// OnAnimalMouseUp makes any later release handlers in the same release return early.
        /// </summary>
        private MovieClip _activeMc;

		/// <summary>
		/// Set by any pointer move during a press; a release without it just restores the start
		/// position.
		/// </summary>
		private bool _isAnimalMove;

		/// <summary>
		/// Offset from the pointer to the animal at press time, in unscaled stage units, so the
		/// animal keeps its grip point instead of jumping to the pointer.
		/// </summary>
		private float _xAnimalEpsilon;

		private float _yAnimalEpsilon;

		/// <summary>
		/// Position the active animal returns to on a failed or motionless release.
		/// </summary>
		private float _xStartAnimal;

		private float _yStartAnimal;

		/// <summary>
		/// Placed-animal count; reaching _dicAreas.Count triggers the win.
		/// </summary>
		private int _successAnimalFound;

		/// <summary>
		/// Margin added on every side of an animal's bounds when hit-testing a press.
		/// </summary>
		private float _touchEpsilon = 30f * R.scale;

		/// <summary>
		/// True only while an unplaced animal is held; gates OnAnimalMouseMove.
		/// </summary>
		private bool _isAnimalDown;

        private List<MovieClip> _lstArrows;

        private List<MovieClip> _lstRings;

        /// <summary>
        /// Each animal clip with its laid-out y, used as the end point of the rise in Update.
        /// </summary>
        private Dictionary<MovieClip, float> _dicAnimalAndTargetY;

        /// <summary>
        /// Guard so the rise in Update is set up once, on the first frame after the game starts.
        /// </summary>
        private bool _isUping;

        /// <summary>
        /// Scale each animal had after layout; ResizeAnimal grows from and returns to it.
        /// </summary>
        private Dictionary<AnimalBase, float> _dicBaseAnimalScale;

        private List<AnimalBase> _lstSucAnimals;

        /// <summary>
        /// Set when a press on a placed animal arrives during an animation, so the click after it
        /// does not start Hi.
        /// </summary>
        private bool _canceledAnimalClick;
		#endregion


		#region protected\private methods

		protected override void Awake()
		{
		    // Set before base.Awake runs, so the level name is already in place during the base
		    // class's Awake.
		    R.currentLevel = "Homes";
			base.Awake();
		}

		protected override void Start()
        {
            base.Start();
            _dicBaseAnimalScale = new Dictionary<AnimalBase, float>();
            _lstSucAreas = new List<AnimalBase.AreaENum>();
            _lstSucAnimals = new List<AnimalBase>();
            _successAnimalFound = 0;
            _isUping = false;

            _dicAreas = new Dictionary<AnimalBase.AreaENum, MovieClip>();
            _dicAnimals = new Dictionary<AnimalBase.AreaENum, AnimalBase>();
            // Centres the back layer vertically: a 900-high layer on a 1080-high screen gets y =
            // (1080 - 900) / 2 = 90.
            CreateBackLayer();
            _backLayer.SetPositionOnScreen(0, (Screen.height - _backLayer.GetSizeOnScreen().y) / 2);
			_backLayer.addEventListener(MouseEvent.MOUSE_DOWN, OnAnimalMouseDown);
			_backLayer.addEventListener(MouseEvent.MOUSE_MOVE, OnAnimalMouseMove);
			_backLayer.addEventListener(MouseEvent.MOUSE_UP, OnAnimalMouseUp);
			MovieClip background = Utils.instance.MovieClips.GetMovieClip(_backgroundSwf, _backgroundSymbol, MovieClipUtils.ScaleType.BackGround);
			RegisterForUnload(_backgroundSwf);
			// Areas must be picked before animals, since GetRandomAnimal draws one animal per area
			// key, and both must exist before CreateGameLayer lays them out.
			GetRandomArea();
			GetRandomAnimal();
			CreateGameLayer(background);
			CreateUILayer();
			// Moves over the UI layer still drive a drag, so the animal keeps following the
			// pointer across UI elements.
			_uiLayer.addEventListener(MouseEvent.MOUSE_MOVE, OnAnimalMouseMove);
			DestroyLoadingLevel(StartGame);
		}

        protected override void Update()
        {
            // Each animal sits below the screen after layout; this tweens it to half its height
            // above its target y, then down onto it. For target 600 and height 200 the targets are
            // 500 then 600. playMc.play is passed as the transform's callback, and the "hi" frame
            // script stops the clip through StopPlayTap.
            if(_isGameStarted && !_isUping)
            {
                _isUping = true;
                foreach(MovieClip playMc in _dicAnimalAndTargetY.Keys)
                {
                    playMc.addFrameScript("hi", StopPlayTap);
                    playMc.gotoAndStop("tap");
                    float speed = 1000;
                    MCTransform transform = new MCTransform(playMc, MCTransform.MCTransformType.CoordY, speed, MCTransform.IntervalType.Speed, playMc.play);
                    transform.AddTarget(_dicAnimalAndTargetY[playMc] - playMc.height * 0.5f);
                    transform.AddTarget(_dicAnimalAndTargetY[playMc]);
                    Utils.instance.MovieClips.movieClipTransformer.AddTransform(playMc + "moveY", transform);
                }
            }
            base.Update();
        }

        private void CallBackTest()
        {
            Debug.Log("state completed");
        }

        protected override void StartHelpingHand()
        {
            base.StartHelpingHand();

            // ChangeUIBlocked is called here on entry and again before the early return, so an
            // aborted demo leaves the UI in its prior state. Otherwise it goes to HelpingHand as
            // its first argument.
            Utils.instance.ChangeUIBlocked();

            AnimalBase ab = null;
            // Picks the first animal in dictionary order that is not yet placed, or the first
            // animal when none is placed; ab stays null only when every animal is placed.
            if(_lstSucAnimals != null && _lstSucAnimals.Count != 0)
            {
                foreach(AnimalBase.AreaENum area1 in _dicAnimals.Keys)
                {
                    if(_lstSucAnimals.Contains(_dicAnimals[area1]))
                        continue;
                    else
                    {
                        ab = _dicAnimals[area1];
                        break;
                    }
                }
            }
            else
            {
                KeyValuePair<AnimalBase.AreaENum, AnimalBase> first = _dicAnimals.First();
                ab = first.Value;
            }

            if(ab == null)
            {
                Utils.instance.ChangeUIBlocked();
                return;
            }

            // A semi-transparent static copy of the animal serves as the object the hand carries,
            // placed at the animal's current position.
            MovieClip animalMc = Utils.instance.MovieClips.GetMovieClip("Flash/Animals/Static/Static_animals.swf", ab.Name, MovieClipUtils.ScaleType.None);
            animalMc.SetScale(ab.picture.scaleX * 4);
            animalMc.x = ab.picture.x;
            animalMc.y = ab.picture.y;
            animalMc.alpha = 0.6f;

            HelpingHand hh = new HelpingHand(Utils.instance.ChangeUIBlocked,
                                             new Vector2(0, ab.picture.y), _uiLayer, animalMc);
            MCTransform.TransformCallBack callback1 = hh.PlayHandTap;
            MCTransform.TransformCallBack callback2 = MakeArrows;
            // Hand goes to the animal and taps, and MakeArrows shows the free areas. It pauses
            // briefly, then carries the copy to the area at 1.2 scale, untaps and removes the
            // arrows.
            HelpingHand.State state0 = new HelpingHand.State(){
                time = 0.5f,
                endPosition = new Vector2(ab.picture.x, ab.picture.y),
                name = "state00",
                callback =  callback1 + callback2
            };

            HelpingHand.State state01 = new HelpingHand.State(){
                time = 0.1f,
                endPosition = new Vector2(ab.picture.x, ab.picture.y),
                name = "state01", 
                delay = 0.2f
            };

            AnimalBase.AreaENum area = ab.area;
            MovieClip k = _dicAreas[area];

            MCTransform.TransformCallBack callback3 = hh.PlayHandUntap;
            MCTransform.TransformCallBack callback4 = DestroyArrows;

            HelpingHand.State state1 = new HelpingHand.State(){
                time = 1.5f,
                endPosition = new Vector2(k.x, k.y),
                name = "state1",
                callback = callback3 + callback4,
                helpingObject = animalMc,
                hsEndPosition = new Vector2(k.x, k.y),
                hoScale = 1.2f,
                delay = 0.2f
            };

            // 1.2 / 1.44 equals 1 / 1.2, about 0.833.
            HelpingHand.State state2 = new HelpingHand.State(){
                time = 0.1f,
                endPosition = new Vector2(k.x, k.y),
                name = "state2",
                delay = 0.1f,
                helpingObject = animalMc,
                hsEndPosition = new Vector2(k.x, k.y),
                hoScale = (1.2f/1.44f)
            };

            // Hand moves 300 units right and 300 × R.targetSwfAspect down from the area, while the
            // copy stays at the area.
            HelpingHand.State state3 = new HelpingHand.State(){
                time = 0.5f,
                endPosition = new Vector2(k.x + 300, k.y + 300*R.targetSwfAspect),
                name = "state3",
                helpingObject = animalMc,
                hsEndPosition = new Vector2(k.x, k.y)
            };

            // States are queued after an initial delay state and play in the order added.
            hh.AddDelayState();
            hh.AddState(state0);
            hh.AddState(state01);
            hh.AddState(state1);
            hh.AddState(state2);
            hh.AddState(state3);
            hh.Start();
        }

        private void StopPlayTap(CEvent e)
        {
            // Runs at the "hi" frame of an animal's entry animation. It stops the clip and clears
            // its frame scripts, so the script fires once per set-up. Only the first animal in
            // dictionary order can start the help, and only when help is required.
            MovieClip mc = e.target as MovieClip;
            mc.stopAll();
            Utils.instance.MovieClips.ClearAllMcFrameScripts(mc);
            if(mc == _dicAnimals.First().Value.picture && _isHelpRequired)
            {
                StartHelpingHand();
            }
        }


		private void GetRandomArea()
		{
			int areaCount = 0;
			// Number of areas by difficulty: Easy 2, Medium 3, Hard 4, anything else 2.
			switch(_levelType)
			{
			case LevelType.Easy:
			areaCount = 2;
			break;
			case LevelType.Medium:
			areaCount = 3;
			break;
			case LevelType.Hard:
			areaCount = 4;
			break;
			default:
			areaCount = 2;
			break;
			}

			// Draws values 0 to 3 until enough distinct areas exist; a repeated draw is skipped by
			// the ContainsKey check, so the loop only ends once the count is reached.
			while(_dicAreas.Count != areaCount)
			{
                int randVal = _rand.Next(0, 4);
				AnimalBase.AreaENum area = (AnimalBase.AreaENum)randVal;

				if(!_dicAreas.ContainsKey(area))
				{
					MovieClip mc = Utils.instance.MovieClips.GetMovieClip("Flash/Games/Homes/Game_Homes_3.swf", area.ToString(), MovieClipUtils.ScaleType.BackGround);
					RegisterForUnload("Flash/Games/Homes/Game_Homes_3.swf");
					_dicAreas.Add(area, mc);
				}
			}
		}

		private void GetRandomAnimal()
		{
			// Works on a copy of the keys so areas can be removed as each gets an animal, visiting
			// the areas in random order.
			List<AnimalBase.AreaENum> lstAreasKeys = new List<AnimalBase.AreaENum>();
			foreach(AnimalBase.AreaENum area in _dicAreas.Keys)
			{
				lstAreasKeys.Add(area);
			}

			while(lstAreasKeys.Count != 0)
			{
				AnimalBase.AreaENum k;
				if(lstAreasKeys.Count != 1)
				{
					k = lstAreasKeys[_rand.Next(0, lstAreasKeys.Count)];
				}
				else
				{
					k = lstAreasKeys[0];
				}
				

				// One animal per area; each area key is added to _dicAnimals exactly once.
				AnimalBase ab = R.animals.GetRandomAnimalByArea(k);
				_dicAnimals.Add(k, ab);
				lstAreasKeys.Remove(k);
			}
		}


		private void OnAnimalMouseDown(CEvent e)
		{
			// Presses are ignored before the game starts and while paused.
			if(!_isGameStarted || _isGamePaused) return;
			if(e.currentTarget is MovieClip)
			{
				float xpoint = (e as MouseEvent).stageX / R.scale;
				float ypoint = (e as MouseEvent).stageY / R.scale;
				MovieClip mc = e.currentTarget as MovieClip;
                AnimalBase ab = null;
				foreach(AnimalBase.AreaENum area in _dicAnimals.Keys)
				{
					MovieClip k = _dicAnimals[area].picture;
                    // Because && binds tighter than ||, the press hits an animal if it targets
                    // that animal's clip, or if the point lies in its bounds widened by
                    // _touchEpsilon. For x = 400, width 200 and margin 30, x must fall in 270 to
                    // 530.
                    if(_dicAnimals[area].picture == mc || xpoint >= k.x-k.width/2-_touchEpsilon && xpoint <= k.x+k.width/2+_touchEpsilon &&
                    ypoint >= k.y-k.height/2-_touchEpsilon && ypoint <= k.y+k.height/2+_touchEpsilon)
					{
						ab = _dicAnimals[area];
						break;
					}
				}
				if(ab == null) return;
				_activeMc = ab.picture;
				// The start is kept for placed animals too, so their release puts them back in place.
				_xStartAnimal = _activeMc.x;
				_yStartAnimal = _activeMc.y;
                // Any animal, placed or not, enlarges and plays Tap when pressed; only unplaced
                // ones go on to be dragged.
                R.soundManager.AddAndPlay(_selectSoundKey.Localize());
                ResizeAnimal(ab, true);
                ab.Play(ab.states.Tap);

                if(_lstSucAnimals.Contains(ab)) return;

                _isAnimalDown = true;
                // Listening for release on the UI layer ends the drag even if the pointer is
                // released over UI.
                _uiLayer.addEventListener(MouseEvent.MOUSE_UP, OnAnimalMouseUp);
                MakeArrows();
                // Moves the dragged animal to the top of the game layer so it draws over areas and
                // other animals.
                _gameLayer.setChildIndex(_activeMc, _gameLayer.numChildren - 1);

				// For an animal at x 500 pressed at x 520 the offset is -20; moving the pointer to
				// 600 puts the animal at 580.
				_xAnimalEpsilon = _activeMc.x - (e as MouseEvent).stageX / R.scale;
				_yAnimalEpsilon = _activeMc.y - (e as MouseEvent).stageY / R.scale;
			}
		}

        /// <summary>
        /// Press handler for placed animals. It adds the CLICK listener once, then plays Tap only
        /// if the clip is idle. A press during an animation instead marks the next click as
        /// cancelled, so OnAnimalclick does not cut in.
        /// </summary>
        private void OnAnimalMouseDownAfterSuc(CEvent e)
        {
            if(!_isGameStarted || _isGamePaused) return;

            if (e.currentTarget is MovieClip)
            {
                if(!(e.currentTarget as MovieClip).hasEventListener(MouseEvent.CLICK))
                {
                    (e.currentTarget as MovieClip).addEventListener(MouseEvent.CLICK, OnAnimalclick);
                }

                MovieClip mc = e.currentTarget as MovieClip;
                AnimalBase ab = null;
                foreach (AnimalBase.AreaENum area in _dicAnimals.Keys)
                {
                    if (_dicAnimals[area].picture == mc)
                    {
                        ab = _dicAnimals[area];
                        break;
                    }
                }
                if(ab == null) return;

                if(!ab.picture.isPlaying)
                {
                    ab.Play(ab.states.Tap);
                    _canceledAnimalClick = false;
                }
                else
                {
                    _canceledAnimalClick = true;
                }
            }
        }
		
		private void OnAnimalMouseMove(CEvent e)
		{
            if(_isAnimalDown)
            {
                // Pointer coordinates are divided by R.scale to match the unscaled space used for
                // animal positions and offsets.
                float xpoint = (e as MouseEvent).stageX / R.scale;
                float ypoint = (e as MouseEvent).stageY / R.scale;
                // Marks the press as a drag, which OnAnimalMouseUp needs before it tests for a
                // drop.
                _isAnimalMove = true;
                _activeMc.x = xpoint + _xAnimalEpsilon;
                _activeMc.y = ypoint + _yAnimalEpsilon;
            }
		}
		
		private void OnAnimalMouseUp(CEvent e)
		{
            // The held flag and arrows are cleared before the pause check, so a release during a
            // pause still ends the drag visually.
            _isAnimalDown = false;
            DestroyArrows();

			if(!_isGameStarted || _isGamePaused) return;

            if(_activeMc == null) return;

            AnimalBase ab = null;
            // Finds the animal whose clip is being released by comparing pictures; the last match
            // wins.
            foreach (AnimalBase.AreaENum area in _dicAnimals.Keys)
            {
                if(_dicAnimals[area] != null && _dicAnimals[area].picture == _activeMc)
                {
                    ab = _dicAnimals[area];
                }
            }

            ResizeAnimal(ab, false);
            MovieClip target = _dicAreas[ab.area];

            if(_isAnimalMove && ab != null)
			{
				// The animal's centre must lie strictly inside the target area's bounds: for
				// target x 300 and width 200, 200 < x < 400.
				if(ab.picture.x > target.x - target.width/2 && ab.picture.x < target.x + target.width/2 &&
				ab.picture.y > target.y - target.height/2 && ab.picture.y < target.y + target.height/2)
				{
                    R.soundManager.AddAndPlay(_successAction.Localize());
					_activeMc.x = target.x;
					_activeMc.y = target.y;
					_successAnimalFound++;
                    _lstSucAreas.Add(ab.area);
                    _lstSucAnimals.Add(ab);
                    // The area's nameplate is raised above the snapped animal so it stays visible.
                    MovieClip namePlate = _gameLayer.getChildByName<MovieClip>("np_" + ab.area.ToString());
                    _gameLayer.setChildIndex(namePlate, _gameLayer.numChildren - 1);

                    List<AnimalBase.AnimalState> states = new List<AnimalBase.AnimalState>();
                    states.Add(ab.states.Joy);
                    states.Add(ab.states.Hi);
					// Only the last placement passes StartWin as the callback, so the win starts
					// after that animal's Joy and Hi finish.
					if(_successAnimalFound == _dicAreas.Count)
                    {

						ab.Play(states, StartWin);
                    }
                    else
                    {
                        ab.Play(states);
                    }

					// The placed animal stops using the drag handlers and gets
					// OnAnimalMouseDownAfterSuc, which only animates it.
					ab.picture.removeEventListener(MouseEvent.MOUSE_UP, OnAnimalMouseUp);
                    ab.picture.addEventListener(MouseEvent.MOUSE_DOWN, OnAnimalMouseDownAfterSuc);
					ab.picture.removeEventListener(MouseEvent.MOUSE_DOWN, OnAnimalMouseDown);
				}
				else
				{
                    R.soundManager.AddAndPlay(_failAction.Localize());
					_activeMc.x = _xStartAnimal;
					_activeMc.y = _yStartAnimal;
					// A wrong drop snaps back, counts a failure and plays Sorrow.
					AddFailCount();
                    ab .Play(ab.states.Sorrow);
				}
			}
            else if(ab != null)
            {
                // A press released without moving, including on a placed animal, is put back at
                // its saved start.
                _activeMc.x = _xStartAnimal;
                _activeMc.y = _yStartAnimal;
            }
			_isAnimalMove = false;
			_activeMc = null;
			_xAnimalEpsilon = 0;
			_yAnimalEpsilon = 0;
            _uiLayer.removeEventListener(MouseEvent.MOUSE_UP, OnAnimalMouseUp);
		}

        /// <summary>
        /// Plays Hi on a click on a placed animal unless the preceding press found it
        /// mid-animation.
        /// </summary>
        private void OnAnimalclick(CEvent e)
        {
            if(!_isGameStarted || _isGamePaused) return;

            AnimalBase ab = null;

            MovieClip mc = e.currentTarget as MovieClip;
            foreach (AnimalBase.AreaENum area in _dicAnimals.Keys)
            {
                if (_dicAnimals[area] != null && _dicAnimals[area].picture == mc)
                {
                    ab = _dicAnimals[area];
                }
            }

            if (ab != null && !_canceledAnimalClick)
            {
                ab.Play(ab.states.Hi);
            }
        }

        private void OnBtnBackClick(CEvent e)
        {
            // Stops and destroys all sounds before loading the next level.
            R.soundManager.StopAndDestroyAll();
            Utils.instance.LoadLevel(MovieClipOverlayCameraBehaviour.instance);
        }

        private MovieClip GetNamePlate(Layer target, string sceneName)
        {
            MovieClip namePlate = R.nameplatesManager.GetNamePlate(sceneName, NamePlatesManager.NamePlateType.Top, AnimalBase.AreaENum.Wood, NamePlatesManager.TriangleType.None);

            // Centres the nameplate horizontally in the target layer, rounded to a whole unit.
            namePlate.x = Mathf.Round(target.width / 2);

            target.AddMovieClip(namePlate);
            // Shifts the plate up by the layer's y divided by its scale, then down by half its own
            // height.
            namePlate.y -= target.y / target.scaleX;
            namePlate.y += namePlate.height / 2;

            return namePlate;
        }

        private Layer CreateGameLayer(MovieClip back)
        {
            float areaScale = 0;
            float nameplateScale = 1;
            float animalScale = 0;
            // Sizes per difficulty. More areas on harder levels mean smaller areas, animals and
            // nameplates; the default case sets only the area scale and keeps nameplateScale at 1.
            switch(_levelType)
            {
            case LevelType.Easy:
                areaScale = 0.7f;
                animalScale = 1f;
                nameplateScale = 0.9f;
            break;
            case LevelType.Medium:
                areaScale = 0.5f;
                animalScale = 0.67f;
                nameplateScale = 0.8f;
            break;
            case LevelType.Hard:
                areaScale = 0.5f;
                animalScale = 0.5f;
                nameplateScale = 0.7f;
            break;
            default:
                areaScale = 0.7f;
            break;
            }

            _gameLayer = new Layer("gameLayer", LayerType.GameLayer);
			_gameLayer.addEventListener(MouseEvent.MOUSE_MOVE, OnAnimalMouseMove);
			_gameLayer.addEventListener(MouseEvent.MOUSE_UP, OnAnimalMouseUp);

        	// For each area, takes the first background child named "<level>_" as its placeholder.
        	// It places the area there and removes the placeholder, so the next area takes the
        	// next one. A null child ends the scan.
        	foreach(AnimalBase.AreaENum area in _dicAreas.Keys)
        	{
				for(int i = 0; i < back.numChildren; i++)
	            {
	            	MovieClip mc = back.getChildAt<MovieClip>(i);
	            	if(mc == null)
	            	{
	            		break;
	            	}
	            	if(mc.name.StartsWith(_levelType.ToString().ToLower() + "_"))
	            	{
                        MovieClip intermediate = _dicAreas[area];
	            		_gameLayer.AddMovieClip(intermediate);

						intermediate.SetScale(areaScale, true);

                        Vector2 normSize = mc.GetPercentPositionOnScene(R.targetSwfResolution);
                        // Screen position is the placeholder's fraction of the scene times the
                        // screen size, raised by half the area's height.
                        intermediate.SetPositionOnScreen(Screen.width * normSize.x, Screen.height  * normSize.y - intermediate.GetSizeOnScreen().y/2);
						intermediate.stopAll();
						intermediate.name = area.ToString();
						back.removeChild(mc);

                        // The nameplate placeholder name comes from the area placeholder name: on
                        // Easy, "easy_1" leads to "easy_nameplate_1".
                        MovieClip namePlateNormpoint = back.getChildByName<MovieClip>(string.Format("{0}_nameplate_{1}", _levelType.ToString().ToLower(), mc.name.Replace(_levelType.ToString().ToLower() + "_", string.Empty)));

                        MovieClip namePlate = R.nameplatesManager.GetNamePlate(area.ToString().ToLower(), NamePlatesManager.NamePlateType.Bottom, area, NamePlatesManager.TriangleType.None);
                        _gameLayer.AddMovieClip(namePlate);

                        namePlate.SetScale(nameplateScale, true);

                        normSize = namePlateNormpoint.GetPercentPositionOnScene(R.targetSwfResolution);
                        namePlate.SetPositionOnScreen(Screen.width * normSize.x, Screen.height * normSize.y);

                        // Named "np_<area>" so OnAnimalMouseUp can find it after a successful
                        // drop.
                        namePlate.name = "np_" + area.ToString();
	            		break;
	            	}
	            }
        	}

			_gameLayer.addEventListener(MouseEvent.MOUSE_MOVE, OnAnimalMouseMove);
			_gameLayer.addEventListener(MouseEvent.MOUSE_UP, OnAnimalMouseUp);

			_dicAnimalAndTargetY = new Dictionary<MovieClip, float>();
            _dicBaseAnimalScale = new Dictionary<AnimalBase, float>();
			foreach(AnimalBase.AreaENum area in _dicAnimals.Keys)
			{
				// Same placeholder scan for animals, matching "<level>_animal"; the placeholder is
				// removed even when the area has no animal.
				for(int i = 0; i < back.numChildren; i++)
	            {
	            	MovieClip mc = back.getChildAt<MovieClip>(i);
	            	if(mc == null)
	            	{
	            		break;
	            	}

	            	if(mc.name.StartsWith(_levelType.ToString().ToLower() + "_animal"))
	            	{
						if(_dicAnimals[area] != null)	
                        {
                            MovieClip animal = _dicAnimals[area].GetMovieClip();
                            _gameLayer.AddMovieClip(animal);

                            animal.SetScale(animalScale, true);
                            // The scale after layout is stored as the base that ResizeAnimal
                            // enlarges from and returns to.
                            _dicBaseAnimalScale.Add(_dicAnimals[area], animal.scaleX);

                            Vector2 normSize = mc.GetPercentPositionOnScene(R.targetSwfResolution);
                            animal.SetPositionOnScreen(Screen.width * normSize.x, Screen.height  * normSize.y - animal.GetSizeOnScreen(animal.GetSourceSize()).y/2);
                            // The laid-out y is the end point of the rise started in Update.
                            _dicAnimalAndTargetY.Add(animal, animal.y);
                            animal.stopAll();
                            // With child mouse events off, presses on any part of the animal
                            // arrive with the animal clip as target, which the picture comparisons
                            // in the handlers rely on.
                            animal.mouseChildrenEnabled = false;
                            animal.buttonMode = true;
                            animal.addEventListener(MouseEvent.MOUSE_DOWN, OnAnimalMouseDown);
                            animal.addEventListener(MouseEvent.MOUSE_UP, OnAnimalMouseUp);
                        }
						back.removeChild(mc);
						break;
	            	}
	            }
			}

			int i1 = 0;
            // Moves each animal to 1.2 screen heights down, below the visible area, keeping its x,
            // so Update can raise it into place.
            foreach(MovieClip mc1 in _dicAnimalAndTargetY.Keys)
			{
				float xCoord = mc1.x;
				mc1.SetPositionOnScreen(0, Screen.height * 1.2f);
				mc1.x  = xCoord;
				i1++;
			}

			_gameLayer.addEventListener(MouseEvent.MOUSE_MOVE, OnAnimalMouseMove);
			
			_mainLayer.AddChildLayer(_gameLayer);
			return _gameLayer;
        }

		protected override void RestartGame()
		{
			// Removes the layers and UI clips and empties the area and animal dictionaries before
			// the base restart.
			_stage.removeChild(_mainLayer);
			_mainLayer = null;
			_dicAreas.Clear();
			_dicAnimals.Clear();

			_stage.removeChild(_countMc);
			_stage.removeChild(_helpMc);
			_countMc = null;
			_helpMc = null;
			base.RestartGame();
		}

        /// <summary>
        /// Builds a ring and an animated arrow above each unplaced area. All of them sit on the row
        /// of the first area in dictionary order. Each forwards release and move to the drag
        /// handlers, so a drag passing over them continues.
        /// </summary>
        private void MakeArrows()
        {
            _lstArrows = new List<MovieClip>();
            _lstRings = new List<MovieClip>();
            Vector2 topRectSize = Vector2.zero;
            foreach(AnimalBase.AreaENum area in _dicAreas.Keys)
            {
                // topRectSize holds the x and y of the first area visited, not a size; only the y
                // is used.
                if(topRectSize == Vector2.zero)
                {
                    MovieClip firstRect = _dicAreas[area];
                    topRectSize = new Vector2(firstRect.x, firstRect.y);
                }

                if(_lstSucAreas.Contains(area)) continue;

                MovieClip rect = _dicAreas[area];
                MovieClip ring = Utils.instance.MovieClips.GetMovieClip("Flash/Games/Arials/ArialsNew.swf", "ring", MovieClipUtils.ScaleType.UIElement);
                _gameLayer.AddMovieClip(ring);
                RegisterForUnload("Flash/Games/Arials/ArialsNew.swf");

				MovieClip arrow = Utils.instance.MovieClips.GetMovieClip("Flash/Games/Arials/arrow_2.swf", "arrow", MovieClipUtils.ScaleType.UIElement);
                _gameLayer.AddMovieClip(arrow);
                RegisterForUnload("Flash/Games/Arials/arrow_2.swf");

                ring.x = rect.x;
                ring.y = topRectSize.y + arrow.height/2;

                arrow.x = rect.x;
                // The arrow sits half its height plus 16 above that row, and the ring half an
                // arrow height below it.
                arrow.y = topRectSize.y - arrow.height/2 - 16;

                ring.addEventListener(MouseEvent.MOUSE_UP, OnAnimalMouseUp);
                ring.addEventListener(MouseEvent.MOUSE_MOVE, OnAnimalMouseMove);

                arrow.addEventListener(MouseEvent.MOUSE_UP, OnAnimalMouseUp);
                arrow.addEventListener(MouseEvent.MOUSE_MOVE, OnAnimalMouseMove);
                arrow.play();
                _lstArrows.Add(arrow);
                _lstRings.Add(ring);
            }
        }

        private void DestroyArrows()
        {
            if(_lstArrows != null)
            {
                // Each arrow is removed from both the stage and the game layer.
                foreach(MovieClip mc in _lstArrows)
                {
                    _stage.removeChild(mc);
                    _gameLayer.removeChild(mc);
                }
                _lstArrows = null;
            }

            if(_lstRings != null)
            {
                foreach(MovieClip mc in _lstRings)
                {
                    _stage.removeChild(mc);
                    _gameLayer.removeChild(mc);
                }
            }
        }

        /// <summary>
        /// Builds a random order of 1 to n, n being the animal count, by redrawing until each value
        /// appears once; for n = 3 a result is e.g. 2, 3, 1.
        /// </summary>
        private List<int> GetRandomList()
        {
            List<int> randList = new List<int>();
            while(randList.Count != _dicAnimals.Count)
            {
                int randVal = _rand.Next(_dicAnimals.Count) + 1;
                if(!randList.Contains(randVal))
                {
                    randList.Add(randVal);
                }
            }
            return randList;
        }

        protected override void StartWin()
        {
            // Every animal plays Joy, with 3 passed along, before the base win runs.
            foreach(AnimalBase.AreaENum area in _dicAnimals.Keys)
            {
                _dicAnimals[area].Play(_dicAnimals[area].states.Joy, 3);
            }
            base.StartWin();
        }

        private void ResizeAnimal(AnimalBase ab, bool increase, MCTransform.TransformCallBack callback = null)
        {
            float scale = 0;
            // Enlarges to 1.2 times the base scale or returns to the base: a base of 0.5 gives 0.6
            // when pressed.
            if(increase)
            {
                scale = _dicBaseAnimalScale[ab] * 1.2f;
            }
            else
            {
                scale = _dicBaseAnimalScale[ab];
            }
            MCTransform transform = new MCTransform(ab.picture, MCTransform.MCTransformType.Scale, 0.25f, MCTransform.IntervalType.Speed, callback);
            transform.AddTarget(scale);
            // The key includes the direction, so grow and shrink transforms for one animal are
            // registered under different keys.
            Utils.instance.MovieClips.movieClipTransformer.AddTransform(ab.picture.name + "res" + increase, transform);
        }
		#endregion

		#region overriden methods

		protected override void OnDestroy()
		{
			// The base teardown runs first; then every collection is emptied and released, unused
			// assets are unloaded and a full collection runs with pending finalizers awaited.
			base.OnDestroy();
			_dicAreas.Clear();
			_dicAreas = null;
			
			_dicAnimals.Clear();
			_dicAnimals = null;

			_lstSucAreas.Clear();
			_lstSucAreas.TrimExcess();
            _lstSucAreas = null;

            _activeMc = null;

            if(_lstArrows != null)
            {
    			_lstArrows.Clear();
    			_lstArrows.TrimExcess();
                _lstArrows = null;
            }

            if(_lstRings != null)
            {
    			_lstRings.Clear();
    			_lstRings.TrimExcess();
                _lstRings = null;
            }

            if(_dicAnimalAndTargetY != null)
            {
                _dicAnimalAndTargetY.Clear();
                _dicAnimalAndTargetY = null;
            }

            if(_dicBaseAnimalScale != null)
            {
                _dicBaseAnimalScale.Clear();
                _dicBaseAnimalScale = null;
            }

            if(_lstSucAnimals != null)
            {
                _lstSucAnimals.Clear();
                _lstSucAnimals.TrimExcess();
                _lstSucAnimals = null;
            }
            Resources.UnloadUnusedAssets();
            GC.Collect();
            GC.WaitForPendingFinalizers();
		}
		#endregion


    public static bool isHandHelpShown = false;
}
