/*
 * Drives a download screen. Initialize creates a DownloadProxy and asks it for target asset
 * bundles with a null argument, and each scene update sizes a progress bar and shows a done/total
 * counter from that proxy. LoadedAssetBundles reads the proxy's finish callback, disposes the
 * proxy, then runs the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Game.Define;
using Game.Model;
using Game.Common;
using Game.Component;
using UnityEngine.Networking;

namespace Game.Scene
{
    public class DownloadScene : BaseScene
    {
        [SerializeField]
        private GameObject m_downloadTexts;
        [SerializeField]
        private Text m_debugLogText;
        [SerializeField]
        private GameObject m_bar;
        [SerializeField]
        private Text m_counter;

        private DownloadProxy m_downloadProxy;
        protected override void Initialize()
        {
            m_downloadProxy = new DownloadProxy();
            MasterProxy masterProxy = RootProxy.GetInstance.GetMasterProxy();
            m_downloadProxy.GetTargetAssetBundles(null);
        }

        private void LoadAssetBundles()
        {
        }

        private void LoadedAssetBundles()
        {
            // ダウンロード終了時の処理をセット
            MyMonoBehaviour.Callback finishedCallBack = m_downloadProxy.GetOnFinished();

            // The callback is read before Dispose so it can still be run after the proxy is
            // released.
            m_downloadProxy.Dispose();

            // 終了処理
            if (finishedCallBack != null)
            {
                finishedCallBack();
            }
        }

        protected override void UpdateChildScene()
        {
            // These early returns also skip the counter update when the bar or its RectTransform
            // is missing.
            if (m_bar == null)
            {
                return;
            }

            RectTransform rectTransform = m_bar.GetComponent<RectTransform>();
            if (rectTransform == null)
            {
                return;
            }
            // Only x takes the rate, so the bar stretches horizontally while y and z stay at 1; a
            // rate of 0.5 gives half the unscaled width.
            Vector3 lv_scale = Vector3.one;

            // レート
            lv_scale.x = m_downloadProxy.GetDownloadRate();

            // バーサイズを更新
            rectTransform.localScale = lv_scale;

            // 個数を表示
            m_counter.text = m_downloadProxy.GetDownloadCount() + " / " + m_downloadProxy.GetTotalDownloadCount();
        }
    }
}
