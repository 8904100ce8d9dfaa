using UnityEngine;
using pumpkin.display;
using pumpkin.text;

/// <summary>
/// Shared entry point for clips, fonts, level loading and input blocking. A plain class, created
/// on the first read of instance.
/// </summary>
public class Utils
{
	static Utils _instance;
	public static Utils instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new Utils();
			}
			return _instance;
		}
	}

	public MovieClipUtils MovieClips { get { return MovieClipUtils.instance; } }

	public FontManager Fonts { get { return FontManager.Instance; } }

	/// <summary>
	/// Opens the loading scene; its LoadingLevel then loads R.nextLoadLevel additively.
	/// </summary>
	public void LoadLevel(MovieClipOverlayCameraBehaviour camera)
	{
		if (camera != null && camera.stage != null)
		{
			camera.stage.mouseChildrenEnabled = false;
		}
		// The blocked stage goes with the old scene, so the next one starts unblocked.
		GameSettings.instance.isUIBlocked = false;
		Application.LoadLevel(Labels.levelLoading);
	}

	public void SetUIActive(bool isActive)
	{
		MovieClipOverlayCameraBehaviour.overlayCameraName = Labels.mainCamera;
		SetUIBlocked(MovieClipOverlayCameraBehaviour.instance, !isActive);
	}

	/// <summary>
	/// Toggles the block; this form fits HelpingHand.HelpingHandCallback.
	/// </summary>
	public void ChangeUIBlocked()
	{
		MovieClipOverlayCameraBehaviour.overlayCameraName = Labels.mainCamera;
		ChangeUIBlocked(MovieClipOverlayCameraBehaviour.instance);
	}

	public void ChangeUIBlocked(MovieClipOverlayCameraBehaviour camera)
	{
		SetUIBlocked(camera, !GameSettings.instance.isUIBlocked);
	}

	void SetUIBlocked(MovieClipOverlayCameraBehaviour camera, bool isBlocked)
	{
		GameSettings.instance.isUIBlocked = isBlocked;
		if (camera != null && camera.stage != null)
		{
			camera.stage.mouseChildrenEnabled = !isBlocked;
		}
	}

	public void StartActivityIndicator()
	{
		Handheld.StartActivityIndicator();
	}

	public void StopActivityIndicator()
	{
		Handheld.StopActivityIndicator();
	}

	/// <summary>
	/// Shows the localized "loading" text in the loading layer's message clip.
	/// </summary>
	public void ShowLoadingMessage(bool isPlay)
	{
		MovieClip msg = LoadingMessage();
		if (msg == null)
			return;
		msg.visible = true;
		TextField txt = msg.getChildByName<TextField>("txt");
		if (txt != null)
		{
			txt.text = "loading".Localize();
		}
		if (isPlay)
			msg.play();
	}

	public void HideLoadingMessage(bool isPlay)
	{
		MovieClip msg = LoadingMessage();
		if (msg == null)
			return;
		if (isPlay)
			msg.play();
		else
			msg.visible = false;
	}

	MovieClip LoadingMessage()
	{
		MovieClip layer = MovieClips.loadingLayer;
		return layer == null ? null : layer.getChildByName<MovieClip>("msg");
	}
}
