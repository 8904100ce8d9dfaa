// Stand-in for the uniSWF Flash player: the per-frame driver (pointer events, tweens, timelines), once per frame
using System;
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.events;
using pumpkin.swf;
using pumpkin.tweener;
using UnityEngine;

namespace pumpkin.swf
{
	internal static class SwfRuntime
	{
		static bool _hooked;
		static int _lastFrame = -1;

		/// <summary>Hooks the ticker to the engine's frame start; the behaviours' Update also calls Tick, which
		/// runs at most once per frame.</summary>
		internal static void Ensure()
		{
			if (_hooked)
				return;
			_hooked = true;
			Host.BeforeUpdate += Tick;
		}

		/// <summary>Enabled, on an active GameObject, not destroyed.</summary>
		internal static bool isLive(Behaviour b)
		{
			return b != null && b.enabled && b.gameObject.activeInHierarchy;
		}

		internal static void Reset()
		{
			_lastFrame = -1;
			Pointer.Reset();
		}

		internal static void Tick()
		{
			int frame = Time.frameCount;
			if (frame == _lastFrame)
				return;
			if (frame < _lastFrame)
			{
				// The engine was reset (Host.Reset): tweens and the pointer of the old world go.
				Tweener.Clear();
				Pointer.Reset();
			}
			_lastFrame = frame;
			float dt = Time.deltaTime;
			try
			{
				Pointer.Update();
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
			Tweener.Tick(Time.unscaledDeltaTime);
			foreach (var cam in MovieClipOverlayCameraBehaviour.liveByDepth())
				advanceTree(cam.stage, dt);
			foreach (var wb in MovieClipBehaviourBase.live.ToArray())
				if (wb != null && wb.animates && wb.movieClip != null && SwfRuntime.isLive(wb))
					advanceTree(wb.movieClip, wb.fps > 0f && wb.movieClip._fps > 0f ? dt * wb.fps / wb.movieClip._fps : dt);
		}

		/// <summary>Plays every clip of a tree, parents before children.</summary>
		static void advanceTree(DisplayObject o, float dt)
		{
			if (o is MovieClipPlayer p)
			{
				try
				{
					p.advance(dt);
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
				}
			}
			if (o is DisplayObjectContainer c)
				foreach (var child in c._children.ToArray())
					if (child._parent == c)
						advanceTree(child, dt);
		}
	}

	/// <summary>Turns the engine's pointer (mouse, or the first touch made from it) into Flash mouse events on
	/// the overlay stages. Touch rules: moves and leaves are reported while the pointer is pressed.</summary>
	internal static class Pointer
	{
		static bool _pressed;
		static Vector2 _last;
		static DisplayObject _pressTarget;
		static readonly List<DisplayObject> _hover = new List<DisplayObject>();

		internal static void Reset()
		{
			_pressed = false;
			_pressTarget = null;
			_hover.Clear();
		}

		internal static void Update()
		{
			bool down = Input.GetMouseButtonDown(0), up = Input.GetMouseButtonUp(0);
			var mp = Input.mousePosition;
			var p = new Vector2(mp.x, Screen.height - mp.y);
			if (down)
			{
				_pressed = true;
				_last = p;
				_pressTarget = Pick(p);
				setHover(_pressTarget, false);
				send(MouseEvent.MOUSE_DOWN, _pressTarget, p);
			}
			else if (_pressed && p != _last)
			{
				_last = p;
				var t = Pick(p);
				setHover(t, true);
				send(MouseEvent.MOUSE_MOVE, t, p);
			}
			if (up && _pressed)
			{
				var t = Pick(p);
				var pressed = _pressTarget;
				Reset();
				send(MouseEvent.MOUSE_UP, t, p);
				if (t != null && t == pressed)
					send(MouseEvent.CLICK, t, p);
			}
		}

		static void send(string type, DisplayObject target, Vector2 p)
		{
			target?.dispatchEvent(new MouseEvent(type, p.x, p.y));
		}

		/// <summary>The pointer is now over target (and its parents). Objects it has left get MOUSE_LEAVE,
		/// sent to each of them alone (no bubbling), innermost first.</summary>
		static void setHover(DisplayObject target, bool report)
		{
			var now = new List<DisplayObject>();
			for (var o = target; o != null; o = o._parent)
				now.Add(o);
			var left = _hover.FindAll(o => !now.Contains(o));
			_hover.Clear();
			_hover.AddRange(now);
			if (!report)
				return;
			foreach (var o in left)
				o.dispatchEvent(new MouseEvent(MouseEvent.MOUSE_LEAVE, _last.x, _last.y, false));
		}

		/// <summary>The mouse target at a stage point: stages from the top; on the first stage with a hit, the
		/// topmost visible object that takes the mouse (or the stage). With no hit at all, the top stage.</summary>
		internal static DisplayObject Pick(Vector2 p)
		{
			var cams = MovieClipOverlayCameraBehaviour.liveByDepth();
			for (int i = cams.Count - 1; i >= 0; i--)
			{
				var stage = cams[i].stage;
				var (hit, target) = pickIn(stage, p);
				if (hit)
					return target ?? stage;
			}
			return cams.Count > 0 ? cams[cams.Count - 1].stage : null;
		}

		/// <summary>hit: the point lies on visible art in o's tree. target: who takes the mouse for that hit
		/// (null when nobody on the way up to o does).</summary>
		static (bool hit, DisplayObject target) pickIn(DisplayObject o, Vector2 p)
		{
			if (!o.visible)
				return (false, null);
			if (o is DisplayObjectContainer c)
			{
				for (int i = c._children.Count - 1; i >= 0; i--)
				{
					var (hit, target) = pickIn(c._children[i], p);
					if (!hit)
						continue;
					if (target != null && c.mouseChildrenEnabled)
						return (true, target);
					return (true, c.mouseEnabled && !(c is Stage) ? c : null);
				}
			}
			if (o.hitsOwnArt(p))
				return (true, o.mouseEnabled ? o : null);
			return (false, null);
		}
	}
}
