// Stand-in for Unity's social platform API (UnityEngine.SocialPlatforms and UnityEngine.Social): the interfaces, and a local platform where the user never signs in.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface IAchievement
	{
		string id { get; }
		double percentCompleted { get; }
		bool hidden { get; }
	}

	public interface ILocalUser
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void LoadAchievements(Action<IAchievement[]> callback);
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ShowAchievementsUI();
	}

	// The platform active until another is activated: nobody signs in, nothing is stored.
	public class Local : ISocialPlatform, ILocalUser
	{
		public ILocalUser localUser { get { return this; } }
		public bool authenticated { get { return false; } }

		public void Authenticate(Action<bool> callback)
		{
			// The user never signs in with this stub's Local platform, and the callback gets
			// false, unlike Unity's Local platform, which reports success.
			Host.Post(() => callback(false));
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			Host.Post(() => callback(new IAchievement[0]));
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Host.Post(() => callback(false));
		}

		public void ShowAchievementsUI() { }
	}
}

namespace UnityEngine
{
	public static class Social
	{
		static SocialPlatforms.ISocialPlatform s_active;

		public static SocialPlatforms.ISocialPlatform Active
		{
			get { if (s_active == null) s_active = new SocialPlatforms.Local(); return s_active; }
			set { s_active = value; }
		}

		public static SocialPlatforms.ILocalUser localUser { get { return Active.localUser; } }

		public static void LoadAchievements(System.Action<SocialPlatforms.IAchievement[]> callback)
		{
			Active.LoadAchievements(callback);
		}

		public static void ShowAchievementsUI()
		{
			Active.ShowAchievementsUI();
		}

		public static void ReportProgress(string achievementID, double progress, System.Action<bool> callback)
		{
			Active.ReportProgress(achievementID, progress, callback);
		}
	}
}
