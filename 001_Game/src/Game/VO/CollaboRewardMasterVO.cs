/*
 * Keeps a collaboration reward row as a struct copy. Its integer reward_type is cast to
 * RewardType: 0 is LotteryTicket, 1 Coin, 2 FreeGem.
 */
namespace Game.VO
{
	public class CollaboRewardMasterVO
	{
		public enum RewardType
		{
			LotteryTicket,
			Coin,
			FreeGem,
		}

		public struct Data
		{
			public int code;
			public int reward_type;
		}

		private Data m_data;

		public CollaboRewardMasterVO (Data data)
		{
			m_data = data;
		}

		public int GetCode ()
		{
			return m_data.code;
		}

		public RewardType GetRewardType ()
		{
			return (RewardType)m_data.reward_type;
		}
	}
}
