/*
 * A loading scene that waits for the home master data, then fetches the user, a font bundle, shop
 * progress, several server calls and a fixed set of asset bundles before switching to the home
 * scene. Once masters are ready, the user load and the font load start together. When the user
 * loads successfully, the asset bundles start after whichever of the two finishes last. The home
 * scene loads once the bundles are done. Several completion callbacks call OnComplete, which lets
 * the scene activate only after the font, shop progress and API flags are all set and the scene
 * operation exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Game.Common;
using Game.Model;
using Game.VO;
using Game.VO.FacebookResponseDataElements;
using Core;
using System.IO;
using Game.Assets;

namespace Game.Scene {

	public class GotoHome : BaseScene
	{
        private bool m_isLoadedUser;
		private bool m_loadedApis;
        private bool m_loadedShopProgresses;
        private bool m_loadedFont;
		/// <summary>
		/// Set by LoadLevelOnComplete; its activation is held back until OnComplete finds every
		/// flag set.
		/// </summary>
		private AsyncOperation m_nextSceneAsync;
		/// <summary>
		/// Seconds LoadMaster will wait for the home masters. At 60 fps this is roughly 7200 frames
		/// before it gives up.
		/// </summary>
		private float m_waitLoadMasterTime = 120f;

        public static bool s_isHomeMastersLoaded = false;

        protected override bool ReturnToTitleAfterLoading()
        {
            return false;
        }

        protected override void Initialize()
        {
            // With no loading screen up, one is shown, and LoadMaster waits for its close
            // animation to finish before starting.
            if (Loading.GetCurrentSource() == null)
            {
                ShowLoading (true, TipsMasterVO.DisplayScene.GotoHome);
                var loading = Loading.GetCurrentSource();
                if (loading != null)
                {
                    loading.CloseAnimation( () => {
					    StartCoroutine(LoadMaster());
				    });
                }
            }
            else 
            {
				StartCoroutine(LoadMaster());
            }
            
        }

        private IEnumerator LoadMaster()
        {
            // Offline, with masters never initialized, nothing is left to fall back on, so it
            // fails at once.
            if (!UnityUtils.IsOnline() && !GamePrefs.GetBool(IS_INITIALIZZE_MASTERS, false)) {
                GameDataDownloadFailed ();
                yield break;
            }

            var masterProxy = RootProxy.GetInstance.GetMasterProxy();
            while (!masterProxy.IsLoadedHomeMasters())
            {
                // The default here is true, so the wait ends early only when the flag is stored as
                // false. The home data then loads without the masters.
                if (!GamePrefs.GetBool(IS_INITIALIZZE_MASTERS, true)) {
                    break;
                }

                // The budget shrinks by each frame's duration. Once it drops below zero the
                // download counts as failed.
                m_waitLoadMasterTime -= Time.deltaTime;
                if (m_waitLoadMasterTime < 0f) {
                    GameDataDownloadFailed ();
                    yield break;
                }
                yield return null;
            }
            LoadHomeDatas ();
        }

        /// <summary>
        /// Both loads start together. LoadedUser and LoadedFont each check the other's flag before
        /// starting the asset bundles.
        /// </summary>
        private void LoadHomeDatas() {
            LoadUser ();
            LoadFont ();
        }

        private void LoadUser(){
            ShowNowLoading (true);
            var homeProxy = HomeProxy.GetInstance;
            homeProxy.LoadUser( () => {
				LoadedUser();
			}, () => {
				LoadUserError();
			});
        }

        private void LoadFont() {
            // Each font bundle name gets its own flag, stored after a successful load.
            var loadFlagKey = "LoadedFont." + LocalizeText.GetFontAssetbundleName();
            var fontName = LocalizeText.GetFontAssetbundleName ();
            string filePath = DownloadProxy.GetDownlodFileSavePath () + fontName;
            // A font file on disk without its flag is deleted, so LoadBackground must fetch it
            // again.
            if (!GamePrefs.GetBool (loadFlagKey, false) && File.Exists (filePath)) {
//              アップデート時に再ダウンロードさせる
                File.Delete(filePath);
            }


            AssetBundlesStorehouse.GetInstance.LoadBackground (fontName, LoadedFont);
        }

        /// <summary>
        /// A failed load still marks the font as done and lets loading go on. Only the flag is left
        /// unset, so the next run deletes the file again.
        /// </summary>
        private void LoadedFont(bool loaded) {
            if (loaded) {
                var loadFlagKey = "LoadedFont." + LocalizeText.GetFontAssetbundleName();
                GamePrefs.SetBool (loadFlagKey, true);
            }
            m_loadedFont = true;
            LocalizeText.UpdateFont ();
            OnComplete ();

            if (m_isLoadedUser) {
				LoadAssetBundles ();
            }
        }

		private void LoadedUser() {
            m_isLoadedUser = true;
            if (m_loadedFont) {
                LoadAssetBundles();
            }
            LoadShopProgresses();
            LoadApis ();
		}
        /// <summary>
        /// If an earlier LoadShopProgresses stored this flag, loading goes on with local data. Here
        /// the asset bundles start without waiting for the font.
        /// </summary>
        private void LoadUserError() {
            if (GamePrefs.GetBool("UserSettingKeys.DOWNLOADED_MASTERS", false)) {
                LoadAssetBundles();
                LoadShopProgresses();
                LoadApis();
            }
            else {
                GameDataDownloadFailed();
            }
        }

        private void LoadShopProgresses() {
            // This flag is stored before the progress request returns. LoadUserError reads it on
            // later runs.
            GamePrefs.SetBool("UserSettingKeys.DOWNLOADED_MASTERS", true);

            var homeProxy = HomeProxy.GetInstance;

            homeProxy.LoadProgresses(() => 
            {
                LoadedShopProgresses();
            });
        }

        private void LoadedShopProgresses() {
            m_loadedShopProgresses = true;
			OnComplete ();
        }

		private void LoadApis() {
            // LoadedApis runs only when MultipleApiLoadWithSequence finishes both groups. It sets
            // the last API flag that OnComplete checks.
            var actionArr = new System.Action<MyMonoBehaviour.Callback> []{
				LoadLoginBonus,
                LoadUserInfos
            };
			MultipleApiLoadWithSequence (LoadedApis, actionArr);
		}
        private void LoadedApis () {
            m_loadedApis = true;
            OnComplete();
        }

        /// <summary>
        /// Every branch, on success or failure, ends by calling complete, so the login bonus group
        /// is never left waiting. Without a Facebook login it finishes at once. An empty id
        /// triggers an unlink. Otherwise the profile is fetched and linked using its id and picture
        /// URL.
        /// </summary>
        private void RequestFacebookUserInfo(MyMonoBehaviour.Callback complete)
        {
            var proxy = RootProxy.GetInstance.GetUserProxy();
            if (!proxy.IsLoggedInFaceBook())
            {
                MyMonoBehaviour.SafePerform(complete);
                return;
            }
            var facebookId = proxy.GetUser().GetFacebookId();
            if (string.IsNullOrEmpty(facebookId))
            {
                proxy.RequestUnlinkFacebook( ()=> {MyMonoBehaviour.SafePerform(complete);}, ()=> {MyMonoBehaviour.SafePerform(complete);});
                return;
            }

            // The picture URL is read from response.picture.data.url, so the callback expects that
            // nested data in the response.
            System.Action<ResponseUserInfo> complteFacebookUserInfoCallback = (ResponseUserInfo response) =>
            {
                proxy.RequestLinkFacebook(response.id, response.picture.data.url, () => {MyMonoBehaviour.SafePerform(complete);}, () => {MyMonoBehaviour.SafePerform(complete);});
            };
            proxy.RequestFacebookUserInfo(complteFacebookUserInfoCallback, ()=> {MyMonoBehaviour.SafePerform(complete);});
        }

        private void LoadLoginBonus(MyMonoBehaviour.Callback callback)
        {           
            var homeProxy = HomeProxy.GetInstance;
            var actionArr = new System.Action<MyMonoBehaviour.Callback> []{
                homeProxy.LoadLoginBonus,
                RequestFacebookUserInfo,
                RequestCheckReward
            };

		    // The callback passed to MultipleApiLoad is how this group reports back to the outer
		    // sequence.
		    MultipleApiLoad (callback, actionArr);        
        }

        private void RequestCheckReward(MyMonoBehaviour.Callback callback)
        {
            var proxy = GetRankingEventProxy();
            proxy.RequestCheckReward(() => {MyMonoBehaviour.SafePerform(callback);});
        }

        private void LoadUserInfos(MyMonoBehaviour.Callback callback)
        {
            var homeProxy = HomeProxy.GetInstance;
            var actionArr = new System.Action<MyMonoBehaviour.Callback> []{
                homeProxy.LoadUserInfo,
                GalleryProxy.GetInstance.RequestAchievementCount,
                homeProxy.LoadFriends,
                homeProxy.SendPlayLogs,
                RequestRankingInfo,
            };

            MultipleApiLoad (callback, actionArr);
            // This call is outside the action set, so the callback does not wait for it.
            homeProxy.SendClearedTutorials ();
        }

        private void RequestRankingInfo(MyMonoBehaviour.Callback callback)
        {
            var rankingProxy = GetRankingProxy();
            rankingProxy.RequestRankingInfo(() => { MyMonoBehaviour.SafePerform(callback); });
        }


        private void LoadAssetBundles() {           
            var assets = GetLoadAssets ();
            var assetBundles = AssetBundlePairs.GetAssetBundlePairs (assets);
            // The list is a fixed 18 names, so the else branch is taken. The empty case goes
            // straight to the home scene.
            if (assets.Length <= 0) {
                LoadedAsstes ();
            }
            else {
                AssetBundlesStorehouse.GetInstance.LoadAssetBundles (
                    LoadedAsstes,
                    assetBundles.ToArray(),
                    assets,
                    false,
					true
                );
            }            
		}

        /// <summary>
        /// Each name is passed to AssetBundlePairs.GetAssetBundlePairs to get the bundles to load.
        /// </summary>
        private string[] GetLoadAssets () {
            var assetList = new List<string>() 
			{
                "home_pack",
                "home_effect",
                "ranking",
                "header",
                "tutorial",
                "gem_shop",
                "event",
                "ranking_event",
                "ranking_event_reward",
				"accepted_profit",
				"window/select_level",
				"window/collabo_select_level",                
				"window/friend_ranking",
				"home_window",
				"window/option",
                "bingo",
                "md_ui",
                "banner"
			};
            return assetList.ToArray ();            
        }

		private void LoadedAsstes() {
			LoadHome ();
		}

        private void LoadHome () {
            LoadScene (SCENE_NAME_HOME, LoadLevelOnComplete);
        }

        /// <summary>
        /// OnComplete is called again here because the flags may all be set before the scene
        /// operation exists.
        /// </summary>
        private void LoadLevelOnComplete(AsyncOperation async) {
            m_nextSceneAsync = async;
            OnComplete ();

			ShowNowLoading (false);
        }

       

        /// <summary>
        /// Example: font and APIs are done but shop progress is still pending, so it returns. Later
        /// LoadedShopProgresses calls it again and, if m_nextSceneAsync is already set, activation
        /// proceeds.
        /// </summary>
        void OnComplete() {
            if (!m_loadedApis || !m_loadedShopProgresses || !m_loadedFont) {
                return;
            }
            if(m_nextSceneAsync == null) {
                return;
            }
            m_nextSceneAsync.allowSceneActivation = true;
        }
	}
}
