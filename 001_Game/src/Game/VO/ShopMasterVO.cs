/*
 * Wraps one shop master row. GetKind casts the raw int kind to Kind, so 0 is Normal, 1 is Collabo
 * and 2 is MdCollabo.
 */
namespace Game.VO
{
	public class ShopMasterVO
	{
		public enum Kind
		{
			Normal,
			Collabo,
			MdCollabo,
		}

		public class Data
		{
			public int code;
			public string shop_type = string.Empty;
			public int kind;
		}

		private Data m_data;

		public ShopMasterVO (Data data)
		{
			m_data = data;
		}

		public int GetCode ()
		{
			return m_data.code;
		}

		/// <summary>
		/// Such as "Cafe"; lower-cased it names the shop's bundle folder.
		/// </summary>
		public string GetShopType ()
		{
			return m_data.shop_type;
		}

		public Kind GetKind ()
		{
			// A number outside the enum becomes an unnamed Kind value, and IsNormal is false for
			// it.
			return (Kind)m_data.kind;
		}

		public bool IsNormal ()
		{
			return GetKind () == Kind.Normal;
		}
	}
}
