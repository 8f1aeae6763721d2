/*
 * A profile popup with a name field and five dropdowns: language, plus four lists filled from
 * profile masters. It hands the entered profile to a callback on OK. PreBuild stores the masters
 * statically for instances built later, and SetMasters replaces them for one instance;
 * SetDefaultLanguage and SetDefaultParams give the fallback values. Initialize fills the lists
 * through ReloadList, which reads the current choices with GetInfo before refilling so they are
 * kept. Dropdowns hold indexes while the profile holds master codes, so codes become indexes when
 * filling and indexes become codes again when reading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core;
using Game.Common;
using Game.VO;

namespace Game.View.TitleParts
{
	/// <summary>
	/// The profile entry: name, language, and the four choices of the profile masters.
	/// </summary>
	public class InputName : BasePopup
	{
		public delegate void CallbackOnPushOkButton (UserVO.Info userInfo);

		[SerializeField] private InputField m_name;
		[SerializeField] private Dropdown m_language;
		[SerializeField] private Dropdown m_country;
		[SerializeField] private Dropdown m_constellation;
		[SerializeField] private Dropdown m_favoriteAnimal;
		[SerializeField] private Dropdown m_favoriteFood;

		/// <summary>
		/// Slot order is country, constellation, favorite animal, favorite food, and every index
		/// from 0 to 3 below relies on it. Until PreBuild runs, all four slots are null, which
		/// gives empty lists.
		/// </summary>
		private static List<ProfileMasterVO>[] s_masters = new List<ProfileMasterVO>[4];

		/// <summary>
		/// Copies the static array reference when the instance is created. A later PreBuild assigns
		/// a new array and so doesn't reach an existing instance; only SetMasters does.
		/// </summary>
		private List<ProfileMasterVO>[] m_masters = s_masters;
		private UserVO.Info m_default = new UserVO.Info ();
		private CallbackOnPushOkButton m_onPushOkButton;

		public static GameObject Build ()
		{
			return Build ("Prefab/Title/InputName", new Param (true, false, false));
		}

		/// <summary>
		/// Keeps the masters for the popups built later.
		/// </summary>
		public static void PreBuild (List<ProfileMasterVO> countries, List<ProfileMasterVO> constellations, List<ProfileMasterVO> favoriteAnimals, List<ProfileMasterVO> favoriteFoods)
		{
			s_masters = new List<ProfileMasterVO>[] { countries, constellations, favoriteAnimals, favoriteFoods };
		}

		public void SetMasters (List<ProfileMasterVO> countries, List<ProfileMasterVO> constellations, List<ProfileMasterVO> favoriteAnimals, List<ProfileMasterVO> favoriteFoods)
		{
			m_masters = new List<ProfileMasterVO>[] { countries, constellations, favoriteAnimals, favoriteFoods };
		}

		public void SetOnPushOkButton (CallbackOnPushOkButton onPushOkButton)
		{
			m_onPushOkButton = onPushOkButton;
		}

		public void SetDefaultLanguage (int language)
		{
			m_default.language = language;
		}

		public void SetDefaultParams (UserVO user)
		{
			m_default.name = user.GetName ();
			m_default.language = user.GetLanguage ();
			m_default.country = user.GetCountry ();
			m_default.constellation = user.GetConstellation ();
			m_default.favorite_animal = user.GetFavoriteAnimal ();
			m_default.favorite_food = user.GetFavoriteFood ();
		}

		public void Open ()
		{
			// Only the name is set from the defaults here; the dropdowns keep what ReloadList last
			// gave them.
			if (m_name != null) {
				m_name.text = m_default.name;
			}
		}

		protected override void Initialize ()
		{
			SetBackButton (OnClose);
			ReloadList ();
		}

		/// <summary>
		/// Fills the lists in the own language, keeping the choices.
		/// </summary>
		public void ReloadList ()
		{
			// Read before any options are cleared, so the choices survive the refill. On the first
			// fill the dropdowns have no options, and GetInfo returns the defaults.
			UserVO.Info info = GetInfo ();
			List<string> languages = new List<string> ();
			// Options follow the enum's declaration order, so the dropdown index doubles as the
			// language value, which GetInfo returns unchanged rather than as a code.
			foreach (string language in Enum.GetNames (typeof(LanguageMasterVO.LANGUAGE))) {
				languages.Add (Utils.GetLocalizationString ("LANGUAGE_" + language.ToUpper ()));
			}
			SetOptions (m_language, languages, info.language);
			SetOptions (m_country, m_masters [0], info.country);
			SetOptions (m_constellation, m_masters [1], info.constellation);
			SetOptions (m_favoriteAnimal, m_masters [2], info.favorite_animal);
			SetOptions (m_favoriteFood, m_masters [3], info.favorite_food);
		}

		private static void SetOptions (Dropdown dropdown, List<ProfileMasterVO> masters, int code)
		{
			List<string> names = new List<string> ();
			if (masters != null) {
				foreach (var master in masters) {
					names.Add (Utils.GetLocalizationString (master.GetName ()));
				}
			}
			// A code missing from the masters gives FindIndex −1, clamped to 0. For example, a
			// default country code of 7 that no master has selects the first entry, and GetInfo
			// then reports that master's code, not 7.
			SetOptions (dropdown, names, (masters == null) ? 0 : Math.Max (0, masters.FindIndex (m => m.GetCode () == code)));
		}

		private static void SetOptions (Dropdown dropdown, List<string> names, int value)
		{
			if (dropdown == null) {
				return;
			}
			dropdown.options.Clear ();
			foreach (string name in names) {
				dropdown.options.Add (new Dropdown.OptionData (name));
			}
			dropdown.value = value;
			// Redraws the caption, which replacing the options alone doesn't update.
			dropdown.RefreshShownValue ();
		}

		private static int GetCode (Dropdown dropdown, List<ProfileMasterVO> masters, int defaultCode)
		{
			// Falls back to the default when the dropdown or masters are missing, the list has no
			// options, or the index is past the masters. An empty list therefore never reports
			// master 0's code.
			if (dropdown == null || masters == null || dropdown.value >= masters.Count || dropdown.options.Count == 0) {
				return defaultCode;
			}
			return masters [dropdown.value].GetCode ();
		}

		/// <summary>
		/// The entered profile; an untouched list keeps the default.
		/// </summary>
		private UserVO.Info GetInfo ()
		{
			UserVO.Info info = new UserVO.Info ();
			info.name = (m_name == null) ? m_default.name : m_name.text;
			info.language = (m_language == null || m_language.options.Count == 0) ? m_default.language : m_language.value;
			info.country = GetCode (m_country, m_masters [0], m_default.country);
			info.constellation = GetCode (m_constellation, m_masters [1], m_default.constellation);
			info.favorite_animal = GetCode (m_favoriteAnimal, m_masters [2], m_default.favorite_animal);
			info.favorite_food = GetCode (m_favoriteFood, m_masters [3], m_default.favorite_food);
			return info;
		}

		public void OnOk ()
		{
			SoundManager.getInstance.PlaySe (SoundManager.Se.Tap);
			if (m_onPushOkButton != null) {
				// A fresh profile is built on each press. Without a callback, OK only plays the
				// sound, and it never closes the popup itself.
				m_onPushOkButton (GetInfo ());
			}
		}

		public void OnClose ()
		{
			// Closes with no callback and no sound, so the caller hears nothing of a cancel.
			Close ();
		}
	}
}
