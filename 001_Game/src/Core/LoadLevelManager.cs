/*
 * Loads scenes asynchronously through a lazily created persistent singleton, polling progress in a
 * coroutine and handing the AsyncOperation to an optional callback. Both load methods store the
 * scene name and callback in shared fields and stop any running load coroutine. They then start a
 * coroutine by name that reads those fields. For a single-scene load with a callback, activation
 * is held back at 0.9 progress so the callback decides when to set allowSceneActivation.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

namespace Core
{

	public class LoadLevelManager : MonoBehaviour
	{
		/// <summary>
		/// We support the singleton.
		/// </summary>
		public static LoadLevelManager s_instance;
		private System.Action<AsyncOperation> m_onComplete = null;
		private Coroutine m_loadCoroutine = null;
		/// <summary>
		/// Last requested scene, read by the coroutines and GetSceneName.
		/// </summary>
		private string m_sceneName = string.Empty;

		// コンストラクタ
		protected LoadLevelManager ()
		{
			if (s_instance != null) {
			}
		}

		~LoadLevelManager ()
		{
		}

		public static LoadLevelManager GetInstance {
			get {
				if (s_instance == null) {
					GameObject loadLevelManager = new GameObject ("LoadLevelManager");
					s_instance = loadLevelManager.AddComponent<LoadLevelManager> ();
					DontDestroyOnLoad (loadLevelManager);
				}
				return s_instance;
			}
		}

		void Awake ()
		{
		}

		//加算シーン



		//非同期でロード 非同期にする必要なし  
		public void LoadLevelAdditiveAsync (string sceneName, System.Action<AsyncOperation> onComplete = null)
		{
			m_sceneName = sceneName;
			m_onComplete = onComplete;
			// Stopping the earlier coroutine keeps its callback from firing; the scene load it
			// already started carries on.
			StopCurrentCoroutine ();
			// The string form must match the coroutine's method name, so renaming that method
			// breaks this call.
			m_loadCoroutine = StartCoroutine ("StartLoadLevelAdditiveAsync");
		}

		IEnumerator StartLoadLevelAdditiveAsync ()
		{
			AsyncOperation async = SceneManager.LoadSceneAsync (m_sceneName, LoadSceneMode.Additive);

			// シーンの読み込みが完了するまで、毎フレーム繰り返す
			float progressMax = 1.0f; // progressは0.0から1.0になるので

			// Activation is left on here, so progress reaches 1.0 once the scene is loaded.
			while (async.progress < progressMax) {
				// yield returnが0.0fのときは次のフレームに値が返される
				yield return new WaitForSeconds (0.0f);
			}
			
			if (m_onComplete != null) {
				m_onComplete (async);
			}


		}

		//非同期でロード
		public void LoadLevelAsync (string sceneName, System.Action<AsyncOperation> onComplete = null)
		{
			m_sceneName = sceneName;
			m_onComplete = onComplete;
			StopCurrentCoroutine ();
			m_loadCoroutine = StartCoroutine ("StartLoadLevelAsync");
		}

		void StopCurrentCoroutine ()
		{
			if (m_loadCoroutine != null) {
				StopCoroutine (m_loadCoroutine);
			}
			m_loadCoroutine = null;
		}


		// シーンを非同期読み込み
		IEnumerator StartLoadLevelAsync ()
		{
			// シーンを非同期で読み込む
			AsyncOperation async = SceneManager.LoadSceneAsync (m_sceneName);

			// シーンの読み込みが完了するまで、毎フレーム繰り返す
			float progressMax = 1.0f; // progressは0.0から1.0になるので
			if (m_onComplete != null) {
				async.allowSceneActivation = false;
				// With activation turned off, Unity holds progress at 0.9, so waiting for 1.0
				// would never end.
				progressMax = 0.9f;
			}

			while (async.progress < progressMax) {				
				// yield returnが0.0fのときは次のフレームに値が返される
				yield return new WaitForSeconds (0.0f);
			}

			// シーンの読み込みが完了したら、シーンを切り替える
			if (m_onComplete != null) {
				// The callback owns activation and must set allowSceneActivation to true for the
				// scene to switch.
				m_onComplete (async);
			} else {
				async.allowSceneActivation = true;
			}
		}

		public string GetSceneName ()
		{
			return m_sceneName;
		}
	}
}
