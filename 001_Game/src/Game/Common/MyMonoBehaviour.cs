using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Common
{
	/// <summary>
	/// Base of the game's scenes and views: callbacks and null-safe helpers.
	/// </summary>
	public class MyMonoBehaviour : MonoBehaviour
	{
		public delegate void Callback ();

		public delegate void CallbackWithString (string s);

		public static void SafePerform (Callback callback)
		{
			if (callback != null) {
				callback ();
			}
		}

		public static void SafePerform<T> (Action<T> callback, T arg)
		{
			if (callback != null) {
				callback (arg);
			}
		}

		/// <summary>
		/// The component on go, or null; with destroyIfMissing an object without it is destroyed.
		/// </summary>
		public static T GetComponent<T> (GameObject go, bool destroyIfMissing = false) where T : UnityEngine.Component
		{
			if (go == null) {
				return null;
			}
			T component = go.GetComponent<T> ();
			if (component == null && destroyIfMissing) {
				Destroy (go);
			}
			return component;
		}

		protected static void SetActive (GameObject go, bool value)
		{
			if (go != null) {
				go.SetActive (value);
			}
		}

		protected static void SetActive (UnityEngine.Component component, bool value)
		{
			if (component != null) {
				component.gameObject.SetActive (value);
			}
		}

		protected static void SetEnable (Behaviour behaviour, bool value)
		{
			if (behaviour != null) {
				behaviour.enabled = value;
			}
		}

		protected static void SetInteractable (Selectable selectable, bool value)
		{
			if (selectable != null) {
				selectable.interactable = value;
			}
		}

		/// <summary>
		/// A LocalizeText is given a key, or a text that is shown as it is.
		/// </summary>
		protected static void SetText (Text text, string value)
		{
			if (text == null) {
				return;
			}
			LocalizeText localizeText = text as LocalizeText;
			if (localizeText != null) {
				localizeText.SetKey (value);
			} else {
				text.text = value;
			}
		}

		protected static void SetText (Text text, int value)
		{
			SetText (text, value.ToString ());
		}

		protected static void SetSprite (Image image, Sprite sprite)
		{
			if (image != null) {
				image.sprite = sprite;
			}
		}

		protected static void SetParent (GameObject child, Transform parent, bool worldPositionStays)
		{
			if (child != null) {
				child.transform.SetParent (parent, worldPositionStays);
			}
		}

		protected static void SetParent (GameObject child, GameObject parent, bool worldPositionStays)
		{
			SetParent (child, (parent == null) ? null : parent.transform, worldPositionStays);
		}

		/// <summary>
		/// The prefab asset at path in Resources, or null.
		/// </summary>
		protected static GameObject GetPrefab (string path)
		{
			return Resources.Load<GameObject> (path);
		}

		/// <summary>
		/// An instance of the prefab, under this object when setParent.
		/// </summary>
		protected GameObject CreatePrefab (string path, bool setParent = true)
		{
			return SetPrefab (path, setParent ? transform : null);
		}

		protected static GameObject SetPrefab (string path, Transform parent)
		{
			GameObject prefab = GetPrefab (path);
			if (prefab == null) {
				return null;
			}
			GameObject go = (GameObject)Instantiate (prefab);
			SetParent (go, parent, false);
			return go;
		}

		protected void DelayAndRun (float seconds, Callback action, bool ignoreTimeScale = false)
		{
			StartCoroutine (DelayAndRunWithCoroutine (seconds, action));
		}

		private IEnumerator DelayAndRunWithCoroutine (float seconds, Callback action)
		{
			yield return new WaitForSeconds (seconds);
			SafePerform (action);
		}

		protected void WaitOneFrame (Callback action)
		{
			StartCoroutine (DelayAndRunWithCoroutine (0.0f, action));
		}

		/// <summary>
		/// Calls back once the animator's current state has played to its end.
		/// </summary>
		protected void WaitForFinishAnimator (Animator animator, Callback onFinished)
		{
			StartCoroutine (WaitForFinishAnimatorWithCoroutine (animator, onFinished));
		}

		private IEnumerator WaitForFinishAnimatorWithCoroutine (Animator animator, Callback onFinished)
		{
			yield return null;
			while (animator != null && animator.GetCurrentAnimatorStateInfo (0).normalizedTime < 1.0f) {
				yield return null;
			}
			SafePerform (onFinished);
		}

		protected void PlaySe (Core.SoundManager.Se se)
		{
			Core.SoundManager.getInstance.PlaySe (se);
		}
	}
}
