/*
 * Fetches a URL with Unity's WWW inside a coroutine on a lazily created singleton, then calls
 * onError when the request reports an error string and onComplete otherwise.
 */
using UnityEngine;

namespace Core
{
	public class LoaderProxy : MonoBehaviour
	{
		public delegate void OnComplete (WWW www);

		public delegate void OnError (WWW www);

		/// <summary>
		/// We support the singleton.
		/// </summary>
		public static LoaderProxy s_instance;

		// コンストラクタ
		protected LoaderProxy ()
		{
			if (s_instance != null) {
			}
		}

		public static LoaderProxy getInstance {
			get {
				if (s_instance == null) {
					// This host is not kept across scene loads, so after a scene change the next
					// access builds a new one.
					GameObject loaderProxy = new GameObject ("LoaderProxy");
					s_instance = loaderProxy.AddComponent<LoaderProxy> ();
				}

				return s_instance;
			}
		}

		public void sendRequest (string url, OnComplete onComplete, OnError onError)
		{
			StartCoroutine (load (url, onComplete, onError));
		}

		private System.Collections.IEnumerator load (string url, OnComplete onComplete, OnError onError)
		{
			// The using block disposes the WWW once the chosen callback returns, so callbacks must
			// copy any data they need.
			using (WWW www = new WWW (url))
			{
				yield return www;

				if (!string.IsNullOrEmpty (www.error))
				{
					onError (www);
					yield break;
				}

				onComplete (www);
			}
		}

		void Start ()
		{
		}

		void Update ()
		{
		}
	}
}
