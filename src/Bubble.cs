/*
 * Builds a thought bubble above an animal's head that holds the animal's food picture, with a
 * trail of up to three smaller "hint" clips stacked below it. The constructor lays out the clips
 * and records each one's laid-out position and scale in parallel lists. It then collapses them all
 * to zero scale at the last clip's position. BubbleShowing grows them back one at a time, from the
 * bottom clip up to the main bubble, chaining itself through each Y transform's completion
 * callback; BubbleUnShowing shrinks them all at once. The mouse handlers move the main animation
 * through its "tap" and "untap" labels, and Circle returns it to "pulse".
 */
using System;
using System.Collections.Generic;
using pumpkin.display;
using UnityEngine;
using pumpkin.events;
public class Bubble : MovieClip
{
    public MovieClip main;
    /// <summary>
    /// Child "main" of the bubble clip; it receives the taps and plays the pulse, tap and untap
    /// animations.
    /// </summary>
    public MovieClip _mainAnim;
    public AnimalBase _ab;
    /// <summary>
    /// Index 0 is the main bubble, followed by the hint clips from top to bottom. _targetCoords and
    /// _targetScale hold the laid-out values at the same indexes.
    /// </summary>
    private List<MovieClip> _innerMcs = new List<MovieClip>();
    private List<Vector2> _targetCoords = new List<Vector2>();
    private List<float> _targetScale = new List<float>();
    /// <summary>
    /// The clip currently being grown by BubbleShowing, or null when no growing is in progress.
    /// </summary>
    private MovieClip _currentShowing;
	public bool isUnShowing;
	private string _downSoundKey = "ui_tap";
    private static string _swfPrefix = "Flash/Games/Feeding/feeding.swf";
    private MovieClip foodForHint;
    public Bubble(AnimalBase ab, MovieClip targetLayer, bool isShowImediatle = true, EventDispatcher.EventCallback evFunc = null, bool isAnim = true)
        : base("Flash/Empty.swf:emptyMc")
    {
        _ab = ab;
        this.name = ab.Name + "_name";
        _innerMcs = new List<MovieClip>();
        _targetCoords = new List<Vector2>();
        _targetScale = new List<float>();
        main = Utils.instance.MovieClips.GetMovieClip(_swfPrefix, "bubble", MovieClipUtils.ScaleType.UIElement);

        // Each construction registers the swf path with the level's unload list.
        LoadingLevel.swfForUnload.Add(_swfPrefix);
        _mainAnim = main.getChildByName<MovieClip>("main");
        // Clears any frame scripts already on the animation before this class adds its own.
        Utils.instance.MovieClips.ClearAllMcFrameScripts(_mainAnim);
        // Children are not hit-tested, so mouse events land on _mainAnim itself.
        _mainAnim.mouseChildrenEnabled = false;
        _mainAnim.buttonMode = true;
        _mainAnim.name = "buble" + _ab.Name;
        _mainAnim.addEventListener(MouseEvent.MOUSE_DOWN, OnMouseDown);
        // When the pulse animation reaches "fadeout", Circle jumps back to "pulse", so the pulse
        // loops.
        _mainAnim.addFrameScript("fadeout", Circle);
        if (isAnim == false)
        {
            _mainAnim.stopAll();
        }
        else
        {
            _mainAnim.gotoAndPlay("pulse");
        }
        // The food picture also responds to a press, so tapping the food triggers the same
        // animation as tapping the bubble.
        foodForHint = Utils.instance.MovieClips.GetFood(_ab.food);
        foodForHint.addEventListener(MouseEvent.MOUSE_DOWN, OnMouseDown);
        float tempscale = 1;
        // Scales the longer side of the food to main.height/√2 + 5. The first term is the side of
        // a square whose diagonal is main.height. For example, a height of 100 gives 75.7, so a
        // 150×60 food gets a scale of about 0.505.
        if (foodForHint.width > foodForHint.height)
        {
            tempscale = (main.height / Mathf.Sqrt(2) + 5) / foodForHint.width;
        }
        else
        {
            tempscale = (main.height / Mathf.Sqrt(2) + 5) / foodForHint.height;
        }
        foodForHint.SetScale(tempscale);
        MovieClip cont = main.getChildByName<MovieClip>("cont");
        cont.addChild(foodForHint);
        if (evFunc != null)
        {
            main.addEventListener(MouseEvent.CLICK, evFunc);
        }
        MovieClip cloudName = _ab.picture.getChildByName<MovieClip>("head");
        // The anchor point is the picture's screen position plus the head's screen position,
        // lifted by half the head's on-screen height.
        float hintx = _ab.picture.GetPositionOnScreen().x + cloudName.GetPositionOnScreen().x;
        float hinty = _ab.picture.GetPositionOnScreen().y + cloudName.GetPositionOnScreen().y - cloudName.GetSizeOnScreen().y / 2;

        // Converts the screen point into targetLayer's local coordinates. A temporary empty clip
        // is placed at the screen point inside targetLayer, its local x and y are read back, and
        // the clip is then removed.
        MovieClip mcForTargetLayer = MovieClipUtils.instance.CreateEmpty();
        targetLayer.addChild(mcForTargetLayer);
        targetLayer.addChild(this);
        mcForTargetLayer.SetPositionOnScreen(hintx, hinty);
        hintx = mcForTargetLayer.x;
        hinty = mcForTargetLayer.y;
        targetLayer.removeChild(mcForTargetLayer);
        mcForTargetLayer = null;

        this.addChild(main);
        _innerMcs.Add(main);
        _targetCoords.Add(new Vector2(main.x, main.y));
        _targetScale.Add(main.scaleX);
        float offsetY = 15;
        float scale = 0.3f;
        float currenty = main.y + main.height * main.scaleY / 2;
        // Only even i runs, so at most three hints are made, at scales 0.3, 0.24 and 0.18 with
        // gaps of 15, 10 and 5. Each hint is placed below the previous one. The whole container is
        // then moved so that its bottom sits near the anchor.
        for (int i = 1; i <= 6; i++)
        {
            if (i % 2 != 0)
                continue;
            MovieClip cur = Utils.instance.MovieClips.GetMovieClip(_swfPrefix, "hint", MovieClipUtils.ScaleType.UIElement);
            cur.SetScale(scale, true);
            scale -= 0.06f;
            cur.y = currenty + offsetY + cur.height * cur.scaleY;
            currenty = cur.y;
            offsetY -= 5;
            this.addChild(cur);
            this.x = hintx;
            this.y = hinty - this.height + main.height / 2;
            // If the main bubble's top would go above y = 0, the hint just added is removed, the
            // container is repositioned, and the loop stops. That hint is never added to the
            // lists.
            if (this.y - main.height / 2 < 0)
            {
                this.removeChild(cur);
                this.x = hintx;
                this.y = hinty - this.height + main.height / 2;
                break;
            }
            _innerMcs.Add(cur);
            _targetCoords.Add(new Vector2(cur.x, cur.y));
            _targetScale.Add(cur.scaleX);
        }
        // Collapses every clip to zero scale at the last clip's position. This is the smallest
        // hint, or main if no hint fit. BubbleShowing and BubbleUnShowing use this point as their
        // start and end.
        foreach (MovieClip mc in _innerMcs)
        {
            mc.x = _innerMcs[_innerMcs.Count - 1].x;
            mc.y = _innerMcs[_innerMcs.Count - 1].y;
            mc.SetScale(0);
        }
        if (isShowImediatle)
        {
            BubbleShowing();
        }
    }
    /// <summary>
    /// The first call takes the last clip and animates it from the collapsed point to its recorded
    /// target. The Y transform calls BubbleShowing again when it finishes. The next call starts the
    /// clip one index up from where the previous clip now sits, so each bubble grows out of the one
    /// below it. With three hints the clips run in the order 3, 2, 1, 0, and a fifth call resets
    /// _currentShowing and stops.
    /// </summary>
    public void BubbleShowing()
    {
        float currentx = 0;
        float currenty = 0;
        if (_currentShowing == null)
        {
            _currentShowing = _innerMcs[_innerMcs.Count - 1];
            currentx = _currentShowing.x;
            currenty = _currentShowing.y;
        }
        else
        {
            currentx = _currentShowing.x;
            currenty = _currentShowing.y;
            if (_currentShowing != _innerMcs[0])
            {
                _currentShowing = _innerMcs[_innerMcs.IndexOf(_currentShowing) - 1];
            }
            else { _currentShowing = null; return; }

        }
        // Moves the clip to its starting point, which is where the previous clip ended.
        _currentShowing.x = currentx;
        _currentShowing.y = currenty;
        MCTransform CoordXTransform = new MCTransform(_currentShowing, MCTransform.MCTransformType.CoordX, 600, MCTransform.IntervalType.Speed);
        CoordXTransform.AddTarget(_targetCoords[_innerMcs.IndexOf(_currentShowing)].x);
        MCTransform CoordYTransform = new MCTransform(_currentShowing, MCTransform.MCTransformType.CoordY, 600, MCTransform.IntervalType.Speed, this.BubbleShowing);
        CoordYTransform.AddTarget(_targetCoords[_innerMcs.IndexOf(_currentShowing)].y);
        MCTransform ScaleTransform = new MCTransform(_currentShowing, MCTransform.MCTransformType.Scale, 2.5f, MCTransform.IntervalType.Speed);
        ScaleTransform.AddTarget(_targetScale[_innerMcs.IndexOf(_currentShowing)]);
        // The transform keys combine the food and the clip's index, plus a letter for the Y, scale
        // or X transform.
        Utils.instance.MovieClips.movieClipTransformer.AddTransform("bubleTransy" + _ab.food.ToString() + _innerMcs.IndexOf(_currentShowing), CoordYTransform);
        Utils.instance.MovieClips.movieClipTransformer.AddTransform("bubleTranss" + _ab.food.ToString() + _innerMcs.IndexOf(_currentShowing), ScaleTransform);
        Utils.instance.MovieClips.movieClipTransformer.AddTransform("bubleTransx" + _ab.food.ToString() + _innerMcs.IndexOf(_currentShowing), CoordXTransform);
        _currentShowing.x = currentx;
    }
    /// <summary>
    /// All clips move together toward the last clip's current position and shrink to zero scale.
    /// Their keys use the "u" variants, which keeps them apart from the showing keys. Resetting
    /// _currentShowing makes the next BubbleShowing start again from the last clip.
    /// </summary>
    public void BubbleUnShowing()
    {
        float targetx = _innerMcs[_innerMcs.Count - 1].x;
        float targety = _innerMcs[_innerMcs.Count - 1].y;
        foreach (MovieClip mc in _innerMcs)
        {
            _currentShowing = mc;
            MCTransform CoordXTransform = new MCTransform(_currentShowing, MCTransform.MCTransformType.CoordX, 600, MCTransform.IntervalType.Speed);
            CoordXTransform.AddTarget(targetx);
            MCTransform CoordYTransform = new MCTransform(_currentShowing, MCTransform.MCTransformType.CoordY, 600, MCTransform.IntervalType.Speed);
            CoordYTransform.AddTarget(targety);
            MCTransform ScaleTransform = new MCTransform(_currentShowing, MCTransform.MCTransformType.Scale, 2.5f, MCTransform.IntervalType.Speed);
            ScaleTransform.AddTarget(0);
            Utils.instance.MovieClips.movieClipTransformer.AddTransform("bubleTransuy" + _ab.food.ToString() + _innerMcs.IndexOf(_currentShowing), CoordYTransform);
            Utils.instance.MovieClips.movieClipTransformer.AddTransform("bubleTransus" + _ab.food.ToString() + _innerMcs.IndexOf(_currentShowing), ScaleTransform);
            Utils.instance.MovieClips.movieClipTransformer.AddTransform("bubleTransux" + _ab.food.ToString() + _innerMcs.IndexOf(_currentShowing), CoordXTransform);
        }
        _currentShowing = null;

    }
    /// <summary>
    /// The tap animation returns to "pulse" through Circle at "end"; while held, releasing or
    /// leaving plays "untap", which also ends there.
    /// </summary>
    public void OnMouseDown(CEvent e)
    {
        if (_mainAnim != null)
        {
			// Plays the tap sound, then arms the release handlers on _mainAnim. The handlers are
			// armed even when the press came from the food picture.
			R.soundManager.AddAndPlay(Ext.Localize(_downSoundKey),false,false,SoundType.SoundTypes.Sound);
            _mainAnim.addFrameScript("untap", Utils.instance.MovieClips.ClearAllMcFrameScripts);
            _mainAnim.addFrameScript("end", Circle);
            _mainAnim.addEventListener(MouseEvent.MOUSE_UP, OnMouseUp);
            _mainAnim.addEventListener(MouseEvent.MOUSE_LEAVE, OnMouseLeave);
            _mainAnim.gotoAndPlay("tap");
        }
    }
    private void OnMouseUp(CEvent e)
    {
        // Mouse-up and leave do the same thing. They detach both listeners so that repeated
        // presses do not stack them, and they send "end" back through Circle.
        Utils.instance.MovieClips.ClearAllMcFrameScripts(_mainAnim);
        _mainAnim.addFrameScript("end", Circle);
        _mainAnim.removeEventListener(MouseEvent.MOUSE_UP, OnMouseUp);
        _mainAnim.removeEventListener(MouseEvent.MOUSE_LEAVE, OnMouseLeave);
        _mainAnim.gotoAndPlay("untap");
    }
    private void OnMouseLeave(CEvent e)
    {
        Utils.instance.MovieClips.ClearAllMcFrameScripts(_mainAnim);
        _mainAnim.addFrameScript("end", Circle);
        _mainAnim.removeEventListener(MouseEvent.MOUSE_UP, OnMouseUp);
        _mainAnim.removeEventListener(MouseEvent.MOUSE_LEAVE, OnMouseLeave);
        _mainAnim.gotoAndPlay("untap");
    }
    private void Circle(CEvent e)
    {
        // Reinstalls only the "fadeout" hook before restarting "pulse", so the pulse keeps looping
        // after a tap.
        Utils.instance.MovieClips.ClearAllMcFrameScripts(_mainAnim);
        _mainAnim.addFrameScript("fadeout", Circle);
        _mainAnim.gotoAndPlay("pulse");
    }
    /// <summary>
    /// Stops both the bubble and the food from reacting to presses. The CLICK callback passed to
    /// the constructor stays attached to main.
    /// </summary>
    public void ClearDownFunc()
    {
        _mainAnim.removeAllEventListeners(MouseEvent.MOUSE_DOWN);
        foodForHint.removeAllEventListeners(MouseEvent.MOUSE_DOWN);
    }
}
