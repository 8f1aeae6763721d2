using System.Collections.Generic;

namespace Game.Model
{
	/// <summary>
	/// Purchase events for ad attribution; this build has no ads SDK, so they are kept here.
	/// </summary>
	public class AdProxy
	{
		public class PurchaseEvent
		{
			public double price;
			public string currencyCode;
			public string receipt;
		}

		private static List<PurchaseEvent> s_purchaseEvents = new List<PurchaseEvent> ();

		public static void TrackEventPurchase (double price, string currencyCode, string receipt)
		{
			s_purchaseEvents.Add (new PurchaseEvent () { price = price, currencyCode = currencyCode, receipt = receipt });
		}

		public static List<PurchaseEvent> GetPurchaseEvents ()
		{
			return s_purchaseEvents;
		}
	}
}
