/*
 * Shows a horizontal carousel of animal items that the player drags or steps through with
 * prev/next buttons; tapping the centered item loads _nexLevel with that animal chosen. Start
 * builds the background, game and UI layers, and subclasses supply the animals through GetAnimals
 * and the per-animal objects through CreateItem. Update turns pointer input into drag distance,
 * and Swipe moves the on-screen items. When an edge item becomes the new center, AddItem brings in
 * the next item on that side, and ClearActivGOs parks the far ones at x -10000. _centerGo is the
 * item currently at or nearest the middle, and most steps work relative to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using UnityEngine;

public class GameWithAnimalSelect : MonoBehaviour
{
    protected Stage _stage;
    protected Layer _mainLayer;
    protected Layer _backLayer;
    protected Layer _gameLayer;
    protected Layer _uiLayer;
    protected GameObject _go;
    /// <summary>
    /// Filled by subclasses in CreateItem; it is indexed with GetRealAnimalIndex, which wraps by
    /// _lstAnimals.Count, so it needs one entry per animal in the same order.
    /// </summary>
    protected List<GameObject> _lstItems = new List<GameObject>();
    protected float an;
    /// <summary>
    /// Gap between neighbouring items; multiplied by R.scale once in Start.
    /// </summary>
    private float _range = 25f;
    protected MovieClip _backMc;
    protected List<AnimalBase> _lstAnimals;
    
    /// <summary>
    /// Unscaled item size, zero after Start; spacing and tap hit tests multiply it by R.scale.
    /// </summary>
    protected Vector2 _sizeOfPaper;
    /// <summary>
    /// Items currently placed on screen: the center plus its neighbours. The other items are parked
    /// at x -10000.
    /// </summary>
    private List<GameObject> _lstActiveGo;
    protected bool _isMouseDown;
    protected Vector2 _downPoint;
    protected Vector2 _nowMousePos;
    /// <summary>
    /// Minimum horizontal pointer travel, scaled by R.scale, before a press counts as a drag rather
    /// than a tap.
    /// </summary>
    protected float _epsilon;
    /// <summary>
    /// Pointer movement gathered since the last Swipe call; Swipe applies it to the items and
    /// zeroes it.
    /// </summary>
    protected float _swipeSum;

    /// <summary>
    /// Its sign gives the drag direction (positive is rightward). For a snap it is overwritten with
    /// the offset that brings _centerGo to x 0.
    /// </summary>
    protected float _currSwipeDist;

    protected bool _isFullMoving;

    /// <summary>
    /// Speed of the latest drag step, in pixels per second; on release it separates a slow drag
    /// from a fling.
    /// </summary>
    protected float _swipeSpeed;

    protected GameObject _centerGo;

    protected bool _isMoving;

    protected AnimalBase.AreaENum _area;

    [SerializeField]
    protected string _nexLevel;
    [SerializeField]
    protected string _backSwf;
    [SerializeField]
    protected string _backSymbol;
    [SerializeField]
    protected string _title;
    [SerializeField]
    protected string _prevLevel;

    protected MovieClipOverlayCameraBehaviour mcocb;

    /// <summary>
    /// True while a button-started snap runs; it blocks mouse handling and repeat clicks until
    /// Swipe clears it at the end of the snap.
    /// </summary>
    private bool _swipeByBtn;

    protected virtual void Awake()
    {
        Application.targetFrameRate = 30;            // unity optimization 
        QualitySettings.vSyncCount = 1;         // unity optimization
    }

    protected virtual void Start()
    {
		MovieClipOverlayCameraBehaviour.overlayCameraName = "MainCamera" ;
		mcocb = GameObject.Find("MainCamera").GetComponent(typeof(MovieClipOverlayCameraBehaviour)) as MovieClipOverlayCameraBehaviour;
		
		if(mcocb != null)
		{
			R.soundManager.AddAndPlay(Ext.Localize("coloring_back"),true,true,SoundType.SoundTypes.Music);

            _area = R.currentArea;

            // With R.scale 2 the drag threshold becomes 20 and the item gap 50.
            _epsilon = 10f*R.scale;
            _range = _range*R.scale;
            _sizeOfPaper = new Vector2(0, 0);
            an = 2f*R.scale;
            
            _stage = mcocb.stage;
            _mainLayer = new Layer("main", LayerType.MainLayer);
            _stage.addChild(_mainLayer);
            // The background is built first because CreateUILayer reads placeholder children from
            // _backMc.
            CreateBackLayer();
            CreateGameLayer();
            CreateUILayer();
		}
		else
		{
            D.LogError("[GameWithAnimalSelect] Not movieclipcamera");
			return;
		}

		// Tells the loading screen, if present, that this scene has finished setting up.
		GameObject go = GameObject.Find("MainCameraLoading");
		if(go != null)
		{
			LoadingLevel LL = (go.GetComponent(typeof(LoadingLevel)) as LoadingLevel);
			LL.isLoadingCompleted = true;
		}
    }

    protected virtual void Update()
    {
        // Ignored while a button-started snap is running.
        if (Input.GetKeyDown ("mouse 0")  && !_swipeByBtn)
        {
            _isMouseDown = true;
            _downPoint = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            // Shifts the pointer to screen-centered coordinates, which the item positions share
            // because the camera is centered on the origin. The press only plays a tap sound when
            // it falls inside the centered item's box.
            float x = Input.mousePosition.x - R.screenWidth / 2f;
            float  y = Input.mousePosition.y - R.screenHeight / 2f;
            if (_centerGo.transform.position.x > x- _sizeOfPaper.x*R.scale/2f)
            {
                if (_centerGo.transform.position.x <  x + _sizeOfPaper.x*R.scale/2f)
                {
                    if (_centerGo.transform.position.y > y - _sizeOfPaper.y*R.scale/2f)
                    {
                        if (_centerGo.transform.position.y < y + _sizeOfPaper.y*R.scale/2f)
                        {
                            R.soundManager.AddAndPlay(Ext.Localize("ui_tap"),false,false,SoundType.SoundTypes.Sound,true);
                        }
                    }
                }
            }
        }
        if (_isMouseDown)
        {
            _nowMousePos =  new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            var dx = _nowMousePos.x - _downPoint.x;
            // Small moves are ignored until the pointer is more than _epsilon from the press
            // point. After that every frame counts, and _downPoint moves along so dx is the
            // per-frame step.
            if (_isMoving || Mathf.Abs(dx) > _epsilon)
            {
                _isMoving = true;
                _currSwipeDist += dx;
                _swipeSum += dx;
                _downPoint = _nowMousePos;
                // For example, 20 px in a 1/30 s frame gives 600 px/s, which is the fling
                // threshold at scale 1.
                _swipeSpeed = Mathf.Abs(dx)/Time.deltaTime;
            }
        }
        // During a snap Swipe animates toward the target; otherwise the items follow the pointer
        // only while dragging.
        if (_isFullMoving == false)
        {
            if (_isMoving == true)
            {
                Swipe(Time.deltaTime, false);
            }  
        }
        else
        {
            Swipe(Time.deltaTime, true);
        }

        if (Input.GetKeyUp("mouse 0") && !_swipeByBtn)
        {
            if (_isMoving == true)
            {
                //case 1: not full swipe - just reset position
                if (_swipeSpeed < 600f*R.scale && (Mathf.Abs(Vector3.zero.x - _centerGo.transform.position.x) < 300f*R.scale) || _swipeByBtn == true)
                {
                    if (_currSwipeDist > 0f)
                    {
                        // _currSwipeDist now holds the distance that brings the current center
                        // back to x 0, and its sign tells Swipe which way to move.
                        _currSwipeDist = Vector3.zero.x - _centerGo.transform.position.x;
                        AddItem(true);
                    }
                    else
                    {
                        _currSwipeDist = Vector3.zero.x - _centerGo.transform.position.x;
                        AddItem(false);
                    }
                    _isFullMoving = true;
                }
                else//case 2 - full swipe
                {
                    // In a fling, a rightward drag makes the leftmost active item the new center.
                    // For example, with items at -300, 0 and 300 dragged right by 200, the item
                    // now at -100 becomes center with 100 left to travel.
                    if (_currSwipeDist > 0f)
                    {
                        _centerGo = _lstActiveGo[GetLeftRigthIndex(true)];
                        _currSwipeDist = Vector3.zero.x - _centerGo.transform.position.x;
                        AddItem(true);
                    }
                    else
                    {
                        _centerGo = _lstActiveGo[GetLeftRigthIndex(false)];
                        _currSwipeDist = Vector3.zero.x - _centerGo.transform.position.x;
                        AddItem(false);
                    }
                    _isFullMoving = true;
                }
            }
            else if (_isMouseDown)
            {
                _isMoving = false;
                _isMouseDown = false;
                float x = Input.mousePosition.x - R.screenWidth / 2f;
                float  y = Input.mousePosition.y - R.screenHeight / 2f;
                if (_centerGo.transform.position.x > x- _sizeOfPaper.x*R.scale/2f)
                {
                    if (_centerGo.transform.position.x <  x + _sizeOfPaper.x*R.scale/2f)
                    {
                        if (_centerGo.transform.position.y > y - _sizeOfPaper.y*R.scale/2f)
                        {
                            if (_centerGo.transform.position.y < y + _sizeOfPaper.y*R.scale/2f)
                            {
                                LoadLevel(_centerGo.name);
                            }
                        }
                    }
                }
            }
            // Press state is cleared on every release so the next press starts fresh.
            _isMoving = false;
            _isMouseDown = false;
            _isMoving = false;
        }
    }

    protected virtual void OnEnable()
    {
        // The hardware back button loads _prevLevel while this component is enabled; OnDisable
        // removes the handler.
        AppManager.HardBackClickedEvent += OnHardBackClicked;
    }

    protected virtual void OnDisable()
    {
        AppManager.HardBackClickedEvent -= OnHardBackClicked;
    }

    protected virtual void OnHardBackClicked(object sender, HardBackClickedEventArgs args)
    {
        R.nextLoadLevel = _prevLevel;
        Utils.instance.LoadLevel(MovieClipOverlayCameraBehaviour.instance);
    }

    protected virtual void CreateBackLayer()
    {
        // Setting the orthographic size to half the screen height makes one world unit equal one
        // screen pixel vertically.
        mcocb.camera.orthographicSize = R.screenHeight / 2f;
        GameObject go = new GameObject("bg");
        MovieClipBehaviour MCB = go.AddComponent<MovieClipBehaviour>();
        
        MCB.swf = _backSwf;
        RegisterForUnload(_backSwf);
        MCB.symbolName = _backSymbol;
        MCB.drawScale = new Vector2(R.scale, R.scale);
        MCB.calcOthoScale(mcocb.camera);
        // Anchors the background at the top-left screen corner, at depth 150.
        MCB.transform.position = mcocb.camera.ScreenToWorldPoint(new Vector3(0, Screen.height, 150));
		
        MCB.Awake();
        _backMc = MCB.movieClip;

        // The background symbol must contain a "title" text field; it gets the font for the active
        // language and the localized title.
        TextField txt = _backMc.getChildByName<TextField>("title");
		Utils.instance.Fonts.LoadFontTextures(Localization.activeLanguage);
		txt.textFormat = Utils.instance.Fonts.Find ( txt.textFormat );
        txt.text = Ext.Localize(_title);
    }
    protected virtual void CreateUILayer()
    {
        _uiLayer = new Layer("uiLayer", LayerType.UILayer);
        // Children named "btn_..." are placeholders: a real button is created at their position.
        // Prev/next buttons come from R.buttons and step the carousel; the others come from
        // coloring_2.swf with press, release and click handlers.
        for (int i = 0; i < _backMc.numChildren; i++)
        {
            var mc = _backMc.getChildAt<MovieClip>(i);
            
            if (mc != null && !string.IsNullOrEmpty(mc.name))
            {
                if (mc.name.StartsWith("btn_"))
                {
                    MovieClip btn = null;

                    if (mc.name.ToLower().Contains("prev") || mc.name.ToLower().Contains("next"))
                    {
                        btn = R.buttons.GetButtonByName(mc.name.Replace("btn_",string.Empty)).GetMovieClip();
                        if (mc.name.Contains("prev"))
                        {
                            btn.addEventListener(MouseEvent.CLICK, OnBtnPrevClick);
                        }
                        else
                            btn.addEventListener(MouseEvent.CLICK, OnBtnNextClick);
                    }
                    else
                    {
                        btn = Utils.instance.MovieClips.GetMovieClip("Flash/Games/Coloring/coloring_2.swf", mc.name, MovieClipUtils.ScaleType.UIElement);
                        RegisterForUnload("Flash/Games/Coloring/coloring_2.swf");
                        btn.addEventListener(MouseEvent.MOUSE_DOWN, OnBtnDown);
                        btn.addEventListener(MouseEvent.MOUSE_UP, OnBtnLeaveAndUp);
                        btn.addEventListener(MouseEvent.CLICK, OnBtnClick);
                    }

                    btn.x = mc.x;
                    btn.y = mc.y;
                    btn.name = mc.name.Replace("btn_", string.Empty);
                    btn.buttonMode = true;
                    btn.mouseChildrenEnabled = false;
                    btn.gotoAndStop("button");
                    _uiLayer.AddMovieClip(btn);

                    // Prev/next buttons are moved to mid-screen height but keep the placeholder's
                    // x.
                    if (mc.name.Contains("prev") || mc.name.Contains("next"))
                    {
                        Ext.SetPositionOnScreen(btn, 0, (Screen.height / 2));
                        btn.x = mc.x;
                    }
                }
                
            }
        }
        _mainLayer.AddChildLayer(_uiLayer);
    }
    /// <summary>
    /// Wraps an index into 0..Count-1. With 5 animals, -1 gives 4, 5 gives 0 and 7 gives 2. A
    /// negative input is wrapped by adding Count once, so it must not be below -Count.
    /// </summary>
    protected virtual int GetRealAnimalIndex(int input)
    {
        if (input < 0)
            return input + _lstAnimals.Count;
        else
            return input % _lstAnimals.Count;

    }
    /// <summary>
    /// Creates every item parked at x -10000, then places three items. The first becomes the center
    /// at x 0, the last sits to its left and the second to its right. With width 300, scale 1 and
    /// gap 25, the neighbours land at -325 and 325.
    /// </summary>
    protected virtual void CreateGameLayer()
    {
        GetAnimals();
        foreach (AnimalBase animalBase in _lstAnimals)
        {
           CreateItem(animalBase, -10000f);
        }
        _lstActiveGo = new List<GameObject>();
        int[] points = new[] {0, -1, 1};
        foreach (int i in points)
        {
            GameObject go = _lstItems[GetRealAnimalIndex(i)];
            float x = 0f;
            if (i != 0)
            {
                x = (_sizeOfPaper.x * R.scale + _range) * (i / Mathf.Abs(i));
            }
            else
            {
                _centerGo = go;
            }
            go.transform.position = new Vector3(x, go.transform.position.y, go.transform.position.z);
            _lstActiveGo.Add(go);
        }
    }

    void TextClick(CEvent e)
    {
    }
    protected virtual void CreateItem(AnimalBase ab, float xOffset)
    {
        
    }
    protected virtual MovieClipBehaviour CreatePaper(AnimalBase ab, GameObject wrapper)
    {
        // The paper goes inside the animal's wrapper at local z 100, and its draw scale also
        // includes R.interScreenScale.
        GameObject paperObject = new GameObject("paper_"+ ab.Name.ToLower());
        paperObject.transform.parent = wrapper.transform;
        paperObject.transform.localPosition = new Vector3(0f, 0f, 100f);
        MovieClipBehaviour mc = paperObject.AddComponent<MovieClipBehaviour>();
        mc.swf = "Flash/Games/Coloring/coloring_2.swf";
        RegisterForUnload(mc.swf);
        mc.symbolName = "paper";
        mc.drawScale = new Vector2(R.scale, R.scale);
        mc.drawScale *= R.interScreenScale;
        mc.calcOthoScale(mcocb.camera);
        mc.Awake();
        return mc;
    }
    protected virtual MovieClipBehaviour CreateAnimal(AnimalBase ab, GameObject wrapper, Vector2 paperSize)
    {
        return new MovieClipBehaviour();
    }


    protected virtual void Swipe(float deltaTime, bool isFull)
    {
        if (isFull)
        {
            // The step is computed from the fixed remaining distance, so motion is linear. For
            // example, 100 to go at 1/30 s per frame moves about 16.7 per frame and finishes in
            // about 6 frames.
            float dist = _currSwipeDist*5f* deltaTime;
            if (_currSwipeDist > 0f)
            {
                // When the next step would pass x 0, it is cut to land exactly there and the snap
                // ends.
                if (_centerGo.transform.position.x + dist > Vector2.zero.x)
                {
                    dist = Vector3.zero.x - _centerGo.transform.position.x;
                    _isFullMoving = false;
                }
            }
            else
            {
                if (_centerGo.transform.position.x + dist < Vector2.zero.x)
                {
                    dist = Vector3.zero.x - _centerGo.transform.position.x;
                    _isFullMoving = false;
                }
            }

            foreach (GameObject go in _lstActiveGo)
            {
                go.transform.position = new Vector3(go.transform.position.x + dist, go.transform.position.y, go.transform.position.z);
            }
            // After a snap, distant items are parked and all drag state is reset, which also
            // unlocks the prev/next buttons.
            if (_isFullMoving == false)
            {
                ClearActivGOs();
                _swipeSum = 0;
                _currSwipeDist = 0f;
                _isMouseDown = false;
                _downPoint = Vector2.zero;
                _swipeByBtn = false;
            }
        }
        else
        {
            if (_currSwipeDist > 0f)
            {
                // If the center is dragged past the right screen edge, the leftmost item becomes
                // the center and a new item is brought in beyond it; the leftward case mirrors
                // this.
                if (_centerGo.transform.position.x > (R.screenWidth/2f))
                {
                    _centerGo = _lstActiveGo[GetLeftRigthIndex(true)];
                    AddItem(true);
                }
            }
            else
            {
                if (_centerGo.transform.position.x < -(R.screenWidth / 2f))
                {
                    _centerGo = _lstActiveGo[GetLeftRigthIndex(false)];
                    AddItem(false);
                }

            }

            foreach (GameObject go in _lstActiveGo)
            {
                // While following the pointer, every active item shifts by the same accumulated
                // drag.
                go.transform.position = new Vector3(go.transform.position.x + _swipeSum, go.transform.position.y, go.transform.position.z);
            }
            _swipeSum = 0f;
        }
    }

    protected virtual void AddItem(bool isLeft)
    {
        if (isLeft)
        {
            // Takes the outermost item on the requested side, finds its place in _lstItems, and
            // positions the wrapped-around neighbour one spacing further out.
            int ilri = GetLeftRigthIndex(true);
            int index = GetRealAnimalIndex(_lstItems.IndexOf(_lstActiveGo[ilri]) - 1);

            GameObject go = _lstItems[index];
            // Skipped when that neighbour is already on screen, for example when there are so few
            // animals that wrapping returns an active item.
            if (!_lstActiveGo.Contains(go))
            {
                go.transform.position = new Vector3(_lstActiveGo[ilri].transform.position.x - (_sizeOfPaper.x*R.scale + _range), go.transform.position.y, go.transform.position.z);
                _lstActiveGo.Add(go);
            }
        }
        else
        {
            int ilri = GetLeftRigthIndex(false);

            int index = GetRealAnimalIndex(_lstItems.IndexOf(_lstActiveGo[ilri]) + 1);
            GameObject go = _lstItems[index];
            if (!_lstActiveGo.Contains(go))
            {
                go.transform.position = new Vector3(_lstActiveGo[ilri].transform.position.x + (_sizeOfPaper.x * R.scale + _range), go.transform.position.y, go.transform.position.z);
                _lstActiveGo.Add(go);
            }
        }
    }

    protected virtual void ClearActivGOs()
    {
        List<GameObject> lst = new List<GameObject>();
        foreach (GameObject go in _lstActiveGo)
        {
            if (go != _centerGo)
            {
                // Keeps only items within one spacing of the center, plus half a gap of slack.
                // With width 300 and gap 25 the limit is 337.5, so a neighbour at 325 stays and
                // one at 650 is parked.
                if(Mathf.Abs(_centerGo.transform.position.x - go.transform.position.x) > (_sizeOfPaper.x * R.scale + _range*1.5f))
                {
                    lst.Add(go);
                }
            }
        }
        foreach (GameObject go in lst)
        {
            _lstActiveGo.Remove(go);
            go.transform.position = new Vector3(-10000, go.transform.position.y, go.transform.position.z);
        }
    }

    protected virtual int GetLeftRigthIndex(bool left)
    {
        // Returns -1 when no active item lies strictly inside the ±10000 search bounds, including
        // when the list is empty.
        int i = -1;
        if (left)
        {
            float x = 10000f;
            foreach (GameObject go in _lstActiveGo)
            {
                if (go.transform.position.x < x)
                {
                    x = go.transform.position.x;
                    i = _lstActiveGo.IndexOf(go);
                }
            }
        }
        else
        {
            float x = -10000f;
            foreach (GameObject go in _lstActiveGo)
            {
                if (go.transform.position.x > x)
                {
                    x = go.transform.position.x;
                    i = _lstActiveGo.IndexOf(go);
                }
            }   
        }
        return i;
    }

    protected virtual int GetCenterIndex()
    {
        int i = -1;
        float dist = float.MaxValue;
        foreach (GameObject go in _lstActiveGo)
        {
            // The vector differs from the position only in x, so its magnitude is the horizontal
            // distance from the origin.
            if ((go.transform.position - new Vector3(0f, go.transform.position.y, go.transform.position.z)).magnitude < dist)
            {
                dist = (go.transform.position - new Vector3(0f, go.transform.position.y, go.transform.position.z)).magnitude;
                i = _lstActiveGo.IndexOf(go);
            }
        }
        return i;
    }

    protected virtual void LoadLevel(string objectName)
    {
        R.soundManager.AddAndPlay(Ext.Localize("gp_select"),false,false,SoundType.SoundTypes.Sound,true);
        // Wrappers are named "wrap_" plus the animal name, so stripping the prefix gives the name
        // to look up.
        R.currentAnimal = R.animals.GetAnimalByName(objectName.Replace("wrap_", string.Empty));
        R.nextLoadLevel = _nexLevel;
        Utils.instance.LoadLevel(MovieClipOverlayCameraBehaviour.instance);
    }
    protected virtual void OnBtnDown(CEvent e)
    {
        MovieClip mc = e.currentTarget as MovieClip;
        if (mc != null)
        {
            R.soundManager.AddAndPlay(Ext.Localize("ui_tap"),false,false,SoundType.SoundTypes.Sound,true);
            mc.gotoAndStop("tap");
            // Leaving the button while pressed returns it to the "button" frame through
            // OnBtnLeaveAndUp.
            mc.addEventListener(MouseEvent.MOUSE_LEAVE, OnBtnLeaveAndUp);
        }
    }

    protected virtual void OnBtnLeaveAndUp(CEvent e)
    {
        MovieClip mc = e.currentTarget as MovieClip;
        if (mc != null)
        {
            mc.gotoAndStop("button");
        }
    }

    protected virtual void OnBtnClick(CEvent e)
    {
        MovieClip mc = e.currentTarget as MovieClip;
        string llvl = string.Empty;
        if (mc != null)
        {
            // "game" stops all sounds and loads "Forest", and "back" loads _prevLevel. Any other
            // name assigns an empty level name before loading.
            if (mc.name.Contains("game"))
            {
                R.soundManager.StopAndDestroyAll();
                llvl = "Forest";
            }
            else if (mc.name.Contains("back"))
            {
                llvl = _prevLevel;
            }

            R.nextLoadLevel = llvl;
            Utils.instance.LoadLevel(MovieClipOverlayCameraBehaviour.instance);
        }
    }

    protected virtual void OnBtnPrevClick(CEvent e)
    {
        if(_swipeByBtn)
            return;
        // Starts the same snap as a rightward fling: the leftmost item becomes center and Swipe
        // moves it to x 0. Further clicks are ignored until the snap ends.
        _isFullMoving = true;
        _swipeByBtn = true;
        _isMouseDown = true;
        _centerGo = _lstActiveGo[GetLeftRigthIndex(true)];
        _currSwipeDist = Vector3.zero.x - _centerGo.transform.position.x;
        AddItem(true);
    }

    protected virtual void OnBtnNextClick(CEvent e)
    {
        if(_swipeByBtn)
            return;
        // Mirror of OnBtnPrevClick: the rightmost item becomes the center.
        _isFullMoving = true;
        _swipeByBtn = true;
        _isMouseDown = true;
        _centerGo = _lstActiveGo[GetLeftRigthIndex(false)];
        _currSwipeDist = Vector3.zero.x - _centerGo.transform.position.x;
        AddItem(false);
    }

    protected virtual void GetAnimals() { }

	protected virtual void RegisterForUnload(string name)
	{
		// Adds to a shared static list without checking for duplicates; coloring_2.swf is added
		// once per paper and button.
		LoadingLevel.swfForUnload.Add(name);
	}

    protected virtual void OnDestroy()
    {
        // Clears the stage's children and drops every reference, destroys the camera behaviour and
        // the center item, then unloads unused assets and forces a garbage collection.
        Utils.instance.MovieClips.ClearMcChildRecursively(_stage);
        _stage = null;
        _mainLayer = null;
        _backLayer = null;
        _gameLayer = null;
        _uiLayer = null;
        Destroy(_go);
        _backMc = null;

        _lstItems.Clear();
        _lstItems.TrimExcess();
        _lstItems = null;

        _lstAnimals.Clear();
        _lstAnimals.TrimExcess();
        _lstAnimals = null;

        Ext.ClearAndTrim(_lstActiveGo);
        _lstActiveGo = null;

        if (_centerGo != null)
        {
            Destroy(_centerGo);
        }

		Destroy(mcocb);
		
        Resources.UnloadUnusedAssets();
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }
}
