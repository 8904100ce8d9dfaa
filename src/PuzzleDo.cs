/*
 * Runs a drag-and-drop picture puzzle. The current animal is drawn as two tinted silhouettes in
 * the middle, plus several full copies of itself that a clip shader trims to one grid cell each
 * and scatters across the screen. Start builds the background, then the silhouettes, then the
 * pieces, and hands over to StartGame once loading ends. Update hit-tests a press against loose
 * pieces, drags the held piece, and on release either snaps it home near the origin or returns it
 * to the pile as a miss. Once every remaining piece is placed, the animal plays its joy and
 * greeting states, and StartWin picks another animal from the same area and counts the win.
 */
using System;
using System.Collections.Generic;
using U3DXT.Components;
using UnityEngine;
using Object = UnityEngine.Object;
using pumpkin.display;
using pumpkin.geom;

public class PuzzleDo : GameSceneBase
{
	/// <summary>
	/// Overlay camera found on the object named MainCamera; its camera converts between screen and
	/// world points for hit tests, placement and the helping hand.
	/// </summary>
	private MovieClipOverlayCameraBehaviour _mcocb;
	[SerializeField]
	private Material _mat;
	[SerializeField]
	private Material _backMat;

	AnimalBase _ab;

	private StaticMovieClipBehaviour mcb;

	private GameObject pattern;

	private GameObject backPattern;

	private GameObject _bg;

	/// <summary>
	/// With _maxHeight, the box the animal's source size must fit in; CalcScale shrinks larger
	/// clips to it and leaves smaller ones at 1.
	/// </summary>
	private float _maxWidth = 520f;

	private float _maxHeight = 460f;

	/// <summary>
	/// Fit factor from CalcScale; multiplied by R.scale it turns visibleRect sizes into world units
	/// in hit tests, dragging and placement.
	/// </summary>
	private float _animalScale;

	/// <summary>
	/// Grid cell count from SetFragmentCount, lowered by any cells the animal excludes; the round
	/// is won when _sucFragments reaches it.
	/// </summary>
	private int _fragmentCount;

	/// <summary>
	/// Columns in the grid; rows are derived as _fragmentCount / _horizFragmentCount with integer
	/// division.
	/// </summary>
	private int _horizFragmentCount;

	[SerializeField]
	private Color _backPatternColor;

	[SerializeField]
	private Color _patternColor;

	[SerializeField]
	private Material _clipMat;

    /// <summary>
    /// Draw scale of the front silhouette relative to the pieces, which once placed sit at z 75, in
    /// front of it.
    /// </summary>
    private float _innerAnimalScale = 0.98f;

    /// <summary>
    /// Loose pieces are shrunk by this factor; a grabbed piece is divided by it back to full size
    /// and keeps that size once placed, while a missed drop multiplies it in again.
    /// </summary>
    private float _scaleRange = 0.95f;

	/// <summary>
	/// Pieces still loose, kept in ascending z order; hit tests walk it in this order and SetOnTop
	/// derives new depths from the indices.
	/// </summary>
	private List<AnimalFragment> _lstFragments;

	/// <summary>
	/// Placed pieces, created on the first snap and destroyed together when the round is won or
	/// restarted.
	/// </summary>
	private List<AnimalFragment> _lstFragmentForRemove;

	/// <summary>
	/// Latest pointer position in world units while dragging; set back to zero on release and
	/// restart.
	/// </summary>
	private Vector2 _downPoint;

	/// <summary>
	/// Piece held under the pointer, or null; the hit test only runs while this is null, so at most
	/// one piece is held.
	/// </summary>
	private AnimalFragment _activeAf;

	/// <summary>
	/// Offset from the piece's position to the press point, so the piece keeps its grip point
	/// instead of jumping to the pointer.
	/// </summary>
	private Vector2 _epsilon;

	private int _sucFragments;

	private GameObject _winGo;

    /// <summary>
    /// Together with _minRange and _maxRange this sets the snap radius, which shrinks linearly from
    /// 20 to 10 over the first five wins and stays at 10 after that.
    /// </summary>
    private int _maxWinCount = 5;

    private float _minRange = 10;

    private float _maxRange = 20;

    private int _winCount;

    private float _currentRange;

	/// <summary>
	/// One puzzle piece: a full copy of the animal clip whose shader shows only visibleRect, a cell
	/// in the clip's local coordinates.
	/// </summary>
	private class AnimalFragment
	{
		/// <summary>
		/// Global offset of the visible corner, refreshed by each GetVisibleRectCoord call; Drag
		/// reads it right after that call.
		/// </summary>
		public Vector2 topLeft;

		public GameObject go;

		public Rect visibleRect;

		/// <summary>
		/// Depth the piece had when grabbed, restored on a missed drop.
		/// </summary>
		public float z;

		/// <summary>
		/// World coordinates of the visible cell's corner: the corner mapped by the clip's
		/// localToGlobal, plus the object position. It also updates topLeft as a side effect.
		/// </summary>
		public Vector2 GetVisibleRectCoord()
		{
			StaticMovieClipBehaviour staticMovieClipBehaviour = go.GetComponent<StaticMovieClipBehaviour>();
			topLeft = staticMovieClipBehaviour.movieClip.localToGlobal(new Vector2(visibleRect.x, visibleRect.y));
			return new Vector2(topLeft.x + go.transform.position.x, topLeft.y + go.transform.position.y);
		}
	}

