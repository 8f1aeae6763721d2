/*
 * Shows a popup with the user's registered birth year and month and this month's charge amount.
 * The caller sets the three values through the setters, and Initialize writes them into the body
 * text. If the year or month still holds the proxy's initial value, a fixed unregistered text is
 * shown instead.
 */
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;
using Core;
using Game.Common;
using Game.Model;
using Game.VO;

namespace Game.View.GemShop
{
	//########################################################################################
	public class GemShop03 : BasePopup
	{
		//########################################################################################
		[SerializeField] private Text	m_bodyText;
		//########################################################################################
		private int						m_birthYear = GemShopProxy.s_initialBirthYear;
		/// <summary>
		/// These start at the proxy's initial values, which Initialize treats as meaning not
		/// registered.
		/// </summary>
		private int						m_birthMonth = GemShopProxy.s_initialBirthMonth;
		private int						m_chargeMoneyThisMonth;

		/// <summary>
		/// This is the fixed text shown when no birth year-month is registered, with a charge of 0.
		/// </summary>
		static private readonly string s_text = "生年月登録情報：未登録\n当月の課金額：0円";
		/// <summary>
		/// The placeholders take the birth year, the birth month and this month's charge, in that
		/// order.
		/// </summary>
		static private readonly string s_format = "生年月登録情報：{0}年　{1}月　生まれ\n当月の課金額：{2}円";

		//########################################################################################
		public static GameObject Build()
		{
			return Build("Prefab/GemShop/GemShop03", new Param(true, false, false));
		}

		//########################################################################################
		protected override void Initialize()
		{
			// 戻るボタン
			SetBackButton(OnClose);

			if(m_bodyText != null)
			{
				// Either value still being at its initial value is enough to show the unregistered
				// text, and the charge is then ignored.
				if(m_birthYear == GemShopProxy.s_initialBirthYear || m_birthMonth == GemShopProxy.s_initialBirthMonth)
				{
					m_bodyText.text = s_text;
				}
				else
				{
					m_bodyText.text = string.Format(s_format, m_birthYear, m_birthMonth, m_chargeMoneyThisMonth);
				}
			}
		}

		//########################################################################################
		public void SetBirthYear(int birthYear)
		{
			m_birthYear = birthYear;
		}

		//########################################################################################
		public void SetBirthMonth(int birthMonth)
		{
			m_birthMonth = birthMonth;
		}

		//########################################################################################
		public void SetChargeMoneyThisMonth(int chargeMoneyThisMonth)
		{
			m_chargeMoneyThisMonth = chargeMoneyThisMonth;
		}

		//########################################################################################
		public void OnClose()
		{
			Close();
			SoundManager.getInstance.PlaySe(Core.SoundManager.Se.Cancel);
		}
	}
}
