/*
 * Wraps one store master row: the product id and the paid gems, free gems, coins and tier it
 * grants. The store and the client region are kept as integers and cast to enums when read.
 */
namespace Game.VO
{
	/// <summary>
	/// A gem product of a store for a client region.
	/// </summary>
	public class StoreMasterVO
	{
		public enum StoreType
		{
			Android,
			iOS,
		}

		public enum ClientType
		{
			Japan,
			World,
		}

		public class Data
		{
			public int code;
			public int store_type;
			public int client_type;
			public string product_id = string.Empty;
			public int paid_gem;
			public int free_gem;
			public int coin;
			public int tier;
			public bool available;
		}

		private Data m_data;

		public StoreMasterVO (Data data)
		{
			m_data = data;
		}

		public int GetCode ()
		{
			return m_data.code;
		}

		public StoreType GetStoreType ()
		{
			// 0 maps to Android and 1 to iOS; any other number is cast unchecked to an unnamed
			// enum value.
			return (StoreType)m_data.store_type;
		}

		public ClientType GetClientType ()
		{
			// 0 maps to Japan and 1 to World, cast the same unchecked way.
			return (ClientType)m_data.client_type;
		}

		public bool IsAvailable ()
		{
			return m_data.available;
		}

		public string GetProductId ()
		{
			return m_data.product_id;
		}

		public int GetPaidGem ()
		{
			return m_data.paid_gem;
		}

		public int GetFreeGem ()
		{
			return m_data.free_gem;
		}

		public int GetCoin ()
		{
			return m_data.coin;
		}

		public int GetTier ()
		{
			return m_data.tier;
		}
	}
}
