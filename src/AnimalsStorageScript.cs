/*
 * Describes animals shown as Flash clips through the pumpkin display library, plays their labelled
 * animations, and keeps a registry of them that can be filtered by area, food and purchase state.
 * AnimalBase loads a clip. Play then runs one state from FrameLabelFrom up to the next timeline
 * label by attaching frame scripts to the labels in AnimalsStorageScript.frameList. When a stop
 * script fires, StopPlaying returns the clip to "base" and then repeats the state, starts the next
 * queued state or invokes the stored callback. AnimalsStorageScript.Awake must fill the static
 * frameList before any Play runs, because Play reads it without a check.
 */
using System;
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.events;
using pumpkin.swf;
using UnityEngine;
using MovieClip = pumpkin.display.MovieClip;
using TextField = pumpkin.text.TextField;

[RequireComponent(typeof(AudioSource))]
public class AnimalBase : MonoBehaviour
{
	public enum AreaENum
	{
		Wood,
		Farm,
		Tropic,
		Polar,
		Christmas
	}

	public enum FoodENum
	{
		Apple,
		Nuts,
		Meat,
		Fowl,
		Caterpillar,
		Grass,
		Fish,
		Mushroom,
		Bamboo,
		Bark,
		Bone,
		Carrot,
		Corn,
		Leafs,
		Banana,
		Thorn

	}
	
	/// <summary>
	/// Under Play's rules, a label missing from frameList, such as "untap", has index -1, so every
	/// label after labelFrom gets StopPlay and TapUntap stops at the label that follows "tap".
	/// </summary>
	[Serializable]
	public class StateCollection
	{
		public AnimalState Base = new AnimalState{Name = "base", FrameLabelFrom = "base", FrameLabelTo = "base"};
		public AnimalState Tap = new AnimalState{Name = "tap", FrameLabelFrom = "tap", FrameLabelTo = "tap"};
		public AnimalState Hi = new AnimalState{Name = "hi", FrameLabelFrom = "hi", FrameLabelTo = "hi"};		
		public AnimalState Joy = new AnimalState{Name = "joy", FrameLabelFrom = "joy", FrameLabelTo = "joy"};
		public AnimalState Sorrow = new AnimalState{Name = "sorrow", FrameLabelFrom = "sorrow", FrameLabelTo = "sorrow"};

		public AnimalState Eat = new AnimalState{Name = "eat", FrameLabelFrom = "eat", FrameLabelTo = "eat"};

		public AnimalState TapUntap = new AnimalState{Name = "TapUntap", FrameLabelFrom = "tap", FrameLabelTo = "untap"};
	}

	[Serializable]
	public class Audio
	{
		public AudioClip Name;
		public AudioClip Food;
		public AudioClip Area;
		public AudioClip Voice;

		/// <summary>
		/// Loads the clip whose Resources path is the localized key built from the lower-cased name
		/// plus "_soundname". Any exception is swallowed and leaves Name as it was.
		/// </summary>
		public void Init(string name)
		{
			try
			{
				Name = (AudioClip)Resources.Load(Ext.Localize(name.ToLower() + "_soundname"));
			}
			catch (Exception ex)
			{
			}
		}
	}

	[Serializable]
	public class AnimalState
	{
		public string Name;
		public string FrameLabelFrom;
		public string FrameLabelTo;
		public AudioClip Audio;
	}

	[Serializable]
	public class PuzzleFragment
	{
		public int[] easy;
		public int[] medium;
		public int[] hard;
	}

	public delegate void DoAfterAnim();

	public MovieClip picture;
	public string movieClipName;
	public string Name;
	public AreaENum area;
	public FoodENum food;
	public Audio animalAudio;
	public StateCollection states;
	/// <summary>
	/// Number of passes left for _currentState; StopPlaying decrements it each time a pass
	/// finishes.
	/// </summary>
	private int _countOfLooping;
	/// <summary>
	/// Play sets this only for a count above 1 and keeps it across the repeat passes. While it is
	/// null, StopPlaying treats each finish as a one-shot.
	/// </summary>
	public AnimalState _currentState;
	/// <summary>
	/// Fired once when a loop or queue ends. It is copied to a local and cleared before the call,
	/// so a callback that starts a new Play keeps its own callback.
	/// </summary>
	private DoAfterAnim _callBack;
	/// <summary>
	/// Queue for Play(List). Its first item is the state now playing and is removed when that pass
	/// ends; it is the caller's own list, shrunk in place.
	/// </summary>
	private List<AnimalState> _lstStatesForPlaying;
	public bool isDefaultIns;
	public bool isPuzzle;
	public bool isFirstInArea;
	public PuzzleFragment puzzleFragments;

