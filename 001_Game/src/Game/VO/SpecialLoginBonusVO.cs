using System.Collections.Generic;

namespace Game.VO
{
	/// <summary>
	/// A login bonus with a reward for each day, such as the comeback bonus.
	/// </summary>
	public class SpecialLoginBonusVO
	{
		public class Data
		{
			public string type = string.Empty;
			public int current_login_count;
			public List<RewardData> rewards = new List<RewardData> ();
		}

		public class RewardData
		{
			public int login_count;
			public int coin;
			public int gem;
			public bool received;
		}

		public class Reward
		{
			public int loginCount;
			public int coin;
			public int gem;
			public bool received;
			public int currentLoginCount;
		}

		private Data m_data;

		public SpecialLoginBonusVO (Data data)
		{
			m_data = data;
		}

		public bool IsComeback ()
		{
			return m_data.type == "comeback";
		}

		public int GetCurrentLoginCount ()
		{
			return m_data.current_login_count;
		}

		/// <summary>
		/// The reward of the day; a day with no row gives nothing.
		/// </summary>
		public Reward GetReward (int loginCount)
		{
			Reward reward = new Reward () { loginCount = loginCount, currentLoginCount = m_data.current_login_count };
			RewardData data = m_data.rewards.Find (r => r.login_count == loginCount);
			if (data != null) {
				reward.coin = data.coin;
				reward.gem = data.gem;
				reward.received = data.received;
			}
			return reward;
		}
	}
}
