// Stand-in for the Unity engine: AudioClip (float samples) and AudioSource (pulls streamed clips a frame at a time).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public delegate void PCMReaderCallback(float[] data);
		public delegate void PCMSetPositionCallback(int position);

		internal float[] data;
		internal bool stream;
		internal PCMReaderCallback reader;
		internal PCMSetPositionCallback setPosition;

		AudioClip() { }

		public int channels { get; private set; }
		public int frequency { get; private set; }
		public int samples { get; private set; }
		public float length { get { return samples / (float)frequency; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return Create(name, lengthSamples, channels, frequency, stream, null, null);
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream,
			PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
		{
			var clip = new AudioClip
			{
				name = name, samples = lengthSamples, channels = channels, frequency = frequency, stream = stream,
				reader = pcmreadercallback, setPosition = pcmsetpositioncallback, data = new float[lengthSamples * channels]
			};
			if (!stream && pcmreadercallback != null) pcmreadercallback(clip.data);
			return clip;
		}

		public bool GetData(float[] data, int offsetSamples)
		{
			int start = offsetSamples * channels;
			Array.Copy(this.data, start, data, 0, Math.Min(data.Length, this.data.Length - start));
			return true;
		}

		public bool SetData(float[] data, int offsetSamples)
		{
			int start = offsetSamples * channels;
			Array.Copy(data, 0, this.data, start, Math.Min(data.Length, this.data.Length - start));
			return true;
		}
	}

	public sealed class AudioSource : Behaviour
	{
		// Stand-in-only: clips given to PlayOneShot, and the last block a streamed clip gave.
		public readonly List<AudioClip> PlayedOneShots = new List<AudioClip>();
		public float[] LastBlock { get; private set; }

		public float volume { get; set; } = 1f;
		public float time { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool loop { get; set; }
		public AudioClip clip { get; set; }
		public bool isPlaying { get; private set; }
		float delay;

		public void Play()
		{
			if (clip == null) return;
			isPlaying = true;
			delay = 0;
			clip.setPosition?.Invoke(0);
		}

		// Plays after delay seconds of the frame loop; a delay of 0 or less plays at once.
		public void PlayDelayed(float delay)
		{
			Play();
			this.delay = delay;
		}

		public void Stop()
		{
			isPlaying = false;
			time = 0;
		}


		/// <summary>
		/// Only records the clip and ignores volumeScale; Unity plays it.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { PlayedOneShots.Add(clip); }

		/// <summary>
		/// Advances playback time per simulated frame and produces no sound. A streamed clip is
		/// asked for one frame of samples per tick: for example, 44100 Hz at 1/60 s gives 735
		/// frames.
		/// </summary>
		internal override void Tick()
		{
			if (!isPlaying || clip == null) return;
			if (delay > 0) { delay -= Time.deltaTime; return; }
			if (clip.stream && clip.reader != null)
			{
				int frames = (int)Math.Round(clip.frequency * Time.deltaTime);
				LastBlock = new float[frames * clip.channels];
				clip.reader(LastBlock);
				time += frames / (float)clip.frequency;
				return;
			}
			time += Time.deltaTime;
			if (time < clip.length) return;
			if (loop) time -= clip.length;
			else Stop();
		}
	}
}
