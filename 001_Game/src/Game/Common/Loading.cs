/*
 * Shows a full-screen curtain object that survives scene loads, with a child Text holding one tip
 * of the scene. Create builds it, records it as the current curtain and fills in the tip.
 * CloseAnimation only waits and calls back, and Close destroys it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Game.Model;
using Game.VO;

namespace Game.Common
{
	/// <summary>
	/// The full-screen curtain with tips, shown across scene loads.
	/// </summary>
	public class Loading : MonoBehaviour
	{
		private static readonly float s_closeAnimationTime = 0.5f;

		private static Loading s_current;

		private Text m_tips;

		public static Loading GetCurrentSource ()
		{
			return s_current;
		}

		public static Loading Create (TipsMasterVO.DisplayScene scene)
		{
			GameObject obj = new GameObject ("Loading");
			DontDestroyOnLoad (obj);
			// Each Create replaces the current one; an earlier curtain stays alive until its own
			// Close.
			s_current = obj.AddComponent<Loading> ();
			GameObject tips = new GameObject ("Tips");
			tips.transform.SetParent (obj.transform, false);
			s_current.m_tips = tips.AddComponent<Text> ();
			s_current.StartTips (scene);
			return s_current;
		}

		/// <summary>
		/// Shows a tip of the scene's, from the tips masters.
		/// </summary>
		public void StartTips (TipsMasterVO.DisplayScene scene)
		{
			List<TipsMasterVO> tips = RootProxy.GetInstance.GetMasterProxy ().GetTipsMasters (scene);
			// The frame count picks the tip: frame 1003 with 4 tips gives index 3.
			m_tips.text = (tips.Count == 0) ? string.Empty : Core.Utils.GetLocalizationString (tips [Time.frameCount % tips.Count].GetTextKey ());
		}

		/// <summary>
		/// Plays the curtain's closing, then calls back.
		/// </summary>
		public void CloseAnimation (MyMonoBehaviour.Callback onFinished)
		{
			StartCoroutine (CloseAnimationWithCoroutine (onFinished));
		}

		private IEnumerator CloseAnimationWithCoroutine (MyMonoBehaviour.Callback onFinished)
		{
			yield return new WaitForSeconds (s_closeAnimationTime);
			MyMonoBehaviour.SafePerform (onFinished);
		}

		public void Close ()
		{
			// Clearing only its own reference keeps a newer curtain current when an older one
			// closes.
			if (s_current == this) {
				s_current = null;
			}
			Destroy (gameObject);
		}
	}
}