	/// <summary>
	/// Takes the movieClipName clip from the shared MovieClips helper and scales it to a quarter
	/// when isSmall, or to a half otherwise. It also resets all playback state, so the new clip
	/// starts with no queue and no pending callback.
	/// </summary>
	public MovieClip GetMovieClip(bool isSmall)
	{
		string clipPath = string.Format("Flash/Animals/Storage/AnimalsStorage_{0}.swf", movieClipName);
		if (clipPath.Contains("AnimalsStorage"))
			picture = Utils.instance.MovieClips.GetMovieClip(clipPath, movieClipName, MovieClipUtils.ScaleType.None); 
		else
		{
			picture = new MovieClip(clipPath, "main");
			picture = picture.getChildByName<MovieClip>("animal");
		}
			
		picture.name = movieClipName;
		if (isSmall)
			picture.SetScale(0.25f, false);
		else
			picture.SetScale(0.5f, false);
		
		picture.stopAll();
		_callBack = null;
		_currentState = null;
		_lstStatesForPlaying = null;
		animalAudio.Init(Name.ToLower());
		return picture;
	}

	/// <summary>
	/// Looks for an "animal" child in the "main" symbol of the storage SWF and falls back to the
	/// shared helper when there is none. The scale is fixed at 0.28, and the clip is stopped and
	/// its playback state cleared as in the other overload.
	/// </summary>
	public MovieClip GetMovieClip()
	{
		string clipPath = string.Format("Flash/Animals/Storage/AnimalsStorage_{0}.swf", movieClipName);
		picture = new MovieClip(clipPath, "main");
		picture = picture.getChildByName<MovieClip>("animal");
		if (picture == null)
			picture = Utils.instance.MovieClips.GetMovieClip(clipPath, movieClipName, MovieClipUtils.ScaleType.None);
		
		picture.name = movieClipName;

		picture.SetScale(0.28f, false);

		picture.stopAll();
		_callBack = null;
		_currentState = null;
		_lstStatesForPlaying = null;
		animalAudio.Init(Name.ToLower());
		return picture;
	}

	/// <summary>
	/// Plays a state once, or countOfLooping times. If nothing is looping and no queue is running,
	/// StopPlaying runs first: it returns to "base", removes old frame scripts and fires a callback
	/// left over from an earlier one-shot play. forceStop drops the old state, queue and callback
	/// without firing anything.
	/// </summary>
	public void Play(AnimalState state, int countOfLooping = 1, DoAfterAnim callBack = null, bool forceStop = false, bool isSound = true)
	{
		if (_currentState == null)
		{
			if (_lstStatesForPlaying == null || _lstStatesForPlaying.Count == 0)
			{
				StopPlaying();
			}
		}

		if (forceStop)
		{
			picture.stopAll();
			_currentState = null;
			_lstStatesForPlaying = null;
			_countOfLooping = 0;
			_callBack = null;
		}

		_countOfLooping = countOfLooping;
		if (_countOfLooping > 1)
		{
			_currentState = state;
		}
		_callBack = callBack;
		
		string labelFrom = state.FrameLabelFrom;
		string labelTo = state.FrameLabelTo;

		// With no picture nothing plays and no sound starts, yet the count and callback set above
		// stay stored.
		if (picture != null)
		{
			picture.gotoAndStop(labelFrom);
			// Each label after labelFrom, except labelTo itself, gets a script; labels before
			// labelTo jump ahead and all later ones stop. From "tap" to "joy", "hi" gets SkipPlay
			// while "sorrow", "eat" and "end" get StopPlay, so the clip plays tap, skips hi, plays
			// joy and stops at sorrow.
			foreach (var frame in AnimalsStorageScript.frameList)
			{
				if (AnimalsStorageScript.frameList.IndexOf(frame) <= AnimalsStorageScript.frameList.IndexOf(labelFrom))
					continue;
				if (frame != labelTo)
				{
					if (AnimalsStorageScript.frameList.IndexOf(frame) < AnimalsStorageScript.frameList.IndexOf(labelTo))
						picture.addFrameScript(frame, SkipPlay);
					else

						picture.addFrameScript(frame, StopPlay);
				}
			}

			MovieClip movieClipCrumb = null;
			//Добавляем кусочки пищи
			if (state == states.Eat)
			{
				// For eating, a fresh crumbs clip replaces the child of the same name in the
				// animal's "crumbs" holder and is placed on top of it. Its frame script at 15
				// sends it back to frame 1, so the crumbs keep repeating.
				MovieClip movie = Utils.instance.MovieClips.GetMovieClip("Flash/Animals/crumbs.swf", "crumbs", MovieClipUtils.ScaleType.None);
				movie.gotoAndStop(1);
				for (int i = 1; i < movie.totalFrames - 1; i++)
				{
					movie.gotoAndStop(i);

				}
				movie.gotoAndStop(1);
				movieClipCrumb = picture.getChildByName<MovieClip>("crumbs");

				if (movieClipCrumb != null)
				{
					movie.looping = true;

					movieClipCrumb.RemoveChildByName("crumbs");
					movieClipCrumb.addChild(movie);
					movieClipCrumb.setChildIndex(movie, movieClipCrumb.numChildren - 1);
					movie.addFrameScript(15, PlayCrumb);

					movie.play();
				}
			}
			picture.play();

			if (movieClipCrumb != null)
			{
				movieClipCrumb.getChildByName<MovieClip>("crumbs").visible = true;
				movieClipCrumb.getChildByName<MovieClip>("crumbs").play();
			}

			if (state.Audio != null && isSound)
				R.soundManager.AddAndPlay(state.Audio, false, false, SoundType.SoundTypes.Sound, true);
		}
	}

