/*
 * Wraps one collaboration reward's code, coin and free gem amounts, and can link a master record
 * with the same code that supplies its reward type.
 */
namespace Game.VO
{
	public class CollaboRewardVO
	{
		private Data m_data;
		private CollaboRewardMasterVO m_collaboRewardMaster;

		public CollaboRewardVO(Data data)
		{
			m_data = data;
			m_collaboRewardMaster = null;
		}

		public int GetCode()
		{
			return m_data.code;
		}

		public int GetCoin()
		{
			return m_data.coin;
		}

		public int GetFreeGem()
		{
			return m_data.free_gem;
		}

		public void SetCollaboRewardMaster(CollaboRewardMasterVO value)
		{
			if (value == null)
			{
				return;
			}

			// A master with a different code is ignored, and any master linked earlier stays in
			// place.
			if (GetCode() != value.GetCode())
			{
				return;
			}

			m_collaboRewardMaster = value;
		}

		public CollaboRewardMasterVO.RewardType GetRewardType()
		{
			// With no matching master linked, the type defaults to LotteryTicket.
			if (m_collaboRewardMaster == null)
			{
				return CollaboRewardMasterVO.RewardType.LotteryTicket;
			}

			return m_collaboRewardMaster.GetRewardType();
		}

		public struct Data
		{
			public int code;
			public int coin;
			public int free_gem;
		}
	}
}
