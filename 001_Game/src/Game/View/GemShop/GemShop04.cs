/*
 * Lets the user pick a birth year and month from two dropdowns and enables the register button
 * only for a valid pair. Initialize fills the year list from 100 years before the device's current
 * year up to that year, and the month list from 1 to 12. Each list has a blank first entry, and
 * any out-of-range preset value maps to that blank. The change handlers turn dropdown indexes back
 * into year and month, and OnRegister hands both values to the callback set by SetOnRegister.
 */
using System;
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
	public class GemShop04 : BasePopup
	{
		//########################################################################################
		public delegate void CallbackOnRegister(int birthYear, int birthMonth);

		//########################################################################################
		[SerializeField] private Dropdown								m_yearDropdown;
		[SerializeField] private Dropdown								m_monthDropdown;
		[SerializeField] private Button									m_registerButton;
		/// <summary>
		/// GemShop uses these as the preset when opening this window for a user with no
		/// registration.
		/// </summary>
		static public int												s_defaultYear;
		static public int												s_defaultMonth;
		//########################################################################################
		private int														m_thisYear;
		private int														m_thisMonth;
		/// <summary>
		/// The year list spans this many years back from the device year, which gives 101 years
		/// plus the blank entry.
		/// </summary>
		static private int												s_allYear = 100;
		//########################################################################################
		private int														m_birthYear;
		private int														m_birthMonth;
		//########################################################################################
		private CallbackOnRegister										m_onRegister;
		//########################################################################################
		public static GameObject Build()
		{
			return Build("Prefab/GemShop/GemShop04", new Param(true, false, false));
		}

		//########################################################################################
		public void SetBirthYearMonth(int birthYear, int birthMonth)
		{
			m_birthYear = birthYear;
			m_birthMonth = birthMonth;
		}

		//########################################################################################
		public void SetOnRegister(CallbackOnRegister onRegister)
		{
			m_onRegister = onRegister;
		}

		//########################################################################################
		protected override void Initialize()
		{
			// 戻るボタン
			SetBackButton(OnClose);

			// 端末時刻
			DateTime nowDateTime = DateTime.Now;
			// The device clock, not server time, decides both the year range and the latest month
			// allowed.
			m_thisYear = nowDateTime.Year;
			m_thisMonth = nowDateTime.Month;

			if(m_yearDropdown != null)
			{
				// 選択肢
				m_yearDropdown.options.Clear();
				// Index 0 is the blank entry, so year options start at index 1.
				m_yearDropdown.options.Add(new Dropdown.OptionData(string.Empty)); // 未選択用の空文字列
				int lastYear = m_thisYear - s_allYear;
				for(int year = lastYear; year <= m_thisYear; year++) // 100年前から端末の年まで入れる
				{
					m_yearDropdown.options.Add(new Dropdown.OptionData(string.Format("{0}", year)));
				}
				// 初期値
				if(m_birthYear < lastYear || m_birthYear > m_thisYear) // 範囲外なら
				{
					// lastYear - 1 maps to index 0 below, so an out-of-range preset shows as
					// blank.
					m_birthYear = lastYear - 1; // ヌル文字列になる
				}
				// With device year Y, lastYear is Y-100, and year y sits at index y-(Y-100)+1. So
				// Y-100 is at index 1 and Y is at index 101.
				m_yearDropdown.value = m_birthYear - lastYear + 1; // ヌル文字列に気を付けて減らしておく
				m_yearDropdown.RefreshShownValue();
			}

			if(m_monthDropdown != null)
			{
				// 選択肢
				m_monthDropdown.options.Clear();
				m_monthDropdown.options.Add(new Dropdown.OptionData(string.Empty)); // ヌル
				for(int month = 1; month <= 12; month++)
				{
					m_monthDropdown.options.Add(new Dropdown.OptionData(string.Format("{0}", month)));
				}
				// 初期値
				if(m_birthMonth < 1 || m_birthMonth > 12)
				{
					// The month index equals the month itself, so 0 selects the blank entry.
					m_birthMonth = 0; // ヌル文字列になる
				}
				m_monthDropdown.value = m_birthMonth;
				m_monthDropdown.RefreshShownValue();
			}
			
			updateRegisterButton();
		}

		//########################################################################################
		private void updateRegisterButton()
		{
			if(m_registerButton != null)
			{
				int lastYear = m_thisYear - s_allYear;
				bool validYear = (m_birthYear >= lastYear) && (m_birthYear <= m_thisYear);
				// In the current year, months after the device's current month are rejected; other
				// years accept months 1 to 12.
				int lastMonth = (m_birthYear == m_thisYear) ? m_thisMonth : 12;
				bool validMonth = (m_birthMonth >= 1) && (m_birthMonth <= lastMonth);
				// Both enabled and interactable are set, so an invalid pair neither responds nor
				// looks active.
				m_registerButton.enabled = m_registerButton.interactable = validYear && validMonth;
			}
		}

		//########################################################################################
		public void OnYearChanged()
		{
			if(m_yearDropdown != null)
			{
				int lastYear = m_thisYear - s_allYear;
				// Index 0 gives lastYear - 1, which fails the year check and disables the button.
				m_birthYear = (m_yearDropdown.value + lastYear) - 1;
			}
			updateRegisterButton();
		}

		//########################################################################################
		public void OnMonthChanged()
		{
			if(m_monthDropdown != null)
			{
				// Index 0 gives month 0, which fails the month check.
				m_birthMonth = m_monthDropdown.value;
			}
			updateRegisterButton();
		}

		//########################################################################################
		public void OnRegister()
		{
			if(m_onRegister != null)
			{
				// The button is disabled for invalid input, so the values passed here have passed
				// updateRegisterButton's checks.
				m_onRegister(m_birthYear, m_birthMonth);
			}
			SoundManager.getInstance.PlaySe(Core.SoundManager.Se.Tap);
		}

		//########################################################################################
		public void OnClose()
		{
			Close();
			SoundManager.getInstance.PlaySe(Core.SoundManager.Se.Cancel);
		}
	}
}
