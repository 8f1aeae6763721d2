/*
 * Prepares a cooking stage along two paths that run side by side. One path loads stage master data
 * through a worker thread, and a coroutine watches a flag until it is done. The other path loads
 * the shop's asset bundles, then starts an async load of the stage scene. Both paths end in
 * OnPreloadComplete, and the shared counter there lets the stage scene activate only after both
 * have reported.
 */
using UnityEngine;
using System.Collections;
using Game.Common;
using Game.Model;
using Game.Assets;

namespace Game.Scene
{
	/// <summary>
	/// Reload stage.
	/// </summary>
	public class ReloadStage : BaseScene
	{
		/// <summary>
		/// The next scene async.
		/// </summary>
		AsyncOperation m_nextSceneAsync;

		/// <summary>
		/// The m_preload counter.
		/// </summary>
		int m_preloadCounter;

		/// <summary>
		/// Set by the last callback handed to the worker thread and polled each frame by
		/// MonitoringLoadedMaster, so completion is reported from a coroutine.
		/// </summary>
		bool m_isLoadedMaster;

		protected override void Initialize() {
			m_preloadCounter = 0;
			// When no loading screen exists yet, one is shown and LoadAssets is passed as its
			// CloseAnimation callback; otherwise assets start loading at once.
			if (Loading.GetCurrentSource () == null) {
				ShowLoading(true,GetStageTipsScene());
				Loading loader = Loading.GetCurrentSource();
				if(loader != null){
					loader.CloseAnimation(LoadAssets);
				}
			}else{
				LoadAssets();
			}
			ShowNowLoading(true);
			LoadMasters ();

		}

		void LoadMasters() {
			StartCoroutine(MonitoringLoadedMaster ());

			CookingProxy proxy = CookingProxy.GetInstance;

			var callbacks = new System.Collections.Generic.List<System.Action> () {
				proxy.LoadStageMasters,
				proxy.ResetCookwareVO,
				LoadedMasters
			};

			ThreadManager thread = ThreadManager.Create ();
			thread.AddCallbacks (callbacks);
		}

		void LoadedMasters() {
			m_isLoadedMaster = true;
		}

		IEnumerator MonitoringLoadedMaster() {
			while(!m_isLoadedMaster) {
				yield return null;
			}
			OnPreloadComplete ();
		}

		/// <summary>
		/// Loads the assets.
		/// </summary>
		void LoadAssets ()
		{
			string shopName = CookingProxy.GetInstance.GetShopMaster().GetShopType().ToLower();
			int shopCode = CookingProxy.GetInstance.GetShopMaster().GetCode();
			string[] assetBundleNames = GetShopAssetBundleName(shopName, shopCode);
			System.Collections.Generic.List<string> assetBundlePaths =  AssetBundlePairs.GetAssetBundlePairs(assetBundleNames);
			AssetBundlesStorehouse.GetInstance.LoadCookingAssetBundles (LoadStage, shopName, assetBundlePaths.ToArray (), assetBundleNames,
				new System.Collections.Generic.Dictionary<string,System.Collections.Generic.List<string>>() { } );
		}

		string[] GetShopAssetBundleName(string shopName, int shopCode)
		{
			var bundleName = new System.Collections.Generic.List<string>(){
				shopName + "/cookware_textures",
				shopName + "/cooking",
				shopName + "/kitchen",
				shopName + "/foods",
				"stage_start",
				"customer",
				"stage_common",
				"result",
				"tutorial",
				"header",
				"ranking",
				"window/friend_ranking",
				"window/option",
				"banner",
				"gem_shop",
				"rankup"
			};

			// Shops with an MdCollabo get md_ui and skip the level-select and event bundles; other
			// shops always get select_level, plus collabo_select_level for the collabo shop and
			// both event bundles while a ranking event is open there.
			if (RootProxy.GetInstance.GetMdCollaboProxy().ExistMdCollabo(shopCode)) {
				bundleName.Add("md_ui");
			} else {
				RootProxy root = RootProxy.GetInstance;
				int collaboShopCode = root.GetCollaboProxy().CollaboShopCode;
				if (shopCode == collaboShopCode) {
					bundleName.Add ("window/collabo_select_level");
					bundleName.Add ("window/select_level");
				} else {
					bundleName.Add ("window/select_level");
				}
				RankingEventProxy proxy = root.GetRankingEventProxy ();
				if (proxy != null && proxy.ExistOpening (shopCode)) {
					bundleName.Add ("event");
					bundleName.Add ("ranking_event");
				}
			}

			// The interior bundles depend only on the shop being normal, whichever branch ran
			// above.
			if (CookingProxy.GetInstance.GetShopMaster ().IsNormal ()) {
				bundleName.Add (shopName + "/upgrade_interior");
			 	bundleName.Add (shopName + "/interior");
		  	}

			return bundleName.ToArray();
		}

		void LoadStage() {
			// The stage scene starts loading 0.1 seconds after the bundles finish; LoadedStage
			// keeps its AsyncOperation for OnComplete.
			DelayAndRun (0.1f, () => {
				LoadScene (SCENE_NAME_STAGE, LoadedStage);		
			}, true );
		}

		void LoadedStage(AsyncOperation async) {
			m_nextSceneAsync = async;
			OnPreloadComplete ();
		}

		/// <summary>
		/// Raises the preload complete event.
		/// </summary>
		void OnPreloadComplete()
		{
			// Exactly two calls are expected, in either order: if masters finish first the counter
			// reaches 1 and returns, and the stage load then makes it 2 and completes.
			m_preloadCounter++;
			if(m_preloadCounter < 2) {
				return;
			}

			OnComplete ();
		}

		/// <summary>
		/// Raises the complete event.
		/// </summary>
		void OnComplete() {
			// Requires LoadedStage to have run, which the counter in OnPreloadComplete ensures.
			m_nextSceneAsync.allowSceneActivation = true;		
		}

	}

}
