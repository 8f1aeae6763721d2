/*
 * Joins a product's store master with an optional campaign store and the price the store reports.
 * The base amounts always come from the master. Every campaign getter returns 0 while no campaign
 * store is set. The product counts as on campaign only while purchases with extras remain.
 */
namespace Game.VO
{
	/// <summary>
	/// A product on sale: its store master, the store's price, and the campaign store that adds
	/// extras while its count lasts.
	/// </summary>
	public class ProductVO
	{
		private StoreMasterVO m_storeMaster;
		private CampaignStoreVO m_campaignStore;
		private string m_isoCurrencyCode = string.Empty;
		private decimal m_localizedPrice;
		private string m_localizedPriceString = string.Empty;

		public ProductVO (StoreMasterVO storeMaster)
		{
			m_storeMaster = storeMaster;
		}

		public int GetCode ()
		{
			return m_storeMaster.GetCode ();
		}

		public string GetProductId ()
		{
			return m_storeMaster.GetProductId ();
		}

		public int GetPaidGem ()
		{
			return m_storeMaster.GetPaidGem ();
		}

		public int GetFreeGem ()
		{
			return m_storeMaster.GetFreeGem ();
		}

		public int GetCoin ()
		{
			return m_storeMaster.GetCoin ();
		}

		public int GetTier ()
		{
			return m_storeMaster.GetTier ();
		}

		/// <summary>
		/// Passing null removes the campaign, so every campaign value reads 0 again.
		/// </summary>
		public void SetCampainStore (CampaignStoreVO campaignStore)
		{
			m_campaignStore = campaignStore;
		}

		public bool isCampaign ()
		{
			// A count of 0 or less reads as no campaign. For example, AddExpireCount(-1) on a
			// count of 1 leaves 0, and the extras stop showing.
			return GetExpireCount () > 0;
		}

		public int GetCampaignFreeGem ()
		{
			return (m_campaignStore == null) ? 0 : m_campaignStore.GetFreeGem ();
		}

		public int GetCampaignCoin ()
		{
			return (m_campaignStore == null) ? 0 : m_campaignStore.GetCoin ();
		}

		/// <summary>
		/// How many more purchases get the campaign's extras.
		/// </summary>
		public int GetExpireCount ()
		{
			// This reads the count on the shared CampaignStoreVO, so changes made through
			// AddExpireCount show up here.
			return (m_campaignStore == null) ? 0 : m_campaignStore.GetExpireCount ();
		}

		public void AddExpireCount (int value)
		{
			// Without a campaign store the change is dropped.
			if (m_campaignStore != null) {
				m_campaignStore.AddExpireCount (value);
			}
		}

		public void SetIsoCurrencyCode (string isoCurrencyCode)
		{
			m_isoCurrencyCode = isoCurrencyCode;
		}

		public void SetLocalizedPrice (decimal localizedPrice)
		{
			m_localizedPrice = localizedPrice;
		}

		public void SetLocalizedPriceString (string localizedPriceString)
		{
			m_localizedPriceString = localizedPriceString;
		}

		public string GetLocalizedPriceString ()
		{
			return m_localizedPriceString;
		}
	}
}