	protected override void Awake()
	{
		R.currentLevel = "PuzzleDo";
		base.Awake();
	}

	protected override void Start()
	{
		// Start always sets the Medium level, so SetFragmentCount gives six pieces in two columns.
		_levelType = LevelType.Medium;

        // Snap radius example: after 2 wins it is 20 - (20 - 10) * (2 / 5) = 16 before the R.scale
        // factor; from 5 wins on it is 10.
        if (_winCount < _maxWinCount)
        {
            _currentRange = _maxRange - (_maxRange - _minRange) * ((float)_winCount / (float)_maxWinCount);
        }
        else
        {
            _currentRange = _minRange;
        }

		// An animal already chosen by StartWin is kept; only a missing one is taken from
		// R.currentAnimal.
		if (_ab == null)
		{
			_ab = R.currentAnimal;
		}
		_ui_map_name = "puzzle_ui_map";
		base.Start();
		_downPoint = Vector2.zero;
		_mcocb = GameObject.Find("MainCamera").GetComponent(typeof(MovieClipOverlayCameraBehaviour)) as MovieClipOverlayCameraBehaviour;
		// Order matters: CreateBackLayer needs _mcocb, and CreatePattern sets _animalScale, which
		// CreateGameLayer uses for every piece's draw scale and placement.
		CreateBackLayer();
		CreatePattern();
		CreateGameLayer();
		CreateUILayer();
		DestroyLoadingLevel(StartGame);
	}

	protected override void OnHardBackClicked(object sender, HardBackClickedEventArgs args)
	{
		OnBackClick(null);
	}

	protected override void Update()
	{
		base.Update();
		if (_isHelpRequired)
		{
			StartHelpingHand();
		}
		Vector3 vector = _mcocb.camera.ScreenToWorldPoint(Input.mousePosition);
		Vector2 vector2 = new Vector2(vector.x, vector.y);
		// On a press, the frontmost loose piece whose scaled visible cell contains the pointer
		// becomes the held piece.
		if (Input.GetKeyDown("mouse 0") && !GameSettings.instance.isUIBlocked)
		{
			float num = R.scale * _animalScale;
			if (_activeAf == null)
			{
				foreach (AnimalFragment lstFragment in _lstFragments)
				{
					Vector2 visibleRectCoord = lstFragment.GetVisibleRectCoord();
					// The cell reaches right of its corner by the scaled width and down by the
					// scaled height; the edges themselves do not count as hits.
					if (vector2.x > visibleRectCoord.x && vector2.x < visibleRectCoord.x + lstFragment.visibleRect.width * num && vector2.y < visibleRectCoord.y && vector2.y > visibleRectCoord.y - lstFragment.visibleRect.height * num)
					{
						_activeAf = lstFragment;
						_activeAf.z = _activeAf.go.transform.position.z;
                        // Lifting the grabbed piece one step in front of the first piece, which the
                        // z sort keeps frontmost, puts it over every loose piece.
                        _activeAf.go.transform.position = new Vector3(_activeAf.go.transform.position.x, _activeAf.go.transform.position.y, _lstFragments[0].go.transform.position.z - 5);
                        // Dividing by _scaleRange shows the held piece at full size, the size it
                        // will have once placed.
                        lstFragment.go.transform.localScale = new Vector3(lstFragment.go.transform.localScale.x / _scaleRange, lstFragment.go.transform.localScale.y / _scaleRange, lstFragment.go.transform.localScale.z);
						_downPoint = new Vector2(vector2.x, vector2.y);
						_epsilon = new Vector2(_downPoint.x - lstFragment.go.transform.position.x, _downPoint.y - lstFragment.go.transform.position.y);
						R.soundManager.AddAndPlay(_selectSoundKey.Localize(), false, false, SoundType.SoundTypes.Sound);
						break;
					}
				}
			}
		}
		// Runs every frame a piece is held, including the release frame, so the drop uses the last
		// pointer move.
		if (_activeAf != null && !GameSettings.instance.isUIBlocked)
		{
			_downPoint = new Vector2(vector2.x, vector2.y);
			Drag(_epsilon);
		}
		if (Input.GetKeyUp("mouse 0") && _activeAf != null && !GameSettings.instance.isUIBlocked)
		{
			_downPoint = Vector2.zero;
			// Every piece is the whole animal drawn at its own position, so a piece is home when
			// that position lies within the scaled radius of (0, 0).
			if ((Vector2.zero - new Vector2(_activeAf.go.transform.position.x, _activeAf.go.transform.position.y)).magnitude < _currentRange * R.scale)
			{
				// Snapped exactly to the origin at z 75: in front of the silhouettes at 80 and
				// 100, and behind loose pieces, which start at z 70 and below.
				_activeAf.go.transform.position = new Vector3(0f, 0f, 75f);
				_sucFragments++;
				// Leaving the loose list means later hit tests, overlap checks and the helping
				// hand ignore the piece.
				_lstFragments.Remove(_activeAf);
				if (_lstFragmentForRemove == null)
				{
					_lstFragmentForRemove = new List<AnimalFragment>();
				}
				_lstFragmentForRemove.Add(_activeAf);
				R.soundManager.AddAndPlay(_successAction.Localize(), false, false, SoundType.SoundTypes.Sound);
				// Win: the placed pieces and both silhouettes are replaced by one animated clip of
				// the animal at z 45, and its joy and greeting states play before StartWin.
				if (_sucFragments == _fragmentCount)
				{
					foreach (AnimalFragment lstFragmentForRemove in _lstFragmentForRemove)
					{
						Destroy(lstFragmentForRemove.go);
					}
					Destroy(pattern);
					Destroy(backPattern);
					_winGo = new GameObject("winGo");
					MovieClipBehaviour movieClipBehaviour = _winGo.AddComponent<MovieClipBehaviour>();
					_winGo.transform.position = new Vector3(0f, 0f, 45f);
					movieClipBehaviour.swf = $"Flash/Animals/Storage/AnimalsStorage_{_ab.Name}.swf";
					movieClipBehaviour.symbolName = _ab.Name;
					// Awake runs once to load the clip, and again after the draw scale is set.
					movieClipBehaviour.Awake();
					movieClipBehaviour.movieClip.stopAll();
					movieClipBehaviour.drawScale = new Vector2(R.scale * _animalScale, R.scale * _animalScale);
					movieClipBehaviour.drawScale *= R.interScreenScale;
					movieClipBehaviour.calcOthoScale(_mcocb.camera);
					movieClipBehaviour.fps = 60;
					movieClipBehaviour.Awake();
					_ab.picture = movieClipBehaviour.movieClip;
					List<AnimalBase.AnimalState> list = new List<AnimalBase.AnimalState>();
					list.Add(_ab.states.Joy);
					list.Add(_ab.states.Hi);
					_ab.Play(list, StartWin);
				}
			}
			else
			{
				// Sorting while the piece still has its lifted depth puts it at index 0, which
				// SetOnTop turns into the front slot.
				_lstFragments.Sort(CompareByZ);
                _activeAf.go.transform.position = new Vector3(_activeAf.go.transform.position.x,
                                                              _activeAf.go.transform.position.y,
                                                              _activeAf.z);
                _activeAf.go.transform.localScale = new Vector3(_activeAf.go.transform.localScale.x * _scaleRange, 
                                                                _activeAf.go.transform.localScale.y * _scaleRange, 
                                                                _activeAf.go.transform.localScale.z);
				SetOnTop(_activeAf);
				R.soundManager.AddAndPlay(_failAction.Localize(), false, false, SoundType.SoundTypes.Sound);
				AddFailCount();
			}
			_activeAf = null;
		}
	}

