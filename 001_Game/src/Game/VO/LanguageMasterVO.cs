namespace Game.VO
{
	/// <summary>
	/// One localized text: its key and its text in each language.
	/// </summary>
	public class LanguageMasterVO
	{
		public enum LANGUAGE
		{
			Japanese,
			English,
		}

		public class Data
		{
			public string key = string.Empty;
			public string[] texts = new string[0];
		}

		private static readonly string[] s_systemLanguages = { "ja", "en" };

		private Data m_data;

		public LanguageMasterVO (Data data)
		{
			m_data = data;
		}

		public string GetKey ()
		{
			return m_data.key;
		}

		/// <summary>
		/// Null when the row has no text in that language.
		/// </summary>
		public string GetText (LANGUAGE language)
		{
			int index = (int)language;
			if (index < 0 || index >= m_data.texts.Length) {
				return null;
			}
			return m_data.texts [index];
		}

		/// <summary>
		/// The language's code in URLs, Japanese for a number with no language.
		/// </summary>
		public static string GetOwnSystemLanguage (LANGUAGE language)
		{
			int index = (int)language;
			if (index < 0 || index >= s_systemLanguages.Length) {
				index = 0;
			}
			return s_systemLanguages [index];
		}
	}
}
