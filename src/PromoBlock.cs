/*
 * Both constructors go through Show, which records the game and builds the card with its icon and
 * title. Show adds the card to the main camera's stage at 15% across and 80% down the screen. The
 * list form also starts a coroutine that hides the card later. A tap plays a sound, logs the
 * click, hides the card and loads the level named after the game.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;

/// <summary>
/// A card on the menu that offers one mini-game: its icon and a title. A tap opens the game. The
/// list form picks a game not opened yet, if any, and hides the card after hideTimer seconds.
/// </summary>
public class PromoBlock
{
	const string PROMO_SWF = "Flash/Common/common.swf";
	const string PROMO_SYMBOL = "promo_block";

	string _game;
	MovieClip _block;

	public PromoBlock(string game, string title)
	{
		Show(game, title);
	}

	public PromoBlock(List<string> games, string title, float hideTimer)
	{
		// For games a, b and c with only b opened, the pick is a or c; with all opened it is any
		// of them. An empty list leaves nothing to pick.
		List<string> notOpened = games.FindAll(g => PlayerPrefs.GetInt("game_was_opened_" + g, 0) == 0);
		Show((notOpened.Count > 0 ? notOpened : games).GetRandomItem(), title);
		ZenmeNix.Coroutiner.StartCoroutine(HideAfter(hideTimer));
	}

	void Show(string game, string title)
	{
		_game = game;
		// Without a camera instance nothing is shown and _block stays null, so Hide and the timer
		// have nothing to do.
		MovieClipOverlayCameraBehaviour.overlayCameraName = Labels.mainCamera;
		if (MovieClipOverlayCameraBehaviour.instance == null)
			return;

		_block = Utils.instance.MovieClips.GetMovieClip(PROMO_SWF, PROMO_SYMBOL, MovieClipUtils.ScaleType.UIElement);
		// The scale is replaced, not compounded.
		_block.SetScale(R.scale, false);

		MovieClip iconAnchor = _block.getChildByName<MovieClip>("icon_anchor");
		if (iconAnchor != null)
		{
			iconAnchor.addChild(Utils.instance.MovieClips.GetMovieClip(Labels.pathToForest, "i_" + game.ToLower(), MovieClipUtils.ScaleType.UIElement));
		}
		TextField txt = _block.getChildByName<TextField>("txt");
		if (txt != null)
		{
			txt.textFormat = Utils.instance.Fonts.Find(txt.textFormat);
			// An empty title falls back to the localized game name.
			txt.text = string.IsNullOrEmpty(title) ? game.Localize() : title;
		}

		_block.FixMouseEvents();
		_block.addEventListener(MouseEvent.CLICK, OnClick);
		MovieClipOverlayCameraBehaviour.instance.stage.addChild(_block);
		_block.SetPositionOnScreen(Screen.width * 0.15f, Screen.height * 0.8f);
	}

	IEnumerator HideAfter(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		Hide();
	}

	void Hide()
	{
		// A second call finds _block null, so the timer after a tap does nothing.
		if (_block != null && _block.parent != null)
		{
			_block.removeAllEventListeners();
			_block.parent.removeChild(_block);
		}
		_block = null;
	}

	void OnClick(CEvent e)
	{
		// The path is whatever Localize returns for ui_tap, and other sounds of type Sound stop
		// first.
		R.soundManager.AddAndPlay(Ext.Localize("ui_tap"), false, false, SoundType.SoundTypes.Sound, true);
		R.appManager.LogPromoClicked(_game);
		Hide();
		R.nextLoadLevel = _game;
		Utils.instance.LoadLevel(MovieClipOverlayCameraBehaviour.instance);
	}
}
