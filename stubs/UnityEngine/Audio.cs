// Stand-in for the Unity engine: AudioClip and AudioSource (silent; a playing clip runs for its length in time).
using System;
using System.IO;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; private set; }
		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }

		// Reads the length from a WAV header; other formats load with length 0.
		internal static AudioClip FromFile(string file, string name)
		{
			var clip = new AudioClip { name = name };
			if (!file.EndsWith(".wav", StringComparison.OrdinalIgnoreCase)) return clip;
			byte[] b = File.ReadAllBytes(file);
			if (b.Length < 12 || BitConverter.ToUInt32(b, 0) != 0x46464952) return clip; // "RIFF"
			int pos = 12, blockAlign = 0;
			while (pos + 8 <= b.Length)
			{
				string id = System.Text.Encoding.ASCII.GetString(b, pos, 4);
				int size = BitConverter.ToInt32(b, pos + 4);
				if (id == "fmt " && pos + 24 <= b.Length)
				{
					clip.channels = BitConverter.ToInt16(b, pos + 10);
					clip.frequency = BitConverter.ToInt32(b, pos + 12);
					blockAlign = BitConverter.ToInt16(b, pos + 20);
				}
				else if (id == "data" && blockAlign > 0 && clip.frequency > 0)
				{
					clip.samples = Math.Min(size, b.Length - pos - 8) / blockAlign;
					clip.length = (float)clip.samples / clip.frequency;
				}
				pos += 8 + size + (size & 1);
			}
			return clip;
		}
	}

	public sealed class AudioSource : Behaviour
	{
		bool playing;
		double startedAt;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool mute { get; set; }

		// Playing until the clip's length has passed (forever when looping).
		public bool isPlaying
		{
			get
			{
				if (!playing || clip == null) return false;
				if (loop) return true;
				return Time.realtimeSinceStartup - startedAt < clip.length;
			}
		}

		public void Play()
		{
			playing = true;
			startedAt = Time.realtimeSinceStartup;
		}

		public void Stop() => playing = false;
	}
}
