using System.Collections.Generic;
using UnityEngine;

namespace Game.Common
{
	/// <summary>
	/// A popup built from its prefab. Initialize runs on Start, after the builder's setters.
	/// </summary>
	public class BasePopup : MyMonoBehaviour
	{
		public class Param
		{
			public bool openAnimation;
			public bool cache;
			public bool keep;

			public Param (bool openAnimation, bool cache, bool keep)
			{
				this.openAnimation = openAnimation;
				this.cache = cache;
				this.keep = keep;
			}
		}

		private Param m_param;
		private Callback m_onBack;
		private Dictionary<string, Callback> m_listeners = new Dictionary<string, Callback> ();

		public static GameObject Build (string prefabPath, Param param)
		{
			GameObject prefab = Resources.Load<GameObject> (prefabPath);
			if (prefab == null) {
				return null;
			}
			GameObject go = (GameObject)Instantiate (prefab);
			BasePopup popup = go.GetComponent<BasePopup> ();
			if (popup != null) {
				popup.m_param = param;
			}
			return go;
		}

		private void Start ()
		{
			Initialize ();
			if (m_param != null && m_param.openAnimation) {
				PlayOpenAnimation ();
			}
		}

		protected virtual void Initialize ()
		{
		}

		/// <summary>
		/// Plays the popup's Animator, if it has one, then calls FinishedOpenAnimation.
		/// </summary>
		protected void PlayOpenAnimation ()
		{
			Animator animator = GetComponent<Animator> ();
			if (animator != null) {
				animator.Play ("Open");
			}
			WaitForFinishAnimator (animator, FinishedOpenAnimation);
		}

		protected virtual void FinishedOpenAnimation ()
		{
		}

		protected void SetBackButton (Callback onBack)
		{
			m_onBack = onBack;
		}

		/// <summary>
		/// Runs the back button's handler; false when the popup has none.
		/// </summary>
		public bool OnBackButton ()
		{
			if (m_onBack == null) {
				return false;
			}
			m_onBack ();
			return true;
		}

		public void Close ()
		{
			Close ((Callback)null);
		}

		public void Close (Callback onClosed)
		{
			Destroy (gameObject);
			SafePerform (onClosed);
		}

		/// <summary>
		/// enableTouches gives the touches back to the screen under the popup.
		/// </summary>
		public void Close (bool withAnimation, bool enableTouches)
		{
			if (enableTouches) {
				TouchListener.EnabledTouches ();
			}
			Close ();
		}

		public void SetListeners (Dictionary<string, Callback> listeners)
		{
			m_listeners = listeners;
		}

		protected void Call (string handle)
		{
			Callback listener;
			if (m_listeners.TryGetValue (handle, out listener)) {
				SafePerform (listener);
			}
		}
	}
}
