using System.Collections.Generic;

namespace Game.VO
{
	/// <summary>
	/// A choice of the profile: a country, constellation, favourite animal or favourite food.
	/// </summary>
	public class ProfileMasterVO
	{
		public class Data
		{
			public int code;
			public string name = string.Empty;
		}

		private Data m_data;

		public ProfileMasterVO (Data data)
		{
			m_data = data;
		}

		public int GetCode ()
		{
			return m_data.code;
		}

		/// <summary>
		/// The localization key of the choice's name.
		/// </summary>
		public string GetName ()
		{
			return m_data.name;
		}

		public static List<ProfileMasterVO> ToList (List<Data> rows)
		{
			return rows.ConvertAll (data => new ProfileMasterVO (data));
		}
	}
}
