using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core;
using Game.Model;
using Game.VO;

namespace Game.Common
{
	/// <summary>
	/// A Text that shows its key's text in the own language.
	/// </summary>
	public class LocalizeText : Text
	{
		[SerializeField]
		private string m_key = string.Empty;

		private static HashSet<LocalizeText> s_texts = new HashSet<LocalizeText> ();

		void Awake ()
		{
			s_texts.Add (this);
			Relead ();
		}

		void OnDestroy ()
		{
			s_texts.Remove (this);
		}

		public void SetKey (string key)
		{
			m_key = key;
			Relead ();
		}

		/// <summary>
		/// Reads the key's text again, after a change of language.
		/// </summary>
		public void Relead ()
		{
			if (!string.IsNullOrEmpty (m_key)) {
				text = Utils.GetLocalizationString (m_key);
			}
		}

		/// <summary>
		/// The bundle of the own language's font.
		/// </summary>
		public static string GetFontAssetbundleName ()
		{
			return "font/" + LanguageMasterVO.GetOwnSystemLanguage (RootProxy.GetInstance.GetUserProxy ().GetOwnLanguage ());
		}

		/// <summary>
		/// Shows every text again with the font just loaded.
		/// </summary>
		public static void UpdateFont ()
		{
			foreach (LocalizeText text in new List<LocalizeText> (s_texts)) {
				text.Relead ();
			}
		}

		/// <summary>
		/// Marks the own language's font as loaded, after the full data download.
		/// </summary>
		public static void LoadedAllFont ()
		{
			GamePrefs.SetBool ("LoadedFont." + GetFontAssetbundleName (), true);
		}
	}
}
