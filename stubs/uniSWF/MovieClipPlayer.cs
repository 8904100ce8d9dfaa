// Stand-in for the uniSWF Flash player: MovieClipPlayer (timeline playback, frame scripts, loaded-swf statics)
using System;
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.events;
using UnityEngine;

namespace pumpkin.swf
{
	public class MovieClipPlayer : Sprite
	{
		internal int _totalFrames = 1;
		int _currentFrame = 1;
		bool _playing;
		internal float _fps = 24f;
		float _frameTime;
		/// <summary>Label -> 1-based frame, and the labels sorted by frame for currentLabel.</summary>
		internal Dictionary<string, int> _labels = new Dictionary<string, int>();
		internal List<KeyValuePair<int, string>> _labelOrder = new List<KeyValuePair<int, string>>();
		/// <summary>0-based frame index -> script.</summary>
		Dictionary<int, EventDispatcher.EventCallback> _frameScripts;
		static int _scriptDepth;

		/// <summary>False: playback stops on the last frame instead of wrapping to frame 1.</summary>
		public bool looping = true;

		public int totalFrames => _totalFrames;
		/// <summary>1-based, as in Flash.</summary>
		public int currentFrame => _currentFrame;
		public bool isPlaying => _playing;

		/// <summary>The label on the current frame or, failing that, the nearest one before it; null when none.</summary>
		public string currentLabel
		{
			get
			{
				string label = null;
				foreach (var kv in _labelOrder)
				{
					if (kv.Key > _currentFrame)
						break;
					label = kv.Value;
				}
				return label;
			}
		}

		internal void setLabels(Dictionary<string, int> labels)
		{
			_labels = new Dictionary<string, int>(labels);
			_labelOrder = new List<KeyValuePair<int, string>>();
			foreach (var kv in labels)
				_labelOrder.Add(new KeyValuePair<int, string>(kv.Value, kv.Key));
			_labelOrder.Sort((p, q) => p.Key.CompareTo(q.Key));
		}

		int frameOfLabel(string label)
		{
			return label != null && _labels.TryGetValue(label, out int f) ? f : -1;
		}

		int gotoTarget(string label)
		{
			int f = frameOfLabel(label);
			if (f < 0)
				Debug.LogError($"uniSWF: frame label '{label}' not found in {this}");
			return f;
		}

		public void play()
		{
			if (!_playing)
				_frameTime = 0f;
			_playing = true;
		}

		public void stop()
		{
			_playing = false;
		}

		/// <summary>Stops this clip and every clip below it.</summary>
		public void stopAll()
		{
			stop();
			foreach (var c in _children.ToArray())
				(c as MovieClipPlayer)?.stopAll();
		}

		public void gotoAndStop(int frame)
		{
			_playing = false;
			enterFrame(frame);
		}

		public void gotoAndStop(string label)
		{
			int f = gotoTarget(label);
			if (f > 0)
				gotoAndStop(f);
		}

		public void gotoAndPlay(int frame)
		{
			_playing = true;
			_frameTime = 0f;
			enterFrame(frame);
		}

		public void gotoAndPlay(string label)
		{
			int f = gotoTarget(label);
			if (f > 0)
				gotoAndPlay(f);
		}

		/// <summary>Sets the script run when playback (or a goto) enters the frame; frame is 0-based
		/// (0 = the first frame, totalFrames - 1 = the last). A null handler removes the script.</summary>
		public void addFrameScript(int frame, EventDispatcher.EventCallback handler)
		{
			if (handler == null)
			{
				_frameScripts?.Remove(frame);
				return;
			}
			if (frame < 0 || frame >= _totalFrames)
				Debug.LogWarning($"uniSWF: frame script on frame index {frame} of {this}, which has {_totalFrames} frames: it never runs");
			if (_frameScripts == null)
				_frameScripts = new Dictionary<int, EventDispatcher.EventCallback>();
			_frameScripts[frame] = handler;
		}

		/// <summary>Sets the script of the labelled frame; a null handler removes it.</summary>
		public void addFrameScript(string label, EventDispatcher.EventCallback handler)
		{
			int f = frameOfLabel(label);
			if (f > 0)
				addFrameScript(f - 1, handler);
			else if (handler != null)
				Debug.LogWarning($"uniSWF: frame script on label '{label}', which {this} does not have: it never runs");
		}

		public void removeAllFrameScripts()
		{
			_frameScripts = null;
		}

		/// <summary>Moves to a frame (clamped to 1..totalFrames). Arriving at a different frame runs its script.</summary>
		void enterFrame(int frame)
		{
			frame = Math.Clamp(frame, 1, _totalFrames);
			if (frame == _currentFrame)
				return;
			_currentFrame = frame;
			if (_frameScripts == null || !_frameScripts.TryGetValue(frame - 1, out var script))
				return;
			if (_scriptDepth > 64)
			{
				Debug.LogError($"uniSWF: frame scripts of {this} keep jumping between frames; stopped");
				_playing = false;
				return;
			}
			_scriptDepth++;
			try
			{
				var e = new CEvent("frameScript");
				e.target = e.currentTarget = this;
				script(e);
			}
			finally
			{
				_scriptDepth--;
			}
		}

		/// <summary>Advances the timeline by dt seconds at the clip's frame rate.</summary>
		internal void advance(float dt)
		{
			if (!_playing || _totalFrames <= 1 || _fps <= 0f)
				return;
			_frameTime += dt;
			float step = 1f / _fps;
			for (int guard = 0; _playing && _frameTime >= step && guard <= _totalFrames; guard++)
			{
				_frameTime -= step;
				if (_currentFrame >= _totalFrames)
				{
					if (!looping)
					{
						_playing = false;
						break;
					}
					enterFrame(1);
				}
				else
					enterFrame(_currentFrame + 1);
				if (!looping && _playing && _currentFrame == _totalFrames)
					_playing = false;
			}
		}

		// ---- loaded swfs ----

		/// <summary>The raw swf data cache.</summary>
		public static readonly SwfResourceLoader rootResourceLoader = new SwfResourceLoader();

		/// <summary>Parsed swfs (symbol definitions) by path.</summary>
		static readonly Dictionary<string, SwfDocument> _contexts = new Dictionary<string, SwfDocument>();

		internal static SwfDocument loadContext(string swf)
		{
			if (string.IsNullOrEmpty(swf))
				return null;
			if (_contexts.TryGetValue(swf, out var doc))
				return doc;
			string text = rootResourceLoader.loadSWF(swf);
			if (text == null)
				return null;
			try
			{
				doc = SwfParser.Parse(swf, text);
			}
			catch (Exception ex) when (ex is System.Text.Json.JsonException || ex is InvalidOperationException || ex is FormatException)
			{
				Debug.LogError($"uniSWF: bad swf data in {swf}: {ex.Message}");
				return null;
			}
			return _contexts[swf] = doc;
		}

		public static void preloadSWF(string swf)
		{
			loadContext(swf);
		}

		public static void preloadSWFTextures(string swf)
		{
			if (loadContext(swf) != null)
				TextureManager.instance.Register(swf);
		}

		/// <summary>Drops the parsed swf; clips already built keep working.</summary>
		public static void unloadSwf(string swf)
		{
			if (swf != null)
				_contexts.Remove(swf);
		}

		public static void clearContextCache()
		{
			_contexts.Clear();
		}

		public static IEnumerable<string> loadedSwfs => _contexts.Keys;
	}
}
