/*
 * Holds the ranking event master row and checks the home masters for an open event in a shop.
 */
using Game.Common;

namespace Game.Model
{
	public class RankingEventProxy : BaseProxy
	{
		/// <summary>
		/// A ranking event master row.
		/// </summary>
		public class Data
		{
			public int code;
			public int shop_code;
			public bool open;
		}

		public void RequestCheckReward (MyMonoBehaviour.Callback done)
		{
			Request ("/api/ranking_events/check_reward", null, done);
		}

		public bool ExistOpening (int shopCode)
		{
			// False when the home masters are not loaded, since the list is then empty.
			return RootProxy.GetInstance.GetMasterProxy ().GetRankingEvents ().Exists (e => e.open && e.shop_code == shopCode);
		}
	}
}
