/*
 * Asks the user to confirm the birth year and month before they are registered. The body text is
 * built only in Initialize, so SetBirthYearMonth must be called before that runs, or the default
 * zeros are shown. The register and close buttons only call the caller's callbacks and play a
 * sound. Closing the window is left to the caller. The back button takes the close path.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using Game.Common;

namespace Game.View.GemShop
{
	//########################################################################################
	/// <summary>
	/// Asks to confirm the birth year and month entered in GemShop04 before they are registered.
	/// </summary>
	public class GemShop05 : BasePopup
	{
		//########################################################################################
		[SerializeField] private Text	m_bodyText;
		//########################################################################################
		private int						m_birthYear;
		private int						m_birthMonth;
		private Callback				m_onRegister;
		private Callback				m_onClose;

		/// <summary>
		/// {0} takes the year and {1} the month; for example, 1990 and 4 fill the two slots in that
		/// order.
		/// </summary>
		static private readonly string s_format = "{0}年{1}月生まれで登録します。\n登録後は変更できません。よろしいですか？";

		//########################################################################################
		public static GameObject Build()
		{
			return Build("Prefab/GemShop/GemShop05", new Param(true, false, false));
		}

		//########################################################################################
		public void SetBirthYearMonth(int birthYear, int birthMonth)
		{
			m_birthYear = birthYear;
			m_birthMonth = birthMonth;
		}

		//########################################################################################
		public void SetOnRegister(Callback onRegister)
		{
			m_onRegister = onRegister;
		}

		//########################################################################################
		public void SetOnClose(Callback onClose)
		{
			m_onClose = onClose;
		}

		//########################################################################################
		protected override void Initialize()
		{
			// 戻るボタン
			SetBackButton(OnClose);

			// Without a linked Text, the body keeps the text from its prefab.
			if(m_bodyText != null)
			{
				m_bodyText.text = string.Format(s_format, m_birthYear, m_birthMonth);
			}
		}

		//########################################################################################
		public void OnRegister()
		{
			// The callback runs before the tap sound plays. This method never closes the window,
			// so it stays open unless the callback closes it.
			SafePerform(m_onRegister);
			SoundManager.getInstance.PlaySe(SoundManager.Se.Tap);
		}

		//########################################################################################
		public void OnClose()
		{
			// The caller destroys this window and reopens GemShop04.
			SafePerform(m_onClose);
			// The cancel sound plays after the callback, which may already have destroyed the
			// window.
			SoundManager.getInstance.PlaySe(SoundManager.Se.Cancel);
		}
	}
}
