/*
 * Plays looping background music by decoding a clip into a float sample array and feeding it
 * through a streamed AudioClip's read callback, so playback can wrap to a loop point. Create
 * builds a persistent host object. Play starts an asset-bundle load, LoadedBgm copies the samples,
 * and CreateClip builds a streaming clip whose OnAudioRead walks m_samples and wraps at
 * m_bgmLoopIndex. The read callback runs on the audio thread and shares m_samples, m_bgmPosition
 * and m_frameCounter with the main thread.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections;

namespace Core
{
	public class BgmData : MonoBehaviour
	{
		private string m_fileName;
		private float[] m_samples;
		/// <summary>
		/// Index into the interleaved m_samples, so it counts single channel values, not frames.
		/// </summary>
		private long m_bgmPosition;
		/// <summary>
		/// Loop point in frames; it is multiplied by the channel count when playback wraps.
		/// </summary>
		private long m_bgmLoopIndex;
		private int m_cannels;
		private int m_frequency;
		private float m_volume = 0.4f;
		private int m_frameCounter = 0;
		private AudioSource m_audioSource;
		private AudioClip m_clip;

		private float m_startTime;
		private float m_delayTime;

		public static BgmData Create (string fileName, long loopIndex)
		{
			GameObject obj = new GameObject ("BgmData" + fileName);
			DontDestroyOnLoad (obj);
			BgmData bgmData = obj.AddComponent<BgmData> ();
			bgmData.SetParam (fileName, loopIndex);

			return bgmData;
		}

		private void SetParam (string fileName, long loopIndex)
		{
			m_fileName = fileName;
			m_bgmLoopIndex = loopIndex;
		}

		//音量調節用
		public void SetVolume (float volume)
		{
			// Stored first, so CreateClip and the fades use it even when no source exists yet.
			m_volume = volume;
			if (m_audioSource == null) {
				return;
			}

			m_audioSource.volume = volume;
		}

		//音量徐々に小さくする
		public void FadeOut ()
		{
			if (m_audioSource == null) {
				return;
			}

			StartCoroutine (FadeOut (1));
		}

		/// <summary>
		/// Lowers volume linearly from m_volume to zero over time seconds; for example, with time 1
		/// and 0.25 s elapsed the volume is 0.75 × m_volume. m_volume itself is left unchanged.
		/// </summary>
		private IEnumerator FadeOut (float time)
		{
			float elapsed = 0.0f;
			for (; ;) {
				float rate = ((time - elapsed) / time);
				float volume = m_volume * rate;
				if (volume < 0.0f) {
					volume = 0.0f;
				}
				m_audioSource.volume = volume;

				elapsed += Time.deltaTime;
				if (elapsed >= time) {
					break;
				}

				yield return null;
			}
		}

		public IEnumerator FadeOutAndDispose (float fadeTime)
		{
			// Waits for the fade to finish before releasing the samples and the clip.
			yield return StartCoroutine (FadeOut (fadeTime));
			Dispose ();
		}

		public void Dispose ()
		{
			Stop ();
			m_samples = null;
			m_bgmPosition = 0;

			// Destroys the streamed clip made in CreateClip; the AudioSource component stays.
			UnityEngine.Object.Destroy (m_clip);
			m_clip = null;
		}

		public void Stop ()
		{
			if (m_audioSource == null) {
				return;
			}

			m_audioSource.Stop ();
		}

		public void Restart ()
		{
			if (m_audioSource == null) {
				return;
			}

			m_audioSource.Play ();
		}

		public void Play (float delay)
		{
			// Recorded before the early return so that LoadedBgm can subtract the load time from
			// the requested delay.
			m_startTime = Time.realtimeSinceStartup;

			// Once samples are loaded, Play neither reloads nor restarts playback; Restart resumes
			// the source.
			if (m_samples != null && m_samples.Length > 0) {
				return;
			}

			m_delayTime = delay;
			StartCoroutine (Game.Assets.AssetBundlesStorehouse.GetInstance.
				GetAudioClipAsync ("sound/bgm", 
				"assets/bgm/" + m_fileName + ".ogg", LoadedBgm));

		}

		private void LoadedBgm (AudioClip clip)
		{

			if (clip == null) {
				return;
			}
				

			m_cannels = clip.channels;
			m_frequency = clip.frequency;
			// GetData fills interleaved values, so a stereo clip of 44100 samples needs 88200
			// floats.
			m_samples = new float[m_cannels * clip.samples];
			clip.GetData (m_samples, 0);

			clip = null;
			// The remaining delay: a 2 s delay with a 0.5 s load leaves 1.5 s, and a load longer
			// than the delay makes this negative.
			CreateClip (m_delayTime - (Time.realtimeSinceStartup - m_startTime));
		}

		private void CreateClip (float blankTime)
		{
			m_frameCounter = 0;

			if (m_audioSource == null) {
				m_audioSource = gameObject.AddComponent<AudioSource> ();
			}
				
			m_audioSource.Stop ();
			// The length equals the frequency, so the clip is one second long; the sound comes
			// from OnAudioRead, which keeps its own position across clip loops.
			m_clip = AudioClip.Create ("Clip", m_frequency, m_cannels, m_frequency, true,
				new AudioClip.PCMReaderCallback (OnAudioRead),
				new AudioClip.PCMSetPositionCallback (OnAudioSetPosition));

			m_audioSource.time = 0;
			m_audioSource.playOnAwake = false;
			m_audioSource.loop = true;
			m_audioSource.clip = m_clip;
			m_audioSource.volume = m_volume;
			m_audioSource.PlayDelayed (blankTime);
		}

		private void OnAudioRead (float[] data)
		{
			// Dispose may null m_samples while the audio thread is in here, so one reference is read.
			float[] samples = m_samples;
			// The first 30 read callbacks output silence, whatever the buffer size, and so does
			// every callback after Dispose.
			if (m_frameCounter < 30 || samples == null) {
				for (int i = 0; i < data.Length; i++) {
					data [i] = 0;
				}
				m_frameCounter += 1;
				return;
			}

			for (int i = 0; i < data.Length; i++) {
				if (m_bgmPosition >= samples.Length) {
					// Wraps to the loop frame; for example, loop index 1000 in stereo resumes at
					// value 2000.
					m_bgmPosition = m_bgmLoopIndex * m_cannels;
				}

				data [i] = samples [m_bgmPosition];
				m_bgmPosition += 1;
			}
		}

		/// <summary>
		/// Left empty because OnAudioRead tracks the position in m_bgmPosition.
		/// </summary>
		private void OnAudioSetPosition (int newPosition)
		{
		}
	}
}
