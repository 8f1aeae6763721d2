/*
 * Static entry points for the options menu and all it opens: the main options popup, the profile
 * editor, gem purchase history, the terms and support list, web views, and Facebook linking and
 * unlinking. ShowOption builds the main popup and wires its buttons to the static handlers here.
 * Those handlers build further popups, attach them with BaseScene.SetPopupRunningScene, and wrap
 * server calls in a loading indicator that is closed by the success or error callback. Facebook
 * linking is a chain of callbacks from login to user info to link, and the shown ends of the link
 * and unlink flows refresh the options popup's button if that popup is still open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;
using Game.Lib;
using Game.Model;
using Game.Common;
using Game.VO;
using Game.Scene;
using Game.View.TitleParts;

namespace Game.View.Common
{
	public class Option : MyMonoBehaviour
	{
		/// <summary>
		/// Invoked after every successful profile update, and kept across calls until
		/// SetUpdatedLanguage replaces it.
		/// </summary>
		static Callback s_updatedLanguage;
		/// <summary>
		/// Replaced on every OnProfile call, and set to null by the parameterless overload; it runs
		/// after the language callback when an update succeeds.
		/// </summary>
		static Callback s_upgradedProfile = null;

		public static void ShowOption() {
			// An Option01 already under the running scene means the menu is open, so a second copy
			// is not built.
			Option01 popup = Scene.BaseScene.GetRunningScene().gameObject.GetComponentInChildren<Option01>();
			if( popup != null ) {
				// 開いているPopupがあるので何もしない
				return;
			}

			GameObject go = Option01.Build();
			popup = go.GetComponent<Option01>();
			if (popup == null) {
				return;
			}

			// The keys are the handles Option01 passes to Call from its Facebook button; the
			// popup's current link state decides which one fires.
			Dictionary<string, Callback> listeners = new Dictionary<string, Callback>() {
				{Option01.SIGNIN_FACEBOOK_HANDLE, OnLogIn},
				{Option01.SIGNOUT_FACEBOOK_HANDLE, OnLogOut},
			};
			popup.SetListeners( listeners );

			// プロフィール設定
			popup.SetOnProfile(()=> {
				OnProfile();
			});
			// ジェム購入履歴
			popup.SetOnGem(()=> {
				OnGem();
			});
			// その他（利用規約な等）
			popup.SetOnOther(()=> {
				OnOther();
			});

			UserProxy userProxy = RootProxy.GetInstance.GetUserProxy();
			// Seeds the button label from the stored link state before the popup is attached to
			// the scene.
			popup.SetIsLinkFacebook( userProxy.IsLinkedFacebook() );

			BaseScene.SetPopupRunningScene( go );
		}

		// ポップアップのためのOnCloseコールバック
		static void OnClose() {
			TouchListener.EnabledTouches();
		}
        public static void OnProfile()
        {
            OnProfile(null);
        }
        public static void SetUpdatedLanguage(Callback v)
        {
            s_updatedLanguage = v;
        }
		/// <summary>
		/// Offline, the local user is updated with an empty change set and the editor opens at
		/// once. Online, the editor opens only when CheckProfile calls back. ShowProfile closes the
		/// loading indicator in both cases.
		/// </summary>
		public static void OnProfile(Callback upgradedProfile) {
			s_upgradedProfile = upgradedProfile;

			UserProxy userProxy = RootProxy.GetInstance.GetUserProxy();
			UserVO user = userProxy.GetUser ();
			if( !user.IsOnLine() ) {
				// オフライン
				user.Update (new UserVO.Changeable());
				ShowProfile();

			} else {
				// プロフィールのサーバ更新判定(オンライン)
				NowLoading.Open ();
				userProxy.CheckProfile( ShowProfile );
			}
		}

		static void ShowProfile() {
			GameObject profileGo = InputName.Build ();
			InputName profilePopup = profileGo.GetComponent<InputName> ();
			if (profilePopup == null) {
				return;
			}

			MasterProxy masterProxy = RootProxy.GetInstance.GetMasterProxy ();

			// マスタのセットアップ
			profilePopup.SetMasters (
				masterProxy.GetCountryMastersToList (),
				masterProxy.GetConstellationMastersToList (),
				masterProxy.GetFavoriteAnimalMastersToList (),
				masterProxy.GetFavoriteFoodMastersToList ()
			);

			// プロフィールの更新イベントをセット
			profilePopup.SetOnPushOkButton (OnUpdateProfile);

			// プロフィールの表示情報をセット
			profilePopup.SetDefaultParams( HomeProxy.GetInstance.GetUser() );

			// プロフィールをひらく（Boardにgo不要）
			profilePopup.Open();

			BaseScene.SetPopupRunningScene( profileGo );

			NowLoading.Close ();
		}
		/// <summary>
		/// Runs when the editor's OK button is pressed. A changed language is written into the
		/// master data before the server request is sent. Enum.ToObject accepts any integer, so any
		/// language number becomes an enum value.
		/// </summary>
		static void OnUpdateProfile( UserVO.Info userInfo ) {
			UserVO userVO = HomeProxy.GetInstance.GetUser ();
			if( userVO.GetLanguage () != userInfo.language ) {
				// 選択した言語をアセット側に通知（直接MasterDBにいれちゃう）
				MasterProxy masterProxy = RootProxy.GetInstance.GetMasterProxy ();
				masterProxy.CreateOwnLanguages ( (LanguageMasterVO.LANGUAGE)Enum.ToObject (typeof(LanguageMasterVO.LANGUAGE), userInfo.language));	
			}
			NowLoading.Open ();
			UserProxy userProxy = RootProxy.GetInstance.GetUserProxy ();
			userProxy.UpdateProfile (userInfo, UpdatedProfile, UpdatedErrorProfile);
		}
		/// <summary>
		/// Closes the editor found under the popup parent, then runs the language callback and then
		/// the profile callback. If the parent or the editor is not found, it returns before either
		/// callback runs.
		/// </summary>
		static void UpdatedProfile() {
			NowLoading.Close ();

			// Head側の閉じる
			Transform headTransform = BaseScene.GetPopupParentRunningScene ();
			if( headTransform == null ) {
				return;
			}
			InputName head = headTransform.GetComponentInChildren<InputName>();
			if (head == null) {
				return;
			}
			head.OnClose ();

			SafePerform( s_updatedLanguage );
			SafePerform( s_upgradedProfile );
		}
		static void UpdatedErrorProfile(ErrorCode code) {
			NowLoading.Close ();

			// Only a rejected name gets its own message; every other code, including network
			// failures, shows the general communication error.
			switch (code) {
			case ErrorCode.User_InvalidNameError: // 名前エラー
				{
					AlertBox.Create (AlertBox.ALERTBOX_TYPE.OK, Core.Utils.GetLocalizationString("ERROR_35_NYURYOKUSARETANAMAEHASHIYOSURUKOTOGADEKIMASENBETSUNONAMAEONYURYOKUSHITEKUDASAI") );
				}
				break;
			default:
				{
					// 通信エラー
					AlertBox.Create (AlertBox.ALERTBOX_TYPE.OK, "ERROR_2_TSUSHINERAGAHASSEISHIMASHITATSUSHINKANKYONOYOITOKORODESAIDOSETSUZOKUOTAMESHITEMITEKUDASAI");
				}
				break;
			}
		}

		/// <summary>
		/// Offline, an alert is shown with BaseScene.BackTitle as its callback and no popup is
		/// built.
		/// </summary>
		static void OnGem() {
			// オフライン制御
			if( !UnityUtils.IsOnline() ) {
				AlertBox.Create( 
					AlertBox.ALERTBOX_TYPE.OFFLINE,
					GameUtils.GetOfflineModeErrorMessage(),
					BaseScene.BackTitle,
					null
				);
				return;
			}

			PurchaseHistory popup = Game.Scene.BaseScene.GetRunningScene().gameObject.GetComponentInChildren<PurchaseHistory>();
			if( popup != null ) {
				// 開いているPopupがあるので何もしない
				return;
			}
			GameObject go = PurchaseHistory.Build();
			popup = go.GetComponent<PurchaseHistory>();
			if (popup == null) {
				return;
			}

			// The popup is built first but is attached to the scene only after the gem counts
			// arrive; on failure only the loading indicator is closed.
			NowLoading.Open ();

			// 表示ジェム取得
			UserProxy userProxy = RootProxy.GetInstance.GetUserProxy ();
			UserVO user = userProxy.GetUser ();
			userProxy.LoadDisplayGem (
				(freeGem, paidGem)=>{
					user.SetGem(freeGem,paidGem);
					// The popup's setter takes paid gems first, while the user's setter takes free
					// gems first.
					popup.SetGem( paidGem, freeGem);
					Game.Scene.BaseScene.SetPopupRunningScene( go );
					NowLoading.Close ();
				},
				()=>{
					NowLoading.Close ();
				}
			);
		}
		static void OnOther() {
			Option02 popup = Scene.BaseScene.GetRunningScene().gameObject.GetComponentInChildren<Option02>();
			if( popup != null ) {
				// 開いているPopupがあるので何もしない
				return;
			}
			GameObject go = Option02.Build();
			popup = go.GetComponent<Option02>();
			if (popup == null) {
				return;
			}

			// Web画面
			popup.SetOnWebView( OnWebView );
			// Support
			popup.SetOnSupport( OnSupport );

			UserProxy userProxy = RootProxy.GetInstance.GetUserProxy ();

			string version = DownloadProxy.GetResourceVersionToString ();

			// 規約
			LanguageMasterVO.LANGUAGE ownLanguages = userProxy.GetOwnLanguage ();
			// The terms page uses the system-language form of the user's chosen language.
			string terms = GameUrls.GetTermsUrl( version, LanguageMasterVO.GetOwnSystemLanguage( ownLanguages ));
			// サポートURL
			string supportUrl = GameUrls.GetSupportUrl();
			// クレジット
			string credits = GameUrls.GetCredits( version );
			// コピーライト
			string copyRights = GameUrls.GetCopyRightsUrl( version );
			popup.SetUrls( terms, supportUrl, credits, copyRights );

			Game.Scene.BaseScene.SetPopupRunningScene (go);
		}
		// 外部HTMLを開く
		static void OnWebView( string url ) {
			GameObject go = WebViewWindow.Build();
			WebViewWindow popup = go.GetComponent<WebViewWindow>();
			if( popup == null ) {
				return;
			}
			// CDNに対応override
			url = RootProxy.MakeCdnUrl(url);
			popup.Open( url );
			BaseScene.SetPopupRunningScene( go );
		}
		static void OnSupport() {
			UserProxy proxy = RootProxy.GetInstance.GetUserProxy();
			if( proxy == null ) {
				return;
			}

			// This flow uses the running scene's own loading display rather than NowLoading, and
			// both outcomes hide it first.
			BaseScene.GetRunningScene().ShowNowLoading(true);
			proxy.LoadBridgeUserNativeTagName(
				(tag) => {
					BaseScene.GetRunningScene().ShowNowLoading(false);
					ShowSupport( tag );
				},
				() => {
					BaseScene.GetRunningScene().ShowNowLoading(false);
				}
			);
		}
		/// <summary>
		/// Builds a local HTML page that posts the user's tag, and the keyword derived from it, to
		/// the support URL. It then opens that page from the file system, so the support site
		/// receives both values as a form POST.
		/// </summary>
		static void ShowSupport( string tag ) {
			GameObject go = WebViewWindow.Build();
			WebViewWindow popup = MyMonoBehaviour.GetComponent<WebViewWindow>(go, false);
			if( popup == null ) {
				return;
			}

			string k = GameUtils.GetSupportKeyword(tag);

			// The page is written on every call under a fixed name in the persistent data path.
			string path = System.IO.Path.Combine(Application.persistentDataPath, "support.html");
			CreateSupportHtml( path, GameUrls.GetSupportUrl(), tag, k );

			// Webページのオープン
			popup.Open( "file://"+path );
			// Webページ表示
			BaseScene.SetPopupRunningScene( go );

		}
		/// <summary>
		/// The writer opens with append set to false, so any earlier file is replaced. Each value
		/// placed in the markup goes through SecurityElement.Escape, which turns &amp;, &lt;, &gt;,
		/// quotes and apostrophes into entities so they stay inside their attributes. The page
		/// submits its form as soon as the document is ready.
		/// </summary>
		static void CreateSupportHtml(string filepath, string url, string tagName, string k ) {
			using(System.IO.StreamWriter file = new System.IO.StreamWriter(filepath, false)) {
				file.Write("<html><head>"
					+ "<script src= \"https://ajax.googleapis.com/ajax/libs/jquery/1.7.0/jquery.min.js\"></script>"
					// 自動実行しちゃう
					+ "<script type=\"text/javascript\">$(document).ready(function(){ $(\"#redirectForm\").submit(); });</script>"
					+ "</head><body>"
					+ "<form id=\"redirectForm\" method=\"POST\" enctype=\"application/x-www-form-urlencoded\" action=\"" + System.Security.SecurityElement.Escape(url) + "\">"
					+ "<input type=\"hidden\" name=\"tagname\" value=\"" + System.Security.SecurityElement.Escape(tagName) + "\" />"
					+ "<input type=\"hidden\" name=\"k\" value=\"" + System.Security.SecurityElement.Escape(k) + "\" />"
					+ "<input type=\"submit\" value=\"\">"
					+ "</form>"
					+ "</body></html>");
				file.Close();
			}
		}
		/// <summary>
		/// Starts the link chain: login, then OnRequestFacebookLogin fetches user info, then
		/// OnRequestFacebookUserInfo links the account. The loading indicator opened here stays up
		/// through all three requests and is closed by the final success or by the error that ends
		/// the chain.
		/// </summary>
		static void OnLogIn() {
			// オフライン制御
			if( !UnityUtils.IsOnline() ) {
				AlertBox.Create( 
					AlertBox.ALERTBOX_TYPE.OFFLINE,
					GameUtils.GetOfflineModeErrorMessage(),
					BaseScene.BackTitle,
					null
				);
				return;
			}
			NowLoading.Open ();
			UserProxy userProxy = RootProxy.GetInstance.GetUserProxy();
			userProxy.RequestFacebookLogin( OnRequestFacebookLogin, OnErrorRequestFacebookLogin );
		}
		/// <summary>
		/// Unlinking is a single request; both outcomes refresh the button from the stored link
		/// state.
		/// </summary>
		static void OnLogOut() {
			// オフライン制御
			if( !UnityUtils.IsOnline() ) {
				AlertBox.Create( 
					AlertBox.ALERTBOX_TYPE.OFFLINE,
					GameUtils.GetOfflineModeErrorMessage(),
					BaseScene.BackTitle,
					null
				);
				return;
			}
			NowLoading.Open ();
			UserProxy userProxy = RootProxy.GetInstance.GetUserProxy();
			userProxy.RequestUnlinkFacebook(OnRequestUnlinkFacebook, OnErrorRequestUnlinkFacebook );
		}
		static void OnRequestUnlinkFacebook() {
			NowLoading.Close ();
			// The options popup may have closed while the request ran, so it is looked up again
			// here.
			Option01 popup = Scene.BaseScene.GetRunningScene().gameObject.GetComponentInChildren<Option01>();
			if( popup == null ) {
				return;
			}
			UserProxy userProxy = RootProxy.GetInstance.GetUserProxy();
			popup.SetIsLinkFacebook( userProxy.IsLinkedFacebook() );
		}
		static void OnErrorRequestUnlinkFacebook() {
			NowLoading.Close ();
			AlertBox.Create (AlertBox.ALERTBOX_TYPE.OK, "ERROR_2_TSUSHINERAGAHASSEISHIMASHITATSUSHINKANKYONOYOITOKORODESAIDOSETSUZOKUOTAMESHITEMITEKUDASAI");
			Option01 popup = Scene.BaseScene.GetRunningScene().gameObject.GetComponentInChildren<Option01>();
			if( popup == null ) {
				return;
			}
			UserProxy userProxy = RootProxy.GetInstance.GetUserProxy();
			popup.SetIsLinkFacebook( userProxy.IsLinkedFacebook() );
		}
		/// <summary>
		/// On login success the loading indicator stays open for the next request.
		/// </summary>
		static void OnRequestFacebookLogin() {
			UserProxy userProxy = RootProxy.GetInstance.GetUserProxy();
			userProxy.RequestFacebookUserInfo(OnRequestFacebookUserInfo, OnErrorRequestFacebookUserInfo);
		}
		static void OnErrorRequestFacebookLogin() {
			NowLoading.Close ();

			// 失敗アラート表示
			AlertBox.Create (AlertBox.ALERTBOX_TYPE.OK, "ERROR_2_TSUSHINERAGAHASSEISHIMASHITATSUSHINKANKYONOYOITOKORODESAIDOSETSUZOKUOTAMESHITEMITEKUDASAI");
			Option01 popup = Scene.BaseScene.GetRunningScene().gameObject.GetComponentInChildren<Option01>();
			if( popup == null ) {
				return;
			}
			UserProxy userProxy = RootProxy.GetInstance.GetUserProxy();
			popup.SetIsLinkFacebook( userProxy.IsLinkedFacebook() );
		}
		static void OnRequestFacebookUserInfo(Game.VO.FacebookResponseDataElements.ResponseUserInfo response ) {
			UserProxy userProxy = RootProxy.GetInstance.GetUserProxy();
			// Links the account using the id and profile picture URL from the user-info response.
			userProxy.RequestLinkFacebook( response.id, response.picture.data.url, OnRequestLinkFacebook, OnErrorRequestLinkFacebook);
		}
		static void OnErrorRequestFacebookUserInfo() {
			NowLoading.Close ();

			// 失敗アラート表示
			AlertBox.Create (AlertBox.ALERTBOX_TYPE.OK, "ERROR_2_TSUSHINERAGAHASSEISHIMASHITATSUSHINKANKYONOYOITOKORODESAIDOSETSUZOKUOTAMESHITEMITEKUDASAI");
			Option01 popup = Scene.BaseScene.GetRunningScene().gameObject.GetComponentInChildren<Option01>();
			if( popup == null ) {
				return;
			}
			UserProxy userProxy = RootProxy.GetInstance.GetUserProxy();
			popup.SetIsLinkFacebook( userProxy.IsLinkedFacebook() );
		}
		static void OnRequestLinkFacebook() {
			NowLoading.Close ();
			// The label is taken from the link state that userProxy reports, not assumed from
			// success.
			Option01 popup = Scene.BaseScene.GetRunningScene().gameObject.GetComponentInChildren<Option01>();
			if( popup == null ) {
				return;
			}
			UserProxy userProxy = RootProxy.GetInstance.GetUserProxy();
			popup.SetIsLinkFacebook( userProxy.IsLinkedFacebook() );
		}
		static void OnErrorRequestLinkFacebook() {
			NowLoading.Close ();

			// 失敗アラート表示
			AlertBox.Create (AlertBox.ALERTBOX_TYPE.OK, "ERROR_2_TSUSHINERAGAHASSEISHIMASHITATSUSHINKANKYONOYOITOKORODESAIDOSETSUZOKUOTAMESHITEMITEKUDASAI");
			Option01 popup = Scene.BaseScene.GetRunningScene().gameObject.GetComponentInChildren<Option01>();
			if( popup == null ) {
				return;
			}
			UserProxy userProxy = RootProxy.GetInstance.GetUserProxy();
			popup.SetIsLinkFacebook( userProxy.IsLinkedFacebook() );
		}
	}
}
