namespace Game.VO
{
	public class CampaignMasterVO
	{
		public class Data
		{
			public int code;
			public string title = string.Empty;
		}

		private Data m_data;

		public CampaignMasterVO (Data data)
		{
			m_data = data;
		}

		public int GetCode ()
		{
			return m_data.code;
		}

		/// <summary>
		/// The title's localization key; empty hides the campaign's display.
		/// </summary>
		public string GetTitle ()
		{
			return m_data.title;
		}
	}
}
