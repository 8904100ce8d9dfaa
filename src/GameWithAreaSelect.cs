/*
 * Builds an area-selection scene. On Start it prepares the background, turns each "icon_" child of
 * the background clip into an area button laid out in a grid, copies the "btn_" children into a UI
 * layer, then calls DestroyLoadingLevel. Choosing an area parses the button's name into
 * AnimalBase.AreaENum, stores it in R.currentArea, sets R.nextLoadLevel to _nexLevel and loads
 * that level. UI buttons instead return to _prevSceneName. CreateUILayer reads _back, so
 * CreateBackLayer must run before it.
 */
using System;
using pumpkin.swf;
using pumpkin.display;
using pumpkin.events;
using pumpkin.geom;
using pumpkin.text;
using pumpkin.media;

public class GameWithAreaSelect : GameSceneBase
	{

		[UnityEngine.SerializeField]
		protected String _nexLevel;

		protected MovieClip _back = null;
		/// <summary>
		/// Key passed through Ext.Localize to get the tap sound played on every press.
		/// </summary>
		protected String _ui_tap = "ui_tap";

		#region Events

		protected override void Start()
		{
			base.Start();

			CreateBackLayer();
			CreateUILayer();

			DestroyLoadingLevel(null);
		}


		protected override void OnHardBackClicked(object sender, HardBackClickedEventArgs args)
		{
			// The hardware back key acts exactly like the base class's back button click.
			base.OnBackClick(null);
		}

		#endregion Events

		#region Layers

		protected override void CreateBackLayer()
		{
			base.CreateBackLayer();

			_backLayer.y = 0.0f;

			// The background symbol's children serve as markers and templates for both the area
			// buttons here and the UI buttons in CreateUILayer.
			_back = _backLayer.getChildByName<MovieClip>(_backgroundSymbol);

			TextField title = _back.getChildByName<TextField>("title");
			Utils.instance.Fonts.LoadFontTextures(Localization.activeLanguage);
			title.textFormat = Utils.instance.Fonts.Find(title.textFormat);
			title.text = Ext.Localize(_sceneName);

			// areaId advances only on matching icons, so grid cells fill in child order with no
			// gaps for other children.
			int areaId = 0;
			for (int i = 0; i < _back.numChildren; ++i)
			{
				MovieClip child = _back.getChildAt<MovieClip>(i);
				if (child != null &&
					!String.IsNullOrEmpty(child.name) &&
					child.name.StartsWith("icon_"))
				{
					// The button symbol name comes from the icon name, e.g. "icon_x" gives
					// "btn_x"; Replace removes every "icon_" in the name, not just the prefix.
					MovieClip areaSelectButton = Utils.instance.MovieClips.GetMovieClip(_backgroundSwf,
					                                                                    String.Format("btn_{0}", child.name.Replace("icon_", String.Empty)),
					                                                                    MovieClipUtils.ScaleType.None);
					RegisterForUnload(_backgroundSwf);

					areaSelectButton.buttonMode = true;
					areaSelectButton.mouseChildrenEnabled = false;
					areaSelectButton.gotoAndStop("button");
					areaSelectButton.addEventListener(MouseEvent.CLICK, OnAreaIconClick);
					areaSelectButton.addEventListener(MouseEvent.MOUSE_DOWN, OnAreaIconDown);
					areaSelectButton.addEventListener(MouseEvent.MOUSE_UP, OnAreaIconLeaveOrUp);

					_backLayer.AddMovieClip(areaSelectButton);

					// Spacing is 3% of the button's on-screen width measured before rescaling,
					// e.g. a 200-px button gives 6 px.
					float offset = Ext.GetSizeOnScreen(areaSelectButton).x * 0.03f;
					Ext.SetScale(areaSelectButton, R.interScreenScale);
					Ext.SetZeroPointOnScreen(areaSelectButton, 0.0f, 0.0f);
					// Cell index areaId in a 2-by-4 grid; the second spacing is the first minus 28
					// units scaled by R.scale.
					Ext.PlaceInGridPosition(areaSelectButton, 2, 4, areaId, offset, offset - 28 * R.scale);
					++areaId;
				}
			}
		}

		protected override void CreateUILayer()
		{
			// Because its type is UILayer, the Layer constructor scales it by R.scale.
			_uiLayer = new Layer("uiLayer", LayerType.UILayer);

			for (int i = 0; i < _back.numChildren; ++i)
			{
				MovieClip child = _back.getChildAt<MovieClip>(i);
				if (child != null &&
					!String.IsNullOrEmpty(child.name) &&
					child.name.StartsWith("btn_"))
				{
					MovieClip button = null;
					// Children whose names contain "prev" or "next" in any case get no live
					// button.
					if (child.name.ToLower().Contains("prev") || child.name.ToLower().Contains("next"))
					{
						continue;
					}

					button = Utils.instance.MovieClips.GetMovieClip(_backgroundSwf, child.name, MovieClipUtils.ScaleType.UIElement);

					// The copy takes the template child's position, so the layout comes from the
					// background art.
					button.x = child.x;
					button.y = child.y;

					// The "btn_" prefix is stripped from the copy's name.
					button.name = child.name.Replace("btn_", String.Empty);

					button.buttonMode = true;
					button.mouseChildrenEnabled = false;
					button.gotoAndStop("button");
					button.addEventListener(MouseEvent.MOUSE_DOWN, OnBtnDown);
					button.addEventListener(MouseEvent.MOUSE_UP, OnBtnLeaveAndUp);
					button.addEventListener(MouseEvent.CLICK, OnBtnClick);

					_uiLayer.AddMovieClip(button);
				}
			}

			_mainLayer.AddChildLayer(_uiLayer);
		}


		protected virtual void OnAreaIconClick(CEvent e) {
			MovieClip areaMc = e.currentTarget as MovieClip;
			if (areaMc != null) {
				// Enum.Parse ignores case here but throws ArgumentException when no AreaENum
				// member matches the stripped name.
				String areaName = areaMc.name.Replace("btn_", String.Empty);
				AnimalBase.AreaENum area = (AnimalBase.AreaENum)Enum.Parse(typeof(AnimalBase.AreaENum), areaName, true);

				R.currentArea = area;				
				R.nextLoadLevel = _nexLevel;

				// Scene assets are unloaded before the next level starts loading.
				UnloadBeforeQuit(false);
				Utils.instance.LoadLevel(MovieClipOverlayCameraBehaviour.instance);
			}
		}

		private void OnAreaIconDown(CEvent e) {
			MovieClip areaMc = e.currentTarget as MovieClip;
			if (areaMc != null) {

				R.soundManager.AddAndPlay(Ext.Localize(_ui_tap));

				// Listening for MOUSE_LEAVE on press makes a drag off the button play the untap
				// animation too.
				areaMc.addEventListener(MouseEvent.MOUSE_LEAVE, OnAreaIconLeaveOrUp);

				// When the tap animation reaches the "untap" label, this frame script clears the
				// clip's frame scripts.
				areaMc.addFrameScript("untap", Utils.instance.MovieClips.ClearAllMcFrameScripts);
				areaMc.gotoAndPlay("tap");
			}
		}

		private void OnAreaIconLeaveOrUp(CEvent e) {
			MovieClip areaMc = e.currentTarget as MovieClip;
			if (areaMc != null) {
				// Same pattern for release: the "end" label clears frame scripts after the untap
				// animation.
				areaMc.addFrameScript("end", Utils.instance.MovieClips.ClearAllMcFrameScripts);
				areaMc.gotoAndPlay("untap");
			}
		}

		private void OnBtnDown(CEvent e) {
			MovieClip buttonMc = e.currentTarget as MovieClip;

			if (buttonMc != null) {
				R.soundManager.AddAndPlay(Ext.Localize(_ui_tap));
				// UI buttons switch between static frames rather than playing an animation.
				buttonMc.gotoAndStop("tap");

				buttonMc.addEventListener(MouseEvent.MOUSE_LEAVE, OnBtnLeaveAndUp);
			}
		}

		private void OnBtnLeaveAndUp(CEvent e) {
			MovieClip buttonMc = e.currentTarget as MovieClip;

			if (buttonMc != null) {
				buttonMc.gotoAndStop("button");
			}
		}

		private void OnBtnClick(CEvent e) {
			MovieClip buttonMc = e.currentTarget as MovieClip;
			if (buttonMc != null) {
				// All sounds are stopped before the scene switches to the previous one.
				R.soundManager.StopAndDestroyAll();
				R.nextLoadLevel = _prevSceneName;
				UnloadBeforeQuit(false);
				Utils.instance.LoadLevel(MovieClipOverlayCameraBehaviour.instance);
			}
		}

		#endregion Layers

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Releases the background reference once the base teardown has run.
			_back = null;
		}

	}
