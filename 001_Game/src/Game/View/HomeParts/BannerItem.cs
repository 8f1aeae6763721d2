/*
 * Holds one carousel slot's state: the URL image it shows, the master index it displays, and the
 * BannerMasterVO handed to its click callback. OnClickBanner passes that stored VO to whatever
 * callback was set, which BannerController wires up in Awake.
 */
using System;
using UnityEngine;
using Game.VO;
using Game.Common;
using UnityEngine.EventSystems;

namespace Game.View.HomeParts {
    public class BannerItem : MyMonoBehaviour {
        [SerializeField] private WWWImage m_wwwImage;
        [SerializeField] private LocalizeText m_date;
        private Callback m_onClose;
        /// <summary>
        /// Stays −1 until the controller assigns a master index.
        /// </summary>
        private int m_imageNumber = -1;
        private Action<BannerMasterVO> m_onClickBanner;

        private BannerMasterVO m_bannerVO;

        public void OnClickBanner() {
            // Passes the current m_bannerVO, which is null if no master has been set.
            SafePerform(m_onClickBanner, m_bannerVO);
        }

        public void SetOnClickBanner(Action<BannerMasterVO> callback) {
            m_onClickBanner = callback;
        }

        public WWWImage GetWWWImage() {
            return m_wwwImage;
        }

        public void SetImageNumber(int num) {
            m_imageNumber = num;
        }

        public int GetImageNumber() {
            return m_imageNumber;
        }

        public void SetBannerMasterVO(BannerMasterVO banner) {
            m_bannerVO = banner;
        }

        public void SetEventDate(String dateText) {
            SetText(m_date, dateText);
        }

        public void SetOnClose(Callback callback) {
            m_onClose = callback;
        }
    }
}