	/// <summary>
	/// Plays the states in list order, one pass each, then calls callBack. The reset and
	/// StopPlaying run with _callBack already null, so the callback of an interrupted sequence is
	/// dropped, not fired.
	/// </summary>
	public void Play(List<AnimalState> lstStates, DoAfterAnim callBack = null)
	{
		picture.stopAll();
		_currentState = null;
		_lstStatesForPlaying = null;
		_countOfLooping = 0;
		_callBack = null;
		StopPlaying();

		_lstStatesForPlaying = lstStates;
		NextState(callBack);
	}

	/// <summary>
	/// Plays the head of the queue once. Play skips its initial StopPlaying here because the queue
	/// is not empty.
	/// </summary>
	private void NextState(DoAfterAnim callBack)
	{
		if (_lstStatesForPlaying != null && _lstStatesForPlaying.Count != 0)
		{
			Play(_lstStatesForPlaying[0], 1, callBack, false, true);
		}
	}

	/// <summary>
	/// Runs from the StopPlay frame script when a section ends; both branches return to "base" and
	/// clear all frame scripts. During a loop it counts down, so Play(state, 3) plays three times
	/// as the count goes 3, 2, 1, 0. Once no passes remain, it drops the finished queue head and
	/// plays the next one, or fires the callback when the queue is empty or absent.
	/// </summary>
	public void StopPlaying()
	{
		if (_countOfLooping > 0 && _currentState != null)
		{
			_countOfLooping--;
			picture.gotoAndStop("base");
			ClearAllDelegate();

			if (_countOfLooping <= 0)
			{
				_currentState = null;
				if (_lstStatesForPlaying != null && _lstStatesForPlaying.Count != 0)
				{
					_lstStatesForPlaying.Remove(_lstStatesForPlaying[0]);
					if (_lstStatesForPlaying.Count != 0)
					{
						NextState(_callBack);
					}
					else
					{
						if (_callBack != null)
						{
							DoAfterAnim local = _callBack;
							_callBack = null;
							local();
						}
					}
				}
				else
				{
					if (_callBack != null)
					{
						DoAfterAnim local = _callBack;
						_callBack = null;
						local();
					}
				}
			}
			else
			{
				// Replays with the reduced count. _currentState stays set even when that count is
				// 1, so the last pass also ends through this branch.
				Play(_currentState, _countOfLooping, _callBack);
			}
		}
		else
		{
			picture.gotoAndStop("base");
			ClearAllDelegate();
			if (_lstStatesForPlaying != null && _lstStatesForPlaying.Count != 0)
			{
				_lstStatesForPlaying.Remove(_lstStatesForPlaying[0]);
				if (_lstStatesForPlaying.Count != 0)
				{
					NextState(_callBack);
				}
				else
				{
					if (_callBack != null)
					{
						DoAfterAnim local = _callBack;
						_callBack = null;
						local();
					}
				}
			}
			else
			{
				if (_callBack != null)
				{
					DoAfterAnim local = _callBack;
					_callBack = null;
					local();
				}
			}
		}
	}

	private void StopPlay(CEvent e)
	{
		StopPlaying();
	}

	/// <summary>
	/// Jumps from the label just reached to the next label in frameList and removes its own script,
	/// so it fires only once per Play.
	/// </summary>
	private void SkipPlay(CEvent e)
	{
		string label = (e.target as MovieClip).currentLabel;
		picture.gotoAndPlay(AnimalsStorageScript.frameList[AnimalsStorageScript.frameList.IndexOf(label) + 1]);
		picture.addFrameScript(label, null);
	}

