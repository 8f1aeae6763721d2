using System;
using UnityEngine;
using Core;
using Game.Common;
using Game.Model;
using Game.VO;
using Game.View.Common;

namespace Game.Scene
{
	/// <summary>
	/// Base of the scenes: the scene names, loading displays, popups and the back key.
	/// </summary>
	public class BaseScene : MyMonoBehaviour
	{
		public const string SCENE_NAME_TITLE = "Title";
		public const string SCENE_NAME_GOTO_TITLE = "GotoTitle";
		public const string SCENE_NAME_HOME = "Home";
		public const string SCENE_NAME_GOTO_HOME = "GotoHome";
		public const string SCENE_NAME_UPGRADE = "Upgrade";
		public const string SCENE_NAME_STAGE = "Stage";
		public const string SCENE_NAME_QUESTIONNAIRE = "Questionnaire";

		/// <summary>
		/// GamePrefs key: true once the home masters have loaded, false when loading them failed
		/// with none kept.
		/// </summary>
		public const string IS_INITIALIZZE_MASTERS = "BaseScene.IS_INITIALIZZE_MASTERS";

		private static BaseScene s_runningScene;

		private bool m_enableBackKey = true;
		private Transform m_popupParent;

		protected virtual void Awake ()
		{
			s_runningScene = this;
		}

		private void Start ()
		{
			Initialize ();
		}

		private void Update ()
		{
			if (m_enableBackKey && Input.GetKeyDown (KeyCode.Escape)) {
				OnBackKeyDown ();
			}
			UpdateChildScene ();
		}

		/// <summary>
		/// The newest popup with a back button takes the back key, else the scene.
		/// </summary>
		private void OnBackKeyDown ()
		{
			BasePopup[] popups = GetCacheParent ().GetComponentsInChildren<BasePopup> ();
			for (int i = popups.Length - 1; i >= 0; i--) {
				if (popups [i].OnBackButton ()) {
					return;
				}
			}
			OnBackKey ();
		}

		protected virtual void Initialize ()
		{
		}

		protected virtual void UpdateChildScene ()
		{
		}

		protected virtual bool ReturnToTitleAfterLoading ()
		{
			return true;
		}

		protected virtual void OnBackKey ()
		{
		}

		protected void EnableBackKey (bool enable)
		{
			m_enableBackKey = enable;
		}

		public static BaseScene GetRunningScene ()
		{
			return s_runningScene;
		}

		/// <summary>
		/// Shows the loading curtain with the scene's tips, created at once, or closes it.
		/// </summary>
		public static void ShowLoading (bool show, TipsMasterVO.DisplayScene scene)
		{
			Loading loading = Loading.GetCurrentSource ();
			if (show) {
				if (loading == null) {
					Loading.Create (scene);
				} else {
					loading.StartTips (scene);
				}
			} else if (loading != null) {
				loading.Close ();
			}
		}

		protected void StartTips (TipsMasterVO.DisplayScene scene)
		{
			Loading loading = Loading.GetCurrentSource ();
			if (loading != null) {
				loading.StartTips (scene);
			}
		}

		protected TipsMasterVO.DisplayScene GetStageTipsScene ()
		{
			return TipsMasterVO.DisplayScene.Stage;
		}

		public void ShowNowLoading (bool show)
		{
			if (show) {
				NowLoading.Open ();
			} else {
				NowLoading.Close ();
			}
		}

		protected void LoadScene (string sceneName, Action<AsyncOperation> onComplete = null)
		{
			LoadLevelManager.GetInstance.LoadLevelAsync (sceneName, onComplete);
		}

		/// <summary>
		/// Back to the title through the GotoTitle scene.
		/// </summary>
		public static void BackTitle ()
		{
			NowLoading.Close ();
			LoadLevelManager.GetInstance.LoadLevelAsync (SCENE_NAME_GOTO_TITLE);
		}

		/// <summary>
		/// Tells that the game data could not be downloaded; OK goes back to the title.
		/// </summary>
		public static void GameDataDownloadFailed ()
		{
			AlertBox.Create (AlertBox.ALERTBOX_TYPE.OK, "ERROR_DATA_DOWNLOAD_FAILED", BackTitle, null);
		}

		protected void QuitApplicationAlert ()
		{
			AlertBox.Create (AlertBox.ALERTBOX_TYPE.YESNO, "COMMON_QUIT_APPLICATION", Application.Quit, null);
		}

		protected void ShowCommonErrorWindow ()
		{
			AlertBox.Create (AlertBox.ALERTBOX_TYPE.OK, "ERROR_2_TSUSHINERAGAHASSEISHIMASHITATSUSHINKANKYONOYOITOKORODESAIDOSETSUZOKUOTAMESHITEMITEKUDASAI");
		}

		/// <summary>
		/// The object the scene's popups go under.
		/// </summary>
		protected Transform GetCacheParent ()
		{
			if (m_popupParent == null) {
				GameObject popups = new GameObject ("Popups");
				popups.transform.SetParent (transform, false);
				m_popupParent = popups.transform;
			}
			return m_popupParent;
		}

		protected void SetPopup (GameObject popup)
		{
			if (popup != null) {
				popup.transform.SetParent (GetCacheParent (), false);
			}
		}

		protected void SetPopup (UnityEngine.Component popup)
		{
			if (popup != null) {
				SetPopup (popup.gameObject);
			}
		}

		public static void SetPopupRunningScene (GameObject popup)
		{
			BaseScene scene = GetRunningScene ();
			if (scene != null) {
				scene.SetPopup (popup);
			}
		}

		public static Transform GetPopupParentRunningScene ()
		{
			BaseScene scene = GetRunningScene ();
			return (scene == null) ? null : scene.GetCacheParent ();
		}

		protected void OnWebView (string url, Callback onClose)
		{
			GameObject go = WebViewWindow.Build ();
			WebViewWindow window = GetComponent<WebViewWindow> (go, true);
			if (window == null) {
				return;
			}
			window.Open (url);
			window.SetOnClose (onClose);
			SetPopup (go);
		}

		/// <summary>
		/// Runs every loader at once; onComplete runs when each has called back.
		/// </summary>
		protected void MultipleApiLoad (Callback onComplete, params Action<Callback>[] loaders)
		{
			int rest = loaders.Length;
			if (rest == 0) {
				SafePerform (onComplete);
				return;
			}
			foreach (var loader in loaders) {
				loader (() => {
					rest--;
					if (rest == 0) {
						SafePerform (onComplete);
					}
				});
			}
		}

		/// <summary>
		/// Runs the loaders one after another, then onComplete.
		/// </summary>
		protected void MultipleApiLoadWithSequence (Callback onComplete, params Action<Callback>[] loaders)
		{
			LoadInSequence (0, onComplete, loaders);
		}

		private void LoadInSequence (int index, Callback onComplete, Action<Callback>[] loaders)
		{
			if (index >= loaders.Length) {
				SafePerform (onComplete);
				return;
			}
			loaders [index] (() => LoadInSequence (index + 1, onComplete, loaders));
		}

		protected RankingEventProxy GetRankingEventProxy ()
		{
			return RootProxy.GetInstance.GetRankingEventProxy ();
		}

		protected RankingProxy GetRankingProxy ()
		{
			return RootProxy.GetInstance.GetRankingProxy ();
		}
	}
}