	protected override void CreateBackLayer()
	{
		// The background is built only while _bg is missing; an existing one is reused.
		if (!(_bg != null))
		{
			// An orthographic size of half the screen height makes the view span R.screenHeight
			// world units vertically.
			_mcocb.camera.orthographicSize = R.screenHeight / 2f;
			_bg = new GameObject("bg");
			_bg.isStatic = true;
			MovieClipBehaviour movieClipBehaviour = _bg.AddComponent<MovieClipBehaviour>();
			movieClipBehaviour.swf = "Flash/Forest/backs with bush.swf";
			RegisterForUnload("Flash/Forest/backs with bush.swf");
			string symbolName = string.Empty;
            // Background symbol is the lower-case area name plus "_1", except the polar area,
            // which uses "polar".
            if (_ab.area != AnimalBase.AreaENum.Polar)
            {
                symbolName = _ab.area.ToString().ToLower() + "_1";
            }
            else
            {
                symbolName = "polar";
            }
			movieClipBehaviour.symbolName = symbolName;
			movieClipBehaviour.drawScale = new Vector2(R.scale, R.scale);
			movieClipBehaviour.calcOthoScale(_mcocb.camera);
			// Anchored at the screen's top-left corner at depth 150, behind every other layer.
			_bg.transform.position = _mcocb.camera.ScreenToWorldPoint(new Vector3(0f, Screen.height, 150f));
			movieClipBehaviour.Awake();
		}
	}

