/*
 * Runs the title screen: it picks the connection server, loads the player's language, and then
 * walks a new player through guidelines, license and name entry before moving to the home scene.
 * Initialize hides the Facebook buttons, disables the recovery and query buttons, and stops the
 * title animation; InitParams turns them back on once the server and language are known. The user,
 * master and root proxies are cached in InitParams, and nearly every handler after it relies on
 * them. Server calls report back through success and error callbacks, and each error path clears
 * the loading overlay. The move to home waits for two things, the scene loading in the background
 * and the loading screen's close animation, and only the later of the two activates the new scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Core;
using Game.VO;
using Game.Common;
using Game.Model;
using Game.Assets;
using Game.Lib;
using DG.Tweening;

namespace Game.Scene
{
	public class TitleScene : BaseScene
	{
		/// <summary>
		/// 保存領域がこの値を切ったらリジェクト
		/// </summary>
		const ulong REJECT_STORAGE_FREE_SPACE = 100 * 1024 * 1024;

		/// <summary>
		/// GamePrefs key that stays true once the guidelines are agreed to, so OnGameStart skips
		/// them on later taps.
		/// </summary>
		const string AGREED_GUIDELINES = "TitleScene.AgreedGuidelines";
		const string AGREED_END_USER_LICENSE = "TitleScene.AgreedEndUserLicense";

		/// <summary>
		/// GamePrefs key that stops the intro movie from playing again after the first launch.
		/// </summary>
		const string SHOW_MOVIE = "TitleScene.SHOW_MOVIE";
		const string MOVIE_NAME = "tim_170330_v10_vbr_2.mp4";

		[SerializeField]
		private Button m_recoveryButton = null;
		[SerializeField]
		private Button m_changeDeviceButton = null;
		[SerializeField]
		private Button m_queryButton = null;
		[SerializeField]
		private Button m_loginButton = null;
		[SerializeField]
		private Button m_logoutButton = null;
		[SerializeField]
		private Text m_version = null;
		[SerializeField]
		private Text m_uuid = null;

		[SerializeField]
		private GameObject m_titleLogoJ = null;

		[SerializeField]
		private GameObject m_titleLogoW = null;

		[SerializeField]
		private Animator m_titleAnimation = null; // タイトルアニメ専用Animator

		/// <summary>
		/// GamePrefs key set before the license is first shown; ShowEndUserLicenseRegist checks it
		/// to decide whether the language step still has to run.
		/// </summary>
		const string SELECTED_LANGUAGE = "TitleScene.SELECTED_LANGUAGE";

		private RootProxy m_rootProxy;
		private UserProxy m_userProxy;
		private MasterProxy m_masterProxy;
		private UserVO m_user;
		/// <summary>
		/// Stops GotoHomeScene from running twice; only InitParams sets it back to false.
		/// </summary>
		private bool m_runGotoHomeScene;
		/// <summary>
		/// Filled by LoadLevelOnComplete. It is one of the two conditions LoadHomeComplete needs
		/// before it activates the home scene.
		/// </summary>
		private AsyncOperation m_nextSceneAsync;
		/// <summary>
		/// Set when the loading screen finishes its close animation; this is the other condition
		/// LoadHomeComplete waits for.
		/// </summary>
		private bool m_closeTitleScene;
		protected override void Initialize()  {
			SetEnable(m_titleAnimation, false);

			// Hard-coded, so the Japanese logo is always the one shown.
			bool japanese = true;
			SetActive(m_titleLogoJ, japanese);
			SetActive(m_titleLogoW, !japanese);
            
			SetActive(m_loginButton, false);
			SetActive(m_logoutButton, false);

			SetInteractable(m_recoveryButton, false);
			SetInteractable(m_queryButton, false);

			// ロード中表示
			ShowNowLoading(true);

			// Both outcomes end in InitParams. Only the success path sets the hosts, reloads
			// RootProxy and reloads the localized texts; on failure the previous server settings
			// stay in place.
			LoadConnectionServer2((ap_server, cdn_server) =>
			{
				RootProxy.ServerHost = ap_server;
				RootProxy.CdnServerHost = cdn_server;

				// The database name is set to the application server host, so each server gets its
				// own name.
				RootProxy.DbName = ap_server;

				// 接続先サーバーのAssetBundleUrlでプロパティを再初期化する
				RootProxy.Reload();

				ChangeLanguage(() => {
					ShowNowLoading(false);
					InitParams();
				});
			}, () => {
				ShowNowLoading(false);
				InitParams();
			});
		}

		private void ChangeLanguage(Callback callback)
		{
			StartCoroutine(ChangeLanguageWithCoroutine(callback));
		}

		/// <summary>
		/// Rebuilds the language masters, then re-applies the user's own language to every
		/// LocalizeText, inactive ones included, reloading one text per frame. The callback runs
		/// only after every text has been reloaded.
		/// </summary>
		private IEnumerator ChangeLanguageWithCoroutine(Callback callback)
		{
			MasterProxy masterProxy = RootProxy.GetInstance.GetMasterProxy ();

			yield return masterProxy.CreateBundleLanguageMasters ();

			int language = (int)RootProxy.GetInstance.GetUserProxy ().GetOwnLanguage ();

			// The stored language int is turned back into the enum, so its value has to match a
			// LANGUAGE member.
			masterProxy.CreateOwnLanguages ((LanguageMasterVO.LANGUAGE)Enum.ToObject (typeof(LanguageMasterVO.LANGUAGE), language));

			LocalizeText[] texts = gameObject.GetComponentsInChildren<LocalizeText> (true);

			foreach (LocalizeText text in texts)
			{
				text.Relead();

				// Waiting one frame per text spreads the reload work across frames.
				yield return null;
			}

			MyMonoBehaviour.SafePerform (callback);
		}

		private void InitParams()  {
			SetEnable(m_titleAnimation, true);

			m_rootProxy = RootProxy.GetInstance;
			m_masterProxy = m_rootProxy.GetMasterProxy();
			m_userProxy = m_rootProxy.GetUserProxy();

			m_userProxy.LoadUser();
			m_user = m_userProxy.GetUser();

			// This has to come after LoadUser, because the button state depends on the user that
			// was just loaded.
			UpdateFacebookButton();

			bool existUser = ExistUser();
			SetInteractable(m_recoveryButton, existUser);
			SetInteractable(m_queryButton, existUser);

			// Gemの情報が失われていると、ショップを再表示したときに取得に失敗する
			GemShopProxy.getInstance.Init();

			SoundManager.getInstance.PlayBgm(SoundManager.Bgm.Home);

			CheckStorageFreeSpace();

			PrepareInputName();

			// Clears the guard so the home transition can start again after the title is
			// re-entered.
			m_runGotoHomeScene = false;

			// The flag is saved before the movie starts, so even a cancelled playback counts as
			// shown.
			if (!GamePrefs.GetBool (SHOW_MOVIE, false))
			{
				GamePrefs.SetBool (SHOW_MOVIE, true);

				OnPlayMovie ();
			}

			SetVersionAndContactId();
		}

		protected override void OnBackKey() {
			QuitApplicationAlert();
		}


		/// <summary>
		/// 切ったらリジェクトするストレージ領域をチェックする
		/// </summary>
		private void CheckStorageFreeSpace() {
			// The threshold is 100 * 1024 * 1024 = 104,857,600 bytes, so a device with about 50 MB
			// free gets the alert. Opening the alert does not stop the rest of InitParams.
			if (GameUtils.GetStorageFreeSpace() < REJECT_STORAGE_FREE_SPACE) {
				GameObject asset = Game.View.Common.CommonAlertWindow.Build(string.Empty);
				if (asset == null) return;

				Game.View.Common.CommonAlertWindow window = asset.GetComponent<Game.View.Common.CommonAlertWindow>();
				if (window == null) return;

				window.Open();
			}
		}

		public void OnPlayMovie ()
		{
			Handheld.PlayFullScreenMovie (MOVIE_NAME, Color.black, FullScreenMovieControlMode.CancelOnInput);
		}

		#region OnClickCallbacks

		/// <summary>
		/// A Facebook link counts only if the proxy reports one and the loaded user also has a
		/// non-empty Facebook id.
		/// </summary>
		private bool IsLinkedFacebook() {
			if (!m_userProxy.IsLinkedFacebook()) return false;
			UserVO user = m_userProxy.GetUser();
			if (user == null) return false;
			if (string.IsNullOrEmpty(user.GetFacebookId())) return false;
			return true;
		}


		/// <summary>
		/// Facebookのログイン/ログアウトボタンのActive切替
		/// </summary>
		private void UpdateFacebookButton() {
			// With no registered user, both Facebook buttons stay hidden; otherwise exactly one of
			// login or logout is shown.
			if (!ExistUser()) {
				SetActive(m_loginButton, false);
				SetActive(m_logoutButton, false);
				return;
			}

			if (IsLinkedFacebook()) {
				SetActive(m_loginButton, false);
				SetActive(m_logoutButton, true);
			}
			else {
				SetActive(m_loginButton, true);
				SetActive(m_logoutButton, false);
			}
		}


		/// <summary>
		/// ゲーム開始
		/// </summary>
		public void OnGameStart() {
			SoundManager.getInstance.PlaySe(SoundManager.Se.Tap);
			// Each step that needs agreement calls OnGameStart again when the player agrees, so
			// the chain moves one step per agreement: guidelines, then license, then name entry,
			// and finally home.
			if (!GamePrefs.GetBool(AGREED_GUIDELINES, false)) {
				ShowGuidelines();
			}
			else if (!GamePrefs.GetBool(AGREED_END_USER_LICENSE, false)) {
				ShowEndUserLicenseRegist();
			}
			else if (!ExistUser()) {
				ShowInputName();
			}
			else {
				GotoHomeScene();
			}
		}


		/// <summary>
		/// 引き継ぎ
		/// </summary>
		public void OnRecovery() {
			SoundManager.getInstance.PlaySe(SoundManager.Se.Tap);
			
			// 引継ぎ設定を表示する
			GameObject asset = Game.View.TitleParts.Recovery.Build();
			if (asset == null) return;
			// 引継ぎ設定を表示する
			Game.View.TitleParts.Recovery recovery = MyMonoBehaviour.GetComponent<Game.View.TitleParts.Recovery>(asset);
            if (recovery != null) {
                recovery.SetOnRecovery( RunRecovery );
                SetPopup( asset );
			}
		}


		/// <summary>
		/// 機種変更
		/// </summary>
		public void OnChangeDevice() {
			// m_user is dereferenced below, for the UUID and possibly SetUUID, so the method stops
			// early when it is null.
			if (m_user == null) return;

			// ユーザーの状態に合わせてブラウザ表示
			GameObject asset = Game.View.Common.WebViewWindow.Build();
			Game.View.Common.WebViewWindow browsr = MyMonoBehaviour.GetComponent<Game.View.Common.WebViewWindow>(asset);
			if (browsr == null) return;

			string url = string.Empty;
			string uuidFile = string.Empty;

			// 通常時は機種変登録
			if (ExistUser()) {					// ユーザー情報がある
				// A registered user opens the backup registration page. A device with no
				// registered user gets a fresh UUID and opens the update page instead, so it can
				// take over existing data.
				url = GameUrls.BRIDGE_BACKUP_REG_URL;
				uuidFile = Path.Combine(Core.UnityUtils.GetPersistentDataPath(), "change_device_reg.html");
			}
			// 初回起動時は機種変更
			else {
				m_user.SetUUID(Utils.CreateUUID());
				url = GameUrls.BRIDGE_BACKUP_UPDATE_URL;
				uuidFile = Path.Combine(Core.UnityUtils.GetPersistentDataPath(), "change_device_update.html");
			}

			// The bridge base and the chosen path are joined first and then formatted, so the
			// device type fills any placeholder in either part.
			url = string.Format(GameUrls.BRIDGE_URL + url, GameUtils.GetDeviceType());

			Dictionary<string, string> deviceTypeParams = new Dictionary<string, string> () {
				{ "UUID", m_user.GetUUID() }
			};

			Utils.CreatePostHtml(uuidFile, url, deviceTypeParams);
			browsr.Open("file://" + uuidFile);
			browsr.SetOnClose(OnChangedDevice);
			SetPopup(asset);
		}

		/// <summary>
		/// Runs when the web view closes. Recovery is attempted only when no user is registered,
		/// which matches the update branch of OnChangeDevice.
		/// </summary>
		private void OnChangedDevice() {
			// 機種変更をした場合
			if (ExistUser()) return;

			ShowNowLoading(true);
			StartCoroutine(m_userProxy.RecoveryData(RecoveriedUserData, RecoveriedError));
		}

		private void RecoveriedUserData() {
			ShowNowLoading(false);
			GotoHomeScene();
		}

		/// <summary>
		/// A failed recovery just removes the overlay and leaves the player on the title screen.
		/// </summary>
		private void RecoveriedError() {
			ShowNowLoading(false);
		}

		/// <summary>
		/// 問い合わせ
		/// </summary>
		public void OnQuery() {
			SoundManager.getInstance.PlaySe(SoundManager.Se.Tap);

			UserProxy userProxy = RootProxy.GetInstance.GetUserProxy();
			if (userProxy == null) return;

			ShowNowLoading(true);
			// The support page needs the player's tag. On failure the overlay is removed and
			// nothing else happens.
			userProxy.LoadBridgeUserNativeTagName (
				(string tag) => {
					ShowNowLoading(false);
					ShowSupport(tag);
				}, 
				()=> {
					ShowNowLoading(false);
				}
			);
		}

		/// <summary>
		/// サポートページを表示
		/// </summary>
		/// <param name="tag"></param>
		private void ShowSupport(string tag) {
			GameObject asset = Game.View.Common.WebViewWindow.Build();
			Game.View.Common.WebViewWindow browsr = MyMonoBehaviour.GetComponent<Game.View.Common.WebViewWindow>(asset);
			if (browsr == null) return;
			
			// Posts the tag, plus a keyword derived from it, to the support URL through a
			// generated local HTML file, the same way OnChangeDevice does.
			string keyword = GameUtils.GetSupportKeyword(tag);
			string uuidFile = Path.Combine(Core.UnityUtils.GetPersistentDataPath(), "support.html");

			Dictionary<string, string> tagnameParams = new Dictionary<string, string> () {
				{ "tagname", tag },
				{ "k", keyword },
			};

			Utils.CreatePostHtml(uuidFile, GameUrls.GetSupportUrl(), tagnameParams);
			browsr.Open("file://" + uuidFile);

			SetPopup(asset);
		}


		/// <summary>
		/// データのダウンロード
		/// </summary>
		public void OnDownloadData() {
			PlaySe(SoundManager.Se.Tap);
			// No callback is passed for the no button, so declining simply closes the window.
			ShowDataDownloadWindow(StartDownload, null);
		}

		private void ShowDataDownloadWindow(Callback onYes, Callback onNo) {
			Game.View.Common.DataDownloadWindow dataDownloadWindow = MyMonoBehaviour.GetComponent<Game.View.Common.DataDownloadWindow>(Game.View.Common.DataDownloadWindow.Build(), true);
			if (dataDownloadWindow == null) return;

			Dictionary<string, Callback> listeners = new Dictionary<string, Callback> {
				{ Game.View.Common.DataDownloadWindow.YES_HANDLE, onYes },
				{ Game.View.Common.DataDownloadWindow.NO_HANDLE, onNo },
			};

			dataDownloadWindow.SetListeners(listeners);

			SetPopup(dataDownloadWindow);
		}

		private void StartDownload() {
			// ロード中表示
			ShowNowLoading(true);

			// Download chain: the target bundles load first, then all common bundles, and the
			// overlay is removed only in OnFinishDownload.
			AssetBundlesStorehouse.GetInstance.LoadTargetAssetBundles(DownloadAssetBundles);
		}

		private void DownloadAssetBundles()
		{
			AssetBundlesStorehouse.GetInstance.LoadAllAssetbundles(AssetBundlesStorehouse.COMMON_ASSETBUNDLES, OnFinishDownload);
		}

		private void OnFinishDownload() {
			// NOTE: 本当はPartsLoaderで読むべきだけど、タイトル中で読み込んだ可能性もあるので
			LocalizeText.LoadedAllFont();

			// ロード中表示を消す
			ShowNowLoading(false);
		}


		/// <summary>
		/// Facebookログイン
		/// </summary>
		public void OnLogIn() {
			// ロード中表示
			ShowNowLoading(true);

			// Login chain: Facebook login, then fetching the user info, then linking the Facebook
			// id and picture URL to the account. Each step starts the next one from its success
			// callback, and the overlay stays up until the chain ends.
			m_userProxy.RequestFacebookLogin(OnRequestFacebookLogin, OnErrorRequestFacebookLogin);
		}


		/// <summary>
		/// Facebookログアウト
		/// </summary>
		public void OnLogOut() {
			// ロード中表示
			ShowNowLoading(true);

			m_userProxy.RequestUnlinkFacebook(OnRequestUnlinkFacebook, OnErrorRequestUnlinkFacebook);
		}

		private void OnRequestUnlinkFacebook() {
			// ボタンを更新
			UpdateFacebookButton();

			// ロード中表示を消す
			ShowNowLoading(false);
		}

		/// <summary>
		/// Every Facebook error handler does the same three things: shows the alert, refreshes the
		/// buttons from the current link state, and removes the overlay.
		/// </summary>
		private void OnErrorRequestUnlinkFacebook() {
			// 通信に失敗しました。通信環境の良いところでやり直してください。
			AlertBox.Create(AlertBox.ALERTBOX_TYPE.OK, "ERROR_2_TSUSHINERAGAHASSEISHIMASHITATSUSHINKANKYONOYOITOKORODESAIDOSETSUZOKUOTAMESHITEMITEKUDASAI");

			// ボタンを更新
			UpdateFacebookButton();

			// ロード中表示を消す
			ShowNowLoading(false);
		}

		private void OnRequestFacebookLogin() {
			// Facebookログイン成功
			// ユーザー情報の取得を行う
			m_userProxy.RequestFacebookUserInfo(OnRequestFacebookUserInfo, OnErrorRequestFacebookUserInfo);
		}

		private void OnErrorRequestFacebookLogin() {
			// 通信に失敗しました。通信環境の良いところでやり直してください。
			AlertBox.Create(AlertBox.ALERTBOX_TYPE.OK, "ERROR_2_TSUSHINERAGAHASSEISHIMASHITATSUSHINKANKYONOYOITOKORODESAIDOSETSUZOKUOTAMESHITEMITEKUDASAI");

			// ボタンを更新
			UpdateFacebookButton();

			// ロード中表示を消す
			ShowNowLoading(false);
		}

		/// <summary>
		/// Reads the picture URL through response.picture.data without a null check, so the
		/// response has to include picture data.
		/// </summary>
		private void OnRequestFacebookUserInfo(Game.VO.FacebookResponseDataElements.ResponseUserInfo response) {
			// Facebookユーザー情報取得成功
			m_userProxy.RequestLinkFacebook(response.id, response.picture.data.url, OnRequestLinkFacebook, OnErrorRequestLinkFacebook);
		}

		private void OnErrorRequestFacebookUserInfo() {
			// 通信に失敗しました。通信環境の良いところでやり直してください。
			AlertBox.Create(AlertBox.ALERTBOX_TYPE.OK, "ERROR_2_TSUSHINERAGAHASSEISHIMASHITATSUSHINKANKYONOYOITOKORODESAIDOSETSUZOKUOTAMESHITEMITEKUDASAI");

			// ボタンを更新
			UpdateFacebookButton();

			// ロード中表示を消す
			ShowNowLoading(false);
		}

		private void OnRequestLinkFacebook() {
			// UUIDとの紐付けが完了
			UpdateFacebookButton();

			// ロード中表示を消す
			ShowNowLoading(false);
		}

		private void OnErrorRequestLinkFacebook() {
			// ロード中表示を消す
			ShowNowLoading(false);

			// 通信に失敗しました。通信環境の良いところでやり直してください。
			AlertBox.Create(AlertBox.ALERTBOX_TYPE.OK, "ERROR_2_TSUSHINERAGAHASSEISHIMASHITATSUSHINKANKYONOYOITOKORODESAIDOSETSUZOKUOTAMESHITEMITEKUDASAI");

			// ボタンを更新
			UpdateFacebookButton();
		}

		#endregion


		/// <summary>
		/// ホーム画面へ遷移
		/// </summary>
		private void GotoHomeScene() {
			// Repeated taps or callbacks all lead here; the guard lets only the first one start
			// the user check.
			if (m_runGotoHomeScene) {
				return;
			}
			m_runGotoHomeScene = true;

			// ロード中表示
			ShowNowLoading(true);

			UserCheck();
		}


		/// <summary>
		/// 接続先サーバーを取得する
		/// </summary>
		private void LoadConnectionServer2(Action<string, string> callback, Callback error) {
			// The lambdas just pass the results through to the callback, while the error path goes
			// through SafePerform.
			StartCoroutine (RootProxy.GetInstance.GetUserProxy ().LoadConnectionServer (
						(string ap, string cdn) => {
							callback(ap, cdn);
						},
						() => {
							MyMonoBehaviour.SafePerform (error);
						}
						));
		}
		/// <summary>
		/// Saves the chosen server in prefs, points RootProxy at it, and then checks the user
		/// straight away.
		/// </summary>
		private void LoadedConnectionServer(string connectionServer) {
			GamePrefs.SetString("UserSettingKeys.CONNECTION_SERVER", connectionServer);
			RootProxy.ServerHost = connectionServer;

			UserCheck();
		}
		/// <summary>
		/// Checking the user is the step before leaving for home. Success goes to CheckedUser and
		/// failure to NessesaryLoadError.
		/// </summary>
		private void UserCheck() {
			StartCoroutine(m_userProxy.CheckUser(CheckedUser, NessesaryLoadError, true));
		}
		private void CheckedUser() {
			// ロード中表示を消す
			ShowNowLoading(false);

			// The scene load and the loading screen's close animation run in parallel. Each of
			// their callbacks calls LoadHomeComplete, which sets allowSceneActivation only once
			// both have finished. Example: if the load finishes first, LoadHomeComplete returns
			// early, and the close animation's call then activates the scene.
			LoadScene(SCENE_NAME_GOTO_HOME, LoadLevelOnComplete);
			BaseScene.ShowLoading(true, TipsMasterVO.DisplayScene.GotoHome);

			Loading loading = Loading.GetCurrentSource();
			// If there is no current Loading, m_closeTitleScene is never set here, so the scene
			// waits for activation.
			if(loading != null){
				loading.CloseAnimation (()=>{
					m_closeTitleScene = true;
					LoadHomeComplete ();
				});
			}
		}
		/// <summary>
		/// The m_runGotoHomeScene guard stays set after this error, so further attempts return
		/// early until InitParams clears it.
		/// </summary>
		private void NessesaryLoadError() {
			BaseScene.GameDataDownloadFailed();
			ShowNowLoading(false);
		}

		private void LoadLevelOnComplete(AsyncOperation async){
			m_nextSceneAsync = async;
			LoadHomeComplete ();
		}

		private void LoadHomeComplete(){
			if (m_nextSceneAsync == null || !m_closeTitleScene) {
				return;
			}
			m_nextSceneAsync.allowSceneActivation = true;
		}

		/// <summary>
		/// ユーザー情報登録
		/// </summary>
		private void RegisterUserInfo(UserVO.Info userInfo) {
			// The player's chosen language is applied to the masters before registration, and
			// registration uses a newly generated UUID.
			m_masterProxy.CreateOwnLanguages ((LanguageMasterVO.LANGUAGE)Enum.ToObject(typeof(LanguageMasterVO.LANGUAGE), userInfo.language));
			m_userProxy.UserRegistration(Utils.CreateUUID(), userInfo, OnRegisterUserInfo, OnErrorRegisterUserInfo);
		}
		private void OnRegisterUserInfo() {
			// ロード中表示を消す
			ShowNowLoading(false);

			GotoHomeScene();
		}
		private void OnErrorRegisterUserInfo(ErrorCode code) {
			// ロード中表示を消す
			ShowNowLoading(false);

			// An invalid name gets its own localized message so the player can try another name;
			// every other code falls back to the common error window.
			switch (code)
			{
			case ErrorCode.User_InvalidNameError:
				AlertBox.Create(AlertBox.ALERTBOX_TYPE.OK, Utils.GetLocalizationString("ERROR_35_NYURYOKUSARETANAMAEHASHIYOSURUKOTOGADEKIMASENBETSUNONAMAEONYURYOKUSHITEKUDASAI"));
				break;

			default:
				ShowCommonErrorWindow();
				break;
			}
		}

		/// <summary>
		/// ユーザー情報登録済み
		/// </summary>
		private bool ExistUser() {
			// A registered user is one with a positive id; an id of 0 or below counts as not
			// registered.
			UserVO userVO = m_userProxy.GetUser();
			if (userVO == null) return false;
			if (userVO.GetId() <= 0) return false;

			return true;
		}


		#region EndUserLicense


		// 注意事項表示
		private void ShowGuidelines() {
			GameObject asset = Game.View.Common.Guidelines.Build();
			if (asset == null) return;

			Game.View.Common.Guidelines guidelines = asset.GetComponent<Game.View.Common.Guidelines>();
			// If the component is missing, the built asset is destroyed so it does not stay in the
			// scene.
			if (guidelines == null) {
				UnityEngine.Object.Destroy(asset);
				return;
			}

			guidelines.SetOnCallback(OnGuidelinesAgree);

			guidelines.Open();

			SetPopup(asset);
		}
		private void OnGuidelinesAgree() {
			// 注意を同意した
			GamePrefs.SetBool(AGREED_GUIDELINES, true);
			OnGameStart();
		}

		// エンドユーザーライセンス表示（登録なし）
		private void ShowEndUserLicenseRegist() {
			// The first time through, the language flag is set and this method is called again, so
			// the license shows on the second pass.
			if (!GamePrefs.GetBool(SELECTED_LANGUAGE, false))
			{
				ShowSelectLanguage ();

				return;
			}

			GameObject asset = Game.View.Common.EndUserLicense.Build();
			if (asset == null) {
				UnityEngine.Object.Destroy(asset);
				return;
			}

			Game.View.Common.EndUserLicense endUserLicense = asset.GetComponent<Game.View.Common.EndUserLicense>();
			if (endUserLicense == null) {
				return;
			}

			// The window fires these callbacks by key, so the strings must match the ones
			// EndUserLicense looks up.
			Dictionary<string, Callback> listeners = new Dictionary<string, Callback> {
				{ "onTerms",	ShowTerms },
				{ "onPrivacy",	ShowPrivacy },
				{ "onAgree",	OnLicenseAgree },
			};
			endUserLicense.SetListeners(listeners);
			endUserLicense.Open();
			SetPopup(asset);
		}
		private void ShowTerms() {
			string resourceVersion_str = DownloadProxy.GetResourceVersionToString ();
			LanguageMasterVO.LANGUAGE language = m_userProxy.GetOwnLanguage ();
			// The terms URL is built from the resource version and the system language for the
			// player's language, then turned into a CDN URL.
			OnWebView(RootProxy.MakeCdnUrl (GameUrls.GetTermsUrl(resourceVersion_str, LanguageMasterVO.GetOwnSystemLanguage(language))), null);
		}
		private void ShowPrivacy() {
			OnWebView(GameUrls.GetPlaivacyPolicyUrl(), null);
		}
		private void OnLicenseAgree() {
			// ライセンスを同意した
			GamePrefs.SetBool(AGREED_END_USER_LICENSE, true);
			OnGameStart();
		}
		#endregion


		/// <summary>
		/// Called from InitParams so the name-entry window already has the country, constellation,
		/// animal and food lists before ShowInputName builds it.
		/// </summary>
		private void PrepareInputName() {
			Game.View.TitleParts.InputName.PreBuild(m_masterProxy.GetCountryMastersToList(), m_masterProxy.GetConstellationMastersToList(), 
			                                        m_masterProxy.GetFavoriteAnimalMastersToList(), m_masterProxy.GetFavoriteFoodMastersToList());
		}

		// プレイヤー情報入力
		private void ShowInputName() {
			GameObject asset = Game.View.TitleParts.InputName.Build();
			Game.View.TitleParts.InputName inputName = MyMonoBehaviour.GetComponent<Game.View.TitleParts.InputName>(asset);
			if (inputName != null) {
				// Name entry starts on the language that was just loaded for the player.
				inputName.SetDefaultLanguage ((int)m_userProxy.GetOwnLanguage());
				inputName.SetOnPushOkButton(OnPushOkButton);
				inputName.Open();
				SetPopup(asset);
			}
		}

		private void ShowSelectLanguage ()
		{
			GamePrefs.SetBool (SELECTED_LANGUAGE, true);
			ShowEndUserLicenseRegist ();
		}

		/// <summary>
		/// Does nothing when no user is loaded. If the language has not changed, it saves it and
		/// reopens the license. Otherwise the coroutine reloads the texts, and the default language
		/// is saved both here and inside the coroutine.
		/// </summary>
		private void SelectedLanguage(int language)
		{
			if (m_user == null)
			{
				return;
			}

			int l = (int)m_userProxy.GetOwnLanguage ();

			GamePrefs.SetBool (SELECTED_LANGUAGE, true);

			if (l == language)
			{
				m_userProxy.UpdateDefaultLanguage (language);

				ShowEndUserLicenseRegist ();
			} else {
				StartCoroutine (ChangeDefaultLanguage (language));

				m_userProxy.UpdateDefaultLanguage (language);
			}
		}

		private IEnumerator ChangeDefaultLanguage(int language)
		{
			ShowNowLoading (true);

			m_user.SetLanguage (language);
			m_userProxy.UpdateDefaultLanguage (language);

			yield return StartCoroutine (m_masterProxy.CreateBundleLanguageMasters ());

			// Unlike ChangeLanguageWithCoroutine, this call leaves out inactive objects, so only
			// active texts are reloaded here.
			LocalizeText[] texts =  gameObject.GetComponentsInChildren<LocalizeText>();
			foreach (LocalizeText text in texts)
			{
				text.Relead();

				yield return null;
			}

			ShowNowLoading(false);

			ShowEndUserLicenseRegist ();

			// If a name-entry window is already open under the cache parent, its lists are
			// reloaded so they use the new language.
			Game.View.TitleParts.InputName inputName = GetCacheParent().GetComponentInChildren<Game.View.TitleParts.InputName> ();

			if (inputName != null)
			{
				inputName.ReloadList ();
			}
		}

		private void OnPushOkButton(UserVO.Info userInfo) {
			// ロード中表示
			ShowNowLoading(true);

			RegisterUserInfo(userInfo);
		}


		/// <summary>
		/// 引継ぎを実行する
		/// </summary>
		private void RunRecovery() {
			ShowNowLoading(true);

			// Bundles are reset first; then the title scene is loaded again, which runs the whole
			// server and user setup from the beginning.
			AssetBundlesStorehouse.GetInstance.ResetAssetBundles(ReloadTitle);
		}
		private void ReloadTitle() {
			LoadScene(SCENE_NAME_GOTO_TITLE);

			// ロード中表示を消す
			ShowNowLoading(false);
		}


		/// <summary>
		/// バージョンナンバーとコンタクトIDを更新
		/// </summary>
		private void SetVersionAndContactId() {
			// The ID line is filled only for a registered user, and the version line is always
			// set.
			if (ExistUser()) {
				string tag = m_user.GetTagName();
				m_uuid.text = "ID : " + tag;
			}

			string version = UnityEngine.Application.version;
			m_version.text = "Version : " + version;
		}
	}
}
