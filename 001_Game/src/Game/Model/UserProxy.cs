/*
 * Owns the device's UserVO and keeps it in PlayerPrefs as JSON under DbName plus .User. Every
 * server answer that carries a user goes through SetUser, which replaces the in-memory user and
 * saves it. LoadUser must run, or be triggered by GetOwnLanguage, before methods that use m_user
 * directly. Server calls go through ApiLoader, which adds the current UUID when the parameters
 * lack one; coroutine methods wait on those callbacks, and the Facebook methods wrap the Facebook
 * SDK and a local linked flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core;
using Facebook.Unity;
using Game.Common;
using Game.VO;
using Game.VO.FacebookResponseDataElements;
using LitJson;

namespace Game.Model
{
	/// <summary>
	/// The device's user: kept locally in PlayerPrefs under the DB name, registered and updated on
	/// the server.
	/// </summary>
	public class UserProxy
	{
		public class UserResponse
		{
			public UserVO.Data user;
		}

		public class ConnectionResponse
		{
			public string ap_server;
			public string cdn_server;
			public string resource_version;
		}

		public class DisplayGemResponse
		{
			public int free_gem;
			public int paid_gem;
		}

		public class TagNameResponse
		{
			public string tag_name;
		}

		private static readonly string s_userKey = ".User";
		private static readonly string s_linkedFacebookKey = ".LinkedFacebook";
		/// <summary>
		/// This key is not prefixed by DbName, so the default language is shared by every DbName on
		/// the device.
		/// </summary>
		private static readonly string s_defaultLanguageKey = "UserProxy.DefaultLanguage";

		private UserVO m_user;

		public UserVO GetUser ()
		{
			return m_user;
		}

		public string GetUUID ()
		{
			// Empty before LoadUser or SetUser has run; ApiLoader then sends an empty uuid.
			return (m_user == null) ? string.Empty : m_user.GetUUID ();
		}

		/// <summary>
		/// Loads the user kept on this device; with none, an unregistered user in the default
		/// language.
		/// </summary>
		public void LoadUser ()
		{
			string json = PlayerPrefs.GetString (RootProxy.DbName + s_userKey, string.Empty);
			if (string.IsNullOrEmpty (json)) {
				UserVO.Data data = new UserVO.Data ();
				// A device with no saved user starts from a blank Data whose language is the
				// stored default, or 0 if none was ever set.
				data.language = PlayerPrefs.GetInt (s_defaultLanguageKey, 0);
				m_user = new UserVO (data);
			} else {
				m_user = new UserVO (JsonMapper.ToObject<UserVO.Data> (json));
			}
		}

		private void SaveUser ()
		{
			PlayerPrefs.SetString (RootProxy.DbName + s_userKey, JsonMapper.ToJson (m_user.GetData ()));
		}

		/// <summary>
		/// Keeps the user of a server answer.
		/// </summary>
		public void SetUser (byte[] bytes)
		{
			UserResponse response = BaseProxy.ParseVO<UserResponse> (bytes, false);
			// The answer's user replaces the whole local user and is saved at once.
			m_user = new UserVO (response.user);
			SaveUser ();
		}

		/// <summary>
		/// The language of the user kept on this device (the default language for a new one).
		/// </summary>
		public LanguageMasterVO.LANGUAGE GetOwnLanguage ()
		{
			// Loads the local user lazily so that the language is known before any server call.
			if (m_user == null) {
				LoadUser ();
			}
			return (LanguageMasterVO.LANGUAGE)m_user.GetLanguage ();
		}

		public void UpdateDefaultLanguage (int language)
		{
			PlayerPrefs.SetInt (s_defaultLanguageKey, language);
			// The preference always changes; the user is updated and saved only if one is loaded.
			if (m_user != null) {
				m_user.SetLanguage (language);
				SaveUser ();
			}
		}

		/// <summary>
		/// Asks the connection server (the setting in GameUrls) for the AP and CDN hosts.
		/// </summary>
		public IEnumerator LoadConnectionServer (Action<string, string> onLoaded, MyMonoBehaviour.Callback onError)
		{
			using (WWW www = new WWW (GameUrls.GetConnectionServerUrl ())) {
				yield return www;
				if (!string.IsNullOrEmpty (www.error)) {
					MyMonoBehaviour.SafePerform (onError);
					yield break;
				}
				// The resource version is handed to DownloadProxy before onLoaded gets the AP host
				// and then the CDN host.
				ConnectionResponse response = JsonMapper.ToObject<ConnectionResponse> (www.text);
				DownloadProxy.SetResourceVersion (response.resource_version);
				onLoaded (response.ap_server, response.cdn_server);
			}
		}

		public void UserRegistration (string uuid, UserVO.Info info, MyMonoBehaviour.Callback onRegistered, Action<ErrorCode> onError)
		{
			Hashtable parameters = info.ToParameters ();
			// The given UUID is set explicitly, so ApiLoader does not add the current user's UUID.
			parameters ["uuid"] = uuid;
			ApiLoader.GetInstance ().Load ("/api/users/registration", parameters, (byte[] bytes) => {
				SetUser (bytes);
				MyMonoBehaviour.SafePerform (onRegistered);
			}, (UnityEngine.Networking.UnityWebRequest www) => {
				// GetErrorCode gives Unknown when www is null (offline or unreachable) or when the
				// body has no known error_code.
				onError (ApiLoader.GetErrorCode (www));
			}, 0L, false);
		}

		/// <summary>
		/// Checks the user on the server; with loadMasters the home masters then load in the
		/// background while onChecked runs.
		/// </summary>
		public IEnumerator CheckUser (MyMonoBehaviour.Callback onChecked, MyMonoBehaviour.Callback onError, bool loadMasters)
		{
			bool checkedUser = false;
			// The lambda sets checkedUser before this coroutine resumes, since LoadUserFromServer
			// ends only after a callback has run.
			yield return LoadUserFromServer ("/api/users/check", (bool loaded) => checkedUser = loaded);

			if (!checkedUser) {
				MyMonoBehaviour.SafePerform (onError);
				yield break;
			}

			if (loadMasters) {
				// Not awaited: the home masters load in the background and onChecked runs right
				// away, and with a null callback nothing reports when they finish.
				RootProxy.GetInstance.GetMasterProxy ().LoadHomeMasters (null);
			}
			MyMonoBehaviour.SafePerform (onChecked);
		}

		/// <summary>
		/// After a change of device, takes over the user the bridge page bound to this UUID.
		/// </summary>
		public IEnumerator RecoveryData (MyMonoBehaviour.Callback onRecovered, MyMonoBehaviour.Callback onError)
		{
			bool recovered = false;
			yield return LoadUserFromServer ("/api/users/recovery", (bool loaded) => recovered = loaded);

			// Exactly one of the two callbacks runs.
			MyMonoBehaviour.SafePerform (recovered ? onRecovered : onError);
		}

		/// <summary>
		/// Keeps the user the API answers; onDone tells whether it did.
		/// </summary>
		private IEnumerator LoadUserFromServer (string apiPath, Action<bool> onDone)
		{
			bool done = false;
			ApiLoader.GetInstance ().Load (apiPath, (byte[] bytes) => {
				SetUser (bytes);
				// Sets done and passes true in one step.
				onDone (done = true);
			}, (UnityEngine.Networking.UnityWebRequest www) => {
				done = true;
				onDone (false);
			}, 0L);

			// Polls once per frame until a callback has set done. When the request fails before
			// its first yield, as when offline, StartCoroutine has already run it that far, so
			// done is true and the loop is skipped.
			while (!done) {
				yield return null;
			}
		}

		/// <summary>
		/// Refreshes the user from the server; onChecked runs either way, with the local data
		/// after a failure.
		/// </summary>
		public void CheckProfile (MyMonoBehaviour.Callback onChecked)
		{
			ApiLoader.GetInstance ().Load ("/api/users/profile", (byte[] bytes) => {
				SetUser (bytes);
				MyMonoBehaviour.SafePerform (onChecked);
			}, (UnityEngine.Networking.UnityWebRequest www) => {
				MyMonoBehaviour.SafePerform (onChecked);
			}, 0L);
		}

		public void UpdateProfile (UserVO.Info info, MyMonoBehaviour.Callback onUpdated, Action<ErrorCode> onError)
		{
			// There is no uuid in these parameters, so ApiLoader adds the current user's.
			ApiLoader.GetInstance ().Load ("/api/users/update_profile", info.ToParameters (), (byte[] bytes) => {
				SetUser (bytes);
				MyMonoBehaviour.SafePerform (onUpdated);
			}, (UnityEngine.Networking.UnityWebRequest www) => {
				onError (ApiLoader.GetErrorCode (www));
			}, 0L, false);
		}

		/// <summary>
		/// onLoaded gets (free gems, paid gems).
		/// </summary>
		public void LoadDisplayGem (Action<int, int> onLoaded, MyMonoBehaviour.Callback onError)
		{
			ApiLoader.GetInstance ().Load ("/api/users/display_gem", (byte[] bytes) => {
				DisplayGemResponse response = BaseProxy.ParseVO<DisplayGemResponse> (bytes, false);
				// The counts are passed on without touching m_user; UpdateGemNum is what stores
				// them.
				onLoaded (response.free_gem, response.paid_gem);
			}, (UnityEngine.Networking.UnityWebRequest www) => {
				MyMonoBehaviour.SafePerform (onError);
			}, 0L);
		}

		public void LoadBridgeUserNativeTagName (Action<string> onLoaded, MyMonoBehaviour.Callback onError)
		{
			ApiLoader.GetInstance ().Load ("/api/users/tag_name", (byte[] bytes) => {
				// Passes tag_name on as it is, null if the answer lacks it.
				onLoaded (BaseProxy.ParseVO<TagNameResponse> (bytes, false).tag_name);
			}, (UnityEngine.Networking.UnityWebRequest www) => {
				MyMonoBehaviour.SafePerform (onError);
			}, 0L);
		}

		public void UpdateGemNum (int freeGem, int paidGem)
		{
			// Needs a loaded user; the change is saved to PlayerPrefs at once.
			m_user.SetGem (freeGem, paidGem);
			SaveUser ();
		}

		public void UpdateCoinNum (int coin)
		{
			m_user.SetCoin (coin);
			SaveUser ();
		}

		#region Facebook

		public bool IsLoggedInFaceBook ()
		{
			// This is the SDK's login state, separate from the server link flag below.
			return FB.IsLoggedIn;
		}

		public bool IsLinkedFacebook ()
		{
			// A local flag per DbName, set by the link and unlink calls here and not read from the
			// server.
			return GamePrefs.GetBool (RootProxy.DbName + s_linkedFacebookKey, false);
		}

		public void RequestFacebookLogin (MyMonoBehaviour.Callback onLoggedIn, MyMonoBehaviour.Callback onError)
		{
			FB.LogInWithReadPermissions (new List<string> () { "public_profile" }, (ILoginResult result) => {
				// An error and a cancel both go to onError.
				MyMonoBehaviour.SafePerform ((result.Error == null && !result.Cancelled) ? onLoggedIn : onError);
			});
		}

		public void RequestFacebookUserInfo (Action<ResponseUserInfo> onLoaded, MyMonoBehaviour.Callback onError)
		{
			// Asks the Graph API only for id and picture, and parses the raw JSON into
			// ResponseUserInfo.
			FB.API ("me?fields=id,picture", HttpMethod.GET, (IGraphResult result) => {
				if (result.Error != null) {
					MyMonoBehaviour.SafePerform (onError);
					return;
				}
				onLoaded (JsonMapper.ToObject<ResponseUserInfo> (result.RawResult));
			});
		}

		public void RequestLinkFacebook (string facebookId, string pictureUrl, MyMonoBehaviour.Callback onLinked, MyMonoBehaviour.Callback onError)
		{
			Hashtable parameters = new Hashtable ();
			parameters ["facebook_id"] = facebookId;
			parameters ["picture_url"] = pictureUrl;
			ApiLoader.GetInstance ().Load ("/api/users/link_facebook", parameters, (byte[] bytes) => {
				SetUser (bytes);
				// The flag is set only after the server accepted the link and the returned user
				// was saved.
				GamePrefs.SetBool (RootProxy.DbName + s_linkedFacebookKey, true);
				MyMonoBehaviour.SafePerform (onLinked);
			}, (UnityEngine.Networking.UnityWebRequest www) => {
				MyMonoBehaviour.SafePerform (onError);
			}, 0L, false);
		}

		public void RequestUnlinkFacebook (MyMonoBehaviour.Callback onUnlinked, MyMonoBehaviour.Callback onError)
		{
			ApiLoader.GetInstance ().Load ("/api/users/unlink_facebook", (byte[] bytes) => {
				// Logs out of the SDK only after the server has unlinked; on failure the SDK
				// login, the user and the flag all stay as they were.
				FB.LogOut ();
				SetUser (bytes);
				GamePrefs.SetBool (RootProxy.DbName + s_linkedFacebookKey, false);
				MyMonoBehaviour.SafePerform (onUnlinked);
			}, (UnityEngine.Networking.UnityWebRequest www) => {
				MyMonoBehaviour.SafePerform (onError);
			}, 0L);
		}

		#endregion
	}
}
