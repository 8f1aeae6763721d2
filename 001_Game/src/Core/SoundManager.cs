/*
 * Plays sound effects and one background track at a time, through a single lazily created object
 * that survives scene loads. Volumes are read from PlayerPrefs in Awake, changed through m_config
 * or SetBgmVolume, and written back only by SaveVolume. Effect clips are loaded from the
 * "sound/se" bundle through AssetBundlesStorehouse and cached in m_seClips. A track is built by
 * BgmData from the s_bgms table.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Core
{
	public class SoundManager : MonoBehaviour
	{
		public enum Se
		{
			Tap,
			Cancel,
		}

		public enum Bgm
		{
			Home,
		}

		public class Config
		{
			public float bgmVolume;
			public float seVolume;
		}

		private static readonly string s_bgmVolumeKey = "SoundManager.BgmVolume";
		private static readonly string s_seVolumeKey = "SoundManager.SeVolume";

		/// <summary>
		/// File name under assets/bgm/ in the "sound/bgm" bundle, and the sample frame each loop
		/// goes back to.
		/// </summary>
		private static readonly Dictionary<Bgm, KeyValuePair<string, long>> s_bgms = new Dictionary<Bgm, KeyValuePair<string, long>> () {
			{ Bgm.Home, new KeyValuePair<string, long> ("home", 0) },
		};

		public Config m_config = new Config ();

		private BgmData m_bgmData;
		private Bgm m_bgm;
		private AudioSource m_seSource;
		private Dictionary<Se, AudioClip> m_seClips = new Dictionary<Se, AudioClip> ();

		protected static SoundManager s_instance;

		/// <summary>
		/// AddComponent runs Awake at once, so the saved volumes are already loaded when the first
		/// caller gets the instance.
		/// </summary>
		public static SoundManager getInstance {
			get {
				if (s_instance == null) {
					GameObject obj = new GameObject ("SoundManager");
					DontDestroyOnLoad (obj);
					s_instance = obj.AddComponent<SoundManager> ();
				}
				return s_instance;
			}
		}

		void Awake ()
		{
			m_config.bgmVolume = PlayerPrefs.GetFloat (s_bgmVolumeKey, 0.4f);
			m_config.seVolume = PlayerPrefs.GetFloat (s_seVolumeKey, 1.0f);
			m_seSource = gameObject.AddComponent<AudioSource> ();
		}

		/// <summary>
		/// Plays the SE at the config's volume once its clip is loaded, then calls onFinished after
		/// the clip's length.
		/// </summary>
		public void PlaySe (Se se, Action onFinished = null)
		{
			AudioClip clip;
			if (!m_seClips.TryGetValue (se, out clip)) {
				// A null entry marks the load as started, so calls made before it finishes do not
				// start another load.
				m_seClips [se] = null;
				StartCoroutine (Game.Assets.AssetBundlesStorehouse.GetInstance.GetAudioClipAsync ("sound/se",
					"assets/se/" + se.ToString ().ToLower () + ".ogg", (AudioClip loaded) => {
					m_seClips [se] = loaded;
				}));
			}
			// This also covers a load that handed back null; that entry stays null, so the SE
			// stays silent on every call.
			if (clip == null) {
				// Nothing to play until the clip has loaded.
				if (onFinished != null) {
					onFinished ();
				}
				return;
			}
			m_seSource.PlayOneShot (clip, m_config.seVolume);
			if (onFinished != null) {
				// WaitForSeconds counts scaled time, so a changed Time.timeScale stretches or
				// shortens the wait.
				StartCoroutine (WaitAndRun (clip.length, onFinished));
			}
		}

		private IEnumerator WaitAndRun (float seconds, Action action)
		{
			yield return new WaitForSeconds (seconds);
			action ();
		}

		public void PlayBgm (Bgm bgm)
		{
			if (m_bgmData != null) {
				// Asking for the track that is already playing keeps it playing instead of
				// restarting it.
				if (m_bgm == bgm) {
					return;
				}
				m_bgmData.Dispose ();
				Destroy (m_bgmData.gameObject);
			}
			m_bgm = bgm;
			// A Bgm missing from s_bgms throws KeyNotFoundException here, after the old track has
			// already been destroyed.
			m_bgmData = BgmData.Create (s_bgms [bgm].Key, s_bgms [bgm].Value);
			m_bgmData.SetVolume (m_config.bgmVolume);
			m_bgmData.Play (0.0f);
		}

		public float GetBgmVolume ()
		{
			return m_config.bgmVolume;
		}

		public void SetBgmVolume (float volume)
		{
			m_config.bgmVolume = volume;
			// The new volume takes effect at once but is kept only after SaveVolume.
			if (m_bgmData != null) {
				m_bgmData.SetVolume (volume);
			}
		}

		public void SaveVolume ()
		{
			PlayerPrefs.SetFloat (s_bgmVolumeKey, m_config.bgmVolume);
			PlayerPrefs.SetFloat (s_seVolumeKey, m_config.seVolume);
			// Save writes the values to disk now, not just when the application quits.
			PlayerPrefs.Save ();
		}
	}
}