	private void CreatePattern()
	{
		// Skipped while pattern still exists, so the silhouettes are built only once.
		if (!(pattern != null))
		{
			backPattern = new GameObject("backPattern");
			StaticMovieClipBehaviour staticMovieClipBehaviour = backPattern.AddComponent<StaticMovieClipBehaviour>();
			staticMovieClipBehaviour.gameObject.transform.position = new Vector3(0f, 0f, 100f);
			staticMovieClipBehaviour.swf = $"Flash/Animals/Storage/AnimalsStorage_{_ab.Name}.swf";
			AnimalBase animalByName = R.animals.GetAnimalByName(_ab.Name);
			if (animalByName != null)
			{
				animalByName.GetMovieClip();
			}
			staticMovieClipBehaviour.symbolName = _ab.Name;
			// The first Awake loads the clip so its source size can be read; the second applies
			// the computed draw scale.
			staticMovieClipBehaviour.Awake();
			staticMovieClipBehaviour.movieClip.stopAll();
			staticMovieClipBehaviour.movieClip.name = _ab.Name;
			_animalScale = CalcScale(staticMovieClipBehaviour.movieClip);
			staticMovieClipBehaviour.drawScale = new Vector2(R.scale * _animalScale, R.scale * _animalScale);
			staticMovieClipBehaviour.drawScale *= R.interScreenScale;
			staticMovieClipBehaviour.calcOthoScale(_mcocb.camera);
			staticMovieClipBehaviour.Awake();
			staticMovieClipBehaviour.movieClip.stopAll();
            // The rear silhouette takes each material's colour and shader from _backMat.
            for (int i = 0; i < backPattern.renderer.materials.Length; i++)
            {
                Material material = backPattern.renderer.materials[i];
                material.color = _backMat.color;
                material.shader = _backMat.shader;
                backPattern.renderer.materials[i] = material;
            }
			// Front silhouette at z 80, drawn at 98% of the piece scale, with _mat's colour and
			// shader.
			pattern = new GameObject("pattern");
			mcb = pattern.AddComponent<StaticMovieClipBehaviour>();
			mcb.gameObject.transform.position = new Vector3(0f, 0f, 80f);
			mcb.swf = $"Flash/Animals/Storage/AnimalsStorage_{_ab.Name}.swf";
			mcb.symbolName = _ab.Name;
			mcb.Awake();
			mcb.movieClip.stopAll();
			mcb.drawScale = new Vector2(R.scale * _animalScale * _innerAnimalScale, R.scale * _animalScale * _innerAnimalScale);
			mcb.drawScale *= R.interScreenScale;
			mcb.calcOthoScale(_mcocb.camera);
			mcb.Awake();
			mcb.movieClip.stopAll();
            for (int j = 0; j < pattern.renderer.materials.Length; j++)
            {
                Material material2 = pattern.renderer.materials[j];
                material2.color = _mat.color;
                material2.shader = _mat.shader;
                pattern.renderer.materials[j] = material2;
            }
		}
	}

	/// <summary>
	/// Returns a uniform factor that fits the clip's source size into 520 x 460 without enlarging
	/// it. Example: 1040 x 460 gives 520 / 1040 = 0.5 and 460 / 460 = 1, and the smaller, 0.5, is
	/// used; 400 x 300 gives 1.
	/// </summary>
	private float CalcScale(MovieClip mc)
	{
		float result = 1f;
		Vector2 sourceSize = mc.GetSourceSize();
		if (sourceSize.x > _maxWidth || sourceSize.y > _maxHeight)
		{
			if (_maxWidth / sourceSize.x < _maxHeight / sourceSize.y)
			{
				result = _maxWidth / sourceSize.x;
			}
			else
			{
				result = _maxHeight / sourceSize.y;
			}
		}
		else
		{
			result = 1f;
		}
		return result;
	}

