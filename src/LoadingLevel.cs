/*
 * Runs the transition screen between levels. On Start it logs the location change, adds the
 * loading movie clip to the overlay camera's stage and starts the activity indicator. Meanwhile
 * Update launches the _Start coroutine, which frees queued SWF assets and then loads the next
 * level additively. Once isLoadingCompleted is set, the clip plays on: its "hide msg" frame hides
 * the message, and its "fade in" frame calls startLevel and destroys this object. OnDestroy then
 * releases the stage and raises LoadingLevelObjectsDestroyedEvent.
 */
using Game.Common;
using pumpkin.display;
using pumpkin.events;
using pumpkin.swf;

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoadingLevel : MyMonoBeh
{
	public delegate void StartLoadedLevel();

	/// <summary>
	/// Queue of SWF paths shared by every instance; UnloadRes adds animal storage SWFs to it, frees
	/// everything queued and then empties it.
	/// </summary>
	public static List<string> swfForUnload = new List<string>();
	public static event System.Action LoadingLevelObjectsDestroyedEvent;

	public string levelName = string.Empty;
	private bool _isLoading = false;
	AsyncOperation _async;
	Stage _stage;
	Layer _mainLayer;
	public bool isLoadingCompleted = false;
	private bool isLoadingIndicatorActive;
	MovieClip _loading;
	public StartLoadedLevel startLevel;

	void Awake()
	{

		// Destroys any materials already built from the loading-screen SWF before Start adds the
		// loading layer again.
		var materals = Resources.FindObjectsOfTypeAll(typeof(Material));
		foreach (Material mat in materals)
		{
			if (mat != null && mat.name.StartsWith("Flash/loading_screen_2.swf"))
			{
				DestroyImmediate(mat);
			}
		}
	}

	void Start()
	{
		R.appManager.EndLogLocations(R.currentLevel);
		R.appManager.StartLogLocations(R.nextLoadLevel);

		ShowHideHubButton();
		levelName = R.nextLoadLevel;

		MovieClipOverlayCameraBehaviour.overlayCameraName = "MainCameraLoading";
		if (MovieClipOverlayCameraBehaviour.instance != null)
		{
			_stage = MovieClipOverlayCameraBehaviour.instance.stage;
			_loading = Utils.instance.MovieClips.AddLoadingLayer(MovieClipOverlayCameraBehaviour.instance);
			_loading.stopAll();
			_loading.gotoAndStop("fade out");
			ShowLoadingIndicator();
			Utils.instance.ShowLoadingMessage(true);
		}
	}

	void ShowHideHubButton()
	{
	}

	void ShowLoadingIndicator()
	{
		// The flag keeps start and stop calls paired, so calling either method twice in a row does
		// nothing the second time.
		if (!isLoadingIndicatorActive)
		{
			D.Log("[LoadingLevel] indicator started");
			Utils.instance.StartActivityIndicator();
			isLoadingIndicatorActive = true;
		}
	}

	void HideLoadingIndicator()
	{
		if (isLoadingIndicatorActive)
		{
			D.Log("[LoadingLevel] indicator stopped");
			Utils.instance.StopActivityIndicator();
			isLoadingIndicatorActive = false;
		}
	}

	void OnHideLoadingMessage(CEvent e)
	{
		Utils.instance.HideLoadingMessage(false);
	}

	void OnLeavesOpen(CEvent e)
	{
		var mc = e.currentTarget as MovieClip;

		mc.stopAll();

		// Removes the handler so the "fade in" frame no longer calls back while the object is
		// being destroyed.
		mc.addFrameScript("fade in", null);
		if (startLevel != null)
			startLevel();

		// Destroying the game object triggers OnDestroy, which clears the stage and raises the
		// destroyed event.
		Destroy(this.gameObject);

	}

	void Update()
	{
		// _Start sets _isLoading before its first yield, so only one coroutine is ever started
		// here.
		if (!_isLoading)
		{
			this.StartCoroutine("_Start");
		}

		// This runs every frame once loading is flagged complete, until OnLeavesOpen destroys the
		// object.
		if (_loading != null && isLoadingCompleted)
		{
			_loading.addFrameScript("hide msg", OnHideLoadingMessage);
			_loading.addFrameScript("fade in", OnLeavesOpen);
			_loading.play();
			HideLoadingIndicator();
		}
	}

	AsyncOperation _unAsync;
	IEnumerator _Start()
	{
		Application.backgroundLoadingPriority = ThreadPriority.High;
		// Queued assets are released and UnloadUnusedAssets must finish before the next level
		// starts loading.
		UnloadRes();
		_unAsync = Resources.UnloadUnusedAssets();
		_isLoading = true;
		while (!_unAsync.isDone)
		{
			yield return 0;
		}
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		_async = Application.LoadLevelAdditiveAsync(levelName);
		_async.allowSceneActivation = false;
		var counter = 0;
		while (!_async.isDone)
		{
			_async.allowSceneActivation = true;
			counter++;
			yield return 0;
		}
	}

	void UnloadRes()
	{
		foreach (var animal in R.animals.animals)
		{
			if (animal.picture != null)
			{
				animal.picture = null;
				// For an animal named cow this queues
				// "Flash/Animals/Storage/AnimalsStorage_cow.swf".
				swfForUnload.Add(string.Format("Flash/Animals/Storage/AnimalsStorage_{0}.swf", animal.name));
			}
		}
		var materaslToDestroy = new List<Material>();
		var materials = Resources.FindObjectsOfTypeAll(typeof(Material));
		foreach (Material mat in materials)
		{
			materaslToDestroy.Add(mat);
		}

		foreach (var swfName in swfForUnload)
		{
			foreach (Material mat in materaslToDestroy)
			{
				// Materials are matched by name prefix, so every material whose name begins with a
				// queued SWF path is destroyed.
				if (mat != null && mat.name.StartsWith(swfName))
				{
					DestroyImmediate(mat);
				}
			}
			TextureManager.instance.clearTextureMatchingPrefix(swfName);

			MovieClipPlayer.unloadSwf(swfName);
			MovieClipPlayer.rootResourceLoader.unloadSWF(swfName);
		}
		materaslToDestroy.Clear();
		swfForUnload.Clear();
	}
	void OnDestroy()
	{
		// Clears the loading clips from the overlay stage before the references are dropped and
		// unused assets are released.
		Utils.instance.MovieClips.ClearMcChildRecursively(_stage);
		_stage = null;
		_async = null;
		_unAsync = null;
		_loading = null;
		startLevel = null;
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		if (LoadingLevelObjectsDestroyedEvent != null)
		{
			LoadingLevelObjectsDestroyedEvent();
		}
	}
}
