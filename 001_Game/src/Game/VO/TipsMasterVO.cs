namespace Game.VO
{
	public class TipsMasterVO
	{
		/// <summary>
		/// The loading screen a tip is shown on.
		/// </summary>
		public enum DisplayScene
		{
			Disable,
			GotoHome,
			GotoUpgrade,
			Stage,
		}

		public class Data
		{
			public int code;
			public int display_scene;
			public string text_key = string.Empty;
		}

		private Data m_data;

		public TipsMasterVO (Data data)
		{
			m_data = data;
		}

		public int GetCode ()
		{
			return m_data.code;
		}

		public string GetTextKey ()
		{
			return m_data.text_key;
		}
	}
}
