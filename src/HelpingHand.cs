/*
 * Drives a tutorial pointer: a hand clip on a target layer moves through a queue of State steps,
 * each tweening the hand, and optionally a helping object, to an end position with MCTransform x
 * and y transforms. States are queued with AddState or AddDelayState, then Start runs the first
 * one. When the hand's tween finishes, the state's callback and then SetNextState run.
 * SetNextState advances and restarts the motion, fades everything out on the last state, and after
 * that state removes the clips and fires the constructor's callback once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using pumpkin.display;
using pumpkin.events;

	public class HelpingHand
	{
		/// <summary>
		/// One step. endPosition is for the hand and hsEndPosition for the helping object; time is
		/// the tween duration. delay is attached to the hand tween that carries the callback, and
		/// hoScale is applied to the helping object when the step becomes current.
		/// </summary>
		public class State
		{
			public String name;
			public Vector2 endPosition;
			public float time;
			public MCTransform.TransformCallBack callback;
			public float? delay;

			public MovieClip helpingObject;
			public Vector2 hsEndPosition;
			public float? hoScale;
		}

		public delegate void HelpingHandCallback();

		List<State> _states;
		State _currentState;
		HelpingHandCallback _callback;
		MovieClip _helpingObject;
		Layer _targetLayer;
		MovieClip _hand;
		/// <summary>
		/// Used only as the delay of states made by AddDelayState.
		/// </summary>
		float _startDelay;

		public HelpingHand(HelpingHandCallback callBack, Vector2 startPosition, Layer targetLayer, MovieClip helpingObject = null, float startDelay = 1f)
		{
			_states = new List<State>();
			_hand = GetHand();
			_hand.x = startPosition.x;
			_hand.y = startPosition.y;
			_targetLayer = targetLayer;
			_targetLayer.AddMovieClip(_hand);
			// After being added at startPosition, the hand is moved left by its own width.
			_hand.x -= _hand.width;
			_callback = callBack;
			_startDelay = startDelay;
		}

		private MovieClip GetHand()
		{
			MovieClip hand = Utils.instance.MovieClips.GetMovieClip("Flash/hand.swf", "hand", MovieClipUtils.ScaleType.UIElement);
			Ext.SetScale(hand, 0.5f);
			hand.gotoAndStop("base");

			return hand;
		}

		public void PlayHandTap()
		{
			_hand.gotoAndStop("tap");

			// The ring goes in at child index 0 so it draws behind the hand; it plays once and
			// StopPlayRing halts it at its "end" label.
			MovieClip ring = Utils.instance.MovieClips.GetMovieClip("Flash/hand.swf", "ring", MovieClipUtils.ScaleType.UIElement);
			Ext.SetScale(ring, 2f);

			_hand.addChild(ring);
			ring.addFrameScript("end", StopPlayRing);
			ring.play();
			_hand.setChildIndex(ring, 0);
		}

		private void StopPlayRing(CEvent e)
		{
			var mc = e.currentTarget as MovieClip;

			mc.stopAll();
			Utils.instance.MovieClips.ClearAllMcFrameScripts(mc);
		}

		public void PlayHandUntap()
		{
			_hand.gotoAndStop("base");
		}

		public void Start()
		{
			// Brings the hand to the top of its parent's display list on every call.
			_hand.parent.setChildIndex(_hand, _hand.parent.numChildren - 1);
			// The first call picks _states[0]; later calls from SetNextState reuse the state
			// already advanced to. With no states, only the reordering happens.
			if (_currentState == null) {
				if (_states != null && _states.Count > 0) {
					_currentState = _states[0];
					_helpingObject = _currentState.helpingObject;

					SetStateForObject(_hand);
					if (_helpingObject != null)
						SetStateForObject(_helpingObject);
					return;
				}
			} else {
				SetStateForObject(_hand);
				if (_helpingObject != null)
					SetStateForObject(_helpingObject);
			}
		}

		public void SetStateForObject(MovieClip mc)
		{
			Vector2 endPos = Vector2.zero;
			if (mc == _hand)
				endPos = _currentState.endPosition;
			else
				endPos = _currentState.hsEndPosition;

			bool isMoveHorizontal = false;
			MCTransform.TransformCallBack cb = null;

			if (mc == _hand) {
				// Only the hand's tween carries a callback. Adding delegates runs the state's
				// callback and then SetNextState; a null state callback leaves just SetNextState.
				cb = _currentState.callback + SetNextState;

				// The callback and delay go to the axis with the longer travel. E.g. from
				// (100,100) to (400,150): dx 300 > dy 50, so the x tween carries them.
				if (Mathf.Abs(_hand.x - endPos.x) > Mathf.Abs(_hand.y - endPos.y))
					isMoveHorizontal = true;
			}

			MCTransform moveX = new MCTransform(mc, MCTransform.MCTransformType.CoordX, _currentState.time, MCTransform.IntervalType.Timer,
			                                    isMoveHorizontal ? cb : null);
			moveX.AddTarget(endPos.x, isMoveHorizontal ? _currentState.delay : default(float?));
			// The key combines clip name, state name, axis and target coordinate.
			Utils.instance.MovieClips.movieClipTransformer.AddTransform(mc.name + _currentState.name + "_moving_x" + endPos.x.ToString(), moveX);

			MCTransform moveY = new MCTransform(mc, MCTransform.MCTransformType.CoordY, _currentState.time, MCTransform.IntervalType.Timer,
			                                    isMoveHorizontal ? null : cb);
			moveY.AddTarget(endPos.y, isMoveHorizontal ? default(float?) : _currentState.delay);
			Utils.instance.MovieClips.movieClipTransformer.AddTransform(mc.name + _currentState.name + "_moving_y" + endPos.y.ToString(), moveY);
		}

		public void SetNextState()
		{
			// Advancing uses IndexOf, which returns the first match, so the same State added twice
			// would make the sequence revisit steps.
			if (_currentState != _states[_states.Count - 1]) {
				_currentState = _states[_states.IndexOf(_currentState) + 1];
				_helpingObject = _currentState.helpingObject;

				if (_helpingObject != null) {
					_targetLayer.addChild(_helpingObject);
					if (_currentState.hoScale != null)
						Ext.SetScale(_helpingObject, (float)_currentState.hoScale);
				}

				this.Start();

				// Entering the final state starts the fade while its move runs.
				if (_currentState == _states[_states.Count - 1]) {
					SetAlphaTransform(_hand);
					if (_helpingObject != null)
						SetAlphaTransform(_helpingObject);
				}

			} else {
				// Reached when the final state's move completes: the hand and helping object leave
				// both the layer and the stage.
				_targetLayer.removeChild(_hand);
				_targetLayer.stage.removeChild(_hand);
				_hand = null;
				if (_helpingObject != null) {
					_targetLayer.removeChild(_helpingObject);
					_targetLayer.stage.removeChild(_helpingObject);
					_helpingObject = null;
				}

				if (_callback != null) {
					// The field is cleared before the call, so the callback fires at most once
					// even if it re-enters.
					HelpingHandCallback callback = _callback;
					_callback = null;
					callback();
				}
			}
		}

		private void SetAlphaTransform(MovieClip mc)
		{
			// A speed-based alpha tween toward 0 rather than a timed one.
			MCTransform alpha = new MCTransform(mc, MCTransform.MCTransformType.Alpha, 3, MCTransform.IntervalType.Speed, null);
			alpha.AddTarget(0.0f);
			Utils.instance.MovieClips.movieClipTransformer.AddTransform(mc.name + _currentState.name + "_alpha", alpha);
		}

		public void AddState(State state)
		{
			_states.Add(state);
		}

		public void AddDelayState()
		{
			// Holds the hand where it is at call time with a 0.1-s move delayed by _startDelay,
			// which defaults to 1.
			State state = new State() { endPosition = new Vector2(_hand.x, _hand.y), time = 0.1f, name = "delayState", delay = _startDelay };
			AddState(state);
		}
	}
