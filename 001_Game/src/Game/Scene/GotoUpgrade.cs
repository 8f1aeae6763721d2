/*
 * Moves to the upgrade scene for the current shop. Two paths run side by side. One loads the
 * shop's asset bundles and then the scene; the other loads stage masters and resets the cookware
 * VO through a ThreadManager. Each path calls OnComplete once, and m_counter holds activation
 * until the second call. A coroutine polls the flag raised by the thread work, so that path's
 * OnComplete call comes from the coroutine.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Game.Common;
using Game.Model;
using Game.VO;
using Game.Assets;

namespace Game.Scene
{
	public class GotoUpgrade : BaseScene
	{
        /// <summary>
        /// Set by LoadedMasters and checked once per frame by MonitoringLoadedMaster.
        /// </summary>
        private bool m_isLoadedMaster;
		private AsyncOperation m_nextSceneAsync;
		/// <summary>
		/// Counts OnComplete calls; the scene activates only on the second.
		/// </summary>
		private int m_counter;

		public GotoUpgrade()
		{
		}

		protected override void Initialize()
		{
			var loadingObj = Loading.GetCurrentSource();
			// With no loading screen yet, one is shown and asset loading waits for its close
			// animation; otherwise assets load right away.
			if (loadingObj == null)
			{
                ShowLoading(true, TipsMasterVO.DisplayScene.GotoUpgrade);

                Loading loading = Loading.GetCurrentSource();
                if (loading != null) {
                    loading.CloseAnimation(LoadAssets);
                }
            }
            else
            {
                LoadAssets();
            }
            StartTips(TipsMasterVO.DisplayScene.GotoUpgrade);

            LoadMasters ();

			SoundManager.getInstance.PlayBgm(SoundManager.Bgm.Home);

			ShowNowLoading (true);
		}


		void LoadMasters () {

            StartCoroutine(MonitoringLoadedMaster());

            CookingProxy proxy = CookingProxy.GetInstance;

            // LoadedMasters is listed after the two proxy calls.
            List<Action> callbacks = new List<Action>()
            {
                proxy.LoadStageMasters,
                proxy.ResetCookwareVO,
                LoadedMasters,
            };
            
            ThreadManager threads = ThreadManager.Create();
            threads.AddCallbacks(callbacks);
		}


        void LoadedMasters () {
            
            m_isLoadedMaster = true;
        }


        IEnumerator MonitoringLoadedMaster()
        {
            while (!m_isLoadedMaster)
            {
                yield return null;
            }

            OnComplete();
        }


        void LoadAssets()
		{
			var master = CookingProxy.GetInstance.GetShopMaster();
			var shop = master.GetShopType().ToLower();

			var assetBundles = GetShopAssetBundleName(shop);
			var allPath = AssetBundlePairs.GetAssetBundlePairsToArray(assetBundles);

			AssetBundlesStorehouse.GetInstance.LoadAssetBundles(
				LoadScene,
				allPath,
				assetBundles,
				false,
				true
			);
		}

		private string[] GetShopAssetBundleName(string shopName)
		{
            // For a shop type "Cafe", lowered to "cafe", the first entry is "cafe/kitchen"; the
            // later entries are shared bundles.
            var assetBundles = new List<string>()
            {
                (shopName + "/kitchen"),
                (shopName + "/foods"),
                (shopName + "/interior"),
                (shopName + "/upgrade_interior"),
                (shopName + "/upgrade_kitchen"),
                (shopName + "/cookware_textures"),
                "stage_common",
                "upgrade_common",
                "upgrade_window",
                "upgrade_timer",
                "header",
                "tutorial",
                "gem_shop",
                "ranking",
                "window/select_level",
                "window/collabo_select_level",
                "window/friend_ranking",
                "window/option",
                "banner",
            };

            // Bundle "md_ui" is added only when the collaboration proxy reports one exists.
            if (RootProxy.GetInstance.GetMdCollaboProxy().ExistMdCollabo()) {
                assetBundles.Add("md_ui");
            }

            return assetBundles.ToArray();
		}

		private void LoadScene()
		{
            GC.Collect();
            LoadScene(SCENE_NAME_UPGRADE, LoadLevelOnComplete);
		}

		private void LoadLevelOnComplete(AsyncOperation async)
		{
			m_nextSceneAsync = async;

			OnComplete();
		}

		private void OnComplete() {
			m_counter++;

			// Either path may finish first. If the masters are done first, m_counter becomes 1 and
			// this returns. The scene callback then makes it 2 and activates.
			if(m_counter < 2)
				return;

			ShowNowLoading(false);
			
			m_nextSceneAsync.allowSceneActivation = true; 	
		}
	}
}
