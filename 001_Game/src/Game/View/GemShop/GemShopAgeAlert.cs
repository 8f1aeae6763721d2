/*
 * A popup that shows only its prefab's fixed message. Closing, by its button or the back key,
 * passes the callback stored by SetOnClosed to Close and plays the tap sound.
 */
using UnityEngine;
using Core;
using Game.Common;

namespace Game.View.GemShop
{
	//########################################################################################
	/// <summary>
	/// The purchase is over the monthly limit for the registered age; the message is the prefab's.
	/// </summary>
	public class GemShopAgeAlert : BasePopup
	{
		//########################################################################################
		private Callback	m_onClosed;

		//########################################################################################
		public static GameObject Build()
		{
			return Build("Prefab/GemShop/GemShopAgeAlert", new Param(true, false, false));
		}

		//########################################################################################
		protected override void Initialize()
		{
			// The back key goes through OnClose, so it closes the same way as the button, with the
			// callback and the sound.
			SetBackButton(OnClose);
		}

		//########################################################################################
		public void SetOnClosed(Callback onClosed)
		{
			m_onClosed = onClosed;
		}

		//########################################################################################
		public void OnClose()
		{
			// m_onClosed is read only now, so a SetOnClosed made any time before closing still
			// counts.
			Close(m_onClosed);
			SoundManager.getInstance.PlaySe(SoundManager.Se.Tap);
		}
	}
}
