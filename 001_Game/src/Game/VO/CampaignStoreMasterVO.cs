/*
 * Wraps a campaign store master row: the store product it applies to, plus the free gems and coins
 * the campaign adds.
 */
namespace Game.VO
{
	/// <summary>
	/// What a campaign adds to a store product.
	/// </summary>
	public class CampaignStoreMasterVO
	{
		public class Data
		{
			public int code;
			public int campaign_code;
			/// <summary>
			/// CampaignStoreVO returns this code, and CampaignVO uses it to find the campaign store
			/// for a product code.
			/// </summary>
			public int store_code;
			public int free_gem;
			public int coin;
		}

		private Data m_data;

		public CampaignStoreMasterVO (Data data)
		{
			m_data = data;
		}

		public int GetCode ()
		{
			return m_data.code;
		}

		public int GetStoreCode ()
		{
			return m_data.store_code;
		}

		public int GetFreeGem ()
		{
			return m_data.free_gem;
		}

		public int GetCoin ()
		{
			return m_data.coin;
		}
	}
}
