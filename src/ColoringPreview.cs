/*
 * Runs the coloring preview screen. For each animal it builds a wrapper holding the paper, the
 * outline clip and, when a saved coloring PNG is found, a textured plane cut from that image. A
 * share button sits at the paper's corner and fades in and out with the base class's movement
 * flags. Pressing it opens a ParentGate whose callback shares the saved screenshot. Update uses
 * _btnShare, so CreateUILayer has to run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZenmeNix;
using UnityEngine;
using pumpkin.events;

public class ColoringPreview : GameWithAnimalSelect
{
	#region addition vars
	[SerializeField]
	private Material _mat;
	/// <summary>
	/// True from press until release or leave, and base Update is skipped for as long as it stays
	/// true.
	/// </summary>
	private bool _isShareDown;
	private ParentGate _parentGate;
	private pumpkin.display.MovieClip _btnShare;
	/// <summary>
	/// Visibility from the last frame, so the fade animations start only when visibility changes
	/// and not on every frame.
	/// </summary>
	private bool _prevShareVisible;
	#endregion
	
	#region unity methods
	protected override void Update()
	{
		// The button shows only while neither movement flag is set.
		bool visible = !_isMoving && !_isFullMoving;
		if(!_prevShareVisible && visible)
		{
			_btnShare.visible = true;
			// At the "button" label the fade-in calls ClearAllMcFrameScripts, which drops the
			// frame scripts registered so far.
			_btnShare.addFrameScript("button", Utils.instance.MovieClips.ClearAllMcFrameScripts);
			_btnShare.gotoAndPlay("fadein");
		}
		if(_prevShareVisible && !visible)
		{
            // The button is not hidden here; OnBtnShareStopFade hides it once the fadeout reaches
            // its "end" label.
            _btnShare.addFrameScript("end", OnBtnShareStopFade);
			_btnShare.gotoAndPlay("fadeout");
		}
		
		_prevShareVisible = visible;
		
		// The fade logic above still runs while share is held, but base Update does not.
		if(_isShareDown) return;
		base.Update();
	}
    
	/// <summary>
	/// Clears the frame scripts first, so this handler is not left attached for later fades, and
	/// then hides the button.
	/// </summary>
	private void OnBtnShareStopFade(pumpkin.events.CEvent e)
	{
		Utils.instance.MovieClips.ClearAllMcFrameScripts(_btnShare);
		_btnShare.visible = false;
	}
	#endregion
	
	#region base methods
    protected override void Awake()
    {
        // Set before base.Awake, so anything that reads R.currentLevel during base Awake already
        // sees this level.
        R.currentLevel = "ColoringPreview";
        base.Awake();
    }
    
    protected override void LoadLevel(string objectName)
    {
        base.LoadLevel(objectName);
        R.appManager.LogColoringPreviewAnimalClicked(R.currentAnimal.Name);
    }
    
    protected override void CreateUILayer()
    {
        base.CreateUILayer();

		_btnShare = R.buttons.GetButtonByName("share").GetMovieClip();
		_btnShare.gotoAndStop("button");
		Ext.FixMouseEvents(_btnShare);
		Ext.SetScale(_btnShare, R.interScreenScale, true);
		_uiLayer.AddMovieClip(_btnShare);
		Vector2 sizeOfShare = Ext.GetSizeOnScreen(_btnShare);
		// Places the button's center inset from the paper's bottom-right corner by 1.15 times half
		// its size. Screen.width/2 is integer division. Example: width 1024, paper 600 at scale 1,
		// button 80 wide gives 512 + 300 - 46 = 766.
		float xPos = Screen.width / 2 + _sizeOfPaper.x * R.scale / 2 - sizeOfShare.x / 2 * 1.15f;
		float yPos = Screen.height / 2 + _sizeOfPaper.y * R.scale / 2 - sizeOfShare.y / 2 * 1.15f;
		Ext.SetPositionOnScreen(_btnShare, xPos, yPos);

		_btnShare.addEventListener(MouseEvent.MOUSE_DOWN, OnBtnShareDown);
		_btnShare.addEventListener(MouseEvent.MOUSE_UP, OnBtnShareUp);
		_btnShare.addEventListener(MouseEvent.MOUSE_LEAVE, OnBtnShareLeave);
    }
	
	private void OnBtnShareDown(CEvent e)
	{
		_isShareDown = true;
		pumpkin.display.MovieClip mc = e.currentTarget as pumpkin.display.MovieClip;
		mc.gotoAndStop("untap");
		// Each press makes a new gate that reports success through ParentGateCallback. Up and
		// Leave only close the gate and keep the reference.
		_parentGate = new ParentGate(mc, ParentGateCallback, default(Vector2), 3f);
	}
	
	private void OnBtnShareUp(CEvent e)
	{
		_isShareDown = false;
		if(_parentGate != null)
		{
			_parentGate.Close();
		}
	}
	
	private void OnBtnShareLeave(CEvent e)
	{
		_isShareDown = false;
		if(_parentGate != null)
		{
			_parentGate.Close();
		}
	}
	
	private void ParentGateCallback()
	{
		// CreateItem names wrappers "wrap_" plus the lowercased animal name, so removing the
		// prefix gives back that name.
		string screenShotPath = GetScreenshotPath(_centerGo.name.Replace("wrap_", string.Empty));
		if(screenShotPath != null)
		{
			SharePlugin.Share(string.Format(Ext.Localize("share_img_0"), R.appManager.StoreURL), screenShotPath);
		}
		else
		{
			D.Log("[Share Screenshot] Empty screenshot :'(");
			EtceteraPlugin.ShowAlert(string.Empty, Ext.Localize("no_drawing_to_share"), Ext.Localize("ok"));
		}
	}
	
	private string GetScreenshotPath(string animalName)
	{
		string dataPath = Application.persistentDataPath;
		string directory = Path.Combine(dataPath, "ColoringTex");
		// Builds persistentDataPath/ColoringTex/<lowercased name>screen.png, for example
		// "foxscreen.png" for "Fox". Returns null when no such file exists.
		directory = Path.Combine(directory, string.Format("{0}screen.png", animalName.ToLower()));
		if(!File.Exists(directory))
		{
			directory = null;
		}

		return directory;
	}

	private Texture2D GetScreenshot(string animalName)
	{
		string path = GetScreenshotPath(animalName);
		if(path != null)
		{
			string[] files = Directory.GetFiles(Path.GetDirectoryName(path), Path.GetFileName(path));
			
			if(files.Length > 0)
			{
				// LoadImage replaces the 4x4 placeholder size with the decoded image's size.
				Texture2D texture = new Texture2D(4,4);
				texture.LoadImage(File.ReadAllBytes(files[0]));
				return texture;
			}
		}
		return null;
	}
		
	/// <summary>
	/// Builds a quad whose corner sits at the origin, unlike CreatePlane, which centers its quad.
	/// Scale and position come from an, bottomLeft and mcScale.
	/// </summary>
	private void CreatePlane2(Vector2 size, Vector2 bottomLeft, Camera cam, float mcScale)
	{
		_go = new GameObject("paintPlane");
		cam.orthographicSize = R.screenHeight/2f;				  								
		_go.transform.localScale = new Vector3(an,an,1);	
		_go.transform.position = new Vector3((bottomLeft.x)*an, (bottomLeft.y)*an, 11);									
		
		Vector3[] vertices = new Vector3[]
		{
			new Vector3(0, 0, 0),
			new Vector3(0, size.y, 0),
			new Vector3(size.x, size.y, 0),
			new Vector3(size.x, 0, 0)
		};
		
		Rect uv = Rect.MinMaxRect(0, 0, 1, 1);
		Vector2[] uvs = new Vector2[]
		{
			// Fix points for bottom-left spritesheet.
			new Vector2(uv.xMin, 1.0f-uv.yMax),
			new Vector2(uv.xMin, 1.0f-uv.yMin),
			new Vector2(uv.xMax, 1.0f-uv.yMin),
			new Vector2(uv.xMax, 1.0f-uv.yMax)
		};
		
		// Two triangles, 0-1-2 and 0-2-3, cover the four corners.
		int[] triangles = new int[] { 0, 1, 2, 0, 2, 3 };
		     				     
	    Mesh mesh = new Mesh();
	    mesh.vertices = vertices;
	    mesh.uv = uvs;
	    mesh.triangles = triangles;
	    mesh.RecalculateNormals();
					     
	    MeshFilter mf = _go.AddComponent<MeshFilter>();
	    MeshRenderer mr = _go.AddComponent<MeshRenderer>();
	    mf.mesh = mesh;
	    mr.material = _mat;
	    
		mesh.RecalculateBounds();
		float scale = mcScale / 0.6426778f;
		_go.transform.localScale = new Vector3(_go.transform.localScale.x * scale, _go.transform.localScale.y * scale, _go.transform.localScale.z);
	}
	
	protected override void CreateItem(AnimalBase ab, float xOffset)
    {
	    GameObject go = new GameObject("wrap_" + ab.Name.ToLower());
        go.transform.position = new Vector3(xOffset, 0, 0);
        
        MovieClipBehaviour bPaper = CreatePaper(ab, go);

		// The paper height is fixed at 505 and the width comes from the clip. Only the first
		// item's size is kept in _sizeOfPaper, which later places the share button.
		Vector2 paperSize = new Vector2(bPaper.movieClip.width, 505);
		paperSize *= R.interScreenScale;
        if(_sizeOfPaper == Vector2.zero)
        {
	        _sizeOfPaper = paperSize;
        }
		
		MovieClipBehaviour bAnimal = CreateAnimal(ab, go, paperSize);
		Vector2 animalSize = new Vector2(bAnimal.movieClip.width, bAnimal.movieClip.height);
      
        string path = GetTexturePath(ab);
        
        // With no saved coloring, the item shows only the paper and the outline.
        if(!string.IsNullOrEmpty(path))
        {
			CreateTextureAndPlane(path, ab, paperSize, animalSize, bAnimal.drawScale.x, go);
        }
        
		if(_lstItems == null)
		{
			_lstItems = new List<GameObject>();
		}
		_lstItems.Add(go);
    }
    
	private string GetTexturePath(AnimalBase ab)
	{
		string dataPath = Application.persistentDataPath;
		string directory = Path.Combine(dataPath, "ColoringTex");
		// Matches "<Name>_*.png" and takes the first match. Returns an empty string when nothing
		// matches.
		string[] files = Directory.GetFiles(directory, string.Format("{0}_*.png", ab.Name));
		string path = string.Empty;
		if(files.Length > 0)
		{
			path = files[0];
		}
		return path;
	}
	
    protected override MovieClipBehaviour CreateAnimal(AnimalBase ab, GameObject wrapper, Vector2 paperSize)
    {
        GameObject item = new GameObject(ab.Name.ToLower());
        item.transform.parent = wrapper.transform;
    	item.transform.localPosition = new Vector3(0, 0, 80);
            
        MovieClipBehaviour bItem = item.AddComponent<MovieClipBehaviour>();
        bItem.swf = "Flash/Games/Coloring/kontur_all.swf";
        RegisterForUnload(bItem.swf);
        bItem.symbolName = ab.Name;
        // The first Awake loads the clip so its width and height can be measured. It is called
        // again after drawScale and the ortho scale change.
        bItem.Awake();

      	pumpkin.display.MovieClip animal = bItem.movieClip;
      	animal.name = ab.Name;
      
      	// Shrinks the clip only when it is larger than the paper, using the smaller ratio so both
      	// sides fit within 90%. Example: paper 500x505 and animal 1000x600 give xScale 0.45 and
      	// yScale about 0.76, so the clip is drawn at 0.45 times R.scale.
      	if(animal.width > paperSize.x || animal.height > paperSize.y)
        {
          	float xScale = (paperSize.x * 0.9f)/animal.width;
          	float yScale = (paperSize.y * 0.9f)/animal.height;

			if(xScale > yScale)
			{
				bItem.drawScale = new Vector2(yScale * R.scale, yScale * R.scale);
			}
			else 
			{
				bItem.drawScale = new Vector2(xScale * R.scale, xScale * R.scale);
			}
        }
        
		bItem.calcOthoScale(mcocb.camera);
		bItem.Awake();
		
		return bItem;
    }
	
    private void CreateTextureAndPlane(string path, AnimalBase ab, Vector2 paperSize, Vector2 animalSize, float mcScale, GameObject wrapper)
    {
        Texture2D tex1 = null;
        Texture2D tex2 = null;
        float? animalScale = null; 
        
        //Create small square texture
        FileInfo info = new FileInfo(path);
        // The name after "<Name>_" holds three '_' parts. Example: "Fox_10,20_310,420_850.png"
        // gives pt0 (10,20), pt1 (310,420) and animalScale 0.85.
        string[] infoNameArr = info.Name.Replace(info.Extension, string.Empty).Replace(ab.Name + "_", string.Empty).Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
        if(infoNameArr.Length == 3)
        {
			Vector2 pt0 = Vector2.zero;
			Vector2 pt1 = Vector2.zero;
			
			string[] arr = infoNameArr[0].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			if(arr.Length == 2)
			{
				pt0 = new Vector2(Convert.ToInt32(arr[0]), Convert.ToInt32(arr[1]));
			}
			
			arr = infoNameArr[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			if(arr.Length == 2)
			{
				pt1 = new Vector2(Convert.ToInt32(arr[0]), Convert.ToInt32(arr[1]));
			}
			
			float num = 0;
			
			if(float.TryParse(infoNameArr[2], out num))
			{
				animalScale = num / 1000f;
			}
			
			// If either point stays at zero or the scale fails to parse, no texture and no plane
			// are made. A point at exactly (0,0) also counts as missing.
			if(pt0 != Vector2.zero && pt1 != Vector2.zero && animalScale != null)
			{
				float scale = mcScale / (float)animalScale;
				// Turns the paper margin left around the animal, less a 4.5 border on each side,
				// into saved-image pixels. Half of it then widens the crop on each side: x is
				// rounded up, y is rounded down.
				float xOff = (paperSize.x * R.scale - 4.5f * 2 - animalSize.x * mcScale)/2/scale;
				xOff = Mathf.Ceil(xOff/2);
				float yOff = (paperSize.y * R.scale - 4.5f * 2 - animalSize.y * mcScale)/2/scale;
				yOff = Mathf.Floor(yOff/2);
				pt1.x += xOff;
				pt1.y += yOff;
				pt0.x -= xOff;
				pt0.y -= yOff;
				tex2 = new Texture2D((int)(pt1.x  - pt0.x), (int)(pt1.y - pt0.y));
				// LoadImage replaces the 512x512 size with the decoded file's size.
				tex1 = new Texture2D(512, 512, TextureFormat.RGB24, false);
				tex1.LoadImage(File.ReadAllBytes(path));
				Color[] color = new Color[tex2.width * tex2.height];
				
				int count = 0;
				// Copies the pixels row by row from pt0 up to pt1, which is the order SetPixels
				// fills tex2 in.
				for(int j = (int)pt0.y; j < pt1.y; j++)
				{
					for(int i = (int)pt0.x; i < pt1.x; i++)
					{
						color[count] = tex1.GetPixel(i, j);
						count++;
					}
				}

				tex2.SetPixels(0, 0, tex2.width, tex2.height, color, 0);
				tex2.Apply();
			}
        }
        
        //Create Plane with texture
        if(tex2 != null)
        {
			Vector2 size = Vector2.zero;
			size.x = tex2.width;
			size.y = tex2.height;
			
			mcocb = GameObject.Find("MainCamera").GetComponent(typeof(MovieClipOverlayCameraBehaviour)) as MovieClipOverlayCameraBehaviour;
			Camera cam = mcocb.camera;
			
			// The cast is valid because tex2 is only created when animalScale was parsed.
			CreatePlane(size, cam, mcScale, tex2, wrapper, ab.Name, (float)animalScale);
        }
	}
	
	private void CreatePlane(Vector2 size, Camera cam, float mcScale, Texture2D tex, GameObject wrapper, string name, float coloringAnimalScale)
	{
        
        GameObject planeGo = new GameObject(name + "_plane");
        planeGo.transform.parent = wrapper.transform;
    	// Local z 90 puts the plane further along z than the outline clip at 80.
    	planeGo.transform.localPosition = new Vector3(0, 0, 90);

		Vector3[] vertices = new Vector3[]
		{
			new Vector3(-size.x/2, -size.y/2, 0),
			new Vector3(-size.x/2, size.y/2, 0),
			new Vector3(size.x/2, size.y/2, 0),
			new Vector3(size.x/2, -size.y/2, 0)
		};
		
		Rect uv = Rect.MinMaxRect(0, 0, 1, 1);
		Vector2[] uvs = new Vector2[]
		{
			// Fix points for bottom-left spritesheet.
			new Vector2(uv.xMin, 1.0f-uv.yMax),
			new Vector2(uv.xMin, 1.0f-uv.yMin),
			new Vector2(uv.xMax, 1.0f-uv.yMin),
			new Vector2(uv.xMax, 1.0f-uv.yMax)
		};
		
		int[] triangles = new int[] { 0, 1, 2, 0, 2, 3 };
		     				     
	    Mesh mesh = new Mesh();
	    mesh.vertices = vertices;
	    mesh.uv = uvs;
	    mesh.triangles = triangles;
	    mesh.RecalculateNormals();
					     
	    MeshFilter mf = planeGo.AddComponent<MeshFilter>();
	    MeshRenderer mr = planeGo.AddComponent<MeshRenderer>();
	    mf.mesh = mesh;
	    mr.material = _mat;
	    // Reading renderer.material gives this renderer its own material instance, so setting the
	    // texture leaves _mat unchanged.
	    mr.material.mainTexture = tex;
// растягиваем texture по animalScale
		float scale = (mcScale / coloringAnimalScale);
		// The base scale of 2 is multiplied by mcScale/coloringAnimalScale. Example: 0.5/0.85 is
		// about 0.59, so the final scale is about 1.18.
		planeGo.transform.localScale = new Vector3(2, 2, 1);
		planeGo.transform.localScale = new Vector3(planeGo.transform.localScale.x * scale, planeGo.transform.localScale.y * scale, planeGo.transform.localScale.z);
	    
	    mesh.RecalculateBounds();
	}
    
	
    protected override void GetAnimals()
    {
		_lstAnimals = R.animals.GetAllAnimalsInArea(_area);

		AnimalBase firstAnimal = null;
		// Only the first animal flagged isFirstInArea is moved to the front. The others keep their
		// order.
		foreach (AnimalBase ab in _lstAnimals) 
		{
			if(ab.isFirstInArea)
			{
				firstAnimal = ab;
				break;
			}
		}
		if(firstAnimal != null)
		{
			_lstAnimals.Remove(firstAnimal);
			_lstAnimals.Insert(0, firstAnimal);
		}
    }
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		_parentGate = null;
		// After base teardown, unused assets are unloaded and a full collection is forced to free
		// the textures made on this screen.
		Resources.UnloadUnusedAssets();
		GC.Collect();
		GC.WaitForPendingFinalizers();
	}
	#endregion
}