	/// <summary>
	/// Builds one copy of the animal per grid cell, clips each to its cell and shrinks it by
	/// _scaleRange. It then drops the cells the animal excludes, shuffles the rest, scatters them
	/// on screen while avoiding overlaps where it can, and sorts them by z.
	/// </summary>
	private void CreateGameLayer()
	{
		SetFragmentCount();
		DisplayObjectContainer.depreciatedInvalidateMatrixAfterAddChild = true;
		for (int i = 0; i < _fragmentCount; i++)
		{
			GameObject gameObject = new GameObject($"fragment_{i}");
			StaticMovieClipBehaviour staticMovieClipBehaviour = gameObject.AddComponent<StaticMovieClipBehaviour>();
			// Initial depths step down by 5 from 70; with six pieces they are 70, 65, 60, 55, 50
			// and 45.
			staticMovieClipBehaviour.gameObject.transform.position = new Vector3(0f, 0f, 70 - i * 5);
			staticMovieClipBehaviour.swf = $"Flash/Animals/Storage/AnimalsStorage_{_ab.Name}.swf";
			staticMovieClipBehaviour.symbolName = _ab.Name;
			staticMovieClipBehaviour.Awake();
			staticMovieClipBehaviour.movieClip.stopAll();
			staticMovieClipBehaviour.drawScale = new Vector2(R.scale * _animalScale, R.scale * _animalScale);
			staticMovieClipBehaviour.drawScale *= R.interScreenScale;
			staticMovieClipBehaviour.calcOthoScale(_mcocb.camera);
			staticMovieClipBehaviour.Awake();
			staticMovieClipBehaviour.movieClip.name = _ab.Name;
			staticMovieClipBehaviour.movieClip.gotoAndStop("base");
			Rectangle bounds = staticMovieClipBehaviour.movieClip.getBounds(staticMovieClipBehaviour.movieClip);
			Vector2 sourceSize = staticMovieClipBehaviour.movieClip.GetSourceSize();
			bounds.width = sourceSize.x;
			bounds.height = sourceSize.y;
			// Bounds edges are rescaled by the ratio of source size to displayed size, into the
			// units of sourceSize.
			float num = bounds.left * (sourceSize.x / staticMovieClipBehaviour.movieClip.width);
			float num2 = bounds.right * (sourceSize.x / staticMovieClipBehaviour.movieClip.width);
			float num3 = bounds.top * (sourceSize.y / staticMovieClipBehaviour.movieClip.height);
			float num4 = bounds.bottom * (sourceSize.y / staticMovieClipBehaviour.movieClip.height);
			float num5 = 0f;
			// Both branches compute (|right| - |left|) / 2, half the clip's horizontal asymmetry;
			// for example left -100 and right 300 give a shift of 100.
			if (Mathf.Abs(num) > Mathf.Abs(num2))
			{
				num5 = (Mathf.Abs(num2) - Mathf.Abs(num)) / 2f;
			}
			else
			{
				num5 = (0f - Mathf.Abs(num) + Mathf.Abs(num2)) / 2f;
			}
			float num6 = 0f;
			// Same for y: both branches give (|bottom| - |top|) / 2.
			if (Mathf.Abs(num3) > Mathf.Abs(num4))
			{
				num6 = (0f - Mathf.Abs(num3) + Mathf.Abs(num4)) / 2f;
			}
			else
			{
				num6 = (Mathf.Abs(num4) - Mathf.Abs(num3)) / 2f;
			}
			// A cell of the grid laid over the source area, shifted by the asymmetry. With 6
			// pieces in 2 columns (3 rows), i = 3 is column 1, row 1: x = -w/2 + dx + w/2, y =
			// -h/2 + dy + h/3, size w/2 by h/3.
			Rect rect = new Rect((float)(-sourceSize.x / 2.0) + num5 + (float)(i % _horizFragmentCount) * sourceSize.x / (float)_horizFragmentCount, (float)(-sourceSize.y / 2.0) + num6 + (float)(i / _horizFragmentCount) * sourceSize.y / (float)(_fragmentCount / _horizFragmentCount), sourceSize.x / (float)_horizFragmentCount, sourceSize.y / (float)(_fragmentCount / _horizFragmentCount));
			// The cell's corners in global coordinates are set on the clip shader as _LeftTopPoint
			// and _RightBottomPoint.
			Vector2 vector = staticMovieClipBehaviour.movieClip.localToGlobal(new Vector2(rect.x, rect.y));
			Vector2 vector2 = staticMovieClipBehaviour.movieClip.localToGlobal(new Vector2(rect.x + rect.width, rect.y + rect.height));
            for (int j = 0; j < gameObject.renderer.materials.Length; j++)
            {
                Material material = gameObject.renderer.materials[j];
                material.shader = _clipMat.shader;
                material.SetVector("_LeftTopPoint", new Vector4(vector.x, vector.y, 0f, 0f));
                material.SetVector("_RightBottomPoint", new Vector4(vector2.x, vector2.y, 0f, 0f));
                gameObject.renderer.materials[j] = material;
            }
			AnimalFragment animalFragment = new AnimalFragment();
			animalFragment.visibleRect = rect;
			animalFragment.go = gameObject;
			animalFragment.z = animalFragment.go.transform.position.z;
            // Loose pieces start at 95% size.
            animalFragment.go.transform.localScale = new Vector3(animalFragment.go.transform.localScale.x * _scaleRange, 
                                                                 animalFragment.go.transform.localScale.y * _scaleRange, 
                                                                 animalFragment.go.transform.localScale.z);
			if (_lstFragments == null)
			{
				_lstFragments = new List<AnimalFragment>();
			}
			_lstFragments.Add(animalFragment);
		}
		// Exclusion indices refer to the unshuffled grid order and must be below the cell count;
		// each excluded piece is destroyed and _fragmentCount lowered to match.
		int[] excludeFrag = GetExcludeFrag();
		List<AnimalFragment> list = new List<AnimalFragment>();
		if (excludeFrag != null)
		{
			for (int i2 = 0; i2 < excludeFrag.Length; i2++)
			{
				AnimalFragment item = _lstFragments[excludeFrag[i2]];
				list.Add(item);
			}
		}
		foreach (AnimalFragment item2 in list)
		{
			Object.Destroy(item2.go);
			_lstFragments.Remove(item2);
			_fragmentCount--;
		}
		list.Clear();
		list = null;
		// Shuffling sets the placement order, which TestIntersection also uses to tell which
		// pieces are already placed.
		Shuffle(_lstFragments);
		float num7 = R.scale * _animalScale;
		foreach (AnimalFragment lstFragment in _lstFragments)
		{
			// Up to 100 random positions are tried per piece; if every try overlaps, the last
			// position stays.
			int num8 = 100;
			for (bool flag = true; num8 > 0 && flag; num8--)
			{
				int x;
				if (lstFragment.visibleRect.x < 0f)
				{
					// The ranges keep pieces inside the screen and leave the top 80 * R.scale band
					// free; cells left of or above the clip centre get different margins.
					x = _rand.Next((int)(0f - R.screenWidth) / 2 + (int)(lstFragment.visibleRect.width * num7 * (float)_horizFragmentCount / 2f), (int)R.screenWidth / 2 - (int)((float)(lstFragment.visibleRect.width * num7 * (float)_horizFragmentCount) / 4f));
				}
				else
				{
					x = _rand.Next((int)(0f - R.screenWidth) / 2, (int)R.screenWidth / 2 - (int)(lstFragment.visibleRect.width * num7));
				}
				int y;
				if (lstFragment.visibleRect.y < 0f)
				{
					y = _rand.Next((int)(0f - R.screenHeight) / 2 + (int)((float)(lstFragment.visibleRect.height * num7 * (float)(_fragmentCount / _horizFragmentCount)) / 4f), (int)R.screenHeight / 2 - (int)(80f * R.scale) - (int)((float)(lstFragment.visibleRect.height * num7 * (float)(_fragmentCount / _horizFragmentCount)) / 2f));
				}
				else
				{
					y = _rand.Next((int)(0f - R.screenHeight) / 2 + (int)(lstFragment.visibleRect.height * num7 * (float)_horizFragmentCount / 2f), (int)R.screenHeight / 2 - (int)(80f * R.scale));
				}
				lstFragment.go.transform.position = new Vector3(x, y, lstFragment.go.transform.position.z);
				flag = TestIntersection(lstFragment);
			}
		}
		// Restores ascending z order after shuffling.
		_lstFragments.Sort(CompareByZ);
	}

