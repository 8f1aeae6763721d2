using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Game.Common;
using Game.Model;
using LitJson;

namespace Game.Assets
{
	/// <summary>
	/// Downloads asset bundles from the CDN into the save path, keeps the loaded ones and hands
	/// out their assets.
	/// </summary>
	public class AssetBundlesStorehouse : MonoBehaviour
	{
		public class AsyncLoad
		{
			public bool originalPosition;
			public Action<Dictionary<string, GameObject>> m_onLoaded;
			public string m_assetBundleName;
			public string m_prefabPath;
			public GameObject m_parent;

			public AsyncLoad (Action<Dictionary<string, GameObject>> onLoaded, string assetBundleName, string prefabPath)
			{
				m_onLoaded = onLoaded;
				m_assetBundleName = assetBundleName;
				m_prefabPath = prefabPath;
			}

			public void SetParent (GameObject parent)
			{
				m_parent = parent;
			}
		}

		public class BundleList
		{
			public int version;
			public List<string> bundles = new List<string> ();
		}

		/// <summary>
		/// The bundles every screen uses, downloaded by the title's data download.
		/// </summary>
		public static string[] COMMON_ASSETBUNDLES = {
			"header",
			"tutorial",
			"gem_shop",
			"banner",
			"window/option",
			"sound/bgm",
			"sound/se",
		};

		private static AssetBundlesStorehouse s_instance;

		private Dictionary<string, AssetBundle> m_bundles = new Dictionary<string, AssetBundle> ();
		private string[] m_targetAssetBundles;

		public static AssetBundlesStorehouse GetInstance {
			get {
				if (s_instance == null) {
					GameObject obj = new GameObject ("AssetBundlesStorehouse");
					DontDestroyOnLoad (obj);
					s_instance = obj.AddComponent<AssetBundlesStorehouse> ();
				}
				return s_instance;
			}
		}

		/// <summary>
		/// The names of the bundles of the resource version, from the CDN's list.
		/// </summary>
		public IEnumerator LoadBundleList (Action<string[]> onLoaded)
		{
			using (WWW www = new WWW (RootProxy.AssetBundleUrl + "list.json")) {
				yield return www;
				if (!string.IsNullOrEmpty (www.error)) {
					onLoaded (new string[0]);
					yield break;
				}
				onLoaded (JsonMapper.ToObject<BundleList> (www.text).bundles.ToArray ());
			}
		}

		/// <summary>
		/// Downloads the bundle's file unless it is already saved.
		/// </summary>
		public IEnumerator DownloadBundle (string assetBundleName, string path = null)
		{
			string filePath = DownloadProxy.GetDownlodFileSavePath () + assetBundleName;
			if (File.Exists (filePath)) {
				yield break;
			}
			using (WWW www = new WWW (RootProxy.AssetBundleUrl + (path ?? AssetBundlePairs.GetPath (assetBundleName)))) {
				yield return www;
				if (!string.IsNullOrEmpty (www.error)) {
					yield break;
				}
				Directory.CreateDirectory (Path.GetDirectoryName (filePath));
				File.WriteAllBytes (filePath, www.bytes);
			}
		}

		private IEnumerator LoadBundle (string assetBundleName, string path = null)
		{
			if (m_bundles.ContainsKey (assetBundleName)) {
				yield break;
			}
			yield return DownloadBundle (assetBundleName, path);
			AssetBundle bundle = AssetBundle.LoadFromFile (DownloadProxy.GetDownlodFileSavePath () + assetBundleName);
			if (bundle != null) {
				m_bundles [assetBundleName] = bundle;
			}
		}

		public bool IsLoaded (string assetBundleName)
		{
			return m_bundles.ContainsKey (assetBundleName);
		}

		/// <summary>
		/// Loads each named bundle from its path (a name without one uses its pair), then calls
		/// onLoaded.
		/// </summary>
		public void LoadAssetBundles (MyMonoBehaviour.Callback onLoaded, string[] assetBundlePaths, string[] assetBundleNames, bool isStreaming, bool keep)
		{
			StartCoroutine (LoadAssetBundlesWithCoroutine (onLoaded, assetBundlePaths, assetBundleNames));
		}

		private IEnumerator LoadAssetBundlesWithCoroutine (MyMonoBehaviour.Callback onLoaded, string[] assetBundlePaths, string[] assetBundleNames)
		{
			for (int i = 0; i < assetBundleNames.Length; i++) {
				yield return LoadBundle (assetBundleNames [i], (i < assetBundlePaths.Length) ? assetBundlePaths [i] : null);
			}
			MyMonoBehaviour.SafePerform (onLoaded);
		}

