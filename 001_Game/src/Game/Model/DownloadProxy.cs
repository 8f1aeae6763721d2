/*
 * Downloads asset bundles and tracks progress. GetTargetAssetBundles keeps the finish callback and
 * starts a coroutine on the AssetBundlesStorehouse instance. The coroutine first fetches the
 * bundle list and records its length as the total. It then downloads each bundle in turn, counting
 * each one, and finally runs the callback. Dispose stops a running coroutine and drops the
 * callback, so a stopped download never reports finishing. The resource version is one static
 * string shared by every instance.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using Game.Assets;
using Game.Common;

namespace Game.Model
{
	/// <summary>
	/// Downloads the resource version's asset bundles into the save path and counts them.
	/// </summary>
	public class DownloadProxy
	{
		private static string s_resourceVersion = "0";

		private MyMonoBehaviour.Callback m_onFinished;
		private Coroutine m_download;
		private int m_downloadCount;
		private int m_totalDownloadCount;

		public static string GetResourceVersionToString ()
		{
			return s_resourceVersion;
		}

		public static void SetResourceVersion (string resourceVersion)
		{
			s_resourceVersion = resourceVersion;
		}

		/// <summary>
		/// The folder the bundles are saved in, ending with a separator.
		/// </summary>
		public static string GetDownlodFileSavePath ()
		{
			return Path.Combine (Application.persistentDataPath, "AssetBundles") + "/";
		}

		public void GetTargetAssetBundles (MyMonoBehaviour.Callback onLoaded)
		{
			m_onFinished = onLoaded;
			m_download = AssetBundlesStorehouse.GetInstance.StartCoroutine (DownloadTargetAssetBundles ());
		}

		private IEnumerator DownloadTargetAssetBundles ()
		{
			// Starts empty so that if the list callback never assigns it, the total stays 0, no
			// bundle is downloaded and the finish callback still runs.
			string[] names = new string[0];
			yield return AssetBundlesStorehouse.GetInstance.LoadBundleList ((string[] list) => {
				names = list;
			});

			m_totalDownloadCount = names.Length;
			foreach (string name in names) {
				yield return AssetBundlesStorehouse.GetInstance.DownloadBundle (name);
				m_downloadCount++;
			}
			// Cleared before the callback, so a Dispose made from or after the callback finds no
			// running download to stop.
			m_download = null;
			MyMonoBehaviour.SafePerform (m_onFinished);
		}

		public MyMonoBehaviour.Callback GetOnFinished ()
		{
			return m_onFinished;
		}

		/// <summary>
		/// Stops a download still running; the finish handler is dropped.
		/// </summary>
		public void Dispose ()
		{
			if (m_download != null) {
				AssetBundlesStorehouse.GetInstance.StopCoroutine (m_download);
				m_download = null;
			}
			m_onFinished = null;
		}

		public float GetDownloadRate ()
		{
			// Guards the division before the list has arrived or when it is empty.
			if (m_totalDownloadCount == 0) {
				return 0.0f;
			}
			// For example, 3 of 12 bundles done gives 3 / 12 = 0.25.
			return (float)m_downloadCount / m_totalDownloadCount;
		}

		public int GetDownloadCount ()
		{
			return m_downloadCount;
		}

		public int GetTotalDownloadCount ()
		{
			return m_totalDownloadCount;
		}
	}
}
