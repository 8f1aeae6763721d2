/*
 * Loads home-screen data from the server into one shared instance. The user goes into UserProxy,
 * while progresses and the login bonus are kept here; the other calls only signal completion
 * through done. Most calls go through BaseProxy.Request, so done runs on success and on failure
 * alike.
 */
using System.Collections.Generic;
using Game.Common;
using Game.VO;

namespace Game.Model
{
	/// <summary>
	/// What the home screen loads from the server.
	/// </summary>
	public class HomeProxy : BaseProxy
	{
		public class LoginBonusResponse
		{
			public SpecialLoginBonusVO.Data login_bonus;
		}

		public class ProgressesResponse
		{
			public List<Progress> progresses = new List<Progress> ();
		}

		public class Progress
		{
			public int shop_code;
			public int level;
		}

		private static HomeProxy s_instance;

		private SpecialLoginBonusVO m_loginBonus;
		private List<Progress> m_progresses = new List<Progress> ();

		public static HomeProxy GetInstance {
			get {
				if (s_instance == null) {
					s_instance = new HomeProxy ();
				}
				return s_instance;
			}
		}

		public UserVO GetUser ()
		{
			return RootProxy.GetInstance.GetUserProxy ().GetUser ();
		}

		public void LoadUser (MyMonoBehaviour.Callback onLoaded, MyMonoBehaviour.Callback onError)
		{
			// Uses ApiLoader directly so that success and failure reach different callbacks;
			// SetUser also saves the user to PlayerPrefs.
			ApiLoader.GetInstance ().Load ("/api/users/me", (byte[] bytes) => {
				RootProxy.GetInstance.GetUserProxy ().SetUser (bytes);
				MyMonoBehaviour.SafePerform (onLoaded);
			}, (UnityEngine.Networking.UnityWebRequest www) => {
				MyMonoBehaviour.SafePerform (onError);
			}, 0L);
		}

		public void LoadProgresses (MyMonoBehaviour.Callback done)
		{
			// On failure the earlier progresses stay in place.
			Request ("/api/progresses", (byte[] bytes) => {
				m_progresses = ParseVO<ProgressesResponse> (bytes, false).progresses;
			}, done);
		}

		public List<Progress> GetProgresses ()
		{
			return m_progresses;
		}

		public void LoadLoginBonus (MyMonoBehaviour.Callback done)
		{
			// Cleared first, so a failed call or an answer without login_bonus leaves null, and
			// GetLoginBonus then reports no bonus.
			m_loginBonus = null;
			Request ("/api/login_bonus", (byte[] bytes) => {
				SpecialLoginBonusVO.Data data = ParseVO<LoginBonusResponse> (bytes, false).login_bonus;
				if (data != null) {
					m_loginBonus = new SpecialLoginBonusVO (data);
				}
			}, done);
		}

		/// <summary>
		/// The login bonus of this start, or null when it failed to load.
		/// </summary>
		public SpecialLoginBonusVO GetLoginBonus ()
		{
			return m_loginBonus;
		}

		public void LoadUserInfo (MyMonoBehaviour.Callback done)
		{
			// Only completion is reported; the answer is not kept.
			Request ("/api/users/info", null, done);
		}

		public void LoadFriends (MyMonoBehaviour.Callback done)
		{
			Request ("/api/friends", null, done);
		}

		public void SendPlayLogs (MyMonoBehaviour.Callback done)
		{
			Request ("/api/play_logs", null, done);
		}

		public void SendClearedTutorials ()
		{
			// No done callback: the answer and the outcome are both ignored.
			Request ("/api/tutorials/cleared", null, null);
		}
	}
}
