/*
 * Runs a colouring scene in which a textured quad behind an animal outline is painted with the
 * mouse or with up to three touches, one stroke segment per frame written straight into a texture.
 * Start builds the paint plane, restoring a saved texture for this animal if one exists, then the
 * palette and outline layer and the eraser UI. The first Update slides the palette in; the colour
 * buttons then fade in one after another, and the last one's colour becomes current. Picking a
 * button sets the brush colour, clicking the eraser switches the brush to white, and holding the
 * eraser until its indicator finishes wipes the texture and its saved files. Back, game and invite
 * clicks first save the texture when anything is painted and flag a screenshot; OnPostRender then
 * captures it and invokes the stored callback that finishes the navigation.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using pumpkin.display;
using pumpkin.swf;
using pumpkin.events;
using pumpkin.geom;
using System.IO;

public class ColoringDo : GameSceneBase
{
	/// <summary>
	/// Editor-mode drag anchor in texture pixels, which is the screen position divided by _scale;
	/// Vector2.zero means no drag is in progress.
	/// </summary>
	private Vector2 _startDrag = Vector2.zero;
    private Vector2 _endDrag = Vector2.zero;
    private Plane _plane;
    /// <summary>
    /// Paint target, replaced by CreateBackLayer and destroyed by ClearAll and OnDestroy. It is
    /// 512×512 when blank, or the size of the PNG loaded into it.
    /// </summary>
    public Texture2D _tex;
    public Shader _shader;
    public Material _mat;
    private GameObject _go;
    /// <summary>
    /// Screen-pixel area covered by the paint texture, measured from the screen origin; touches
    /// outside it are ignored. It is built once in Start from the texture size at that moment.
    /// </summary>
    private Rect _goRect;
    /// <summary>
    /// Screen pixels per texture pixel, twice R.scale. The paint quad is scaled by it and pointer
    /// positions are divided by it to get texture coordinates.
    /// </summary>
    private float _scale;

    string _currentColorName = string.Empty;
    Color _currentColor = Color.white;

    public Color[] _colors;
    List<MovieClip> _colorBtns;

    AnimalBase.AreaENum _area;

    MovieClip _animal;

    bool _isColorsInit;

    MovieClip _eraseBtn;

    /// <summary>
    /// Largest brush radius in texture pixels before R.scale is applied. A stroke starts at a
    /// quarter of it and grows toward it over about a second of drawing.
    /// </summary>
    float _maxRange = 5;
    float _range;
    float _rangeTimer;

    MovieClip pallete;

    /// <summary>
    /// Set by SaveImage and consumed by the next OnPostRender. The canceled flag means nothing was
    /// painted, so the capture is skipped but the callback still runs.
    /// </summary>
    bool _saveScreenshotNeed;
    bool _saveScreenshotCanceled;

    bool _needStartOtherLevel;
    delegate void DoAfterScreenshot();
    /// <summary>
    /// Navigation step to run once OnPostRender has handled the pending save; the click overrides
    /// assign it right after calling SaveImage.
    /// </summary>
    DoAfterScreenshot _screenshotCallback;

    /// <summary>
    /// Palette bounds in game-layer coordinates, captured after final scaling; their left edge sets
    /// the screenshot width.
    /// </summary>
    Rect _palleteRect;
    public Color col;


    protected override void Awake()
    {
        R.currentLevel = "ColoringDo";		

		base.Awake();		
    }

    protected override void Start()
    {
        // Per-finger drag state keyed by Unity fingerId. An entry is added the first time a finger
        // is seen and removed when that finger ends or is cancelled.
        _dicFingTouchInfo = new Dictionary<int, TouchInfo>();

        _ui_map_name = "coloring_ui_map";		
        base.Start();

        _isColorsInit = false;

        // Matched by position to the palette's color_ children in child order, so a button's index
        // in _colorBtns is also its colour index throughout the class.
        _colors = new Color[] {
            new Color(0.97f, 0.28f, 0.13f),
            new Color(0.99f, 0.58f, 0.01f),
            new Color(1.0f, 0.94f, 0.14f),
            new Color(0.65f, 0.82f, 0.13f),
            new Color(0.3f, 0.89f, 0.99f),                                    
            new Color(0.19f, 0.40f, 0.71f),
            new Color(0.65f, 0.42f, 0.91f),
            new Color(0.53f, 0.29f, 0.12f),
            new Color(0.46f, 0.46f, 0.44f)            
        };
		
		_scale = 2.0f * R.scale;

        AnimalBase animal = R.currentAnimal;

        if (animal != null)
        {
            _animal = Utils.instance.MovieClips.GetMovieClip("Flash/Games/Coloring/kontur_all.swf", animal.Name, MovieClipUtils.ScaleType.BackGround);
			RegisterForUnload("Flash/Games/Coloring/kontur_all.swf");            
        }

        // Order matters: CreateBackLayer reads _animal.name and creates _tex, which the _goRect
        // line needs; GreateGameLayer positions the palette and outline that SaveImage and
        // OnPostRender measure.
        CreateBackLayer();
        GreateGameLayer();
        CreateUILayer();

        _goRect = new Rect(0, 0, _tex.width * _scale, _tex.height * _scale);		
		DestroyLoadingLevel(new LoadingLevel.StartLoadedLevel(StartGame));
    }

    /// <summary>
    /// Hardware back goes through the same path as the back button, including the save.
    /// </summary>
    protected override void OnHardBackClicked(object sender, HardBackClickedEventArgs args)
    {
        OnBackClick(null);
    }

    /// <summary>
    /// Scales the palette to the screen height and pins it to the right edge, tints and hides its
    /// color_ children, and shrinks the outline to fit the space left of the palette.
    /// </summary>
    private void GreateGameLayer()
    {
        _gameLayer = new Layer("gameLayer", LayerType.UILayer);

        pallete = Utils.instance.MovieClips.GetMovieClip(_backgroundSwf, _backgroundSymbol, MovieClipUtils.ScaleType.BackGround);

		RegisterForUnload(_backgroundSwf);

        _gameLayer.AddMovieClip(pallete);

        // Factor that makes the palette's height equal to the logical screen height, which is
        // screen pixels divided by R.scale.
        float s = R.screenHeight / R.scale / pallete.height;
        pallete.SetScale(s, true);
        pallete.y = R.screenHeight / R.scale / 2;
        // Subtracting the layer offset keeps the palette centred on the screen rather than on the
        // layer.
        pallete.y -= _gameLayer.y / (float)R.scale;
        // x sits 35% of the palette width in from the logical right edge; PalleteMove later slides
        // the palette to this same x.
        pallete.x = R.screenWidth / R.scale - pallete.width * 0.7f / 2;

        _palleteRect = pallete.getBounds(_gameLayer).rect;

        const string COLORMC_NAME = "color_";

        _colorBtns = new List<MovieClip>();
        int n = 0;
        // Only children whose name starts with color_ become buttons, and n counts them, so the
        // k-th such child gets _colors[k]. Buttons start stopped and hidden until the ColorsInit
        // chain reveals them.
        for (int i = 0; i < pallete.numChildren; i++)
        {
            MovieClip col = pallete.getChildAt<MovieClip>(i);
            if (col != null && !string.IsNullOrEmpty(col.name) && col.name.StartsWith(COLORMC_NAME))
            {
                col.getChildByName<MovieClip>("color").colorTransform = _colors[n];
                _colorBtns.Add(col);
                col.addEventListener(MouseEvent.CLICK, OnColorBtnClick);
                col.stopAll();
                col.visible = false;
                n++;
            }
        }

        if (_animal != null)
        {
            // The outline must fit a box that is 80% of the logical width left of the palette and
            // 80% of the logical height.
            float availableWidth = (R.screenWidth / R.scale - pallete.width * pallete.scaleX) * 0.8f;
            float availableHeight = R.screenHeight / R.scale * 0.8f;

            // The outline is only ever shrunk. The smaller factor is applied so both sides fit
            // with the aspect kept: a 400×600 box and an 800×600 outline give 0.5 and 1.0, so 0.5
            // is used.
            if (_animal.width > availableWidth || _animal.height > availableHeight)
            {
                float scaleXNeeded = availableWidth / _animal.width;
                float scaleYNeeded = availableHeight / _animal.height;

                if (scaleXNeeded > scaleYNeeded)
                {
                    _animal.SetScale(scaleYNeeded, true);
                }
                else
                {
                    _animal.SetScale(scaleXNeeded, true);
                }
            }

            _gameLayer.AddMovieClip(_animal);

            // Dividing by 0.8 recovers the full width left of the palette, so the outline is
            // centred horizontally in that area and vertically on screen.
            _animal.x = availableWidth / 0.8f / 2;
            _animal.y = R.screenHeight / R.scale / 2 - _gameLayer.y / (float)R.scale;
        }

        _mainLayer.AddChildLayer(_gameLayer);
    }

    /// <summary>
    /// Called from Update while _isColorsInit is false; setting the flag first stops the tween from
    /// restarting next frame. The palette starts two widths past the right edge and tweens x at
    /// speed 300 to a point 10% of its width beyond endX, then back to endX, and calls ColorsInit
    /// at the end.
    /// </summary>
    private void PalleteMove()
    {
        _isColorsInit = true;

        float endX = R.screenWidth / R.scale - pallete.width * 0.7f / 2;
        pallete.x = R.screenWidth / R.scale + pallete.width * 2;
        MCTransform mct = new MCTransform(pallete,
            MCTransform.MCTransformType.CoordX,
            300,
            MCTransform.IntervalType.Speed,
            ColorsInit);
        mct.AddTarget(endX - pallete.width * 0.1f);
        mct.AddTarget(endX);
        Utils.instance.MovieClips.movieClipTransformer.AddTransform("tablemovey", mct);        
    }

    /// <summary>
    /// Adds the eraser at the bottom-left: press and hold arms the clear-all indicator, and a click
    /// switches to erase mode. A press anywhere on the UI layer is also recorded so that painting
    /// does not continue from it.
    /// </summary>
    protected override void CreateUILayer()
    {
        base.CreateUILayer();

        _eraseBtn = Utils.instance.MovieClips.GetMovieClip(_backgroundSwf, "eraser", MovieClipUtils.ScaleType.UIElement);
        _eraseBtn.addEventListener(MouseEvent.MOUSE_DOWN, OnEraserBtnDown);
        _eraseBtn.addEventListener(MouseEvent.CLICK, OnEraserBtnClick);        
        _eraseBtn.gotoAndStop("button");
        _eraseBtn.mouseChildrenEnabled = false;
        _eraseBtn.buttonMode = true;

        _eraseBtn.gotoAndStop("cut");
        MovieClip ind = _eraseBtn.getChildByName<MovieClip>("indikator");
        // Steps the indikator clip through frames 1 to totalFrames − 1, then leaves it on frame 1.
        // Frame 1 is the rest state that the up, leave and click handlers also return it to.
        for (int i = 1; i < ind.totalFrames; i++)
        {
            ind.gotoAndStop(i);
        }
        ind.gotoAndStop(1);

        _uiLayer.addEventListener(MouseEvent.MOUSE_DOWN, OnUiLayerDown);

        // The button is inset from the left and bottom logical edges by two thirds of its scaled
        // height.
        _eraseBtn.x = _eraseBtn.height * _eraseBtn.scaleX / 1.5f;
        _eraseBtn.y = R.screenHeight / R.scale - _eraseBtn.height * _eraseBtn.scaleY / 1.5f;

        _eraseBtn.addFrameScript("button", Utils.instance.MovieClips.ClearAllMcFrameScripts);

        _eraseBtn.gotoAndPlay("fadein");

        _uiLayer.AddMovieClip(_eraseBtn);        
    }    

    /// <summary>
    /// Tween callback from PalleteMove. It shows the first colour button, and that button's frame
    /// script at the button label starts the StartNextColorBtn chain; with no buttons, only the
    /// flag is set.
    /// </summary>
    private void ColorsInit()
    {
        if (_colorBtns.Count != 0)
        {
            MovieClip colorBtn = _colorBtns[0];

            colorBtn.visible = true;
            colorBtn.addFrameScript("button", StartNextColorBtn);
            colorBtn.gotoAndPlay("fadein");
        }
        _isColorsInit = true;        
    }

    protected override void Update()
    {
        base.Update();

        // The first Update starts the palette slide-in. Later, once a non-white colour is current,
        // the helping hand starts if it is required and not already showing; the intro sets such a
        // colour when its last button appears.
        if (!_isColorsInit)
        {
            PalleteMove();
        }
        else if(_currentColor != Color.white && _helpMc == null && _isHelpRequired)
        {                                    
            StartHelpingHand();
        }

        // In the editor, mouse painting replaces touch handling for the rest of the frame.
        if (Application.isEditor)
        {
            DrawForEditor();

            return;
        }

        // Touches paint only while one to three fingers are down, the game has started and the UI
        // is not blocked; four or more fingers paint nothing.
        if ( Input.touchCount > 0 &&  Input.touchCount <= 3 && _isGameStarted && !GameSettings.instance.isUIBlocked )
        {
            // With the check above, this always equals Input.touchCount.
            int fingerCount = Input.touchCount < 3 ? Input.touchCount : 3;
            for (int i = 0; i < fingerCount; i++)
            {
                if (!_dicFingTouchInfo.ContainsKey(Input.touches[i].fingerId))
                {
                    _dicFingTouchInfo.Add(Input.touches[i].fingerId, new TouchInfo());
                }

                var tTouch = Input.touches[i];
                var tTouchInfo = _dicFingTouchInfo[tTouch.fingerId];
                Vector2 mousePosition = tTouch.position;

                // The return leaves Update entirely, so any later touches in this frame are
                // skipped as well.
                if (!_goRect.Contains(mousePosition))
                {
                    // Правило - 1 Если нажали не на доску то ничего не делаем
                    return;
                }

                // && binds tighter than ||, so a Moved phase alone enters, while a drag already
                // under way continues only while the game runs and no UI press is active. The
                // first entry only stores the start point; later frames paint from it.
                if (tTouch.phase == TouchPhase.Moved || tTouchInfo._startDrag != Vector2.zero && _isGameStarted && !_isUIClicked)
                {
                    if (tTouchInfo._startDrag == Vector2.zero)
                    {
                        tTouchInfo._startDrag = new Vector2(mousePosition.x / _scale, mousePosition.y / _scale);
                    }
                    else
                    {
                        // Radius grows with hold time t: t=0 gives 1.25, t=0.5 gives
                        // 0.5×3.75+1.25=3.125, and t=1 gives 5. The timer stops growing once it
                        // reaches 1 and can overshoot by one frame's deltaTime.
                        if (tTouchInfo._rangeTimer == 0)
                        {
                            tTouchInfo._range = 0.25f * _maxRange;
                        }
                        else
                        {
                            tTouchInfo._range = tTouchInfo._rangeTimer * (_maxRange * 0.75f) + _maxRange * 0.25f;
                        }

                        if (tTouchInfo._rangeTimer < 1)
                        {
                            tTouchInfo._rangeTimer += Time.deltaTime;
                        }                        

                        // The segment since the last point is painted, and its end becomes the
                        // next start, so strokes stay continuous across frames.
                        tTouchInfo._endDrag = new Vector2(mousePosition.x / _scale, mousePosition.y / _scale);
                        Paint(tTouchInfo._startDrag, tTouchInfo._endDrag, tTouchInfo._range * R.scale, _currentColor);
                        tTouchInfo._startDrag = tTouchInfo._endDrag;
                    }
                }

                // Removing the entry discards this finger's drag point and timer, so its next
                // touch starts a new stroke at the small radius; the shared editor fields are
                // reset here too.
                if (tTouch.phase == TouchPhase.Ended || tTouch.phase == TouchPhase.Canceled)
                {
                    _rangeTimer = 0;
                    _startDrag = Vector2.zero;
                    _isUIClicked = false;
                    _dicFingTouchInfo.Remove(tTouch.fingerId);
                }
            }
        }
        


    }

    /// <summary>
    /// Mouse version of the touch painting, using the class-level drag fields. Pressing the left
    /// button sets the start, each later frame with a changed position paints a segment, and
    /// releasing resets the stroke and the UI-press flag.
    /// </summary>
    private void DrawForEditor()
    {
        Vector3 mousePosition = Input.mousePosition;

        if (Input.GetKeyDown(KeyCode.Mouse0) || _startDrag != Vector2.zero && _isGameStarted && !_isUIClicked )
        {
            if (_startDrag == Vector2.zero)
            {
                _startDrag = new Vector2(mousePosition.x / _scale, mousePosition.y / _scale);
            }
            else
            {
                // Painting, and with it radius growth, happens only when the pointer has moved
                // since the last point.
                if (new Vector2(mousePosition.x / _scale, mousePosition.y / _scale) != _startDrag)
                {
                    if (_rangeTimer == 0)
                    {
                        _range = 0.25f * _maxRange;
                    }
                    else
                    {
                        _range = _rangeTimer * (_maxRange * 0.75f) + _maxRange * 0.25f;
                    }

                    if (_rangeTimer < 1)
                    {
                        _rangeTimer += Time.deltaTime;
                    }

                    _endDrag = new Vector2(mousePosition.x / _scale, mousePosition.y / _scale);
                    Paint(_startDrag, _endDrag, _range * R.scale, _currentColor);
                    _startDrag = _endDrag;

                }
            }
        }

        if (Input.GetKeyUp(KeyCode.Mouse0))
        {
            _rangeTimer = 0;
            _startDrag = Vector2.zero;
            _isUIClicked = false;
        }
    }

    /// <summary>
    /// Creates the paint texture and the quad that shows it. The first saved texture found for this
    /// animal is loaded; otherwise a blank white one is made. ClearAll calls this after deleting
    /// the files, which yields a blank board.
    /// </summary>
    protected override void CreateBackLayer()
    {
        // Для цветной раскраски
        string currentPath = Application.persistentDataPath;
        string textureFilesBasePath = Path.Combine(currentPath, "ColoringTex");
        // The underscore after the name keeps the {name}screen.png screenshots out of this match.
        string[] files = Directory.GetFiles(textureFilesBasePath, string.Format("{0}_*.png", _animal.name));
        // ClosestPowerOfTwo(512) is 512, so a blank texture is 512×512; LoadImage below resizes
        // the texture to the stored PNG.
        int width = Mathf.ClosestPowerOfTwo(512);
        int height = Mathf.ClosestPowerOfTwo(512);
        _tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        _tex.anisoLevel = 0;

        if (files.Length != 0)
        {
            _tex.LoadImage(File.ReadAllBytes(files[0]));
        }
        else
        {
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // RGB24 stores no alpha, so these pixels read back as white, which is the
                    // colour SaveImage checks against.
                    _tex.SetPixel(x, y, new Color(1, 1, 1, 0));
                }
            }

            _tex.Apply();
        }

        Vector2 textureRect = Vector2.zero;
        textureRect.x = _tex.width;
        textureRect.y = _tex.height;

        MovieClipOverlayCameraBehaviour c = GameObject.Find("MainCamera").GetComponent(typeof(MovieClipOverlayCameraBehaviour)) as MovieClipOverlayCameraBehaviour;
        Camera camera = c.camera;

        _go = new GameObject("paintPlane");

        // An orthographic size of half the screen height makes one world unit one screen pixel, so
        // with the _scale transform each texture pixel covers _scale screen pixels.
        camera.orthographicSize = R.screenHeight / 2;

        _go.transform.localScale = new Vector3(_scale, _scale, 1);
        // Centres the quad horizontally on world x=0, puts its bottom edge half a screen height
        // below world y=0, and sets z 150 beyond the camera's z.
        _go.transform.position = new Vector3(-(textureRect.x * _scale) / 2, -(R.screenHeight) / 2,
                                             camera.transform.position.z + 150);

        // Vertices are in texture-pixel units, so texture pixel (x, y) sits at local (x, y); Paint
        // depends on this when it divides pointer positions by _scale.
        Vector3[] vertices = new Vector3[]
            {
                new Vector3(0, 0, 0),
                new Vector3(0, textureRect.y, 0),
                new Vector3(textureRect.x, textureRect.y, 0),
                new Vector3(textureRect.x, 0, 0)
            };
        Rect uv01 = Rect.MinMaxRect(0, 0, 1, 1);
        // With the 0..1 rect, 1 − yMax is 0 and 1 − yMin is 1, so the corners get plain UVs (0,0),
        // (0,1), (1,1), (1,0) in vertex order.
        Vector2[] uv = new Vector2[] {
			new Vector2 (uv01.xMin, 1 - uv01.yMax),
			new Vector2 (uv01.xMin, 1 - uv01.yMin),
			new Vector2 (uv01.xMax, 1 - uv01.yMin),
			new Vector2 (uv01.xMax, 1 - uv01.yMax)
		};

        // Two triangles, 0-1-2 and 0-2-3, cover the quad.
        int[] triangles = new int[] { 0, 1, 2, 0, 2, 3 };
        Mesh mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();

        MeshFilter filter = _go.AddComponent<MeshFilter>();
        MeshRenderer meshRenderer = _go.AddComponent<MeshRenderer>();
        filter.mesh = mesh;
        meshRenderer.material = _mat;
        meshRenderer.material.mainTexture = _tex;
        mesh.RecalculateBounds();


    }

    /// <summary>
    /// Paints a round-capped segment from one texture point to another with radius rad. Only the
    /// segment's bounding box, grown by rad and clamped to the texture, is read and written back,
    /// and each pixel in it is blended toward color according to its distance from the segment.
    /// </summary>
    private void Paint(Vector2 from, Vector2 to, float rad, Color color)
    {
        float inRadius = rad;
        float minY = Mathf.Clamp(Mathf.Min(from.y, to.y) - inRadius, 0, _tex.height);
        float minX = Mathf.Clamp(Mathf.Min(from.x, to.x) - inRadius, 0, _tex.width);
        float maxY = Mathf.Clamp(Mathf.Max(from.y, to.y) + inRadius, 0, _tex.height);
        float maxX = Mathf.Clamp(Mathf.Max(from.x, to.x) + inRadius, 0, _tex.width);

        // Truncation to int makes the block start at the floored minimum and span floor(max − min)
        // pixels on each axis.
        int diffX = (int)(maxX - minX);
        int diffY = (int)(maxY - minY);

        // Pixels farther than rad+1 from the segment are left unchanged.
        float sqRadius = (rad + 1) * (rad + 1);

        // GetPixels lays the block out left to right and bottom to top, so index y*diffX + x
        // addresses local (x, y).
        Color[] colors = _tex.GetPixels((int)minX, (int)minY, diffX, diffY);
        Vector2 block = new Vector2(minX, minY);

        for (float y = 0; y < diffY; y++)
        {
            for (float x = 0; x < diffX; x++)
            {
                Vector2 point = new Vector2(x, y) + block;
                // Distance is measured from the pixel's centre, not its corner.
                Vector2 pointCenter = point + new Vector2(0.5f, 0.5f);
                float sqMag = (pointCenter - NearestPointStrict(from, to, pointCenter)).sqrMagnitude;
                if (sqMag > sqRadius) continue;
                // The weight is ten times the falloff, and Color.Lerp clamps it to 1, so pixels up
                // to about 0.68×rad (falloff 0.1) take the full colour. At rad the weight is about
                // 0.026, which gives a solid core with a thin soft rim.
                sqMag = GaussFalloff(Mathf.Sqrt(sqMag), rad) * 10;
                colors[(int)(y * diffX + x)] = (sqMag > 0 ? Color.Lerp(colors[(int)(y * diffX + x)], color, sqMag) : colors[(int)(y * diffX + x)]);
            }
        }
        _tex.SetPixels((int)block.x, (int)block.y, diffX, diffY, colors, 0);
        _tex.Apply(false);
    }

    /// <summary>
    /// Returns the point on the segment closest to point: it projects onto the unit direction and
    /// clamps the distance along it to [0, segment length], so points beyond either end map to that
    /// end.
    /// </summary>
    private Vector2 NearestPointStrict(Vector2 lineStart, Vector2 lineEnd, Vector2 point)
    {
        Vector2 fullDirection = lineEnd - lineStart;
        Vector2 lineDirection = Normalize(fullDirection);
        // For a unit direction the divisor is 1.
        float closestPoint = Vector2.Dot(point - lineStart, lineDirection) / Vector2.Dot(lineDirection, lineDirection);
        return lineStart + (Mathf.Clamp(closestPoint, 0.0f, fullDirection.magnitude) * lineDirection);
    }

    private Vector2 Normalize(Vector2 p)
    {
        float magnitude = p.magnitude;
        return (p / magnitude);
    }

    /// <summary>
    /// Returns 360 raised to −((distance/inRadius)^2.5 + 0.01), clamped to [0,1]: about 0.943 at
    /// distance 0, 0.33 at half the radius, and 0.0026 at the radius.
    /// </summary>
    private float GaussFalloff(float distance, float inRadius)
    {
        return Mathf.Clamp01(Mathf.Pow(360.0f, -Mathf.Pow(distance / inRadius, 2.5f) - 0.01f));
    }    

    /// <summary>
    /// Frame-script handler used by the last colour button at its tap label and by the eraser at
    /// fadeout. It clears the clip's frame scripts and, for colour buttons, tints the pluh child
    /// with that button's colour.
    /// </summary>
    void StopBtnAnim(CEvent e)
    {
        var mc = e.currentTarget as MovieClip;

        Utils.instance.MovieClips.ClearAllMcFrameScripts(mc);
        if (mc != _eraseBtn)
        {
            mc.getChildByName<MovieClip>("pluh").colorTransform = _colors[_colorBtns.IndexOf(mc)];
        }
    }

    /// <summary>
    /// Runs as each button reaches its button label during the intro and reveals the next button.
    /// With 9 buttons, buttons 0–6 pass the chain on; button 7 reveals button 8, the last, which
    /// gets StopBtnAnim at its tap label and whose colour becomes current.
    /// </summary>
    void StartNextColorBtn(CEvent e)
    {
        var mc = e.currentTarget as MovieClip;       
        Utils.instance.MovieClips.ClearAllMcFrameScripts(mc);

        MovieClip colorBtn = _colorBtns[_colorBtns.IndexOf(mc) + 1];

        if (_colorBtns.IndexOf(mc) < _colorBtns.Count - 2)
        {
            colorBtn.addFrameScript("button", StartNextColorBtn);
        }
        else
        {
            colorBtn.addFrameScript("tap", StopBtnAnim);
            _currentColor = _colors[_colorBtns.IndexOf(mc) + 1];
        }

        colorBtn.visible = true;
        colorBtn.gotoAndPlay("fadein");
    }

    /// <summary>
    /// Shows how to pick a colour: the hand taps a translucent copy of a random colour button while
    /// the real one is hidden, then leaves, and the copy is removed. The UI is set inactive for the
    /// demonstration.
    /// </summary>
    protected override void StartHelpingHand()
    {        
        base.StartHelpingHand();
        Utils.instance.SetUIActive(false);
        Vector2 pStart = new Vector2(0, _uiLayer.height / 2);

        HelpingHand help = new HelpingHand(
            Utils.instance.ChangeUIBlocked,
            pStart,
            _gameLayer,
            null,
            1f);

        // The upper bound of Next is exclusive, so any button index can be chosen.
        MovieClip colorButton = _colorBtns[_rand.Next(0, _colorBtns.Count)];
        _helpingcolorIndex = _colorBtns.IndexOf(colorButton);
        _copyColor = colorButton.newInstance();
        _copyColor.x = colorButton.x;
        _copyColor.y = colorButton.y;
        _copyColor.SetScale(colorButton.scaleX, false);
        Vector2 startPos = colorButton.getBounds(_gameLayer).rect.center;

        _copyColor.alpha = 0.6f;

        // The combined delegate runs both callbacks for state1: the copy appears pressed and the
        // hand plays its tap.
        var animColor = new MCTransform.TransformCallBack(AnimHelpingColor);
        var animHand = new MCTransform.TransformCallBack(help.PlayHandTap);

        // After the initial delay state, the states are: move to the button centre in 1 s, hold,
        // untap, hold, then move past the right screen edge and delete the copy.
        HelpingHand.State state1 = new HelpingHand.State()
        {
            time = 1f,                        
            endPosition = startPos,
            name = "state1",
            callback = animColor + animHand
        };

        HelpingHand.State state2 = new HelpingHand.State()
        {
            time = 0.1f,                        
            endPosition = startPos,
            name = "state2",
            delay = 0.3f,
        };                
        
        HelpingHand.State state3 = new HelpingHand.State()
        {
            time = 0.1f,                        
            endPosition = startPos,
            name = "state3",
            callback = help.PlayHandUntap
        };

        HelpingHand.State state4 = new HelpingHand.State()
        {
            time = 0.1f,                       
            endPosition = startPos,
            name = "state4",
            delay = 0.1f,
        };


        HelpingHand.State endState = new HelpingHand.State()
        {
            time = 0.5f,            
            endPosition = new Vector2(R.screenWidth / R.scale + 300 * R.scale, startPos.y + 300 * R.scale * R.targetSwfAspect),
            name = "state5",
            callback = DeleteCopycolor
        };

        help.AddDelayState();
        help.AddState(state1);
        help.AddState(state2);
        help.AddState(state3);
        help.AddState(state4);
        help.AddState(endState);
        help.Start();
    }

    /// <summary>
    /// Puts the copy onto the palette in place of the hidden real button, shown in its tap state
    /// and tinted with that button's colour.
    /// </summary>
    private void AnimHelpingColor()
    {
        pallete.addChild(_copyColor);
        _colorBtns[_helpingcolorIndex].visible = false;
        _copyColor.gotoAndStop("tap");
        _copyColor.getChildByName<MovieClip>("pluh").colorTransform = _colors[_helpingcolorIndex];
    }

    /// <summary>
    /// Callback of the final state; it restores the real button and detaches and releases the copy.
    /// </summary>
    private void DeleteCopycolor()
    {
        _colorBtns[_helpingcolorIndex].visible = true;
        Utils.instance.MovieClips.ClearAllMcFrameScripts(_copyColor);
        pallete.removeChild(_copyColor);
        _copyColor = null;
    }

    /// <summary>
    /// Ignored while the UI is blocked. It plays the generic and per-colour sounds, fades the
    /// eraser out if it is in its active state, shows this button pressed, returns the others to
    /// their button label and makes its colour current.
    /// </summary>
    private void OnColorBtnClick(CEvent e)
    {
        if (GameSettings.instance.isUIBlocked)
        {
            return;
        }

        R.soundManager.AddAndPlay(Ext.Localize("gp_select"), false, false, SoundType.SoundTypes.Sound, true, null);

        if (_eraseBtn.currentFrame != 1 && _eraseBtn.currentLabel == "active")
        {
            _eraseBtn.addFrameScript("fadeout", StopBtnAnim);
            _eraseBtn.gotoAndPlay("fadeout");
        }

        var mc = e.currentTarget as MovieClip;
        // The sound key is the name without color_, so color_X plays X_sound.
        string colorName = mc.name.Replace("color_", string.Empty);
        R.soundManager.AddAndPlay(Ext.Localize(colorName + "_sound"), false, false, SoundType.SoundTypes.Sound, false, null);
        mc.gotoAndStop("tap");

        mc.getChildByName<MovieClip>("pluh").colorTransform = _colors[_colorBtns.IndexOf(mc)];

        foreach (MovieClip col in _colorBtns)
        {
            if (col != mc)
            {
                col.gotoAndStop("button");
            }
        }

        _currentColor = _colors[_colorBtns.IndexOf(mc)];

        D.Log(String.Format("color clicked: {0}", colorName));

        // Analytics is logged only when the colour name changes, so repeated clicks on one button
        // log once.
        if (!_currentColorName.Equals(colorName))
        {
            _currentColorName = colorName;
            R.appManager.LogColoringDoColorChanged(_currentColorName);
        }
    }

    /// <summary>
    /// Release before the hold completes: resets the indicator and clears its scripts so ClearAll
    /// does not fire, and leaves the eraser in its active state.
    /// </summary>
    void OnEraserBtnUp(CEvent e)
    {
        if (GameSettings.instance.isUIBlocked)
        {
            return;
        }

        var eraser = e.currentTarget as MovieClip;

        MovieClip ind = eraser.getChildByName<MovieClip>("indikator");
        if (ind != null)
        {
            Utils.instance.MovieClips.ClearAllMcFrameScripts(ind);
            ind.gotoAndStop(1);
        }
        eraser.stopAll();
        eraser.gotoAndStop("active");
        eraser.removeEventListener(MouseEvent.MOUSE_LEAVE, OnEraserBtnLeave);
    }

    /// <summary>
    /// Starts hold-to-clear: the tap animation plays, and on reaching cut, OnEraserBtnStopDown
    /// starts the indicator. The up and leave handlers abort it.
    /// </summary>
    void OnEraserBtnDown(CEvent e)
    {
        if (GameSettings.instance.isUIBlocked)
        {
            return;
        }

        R.soundManager.AddAndPlay(Ext.Localize("gp_select"), false, false, SoundType.SoundTypes.Sound, true, null);
        R.soundManager.AddAndPlay(Ext.Localize("eraser_sound"), false, false, SoundType.SoundTypes.Sound, false, null);

        var eraser = e.currentTarget as MovieClip;
        eraser.addEventListener(MouseEvent.MOUSE_UP, OnEraserBtnUp);
        eraser.addEventListener(MouseEvent.MOUSE_LEAVE, OnEraserBtnLeave);
        eraser.addFrameScript("cut", OnEraserBtnStopDown);
        eraser.gotoAndPlay("tap");
    }

    void OnEraserBtnStopDown(CEvent e)
    {
        var eraser = e.currentTarget as MovieClip;
        Utils.instance.MovieClips.ClearAllMcFrameScripts(eraser);

        eraser.addEventListener(MouseEvent.MOUSE_LEAVE, OnEraserBtnLeave);

        MovieClip ind = eraser.getChildByName<MovieClip>("indikator");
        // ClearAll is attached at frame totalFrames − 1, so the board clears only once the
        // indicator has nearly finished playing.
        ind.addFrameScript(ind.totalFrames - 1, ClearAll);

        ind.play();
    }

    /// <summary>
    /// The pointer left the eraser during a hold: stops it, resets the indicator and its scripts,
    /// and returns the eraser to its button label.
    /// </summary>
    void OnEraserBtnLeave(CEvent e)
    {
        if (GameSettings.instance.isUIBlocked)
        {
            return;
        }

        var eraser = e.currentTarget as MovieClip;
        eraser.stopAll();
        MovieClip ind = eraser.getChildByName<MovieClip>("indikator");
        if (ind != null)
        {
            Utils.instance.MovieClips.ClearAllMcFrameScripts(ind);
            ind.gotoAndStop(1);
        }

        eraser.gotoAndStop("button");
        eraser.removeEventListener(MouseEvent.MOUSE_LEAVE, OnEraserBtnLeave);
    }

    /// <summary>
    /// Clears the board by freeing the plane's mesh, material, object and texture and deleting this
    /// animal's saved texture and screenshot. It then rebuilds a blank board through
    /// CreateBackLayer, since no saved file is left to load.
    /// </summary>
    void ClearAll(CEvent e)
    {
        Destroy(_go.GetComponent<MeshFilter>().mesh);
        Destroy(_go.renderer.material);
        Destroy(_go);
        Destroy(_tex);
        _tex = null;

        string currentPath = Application.persistentDataPath;
        string textureFilesBasePath = Path.Combine(currentPath, "ColoringTex");

        string[] filesToDelete = Directory.GetFiles(textureFilesBasePath, string.Format("{0}_*.png", _animal.name));
        foreach (string fileName in filesToDelete)
        {
            D.Log("file to delete:" + fileName);
            File.Delete(fileName);
        }

        // Screenshots are named with the lower-cased animal name and no underscore, matching
        // OnPostRender.
        filesToDelete = Directory.GetFiles(textureFilesBasePath, string.Format("{0}screen.png", _animal.name.ToLower()));
        foreach (string fileName in filesToDelete)
        {
            D.Log("file to delete:" + fileName);
            File.Delete(fileName);
        }

        CreateBackLayer();
        var mc = e.currentTarget as MovieClip;
        Utils.instance.MovieClips.ClearAllMcFrameScripts(mc);
        _eraseBtn.gotoAndStop("tap");
    }

    /// <summary>
    /// Switches to erase mode by making white the brush colour; while white is current, Update does
    /// not start the helping hand. It also resets the indicator and returns pressed colour buttons
    /// to their button label.
    /// </summary>
    void OnEraserBtnClick(CEvent e)
    {
        if (GameSettings.instance.isUIBlocked)
        {
            return;
        }

        _currentColor = Color.white;

        var eraser = e.currentTarget as MovieClip;
        MovieClip ind = eraser.getChildByName<MovieClip>("indikator");
        if (ind != null)
        {
            Utils.instance.MovieClips.ClearAllMcFrameScripts(ind);
            ind.gotoAndStop(1);
        }
        eraser.stopAll();
        eraser.gotoAndStop("active");
        eraser.removeEventListener(MouseEvent.MOUSE_LEAVE, OnEraserBtnLeave);

        foreach (MovieClip col in _colorBtns)
        {
            if (col.currentLabel == "tap")
            {
                col.gotoAndStop("button");
            }
        }
    }

    /// <summary>
    /// Back, game and invite clicks share one pattern: SaveImage flags the capture, and the
    /// parameterless overload stored as the callback runs from OnPostRender.
    /// </summary>
    protected override void OnBackClick(CEvent e)
    {
        SaveImage();
        _screenshotCallback = OnBackClick;		
	}   

	void OnBackClick()
	{       
        // When the scene is not bought, it records a try flag for the scene and loads the Extend
        // level; the base back handling then runs in either case.
        if (!_isBought)
        {
            R.settings.SetBoolean("try_" + _sceneName.ToLower(), true);

            R.soundManager.StopAndDestroyAll();

            R.nextLoadLevel = "Extend";

            UnloadBeforeQuit(false);

            Utils.instance.LoadLevel(MovieClipOverlayCameraBehaviour.instance);
        }
        
        base.OnBackClick(null);
	}

    protected override void OnGameClick(CEvent e)
    {
        SaveImage();
        _screenshotCallback = OnGameClick;
    }

    void OnGameClick()
    {
        base.OnGameClick(null);
    }

    /// <summary>
    /// Marks a press that began on the UI so the current stroke stops painting; the flag is cleared
    /// when the touch or mouse is released.
    /// </summary>
    protected void OnUiLayerDown(CEvent e)
    {
        _isUIClicked = true;
    }

    /// <summary>
    /// Handles a pending save once. It clears the flag, captures the screen left of the palette
    /// unless nothing was painted, then runs the stored callback.
    /// </summary>
    void OnPostRender()
    {
        if (_saveScreenshotNeed)
        {
            _saveScreenshotNeed = false;

            if (!_saveScreenshotCanceled)
            {
                // Simplifies to floor(_palleteRect.xMin × R.scale): for example, xMin 700 with
                // R.scale 1.5 gives a capture 1050 pixels wide and the full screen height.
                int screenshotWidth = Screen.width - (Screen.width - Mathf.FloorToInt(_palleteRect.xMin * R.scale));

                int screenshotHeight = Screen.height;
                Texture2D screenshot = new Texture2D(screenshotWidth, screenshotHeight, TextureFormat.RGB24, false);
                screenshot.ReadPixels(new Rect(0, 0, screenshotWidth, screenshotHeight), 0, 0);

                //Edges
                Color[] c = screenshot.GetPixels(0, 0, screenshotWidth, 2);
                // These loops paint a 2-pixel border along all four sides in one fixed colour.
                for (int i = 0; i < c.Length; i++)
                {
                    c[i] = new Color(0.46f, 0.23f, 0.18f);
                }
                screenshot.SetPixels(0, 0, screenshotWidth, 2, c, 0);

                Color[] c1 = screenshot.GetPixels(0, screenshotHeight - 2, screenshotWidth, 2);
                for (int i = 0; i < c1.Length; i++)
                {
                    c1[i] = new Color(0.46f, 0.23f, 0.18f);
                }
                screenshot.SetPixels(0, screenshotHeight - 2, screenshotWidth, 2, c1, 0);

                Color[] c2 = screenshot.GetPixels(0, 0, 2, screenshotHeight);
                for (int i = 0; i < c2.Length; i++)
                {
                    c2[i] = new Color(0.46f, 0.23f, 0.18f);
                }
                screenshot.SetPixels(0, 0, 2, screenshotHeight, c2, 0);

                Color[] c3 = screenshot.GetPixels(screenshotWidth - 2, 0, 2, screenshotHeight);
                for (int i = 0; i < c3.Length; i++)
                {
                    c3[i] = new Color(0.46f, 0.23f, 0.18f);
                }
                screenshot.SetPixels(screenshotWidth - 2, 0, 2, screenshotHeight, c3, 0);


                screenshot.Apply(false);


                // The longest side is capped at 800: for 1050×768 the factor is 800/1050 ≈ 0.762,
                // giving 800×585.
                if (screenshot.width > 800 || screenshot.height > 800)
                {
                    float sileFactor = 800.0f / Mathf.Max(screenshot.width, screenshot.height);

                    TextureScale.Bilinear(screenshot,
                                        Mathf.FloorToInt(screenshot.width * sileFactor),
                                        Mathf.FloorToInt(screenshot.height * sileFactor));
                }
                byte[] bytes = screenshot.EncodeToPNG();
                DestroyImmediate(screenshot);
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();

                string currentPath = Application.persistentDataPath;
                string textureFilesBasePath = Path.Combine(currentPath, "ColoringTex");
                string screenShotFileName = Path.Combine(textureFilesBasePath, string.Format("{0}screen.png", _animal.name.ToLower()));

                // Replaces any earlier screenshot for this animal.
                string[] filesToDelete = Directory.GetFiles(Path.Combine(currentPath, "ColoringTex"), string.Format("{0}screen.png", _animal.name.ToLower()));
                if (filesToDelete.Length != 0)
                {
                    File.Delete(filesToDelete[0]);
                }
                File.WriteAllBytes(screenShotFileName, bytes);
            }

            // The callback also runs when the capture was skipped, so the navigation still
            // completes.
            if (_screenshotCallback != null)
            {
                _screenshotCallback();
            }		
        }
    }	

    /// <summary>
    /// Hides the UI and palette so the capture shows only the drawing. It deletes the previous
    /// saved texture for this animal and writes the current one, under a name holding the outline's
    /// bounds and scale, only if some pixel is not white; otherwise it cancels the capture.
    /// </summary>
    private void SaveImage()
    {
        _saveScreenshotNeed = true;
        _saveScreenshotCanceled = false;

        _uiLayer.visible = false;
        pallete.visible = false;		

		Rectangle rect = _animal.getBounds(_gameLayer);
        
        // Converts the outline bounds to texture pixels. Multiplying by R.scale and then dividing
        // by _scale (2×R.scale) halves logical units, with the layer's y offset added before the
        // division for y; rect.x 100 gives x1 = 50.
        float x1 = rect.x * R.scale;
        x1 /= _scale;

        float y1 = rect.y * R.scale + _gameLayer.y;
        y1 /= _scale;
        
        float x2 = (rect.x + rect.width) * R.scale;
        x2 /= _scale;
        
        float y2 = (rect.y + rect.height) * R.scale + _gameLayer.y;
        y2 /= _scale;

        int x1PixFloor = Mathf.FloorToInt(x1);
        int y1PixFloor = Mathf.FloorToInt(y1);
        int x2PixCeil = Mathf.CeilToInt(x2);
        int y2PixCeil = Mathf.CeilToInt(y2);

        // For example, bounds 50,40 to 310,300 with scaleX 0.75 give {name}_50,40_310,300_750.png.
        string rectString = string.Format("{0},{1}_{2},{3}", x1PixFloor, y1PixFloor, x2PixCeil, y2PixCeil);

        string currentPath = Application.persistentDataPath;
        string textureFilesBasePath = Path.Combine(currentPath, "ColoringTex");
        string fileName = Path.Combine(textureFilesBasePath, string.Format("{0}_{1}_{2}.png",
                                                                           _animal.name,
                                                                           rectString,
                                                                           (int)(_animal.scaleX * 1000)));

        // The deletion happens before the painted check and removes the first match, so saving a
        // blank board leaves no texture file from a single earlier save.
        string[] filesToDelete = Directory.GetFiles(Path.Combine(currentPath, "ColoringTex"), string.Format("{0}_*.png", _animal.name));
        if (filesToDelete.Length != 0)
        {
            File.Delete(filesToDelete[0]);
        }

        Color colorWhite = Color.white;
        Color32 texColor;

        // Stops at the first non-white pixel and writes the PNG; a blank texture reads as all
        // white, so an untouched board is not saved.
        foreach (var item in _tex.GetPixels32())
        {
            texColor = item;

            if (texColor != colorWhite)
            {
                D.Log("[ColoringDo] save image because something was painted");
                File.WriteAllBytes(fileName, _tex.EncodeToPNG());
                return;
            }
        }

        D.Log("[ColoringDo] skip saving image because there is no painted colors");

        _saveScreenshotCanceled = true;
        return;
    }

    protected override void OnInvitePlayClick(CEvent e)
    {
        SaveImage();
        _screenshotCallback = OnInvitePlayclick;
    }

    void OnInvitePlayclick()
    {
        base.OnInvitePlayClick(null);
    }

    /// <summary>
    /// Frees the texture, shader and plane, drops references and clears the touch map, then unloads
    /// unused assets and forces a collection.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        Destroy(_tex);
        Destroy(_shader);
        Destroy(_go);
        _colors = null;
        _animal = null;
        _eraseBtn = null;
        
        pallete = null;

        _dicFingTouchInfo.Clear();
        _dicFingTouchInfo = null;        

        Resources.UnloadUnusedAssets();
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }

    /// <summary>
    /// Touch-path counterpart of the editor drag fields; it is created in Start and nulled in
    /// OnDestroy.
    /// </summary>
    private Dictionary<int, TouchInfo> _dicFingTouchInfo;


    /// <summary>
    /// Per-finger copy of the editor drag fields, so each finger draws its own stroke with its own
    /// growing radius.
    /// </summary>
    private class TouchInfo
    {
        public Vector2 _startDrag;
        public Vector2 _endDrag;
        public float _rangeTimer;
        public float _range;
    }    

    /// <summary>
    /// Set by a press on the UI layer and cleared on release; while it is set, a drag already under
    /// way stops painting.
    /// </summary>
    private bool _isUIClicked;

    /// <summary>
    /// Index of the button the helping hand demonstrates, and the translucent copy shown in its
    /// place; both are set in StartHelpingHand and the copy is cleared by DeleteCopycolor.
    /// </summary>
    private int _helpingcolorIndex;
    private MovieClip _copyColor;
}