		public void LoadCookingAssetBundles (MyMonoBehaviour.Callback onLoaded, string shopName, string[] assetBundlePaths, string[] assetBundleNames, Dictionary<string, List<string>> extraAssetBundles)
		{
			LoadAssetBundles (onLoaded, assetBundlePaths, assetBundleNames, false, true);
		}

		/// <summary>
		/// Loads the bundle without holding anything up; onLoaded tells whether it loaded.
		/// </summary>
		public void LoadBackground (string assetBundleName, Action<bool> onLoaded)
		{
			StartCoroutine (LoadBackgroundWithCoroutine (assetBundleName, onLoaded));
		}

		private IEnumerator LoadBackgroundWithCoroutine (string assetBundleName, Action<bool> onLoaded)
		{
			yield return LoadBundle (assetBundleName);
			Core.Utils.SafePerform (onLoaded, m_bundles.ContainsKey (assetBundleName));
		}

		/// <summary>
		/// onLoaded gets the clip, or null when the bundle or the asset is missing.
		/// </summary>
		public IEnumerator GetAudioClipAsync (string assetBundleName, string assetPath, Action<AudioClip> onLoaded)
		{
			yield return LoadBundle (assetBundleName);
			AssetBundle bundle;
			m_bundles.TryGetValue (assetBundleName, out bundle);
			onLoaded ((bundle == null) ? null : bundle.LoadAsset<AudioClip> (assetPath));
		}

		/// <summary>
		/// Instantiates the prefab of the bundle under the load's parent; the callback gets the
		/// instances by prefab path.
		/// </summary>
		public void LoadAndGetGameObjectAsync (AsyncLoad load, bool isStreaming)
		{
			StartCoroutine (LoadAndGetGameObjectWithCoroutine (load));
		}

		private IEnumerator LoadAndGetGameObjectWithCoroutine (AsyncLoad load)
		{
			yield return LoadBundle (load.m_assetBundleName);
			Dictionary<string, GameObject> gameObjects = new Dictionary<string, GameObject> ();
			AssetBundle bundle;
			m_bundles.TryGetValue (load.m_assetBundleName, out bundle);
			GameObject prefab = (bundle == null) ? null : bundle.LoadAsset<GameObject> (load.m_prefabPath);
			if (prefab != null && load.m_parent != null) {
				GameObject instance = Instantiate (prefab, load.m_parent.transform);
				if (!load.originalPosition) {
					instance.transform.localPosition = Vector3.zero;
				}
				gameObjects [load.m_prefabPath] = instance;
			}
			load.m_onLoaded (gameObjects);
		}

		/// <summary>
		/// A prefab from the loaded bundles, else from Resources.
		/// </summary>
		public GameObject GetPrefab (string path)
		{
			foreach (AssetBundle bundle in m_bundles.Values) {
				GameObject prefab = bundle.LoadAsset<GameObject> (path);
				if (prefab != null) {
					return prefab;
				}
			}
			return Resources.Load<GameObject> (path);
		}

		/// <summary>
		/// Fetches the list of the bundles the resource version offers.
		/// </summary>
		public void LoadTargetAssetBundles (MyMonoBehaviour.Callback onLoaded)
		{
			StartCoroutine (LoadBundleList ((string[] names) => {
				m_targetAssetBundles = names;
				MyMonoBehaviour.SafePerform (onLoaded);
			}));
		}

		/// <summary>
		/// Downloads the named bundles that the target list offers.
		/// </summary>
		public void LoadAllAssetbundles (string[] assetBundleNames, MyMonoBehaviour.Callback onLoaded)
		{
			StartCoroutine (LoadAllAssetbundlesWithCoroutine (assetBundleNames, onLoaded));
		}

		private IEnumerator LoadAllAssetbundlesWithCoroutine (string[] assetBundleNames, MyMonoBehaviour.Callback onLoaded)
		{
			foreach (string name in assetBundleNames) {
				if (m_targetAssetBundles == null || Array.IndexOf (m_targetAssetBundles, name) >= 0) {
					yield return DownloadBundle (name);
				}
			}
			MyMonoBehaviour.SafePerform (onLoaded);
		}

		/// <summary>
		/// Unloads every bundle and deletes the saved files, so they are downloaded again.
		/// </summary>
		public void ResetAssetBundles (MyMonoBehaviour.Callback onReset)
		{
			foreach (AssetBundle bundle in m_bundles.Values) {
				bundle.Unload (true);
			}
			m_bundles.Clear ();
			string savePath = DownloadProxy.GetDownlodFileSavePath ();
			if (Directory.Exists (savePath)) {
				Directory.Delete (savePath, true);
			}
			MyMonoBehaviour.SafePerform (onReset);
		}
	}
}
