/*
 * Wraps one banner master row and returns its code and image URL unchanged from that row.
 */
namespace Game.VO
{
	public class BannerMasterVO
	{
		public class Data
		{
			public int code;
			public string image_url = string.Empty;
		}

		private Data m_data;

		public BannerMasterVO (Data data)
		{
			m_data = data;
		}

		public int GetCode ()
		{
			return m_data.code;
		}

		public string GetImageUrl ()
		{
			return m_data.image_url;
		}
	}
}
