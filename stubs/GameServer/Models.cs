// Stand-in for the game's server and CDN: the rows it keeps (users, campaign, login bonus, deposits).
using System.Collections.Generic;

namespace GameServer
{
	public class Cat
	{
		public int code;
		public string asset_bundle;
		public string prefab_path;
		public bool is_new;
	}

	public class User
	{
		public int id;
		public string uuid;
		public string tag_name;
		public string name = "";
		public int language;
		public int country = 1;
		public int constellation = 1;
		public int favorite_animal = 1;
		public int favorite_food = 1;
		public int free_gem;
		public int paid_gem;
		public int coin;
		public string facebook_id = "";
		public string picture_url = "";
		public int shop_code = 1;
		public string birth_year_month = "";
		public int charge_money_this_month;
		public List<Cat> cats = new List<Cat> {
			new Cat { code = 1, asset_bundle = "cat/cat01", prefab_path = "assets/cat/cat01.prefab", is_new = true }
		};
	}

	public class CampaignStore
	{
		public int code;
		public int store_code;
		public int free_gem;
		public int coin;
		public int expire_count;
	}

	// The running campaign: expire is the seconds remaining (0 or less: over).
	public class Campaign
	{
		public int code;
		public int expire;
		public List<CampaignStore> campaign_stores = new List<CampaignStore>();
	}

	public class LoginReward
	{
		public int login_count;
		public int coin;
		public int gem;
		public bool received;
	}

	// What /api/login_bonus answers: type is "normal", "comeback" or "none".
	public class LoginBonus
	{
		public string type = "normal";
		public int current_login_count = 1;
		public List<LoginReward> rewards = new List<LoginReward>();

		public static LoginBonus Week(string type, int day)
		{
			var bonus = new LoginBonus { type = type, current_login_count = day };
			for (int i = 1; i <= 7; i++)
				bonus.rewards.Add(new LoginReward { login_count = i, coin = i == 7 ? 0 : 100 * i, gem = i == 7 ? 5 : 0, received = i <= day });
			return bonus;
		}
	}

	class Deposit
	{
		public string uuid;
		public string product_id;
		public int campaign_code;
		public double price;
		public bool open = true;
	}
}
