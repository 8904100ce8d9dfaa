using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays each sound on a child object named after its clip. The object is destroyed when the sound
/// ends, and its callback fires then; a clip that did not load counts as already ended. Music plays
/// only while GameSettings.isMusic is on.
/// </summary>
public class MySoundManager : MonoBehaviour
{
	public delegate void SoundCallback();

	/// <summary>
	/// Set when the music setting changes, so the playing music is muted or unmuted.
	/// </summary>
	public static bool isStateChange;

	class PlayingSound
	{
		public GameObject go;
		public SoundType.SoundTypes type;
		public SoundCallback callback;
	}

	List<PlayingSound> _sounds = new List<PlayingSound>();

	public GameObject AddAndPlay(string path, bool isLoop = false, bool isUnique = false, SoundType.SoundTypes type = SoundType.SoundTypes.Sound, bool isInterrupt = false, SoundCallback callback = null)
	{
		AudioClip clip = string.IsNullOrEmpty(path) ? null : Resources.Load(path) as AudioClip;
		return Play(clip, System.IO.Path.GetFileName(path ?? string.Empty), isLoop, isUnique, type, isInterrupt, callback);
	}

	/// <summary>
	/// With isUnique a sound of the same name that still plays is kept instead of started again;
	/// with isInterrupt the playing sounds of the same type stop first.
	/// </summary>
	public GameObject AddAndPlay(AudioClip clip, bool isLoop = false, bool isUnique = false, SoundType.SoundTypes type = SoundType.SoundTypes.Sound, bool isInterrupt = false, SoundCallback callback = null)
	{
		return Play(clip, clip != null ? clip.name : string.Empty, isLoop, isUnique, type, isInterrupt, callback);
	}

	GameObject Play(AudioClip clip, string soundName, bool isLoop, bool isUnique, SoundType.SoundTypes type, bool isInterrupt, SoundCallback callback)
	{
		if (isUnique)
		{
			PlayingSound same = _sounds.Find(s => s.go != null && s.go.name == soundName);
			if (same != null)
				return same.go;
		}
		if (isInterrupt)
		{
			foreach (PlayingSound s in _sounds.FindAll(s => s.type == type))
				Stop(s);
		}

		GameObject go = new GameObject(soundName);
		go.transform.parent = transform;
		AudioSource source = go.AddComponent<AudioSource>();
		source.clip = clip;
		source.loop = isLoop;
		source.mute = type == SoundType.SoundTypes.Music && !R.settings.isMusic;
		source.Play();
		_sounds.Add(new PlayingSound { go = go, type = type, callback = callback });
		return go;
	}

	void Update()
	{
		foreach (PlayingSound s in _sounds.ToArray())
		{
			if (s.go == null)
			{
				_sounds.Remove(s);
			}
			else if (s.go.audio.clip == null || !s.go.audio.isPlaying)
			{
				Stop(s);
				if (s.callback != null)
					s.callback();
			}
			else if (isStateChange && s.type == SoundType.SoundTypes.Music)
			{
				s.go.audio.mute = !R.settings.isMusic;
			}
		}
		isStateChange = false;
	}

	void Stop(PlayingSound s)
	{
		_sounds.Remove(s);
		if (s.go != null)
		{
			s.go.audio.Stop();
			Destroy(s.go);
		}
	}

	public void StopAndDestroyAll()
	{
		foreach (PlayingSound s in _sounds.ToArray())
			Stop(s);
	}

	public void StopByName(string soundName)
	{
		foreach (PlayingSound s in _sounds.FindAll(s => s.go != null && s.go.name == soundName))
			Stop(s);
	}
}
