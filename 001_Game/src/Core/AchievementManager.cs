/*
 * Wraps Google Play Games sign-in and Unity's Social achievement API behind one lazily created
 * singleton that survives scene loads. Authenticate activates the Play Games platform and signs
 * in, then loads achievements so that InitProgress can copy their progress into a fixed
 * dictionary. Only after that does the caller's callback get true; a failed sign-in gives false
 * straight away. The pending callback sits in a single field shared by Authenticate, SignOut and
 * InitProgress, and a flag ignores further Authenticate calls while a sign-in is running.
 * ReportProgress only sends progress when the user is signed in and the device is online, and
 * reports false otherwise.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SocialPlatforms = UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using AndroidGameCenter = GooglePlayGames.PlayGamesPlatform;

namespace Core
{
	public class AchievementManager : MonoBehaviour
	{
		public class AchievementData
		{
			public double percent { get; set; }
			public double percentCompleted { get; set; }
			public bool hidden { get; set; }
		}

		/// <summary>
		/// Only ids listed here get progress and hidden state copied in InitProgress; ids the
		/// platform returns that are not listed are skipped.
		/// </summary>
		private Dictionary<string, AchievementData> m_achievementDict = new Dictionary<string, AchievementData> () { 
			{ "CgkI6rWZiqYLEAIQDQ", new AchievementData () { percent = 100.0 } },
			{ "CgkI6rWZiqYLEAIQBw", new AchievementData () { percent = 100.0 } }
		};

		private bool m_loginProcessing;

		private Action<bool> m_callback;

		protected static GameObject s_parent;

		// アクセス用プロパティ
		protected static AchievementManager s_instance = null;

		/// <summary>
		/// The first access creates a host object kept across scene loads, so every caller shares
		/// this one instance.
		/// </summary>
		public static AchievementManager getInstance { 
			get { 
				if (s_instance == null) {
					s_parent = new GameObject ("AchievementManager");
					DontDestroyOnLoad (s_parent);
					s_instance = s_parent.AddComponent<AchievementManager> ();
				}

				return s_instance; 
			}
		}

		void Update ()
		{
		}

		public void Authenticate (Action<bool> callback = null)
		{
			if (IsLoggedIn ()) {
				if (callback != null) {
					callback.Invoke (true);
				}

				return;
			}

			// A call made while sign-in is in flight returns without storing its callback, so only
			// the first caller's callback is kept.
			if (m_loginProcessing) {
				return;
			}

			m_loginProcessing = true;
			
			PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder ().Build ();
			PlayGamesPlatform.InitializeInstance (config);
			PlayGamesPlatform.DebugLogEnabled = true;
			PlayGamesPlatform.Activate ();

			// The caller's callback is parked in m_callback and the parameter is reused for the
			// wrapper handed to Authenticate; on success it is called only later, from
			// InitProgress.
			m_callback = callback;
			callback = (result) => {
				m_loginProcessing = false;

				if (result) {
					Social.LoadAchievements (new Action<UnityEngine.SocialPlatforms.IAchievement[]> (InitProgress));
				} else {
					if (m_callback != null) {
						m_callback (false);
						m_callback = null;
					}
				}
			};
			Social.localUser.Authenticate (callback);
		}

		public void SignOut (Action<bool> callback = null)
		{
			m_callback = callback;
			callback = (result) => {
				if (m_callback != null) {
					m_callback (result);
					m_callback = null;
				}
			};
			((AndroidGameCenter)Social.Active).SignOut ();
			// True is reported right after the platform sign-out call, without waiting for any
			// result.
			callback (true);
			
		}

		private void InitProgress (UnityEngine.SocialPlatforms.IAchievement[] achievements)
		{
			foreach (var achievement in achievements) {
				if (m_achievementDict.ContainsKey (achievement.id)) {
					var data = m_achievementDict [achievement.id];
					data.percentCompleted = achievement.percentCompleted;
					data.hidden = achievement.hidden;
				}
			}

			if (m_callback != null) {
				m_callback (true);
				m_callback = null;
			}
		}

		public void ShowAchievementsUI ()
		{
			if (!IsLoggedIn ()) {
				// When not signed in, this only starts sign-in and returns; the UI is not opened
				// afterwards, so it needs a second call.
				Authenticate ();
				return;
			}

			Social.ShowAchievementsUI ();
		}

		public void ReportProgress (string id, Action<bool> callback = null)
		{
			// Reports 100 percent, which the Social API treats as fully completed.
			ReportProgress (id, 100.0, callback);
		}

		public void ReportProgress (string id, double percent, Action<bool> callback = null)
		{
			if (!IsLoggedIn ()) {
				Utils.SafePerform (callback, false);
				return;
			}

			if (!UnityUtils.IsOnline ()) {
				Utils.SafePerform (callback, false);
				return;
			}

			// Routes the platform result through Utils.SafePerform, the same path used for the
			// early false results.
			Action<bool> callback_ = (result) => {
				Utils.SafePerform (callback, result);
			};
			Social.ReportProgress (id, percent, callback_);
		}

		public bool IsLoggedIn ()
		{
			return Social.localUser.authenticated;
		}
	}
}
