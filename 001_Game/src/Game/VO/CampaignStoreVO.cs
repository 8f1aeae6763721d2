namespace Game.VO
{
	/// <summary>
	/// A campaign store of the running campaign: its master and the purchases left with extras.
	/// </summary>
	public class CampaignStoreVO
	{
		public class Data
		{
			public int code;
			public int expire_count;
		}

		private Data m_data;
		private CampaignStoreMasterVO m_master;

		public CampaignStoreVO (Data data)
		{
			m_data = data;
		}

		public int GetCode ()
		{
			return m_data.code;
		}

		public void SetCampaignStoreMaster (CampaignStoreMasterVO master)
		{
			m_master = master;
		}

		/// <summary>
		/// The store product's code, 0 without a master.
		/// </summary>
		public int GetStoreCode ()
		{
			return (m_master == null) ? 0 : m_master.GetStoreCode ();
		}

		public int GetFreeGem ()
		{
			return (m_master == null) ? 0 : m_master.GetFreeGem ();
		}

		public int GetCoin ()
		{
			return (m_master == null) ? 0 : m_master.GetCoin ();
		}

		public int GetExpireCount ()
		{
			return m_data.expire_count;
		}

		public void AddExpireCount (int value)
		{
			m_data.expire_count += value;
		}
	}
}