	/// <summary>
	/// Hint: a hand taps a random loose piece, carries a clipped copy of it to the screen point of
	/// the world origin, releases it and moves off. ChangeUIBlocked is called here and also handed
	/// to HelpingHand as its callback.
	/// </summary>
	protected override void StartHelpingHand()
	{
		base.StartHelpingHand();
		// Nothing to hint once every piece is placed.
		if (_lstFragments == null || _lstFragments.Count == 0)
		{
			return;
		}
		Utils.instance.ChangeUIBlocked();
		Vector2 initposition = new Vector2(0f, R.screenHeight / R.scale / 2f);
		HelpingHand helpingHand = new HelpingHand(Utils.instance.ChangeUIBlocked, initposition, _uiLayer);
		AnimalFragment randomItem = _lstFragments.GetRandomItem();
		StaticMovieClipBehaviour component = randomItem.go.GetComponent<StaticMovieClipBehaviour>();
		float num = R.scale * _animalScale;
		Camera camera = _mcocb.camera;
		Vector3 position = randomItem.go.transform.position;
		float x = position.x;
		Vector2 center = randomItem.visibleRect.center;
		// Centre of the visible cell in world units, with y negated before it is projected to
		// screen points.
		float x2 = x + center.x * num;
		Vector3 position2 = randomItem.go.transform.position;
		float y = position2.y;
		Vector2 center2 = randomItem.visibleRect.center;
		float y2 = 0f - (y - center2.y * num);
		Vector3 position3 = randomItem.go.transform.position;
		Vector2 vector = (Vector2)camera.WorldToScreenPoint(new Vector3(x2, y2, position3.z));
		// Dividing by R.scale brings screen points into the UI layer's unscaled units, as with the
		// other positions here.
		vector /= R.scale;
		HelpingHand.State state0 = new HelpingHand.State
		{
			name = "state1",
			endPosition = vector,
			time = 0.5f,
			callback = helpingHand.PlayHandTap
		};
		HelpingHand.State state1 = new HelpingHand.State
		{
			name = "state01",
			endPosition = vector,
			time = 0.1f,
			delay = 0.2f
		};
		MovieClip movieClip = Utils.instance.MovieClips.GetMovieClip("Flash/Animals/Static/Static_animals.swf", _ab.name, MovieClipUtils.ScaleType.None);
		// The static clip gets 4 times the piece's relative draw scale, and its clip rectangle is
		// the cell divided by the same 4.
		movieClip.SetScale(component.drawScale.x / R.scale * 4f);
		movieClip.clipRect = new Rect(randomItem.visibleRect.x / 4f, randomItem.visibleRect.y / 4f, randomItem.visibleRect.width / 4f, randomItem.visibleRect.height / 4f);
		movieClip.hasClipRect = true;
		Vector2 vector2 = (Vector2)_mcocb.camera.WorldToScreenPoint(new Vector3(randomItem.go.transform.position.x, 0f - randomItem.go.transform.position.y, randomItem.go.transform.position.z));
		vector2 /= R.scale;
		movieClip.x = vector2.x;
		movieClip.y = vector2.y;
		Vector2 vector3 = (Vector2)_mcocb.camera.WorldToScreenPoint(new Vector3(0f, 0f, 0f));
		vector3 /= R.scale;
		Vector2 vector4 = (Vector2)_mcocb.camera.WorldToScreenPoint(new Vector3(randomItem.visibleRect.center.x * num, randomItem.visibleRect.center.y * num, randomItem.go.transform.position.z));
		vector4 /= R.scale;
		// hoScale 1.0526316 is 1 / 0.95, the inverse of _scaleRange; state3 uses 0.95 itself.
		HelpingHand.State state2 = new HelpingHand.State
		{
			name = "state2",
			endPosition = vector4,
			time = 0.75f,
			helpingObject = movieClip,
			hsEndPosition = vector3,
			hoScale = 1.0526316f,
			callback = helpingHand.PlayHandUntap
		};
		HelpingHand.State state3 = new HelpingHand.State
		{
			time = 0.1f,
			endPosition = vector4,
			name = "state3",
			delay = 0.2f,
			helpingObject = movieClip,
			hsEndPosition = vector3,
			hoScale = 0.95f
		};
		HelpingHand.State state4 = new HelpingHand.State
		{
			time = 0.5f,
			endPosition = new Vector2(vector4.x + 300f * R.scale, vector4.y + 300f * R.scale * R.targetSwfAspect),
			name = "state4",
			helpingObject = movieClip,
			hsEndPosition = vector3
		};
		helpingHand.AddDelayState();
		helpingHand.AddState(state0);
		helpingHand.AddState(state1);
		helpingHand.AddState(state2);
		helpingHand.AddState(state3);
		helpingHand.AddState(state4);
		helpingHand.Start();
	}

