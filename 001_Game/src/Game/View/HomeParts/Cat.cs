/*
 * Shows a home-screen character that is loaded asynchronously from an asset bundle. SetCat starts
 * the load; when it completes, a cat flagged as new is kept hidden while its appearance effects
 * are prepared, and any other cat is shown at once. Update then waits for both the load and a call
 * to Appear, turns the effects on and shows the cat 0.2 seconds later, doing this a single time.
 */
using System.Collections.Generic;
using Game.Assets;
using Game.Common;
using Game.VO;
using UnityEngine;

namespace Game.View.HomeParts {
    /// <summary>
    /// ホーム画面に表示されているキャラクター
    /// </summary>
    public class Cat : MyMonoBehaviour {

        private CatVO m_cat;
        private GameObject m_catPrefab;
        /// <summary>
        /// m_isAppear is set by Appear; m_isAppeared makes the reveal in Update run only once.
        /// </summary>
        private bool m_isAppear;
        private bool m_isAppeared;
        private bool m_isLoaded;
        private List<Transform> m_effectParents = new List<Transform>();
        private List<GameObject> m_effectPrefabs = new List<GameObject>();

        private void Update() {
            if(!m_isLoaded) {
                return;
            }

            if(m_isAppeared) {
                return;
            }

            if(m_isAppear) {
                foreach(var effect in m_effectPrefabs) {
                    SetActive(effect, true);
                }
                DelayAndRun(0.2f, OnShowCat);
                m_isAppeared = true;
            }
        }

        public void SetCat(CatVO value) {
            m_cat = value;

            // A null cat returns before any load starts, so LoadedGameObject can rely on m_cat
            // being set.
            if(m_cat == null) {
                return;
            }

            var async = new AssetBundlesStorehouse.AsyncLoad(LoadedGameObject, m_cat.GetAssetBundleName(), m_cat.GetPrefabPath());
            async.originalPosition = true;
            async.SetParent(gameObject);
            AssetBundlesStorehouse.GetInstance.LoadAndGetGameObjectAsync(async, m_cat.IsStreaming());
        }

        private void LoadedGameObject(Dictionary<string, GameObject> gameObjects) {
            // If the prefab path is not in the dictionary, m_catPrefab stays null and
            // SetAppearEffect returns without creating effects.
            gameObjects.TryGetValue(m_cat.GetPrefabPath(), out m_catPrefab);
            SetActive(m_catPrefab, false);

            if(m_cat.IsNew()) {
                SetAppearEffect();
            } else {
                SetActive(m_catPrefab, true);
            }

            m_isLoaded = true;
        }

        /// <summary>
        /// Only the first call takes effect and runs its callback; later calls return without
        /// invoking theirs. It may come before or after loading, because Update waits for both.
        /// </summary>
        public void Appear(Callback callback) {
            if(m_isAppear) {
                return;
            }

            m_isAppear = true;
            SafePerform(callback);
        }

        void SetAppearEffect() {
            if(m_catPrefab == null) {
                return;
            }

            // Collects consecutively numbered Effect_ children starting from 1 and stops at the
            // first missing number.
            var i = 1;

            while(true) {
                var effectParent = m_catPrefab.transform.FindChild("Effect_" + Core.Utils.ZeroPadding(i,2));

                if(effectParent == null) {
                    break;
                }

                m_effectParents.Add(effectParent);
                i++;
            }

            // When the cat has no such children, one effect is created at the cat's local position
            // instead.
            if(m_effectParents.Count <= 0) {
                var prefabEffect = CreatePrefab("Prefab/Home/Effect/GetCatEffect");
                if(prefabEffect == null) {
                    return;
                }

                prefabEffect.transform.localPosition = m_catPrefab.transform.localPosition;
                m_effectPrefabs.Add(prefabEffect);
                SetActive(prefabEffect, false);
            }

            foreach(var effectParent in m_effectParents) {
                var effectPrefab = SetPrefab("Prefab/Home/Effect/GetCatEffect", effectParent);

                // A failed effect creation ends the loop and keeps the effects already added.
                if(effectPrefab == null) {
                    return;
                }

                m_effectPrefabs.Add(effectPrefab);
                SetActive(effectPrefab, false);
            }
        }

        void OnShowCat() {
            SetActive(m_catPrefab, true);
        }
    }
}