	/// <summary>
	/// Unhooks the script on every label in frameList, so no SkipPlay or StopPlay from an earlier
	/// state can fire.
	/// </summary>
	private void ClearAllDelegate()
	{
		foreach (var frame in AnimalsStorageScript.frameList)
		{
			picture.addFrameScript(frame, null);
		}
	}

	public void PlayName()
	{
		R.soundManager.AddAndPlay(animalAudio.Name, false, false, SoundType.SoundTypes.Voice, true);
	}

	public void PlayTapAnim()
	{
		Play(states.Tap);
	}

	private void PlayCrumb(CEvent e)
	{
		(e.currentTarget as MovieClip).gotoAndPlay(1);
	}
}

public class AnimalsStorageScript : MonoBehaviour
{
	public AnimalBase[] animals;
	/// <summary>
	/// Timeline labels in clip order. Play compares positions in this list to decide which labels
	/// skip and which stop, and "end" gives the eat section a label to stop at.
	/// </summary>
	public static List<string> frameList;

	static private System.Random _rand;

	/// <summary>
	/// True when the "animals" purchase is installed or the full version is owned; otherwise the
	/// pickers keep only animals with isDefaultIns. It is evaluated again for each animal checked.
	/// </summary>
	private bool _isAllAnimal
	{
		get { return Purchases.GetItemByName("animals").isInstalled || Purchases.IsFullVersion(); }
	}

	/// <summary>
	/// Fills the static label list and the shared Random once; every instance uses them.
	/// </summary>
	void Awake()
	{
		if (frameList == null)
		{
			frameList = new List<string>();
			frameList.Add("base");
			frameList.Add("tap");
			frameList.Add("hi");
			frameList.Add("joy");
			frameList.Add("sorrow");
			frameList.Add("eat");
			frameList.Add("end");
		}
		
		if (_rand == null)
		{
			_rand = new System.Random();
		}
	}

	void Start()
	{

	}

	void Update()
	{

	}

	/// <summary>
	/// Compares case-insensitively and returns the first match, or null when none matches.
	/// </summary>
	public AnimalBase GetAnimalByName(string name)
	{
		foreach (var animal in animals)
		{
			if (animal.Name.ToLower() == name.ToLower())
			{
				return animal;
			}
		}
		return null;
	}

	/// <summary>
	/// Picks uniformly among the available animals in the area; Next excludes its upper bound, so
	/// ind runs from 0 to Count - 1. Returns null when no animal qualifies.
	/// </summary>
	public AnimalBase GetRandomAnimalByArea(AnimalBase.AreaENum area)
	{
		List<AnimalBase> list = new List<AnimalBase>();
		
		foreach (var animal in animals)
		{
			if (animal.area == area)
			{
				if(_isAllAnimal || animal.isDefaultIns) list.Add(animal);
			}
		}

		if (list.Count == 0)
			return null;

		int ind = _rand.Next(0, list.Count);
		return list[ind];
	}

	/// <summary>
	/// Works as the area picker does, but filters on food.
	/// </summary>
	public AnimalBase GetRandomAnimalByFood(AnimalBase.FoodENum food)
	{
		List<AnimalBase> list = new List<AnimalBase>();
		
		foreach (var animal in animals)
		{
			if (animal.food == food)
			{
				if(_isAllAnimal || animal.isDefaultIns) list.Add(animal);
			}
		}

		if (list.Count == 0)
			return null;

		int ind = _rand.Next(0, list.Count);
		return list[ind];
	}

	public AnimalBase GetRandomAnimal()
	{
		List<AnimalBase> list = new List<AnimalBase>();
		
		foreach (var animal in animals)
		{
			if (animal.isDefaultIns || _isAllAnimal) list.Add(animal);
		}
		
		int ind = _rand.Next(0, list.Count);
		return list[ind];
	}

	public List<AnimalBase> GetAllAnimalsInArea(AnimalBase.AreaENum area)
	{
		List<AnimalBase> list = new List<AnimalBase>();

		foreach (var animal in animals)
		{
			if (animal.area == area)
			{
				if (animal.isDefaultIns || _isAllAnimal) list.Add(animal);
			}
		}

		return list;
	}

	/// <summary>
	/// Same filter as GetAllAnimalsInArea, keeping only animals marked isPuzzle.
	/// </summary>
	public List<AnimalBase> GetAnimalsForPuzle(AnimalBase.AreaENum area)
	{
		List<AnimalBase> list = new List<AnimalBase>();

		foreach (var animal in animals)
		{
			if (animal.area == area)
			{
				if (animal.isDefaultIns || _isAllAnimal)
				{
					if (animal.isPuzzle)
						list.Add(animal);
				}
			}
		}
		return list;
	}
}
