using UnityEngine;
using pumpkin.display;
using pumpkin.events;

/// <summary>
/// Builds and clears MovieClips. A plain class, created on the first read of instance.
/// </summary>
public class MovieClipUtils
{
	public enum ScaleType
	{
		None,
		UIElement,
		BackGround
	}

	public const string EMPTY_SWF = "Flash/Empty.swf";
	public const string FOOD_SWF = "Flash/Food/Foods.swf";
	public const string LOADING_SWF = "Flash/loading_screen_2.swf";

	static MovieClipUtils _instance;
	public static MovieClipUtils instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new MovieClipUtils();
			}
			return _instance;
		}
	}

	MovieClipTransformer _movieClipTransformer;
	/// <summary>
	/// Kept on its own object across scene loads. The games destroy that object, named
	/// "transformer", to drop every running transform; the next read makes a new one.
	/// </summary>
	public MovieClipTransformer movieClipTransformer
	{
		get
		{
			if (_movieClipTransformer == null)
			{
				GameObject go = ZenmeNix.Helpers.CreateGameObject("transformer", typeof(MovieClipTransformer));
				Object.DontDestroyOnLoad(go);
				_movieClipTransformer = go.GetComponent<MovieClipTransformer>();
			}
			return _movieClipTransformer;
		}
	}

	/// <summary>
	/// The layer that AddLoadingLayer put on the loading camera last.
	/// </summary>
	public MovieClip loadingLayer { get; private set; }

	/// <summary>
	/// The clip is named after its symbol. A background is scaled to cover the screen.
	/// </summary>
	public MovieClip GetMovieClip(string swf, string symbol, ScaleType type = ScaleType.None)
	{
		MovieClip mc = new MovieClip(swf, symbol);
		mc.name = symbol;
		if (type == ScaleType.BackGround)
		{
			mc.SetScale(Mathf.Max(R.fitScale.x, R.fitScale.y), false);
		}
		return mc;
	}

	public MovieClip CreateEmpty()
	{
		return GetMovieClip(EMPTY_SWF, "emptyMc");
	}

	public MovieClip GetFood(string food)
	{
		return GetMovieClip(FOOD_SWF, food, ScaleType.UIElement);
	}

	public MovieClip GetFood(AnimalBase.FoodENum food)
	{
		return GetFood(food.ToString());
	}

	public void ClearAllMcFrameScripts(MovieClip mc)
	{
		if (mc == null)
			return;
		for (int i = 0; i < mc.totalFrames; i++)
		{
			mc.addFrameScript(i, null);
		}
	}

	/// <summary>
	/// Frame-script form: stops the clip that reached the frame and clears its scripts.
	/// </summary>
	public void ClearAllMcFrameScripts(CEvent e)
	{
		MovieClip mc = e.currentTarget as MovieClip;
		if (mc == null)
			return;
		mc.stop();
		ClearAllMcFrameScripts(mc);
	}

	public void ClearMovieClip(ref MovieClip mc, bool isRecursively = false)
	{
		if (mc == null)
			return;
		if (isRecursively)
		{
			ClearMcChildRecursively(mc);
		}
		mc.stop();
		ClearAllMcFrameScripts(mc);
		mc.removeAllEventListeners();
		if (mc.parent != null)
		{
			mc.parent.removeChild(mc);
		}
		mc = null;
	}

	/// <summary>
	/// Stops and removes every child below the container, with their listeners and frame scripts.
	/// </summary>
	public void ClearMcChildRecursively(DisplayObjectContainer container)
	{
		if (container == null)
			return;
		while (container.numChildren > 0)
		{
			DisplayObject child = container.getChildAt(0);
			DisplayObjectContainer childContainer = child as DisplayObjectContainer;
			if (childContainer != null)
			{
				ClearMcChildRecursively(childContainer);
			}
			MovieClip mc = child as MovieClip;
			if (mc != null)
			{
				mc.stop();
				ClearAllMcFrameScripts(mc);
			}
			child.removeAllEventListeners();
			container.removeChild(child);
		}
	}

	/// <summary>
	/// While blocked the stage's children get no mouse events.
	/// </summary>
	public void SetTouchBlocker(Stage stage, bool isBlocked = true)
	{
		if (stage != null)
		{
			stage.mouseChildrenEnabled = !isBlocked;
		}
	}

	public MovieClip AddLoadingLayer(MovieClipOverlayCameraBehaviour camera)
	{
		MovieClip mc = GetMovieClip(LOADING_SWF, "loading", ScaleType.BackGround);
		camera.stage.addChild(mc);
		mc.SetPositionOnScreen(Screen.width / 2f, Screen.height / 2f);
		loadingLayer = mc;
		return mc;
	}
}
