// Stand-in for the Google Play Games sign-in SDK: a local player signs in, achievements are kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
	public class PlayGamesAchievement : IAchievement
	{
		public string id { get; internal set; }
		public double percentCompleted { get; internal set; }
		public bool hidden { get; internal set; }
	}

	public class PlayGamesLocalUser : ILocalUser
	{
		public bool authenticated { get; internal set; }

		public void Authenticate(Action<bool> callback)
		{
			Host.Post(() => {
				// No sign-in flow runs in this stub: the callback gets true unless SignInFails is
				// set, and authenticated stays true once set, even if SignInFails is set later.
				if (!PlayGamesPlatform.SignInFails)
					authenticated = true;
				callback(authenticated);
			});
		}
	}

	public class PlayGamesPlatform : ISocialPlatform
	{
		static PlayGamesPlatform s_instance;
		static readonly Dictionary<string, PlayGamesAchievement> s_achievements = new Dictionary<string, PlayGamesAchievement>();
		readonly PlayGamesLocalUser m_localUser = new PlayGamesLocalUser();

		// Stand-in switches and records, for the host and tests.
		public static bool SignInFails;
		public static int AchievementsUIShown;

		public static PlayGamesPlatform Instance
		{
			get { if (s_instance == null) s_instance = new PlayGamesPlatform(); return s_instance; }
		}

		public static bool DebugLogEnabled { get; set; }

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			// The configuration is ignored in this stub.
			if (s_instance == null) s_instance = new PlayGamesPlatform();
		}

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser { get { return m_localUser; } }

		public void SignOut()
		{
			m_localUser.authenticated = false;
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			var all = s_achievements.Values.Select(a => (IAchievement)new PlayGamesAchievement { id = a.id, percentCompleted = a.percentCompleted, hidden = a.hidden }).ToArray();
			Host.Post(() => callback(all));
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Host.Post(() => {
				PlayGamesAchievement a;
				if (s_achievements.TryGetValue(achievementID, out a))
					a.percentCompleted = progress;
				else
					AddAchievement(achievementID, progress, false);
				// The callback gets true for any id in this stub.
				callback(true);
			});
		}

		public void ShowAchievementsUI()
		{
			// No UI opens in this stub; only this count goes up.
			AchievementsUIShown++;
		}

		// Seeds (or replaces) an achievement of the local player.
		public static void AddAchievement(string id, double percentCompleted, bool hidden)
		{
			s_achievements[id] = new PlayGamesAchievement { id = id, percentCompleted = percentCompleted, hidden = hidden };
		}

		public static void ResetStandIn()
		{
			s_instance = null;
			s_achievements.Clear();
			SignInFails = false;
			AchievementsUIShown = 0;
			DebugLogEnabled = false;
			Social.Active = null;
		}
	}
}

namespace GooglePlayGames.BasicApi
{
	public struct PlayGamesClientConfiguration
	{
		public class Builder
		{
			public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
		}
	}
}