	/// <summary>
	/// Returns true when the piece's scaled cell overlaps a piece before it in the list. The loop
	/// stops at the first overlap, or on reaching a piece at or after testAf's index, so only
	/// pieces already positioned by CreateGameLayer's in-order loop are checked.
	/// </summary>
	private bool TestIntersection(AnimalFragment testAf)
	{
		bool result = false;
		Vector2 visibleRectCoord = testAf.GetVisibleRectCoord();
		float num = R.scale * _animalScale;
		foreach (AnimalFragment lstFragment in _lstFragments)
		{
			Vector2 visibleRectCoord2 = lstFragment.GetVisibleRectCoord();
			if (_lstFragments.IndexOf(lstFragment) < _lstFragments.IndexOf(testAf))
			{
				if (visibleRectCoord2.x + lstFragment.visibleRect.width * num < visibleRectCoord.x || visibleRectCoord2.x > visibleRectCoord.x + testAf.visibleRect.width * num || visibleRectCoord2.y + lstFragment.visibleRect.height * num < visibleRectCoord.y || visibleRectCoord2.y > visibleRectCoord.y + testAf.visibleRect.height * num)
				{
					continue;
				}
				result = true;
			}
			break;
		}
		return result;
	}

	/// <summary>
	/// Grid per level: Easy and any other type give 2 x 2, Medium 2 columns by 3 rows, Hard 3 x 3.
	/// </summary>
	private void SetFragmentCount()
	{
		switch (_levelType)
		{
		case LevelType.Easy:
			_fragmentCount = 4;
			_horizFragmentCount = 2;
			break;
		case LevelType.Medium:
			_fragmentCount = 6;
			_horizFragmentCount = 2;
			break;
		case LevelType.Hard:
			_fragmentCount = 9;
			_horizFragmentCount = 3;
			break;
		default:
			_fragmentCount = 4;
			_horizFragmentCount = 2;
			break;
		}
	}

	/// <summary>
	/// In-place Fisher–Yates shuffle: it walks from the last index down and swaps each slot with a
	/// random index at or below it; lists of 0 or 1 items stay unchanged.
	/// </summary>
	private void Shuffle<T>(List<T> a)
	{
		System.Random random = new System.Random();
		int num = a.Count - 1;
		while (num > 0)
		{
			int num2 = random.Next(0, num + 1);
			T value = a[num];
			a[num] = a[num2];
			a[num2] = value;
			num--;
		}
	}

