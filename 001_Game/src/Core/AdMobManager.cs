#if UNITY_ANDROID
using UnityEngine;
using System;
using Object = UnityEngine.Object;

namespace Core
{
	public class AdMobManager : MonoBehaviour
	{
		public delegate void Callback (bool rewarded);

		public bool m_testDevice = true;

		private Object m_sync = new Object ();
		private bool m_closed;
		private bool m_rewarded;
		private Callback m_onClosed;

		protected static GameObject s_parent;

		// アクセス用プロパティ
		protected static AdMobManager s_instance = null;

		public static AdMobManager getInstance { 
			get { 
				if (s_instance == null) {
					s_parent = new GameObject ("AdMobManager");
					DontDestroyOnLoad (s_parent);
					s_instance = s_parent.AddComponent<AdMobManager> ();
				}

				return s_instance; 
			}
		}

		public void RequestBanner ()
		{
		}

		public void ShowBanner ()
		{
		}

		public void HideBanner ()
		{
		}

		public void DestroyBanner ()
		{
		}

		public void RequestInterstitial ()
		{
		}

		public bool IsInterstitialLoaded ()
		{
			return false;
		}

		public void ShowInterstitial (Callback onClosed = null)
		{
			m_onClosed = onClosed;

			lock (m_sync) {
				m_closed = true;
			}

		}

		public void RequestRewardBasedVideo ()
		{
		}

		public bool IsRewardBasedVideoLoaded ()
		{
			return false;
		}

		public void ShowRewardBasedVideo (Callback onClosed = null)
		{
			m_onClosed = onClosed;

			lock (m_sync) {
				m_closed = true;
			}
		}

		// Update is called once per frame
		void Update ()
		{
			lock (m_sync) {
				if (m_closed) {
					if (m_onClosed != null) {
						m_onClosed (m_rewarded);
					}

					m_rewarded = false;
					m_closed = false;
				}
			}
		}
	}


}
#endif // UNITY_ANDROID
