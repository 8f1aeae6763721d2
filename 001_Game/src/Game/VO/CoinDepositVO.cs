/*
 * Serialized shapes for the gem purchase exchange. A create request carries the product, campaign
 * and price, and its answer holds a transaction id. An update request sends that id with the
 * receipt, and its answer gives the product's and the user's gem and coin amounts. The last shapes
 * are answers for campaign info and the user's birth month and monthly spend.
 */
namespace Game.VO
{
	/// <summary>
	/// The gem shop's requests and answers, field names as on the wire.
	/// </summary>
	public class CoinDepositVO
	{
		public class CreateRequest
		{
			public string product_id;
			public int campaign_code;
			public decimal price;
			public string price_locale;
		}

		public class CreateResponse
		{
			public string bridgeTransId;
		}

		public class UpdateRequest
		{
			public string product_id;
			public int bridge_trans_id;
			public string receipt;
		}

		public class Amounts
		{
			public int paid_gem;
			public int free_gem;
			public int coin;
		}

		public class UpdateResponse
		{
			public Amounts product;
			public Amounts user;
		}

		public class GetCampaignInfoResponse
		{
			public CampaignVO.Data campaign;
		}

		public class GetBridgeUserResponse
		{
			public string birth_year_month = string.Empty;
			public int charge_money_this_month;
		}

		public class BirthYearMonthResponse
		{
			public string birth_year_month = string.Empty;
		}
	}
}