	/// <summary>
	/// Orders pieces by ascending z, so lower depths come first.
	/// </summary>
	private int CompareByZ(AnimalFragment x, AnimalFragment y)
	{
		// Equal z values, as an item compared with itself, give 0.
		if (x.go.transform.position.z < y.go.transform.position.z)
		{
			return -1;
		}
		if (x.go.transform.position.z > y.go.transform.position.z)
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Moves the held piece so the press offset stays under the pointer, then clamps it so the
	/// visible cell stays within ±R.screenWidth/2 and ±R.screenHeight/2. GetVisibleRectCoord must
	/// run after the move, because the clamps use the topLeft it refreshes.
	/// </summary>
	private void Drag(Vector2 epsilon)
	{
		float num = R.scale * _animalScale;
		Vector3 position = _activeAf.go.transform.position;
		Vector3 vector = (_activeAf.go.transform.position = new Vector3(_downPoint.x - _epsilon.x, _downPoint.y - _epsilon.y, _activeAf.go.transform.position.z));
		float x = vector.x;
		float y = vector.y;
		Vector2 visibleRectCoord = _activeAf.GetVisibleRectCoord();
		if (visibleRectCoord.x + _activeAf.visibleRect.width * num > R.screenWidth / 2f)
		{
			// Example: screen 1024 wide, scaled cell width 200, topLeft.x -100 gives x = 512 - 200
			// + 100 = 412, so the cell spans 312 to 512.
			x = R.screenWidth / 2f - _activeAf.visibleRect.width * num - _activeAf.topLeft.x;
		}
		if (visibleRectCoord.x < (0f - R.screenWidth) / 2f)
		{
			x = (0f - R.screenWidth) / 2f - _activeAf.topLeft.x;
		}
		// The top edge is the corner's y, and the bottom edge is that minus the scaled height.
		if (visibleRectCoord.y > R.screenHeight / 2f)
		{
			y = R.screenHeight / 2f - _activeAf.topLeft.y;
		}
		if (visibleRectCoord.y - _activeAf.visibleRect.height * num < (0f - R.screenHeight) / 2f)
		{
			y = (0f - R.screenHeight) / 2f + _activeAf.visibleRect.height * num - _activeAf.topLeft.y;
		}
		vector = new Vector3(x, y, position.z);
		_activeAf.go.transform.position = vector;
	}

	/// <summary>
	/// Brings af to the front after a missed drop. The smallest current depth becomes the base, and
	/// each loose piece gets base + 5 × its index; af is at index 0 because Update sorted while it
	/// was lifted. Example: three pieces with smallest depth 45 end at 45, 50 and 55, with af at
	/// 45.
	/// </summary>
	private void SetOnTop(AnimalFragment af)
	{
		// 150 is the background's depth, so any piece lowers it.
		float num = 150f;
		foreach (AnimalFragment lstFragment in _lstFragments)
		{
			if (lstFragment.go.transform.position.z < num)
			{
				num = lstFragment.go.transform.position.z;
			}
		}
		af.go.transform.position = new Vector3(af.go.transform.position.x, af.go.transform.position.y, num);
		foreach (AnimalFragment lstFragment2 in _lstFragments)
		{
			lstFragment2.go.transform.position = new Vector3(lstFragment2.go.transform.position.x, lstFragment2.go.transform.position.y, num + (float)_lstFragments.IndexOf(lstFragment2) * 5f);
		}
		// The final sort keeps list order equal to depth order.
		_lstFragments.Sort(CompareByZ);
	}

	/// <summary>
	/// Clears the round (loose and placed pieces, counters, main layer, win clip and silhouettes)
	/// before the base restart runs.
	/// </summary>
	protected override void RestartGame()
	{
		if (_lstFragments != null)
		{
			foreach (AnimalFragment lstFragment in _lstFragments)
			{
				Object.Destroy(lstFragment.go);
			}
			_lstFragments.Clear();
			_lstFragments = null;
		}
		if (_lstFragmentForRemove != null)
		{
			foreach (AnimalFragment lstFragmentForRemove in _lstFragmentForRemove)
			{
				Object.Destroy(lstFragmentForRemove.go);
			}
			_lstFragmentForRemove.Clear();
			_lstFragmentForRemove = null;
		}
		_sucFragments = 0;
		_downPoint = Vector2.zero;
		_stage.removeChild(_mainLayer);
		_mainLayer = null;
		_isGameStarted = false;
		if (_winGo != null)
		{
			Object.Destroy(_winGo);
		}
		if (pattern != null)
		{
			// DestroyImmediate removes the objects at once, so a pattern != null check later in
			// this frame already sees null.
			Object.DestroyImmediate(pattern);
		}
		if (backPattern != null)
		{
			Object.DestroyImmediate(backPattern);
		}
		base.RestartGame();
	}

	/// <summary>
	/// Cells the animal leaves out at the current level; null when its list for that level is
	/// missing or empty.
	/// </summary>
	private int[] GetExcludeFrag()
	{
		int[] result = null;
		switch (_levelType)
		{
		case LevelType.Easy:
			if (_ab.puzzleFragments.easy != null && _ab.puzzleFragments.easy.Length > 0)
			{
				result = _ab.puzzleFragments.easy;
			}
			break;
		case LevelType.Medium:
			if (_ab.puzzleFragments.medium != null && _ab.puzzleFragments.medium.Length > 0)
			{
				result = _ab.puzzleFragments.medium;
			}
			break;
		case LevelType.Hard:
			if (_ab.puzzleFragments.hard != null && _ab.puzzleFragments.hard.Length > 0)
			{
				result = _ab.puzzleFragments.hard;
			}
			break;
		default:
			break;
		}
		return result;
	}

	/// <summary>
	/// Tries up to 20 random animals from the same area and keeps the first one that differs from
	/// the current animal; if none does, the animal stays the same.
	/// </summary>
	protected override void StartWin()
	{
		for (int i = 20; i > 0; i--)
		{
			AnimalBase randomAnimalByArea = R.animals.GetRandomAnimalByArea(_ab.area);
            if (randomAnimalByArea != _ab)
			{
				_ab = randomAnimalByArea;
				break;
			}
		}

        // Raises the win tally that Start uses to narrow the snap radius.
        _winCount++;

		base.StartWin();
	}

	/// <summary>
	/// Releases the renderers and objects of the silhouettes, background and win clip, drops the
	/// piece lists, then unloads unused assets and forces a garbage collection.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		Object.Destroy(_mcocb);
		_ab = null;
		if (pattern != null)
		{
			if (pattern.renderer != null)
			{
				Object.Destroy(pattern.renderer);
			}
			Object.Destroy(pattern);
		}
		if (mcb != null)
		{
			if (mcb.renderer != null)
			{
				Object.Destroy(mcb.renderer);
			}
			Object.Destroy(mcb);
		}
		if (backPattern != null)
		{
			if (backPattern.renderer != null)
			{
				Object.Destroy(backPattern.renderer);
			}
			Object.Destroy(backPattern);
		}
		if (_bg != null)
		{
			if (_bg.renderer != null)
			{
				Object.Destroy(_bg.renderer);
			}
			Object.Destroy(_bg);
		}
		if (_lstFragments != null)
		{
			_lstFragments.ClearAndTrim();
			_lstFragments = null;
		}
		if (_lstFragmentForRemove != null)
		{
			_lstFragmentForRemove.ClearAndTrim();
			_lstFragmentForRemove = null;
		}
		_activeAf = null;
		if (_winGo != null)
		{
			Object.Destroy(_winGo);
		}
		Resources.UnloadUnusedAssets();
		GC.Collect();
		GC.WaitForPendingFinalizers();
	}
}
