// Stand-in for the game's server and CDN: the /api/ routes (form fields in, JSON out).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class GameServer
	{
		object Api(string path, Dictionary<string, string> form)
		{
			switch (path)
			{
				case "/api/users/registration": return Register(form);
				case "/api/users/check": return new { user = Me(form) };
				case "/api/users/me": return new { user = Me(form) };
				case "/api/users/profile": return new { user = Me(form) };
				case "/api/users/recovery": return new { user = Me(form) };
				case "/api/users/update_profile":
				{
					var user = Me(form);
					SetProfile(user, form);
					return new { user };
				}
				case "/api/users/display_gem":
				{
					var user = Me(form);
					return new { user.free_gem, user.paid_gem };
				}
				case "/api/users/tag_name": return new { Me(form).tag_name };
				case "/api/users/link_facebook":
				{
					var user = Me(form);
					user.facebook_id = Field(form, "facebook_id");
					user.picture_url = Field(form, "picture_url");
					return new { user };
				}
				case "/api/users/unlink_facebook":
				{
					var user = Me(form);
					user.facebook_id = "";
					user.picture_url = "";
					return new { user };
				}
				case "/api/users/bridge_user":
				{
					var user = Me(form);
					return new { user.birth_year_month, user.charge_money_this_month };
				}
				case "/api/users/register_birth_month": return RegisterBirthMonth(form);
				case "/api/masters": return Masters();
				case "/api/campaigns/info": return new { campaign = Campaign ?? new Campaign() };
				case "/api/stores/deposit_create": return DepositCreate(form);
				case "/api/stores/deposit_update": return DepositUpdate(form);
				case "/api/progresses": return new { progresses = new[] { new { shop_code = Me(form).shop_code, level = 1 } } };
				case "/api/login_bonus":
					Me(form);
					return new { login_bonus = LoginBonus ?? new LoginBonus { type = "none", current_login_count = 0 } };
				case "/api/users/info":
					Me(form);
					return new { info = new { level = 1, exp = 0 } };
				case "/api/achievements/count":
					Me(form);
					return new { count = 0 };
				case "/api/friends":
					Me(form);
					return new { friends = new object[0] };
				case "/api/play_logs":
				case "/api/tutorials/cleared":
					Me(form);
					return new { };
				case "/api/rankings/info":
					Me(form);
					return new { ranking = new { rank = 0 } };
				case "/api/ranking_events/check_reward":
					Me(form);
					return new { rewards = new object[0] };
				case "/api/questionnaires/masters": return new { questionnaires = new[] { new { code = 1, title = "QUESTIONNAIRE_1" } } };
				case "/api/questionnaires/state":
					Me(form);
					return new { state = new { code = 1, answered = false } };
			}
			throw NotFound();
		}

		User Me(Dictionary<string, string> form)
		{
			return FindUser(Field(form, "uuid")) ?? throw new ApiError(400, "User_NotFound", "[E1001] user not found");
		}

		static string Field(Dictionary<string, string> form, string key)
		{
			return form.TryGetValue(key, out var value) ? value : "";
		}

		static int Int(Dictionary<string, string> form, string key, int fallback)
		{
			return form.TryGetValue(key, out var value) && int.TryParse(value, out var n) ? n : fallback;
		}

		static ApiError InvalidParameter(string what)
		{
			return new ApiError(400, "Request_InvalidParameter", "[E1201] invalid " + what);
		}

		object Register(Dictionary<string, string> form)
		{
			string uuid = Field(form, "uuid");
			if (uuid == "")
				throw InvalidParameter("uuid");
			CheckName(Field(form, "name"));
			var user = FindUser(uuid) ?? NewUser(uuid);
			SetProfile(user, form);
			return new { user };
		}

		void SetProfile(User user, Dictionary<string, string> form)
		{
			if (form.ContainsKey("name"))
			{
				CheckName(form["name"]);
				user.name = form["name"];
			}
			user.language = Int(form, "language", user.language);
			user.country = Int(form, "country", user.country);
			user.constellation = Int(form, "constellation", user.constellation);
			user.favorite_animal = Int(form, "favorite_animal", user.favorite_animal);
			user.favorite_food = Int(form, "favorite_food", user.favorite_food);
		}

		void CheckName(string name)
		{
			if (string.IsNullOrWhiteSpace(name) || name.Length > 10 || data["ng_words"].AsArray().Any(w => name.Contains((string)w, StringComparison.OrdinalIgnoreCase)))
				throw new ApiError(400, "User_InvalidNameError", "[E1102] invalid name");
		}

		object RegisterBirthMonth(Dictionary<string, string> form)
		{
			var user = Me(form);
			int year = Int(form, "year", 0), month = Int(form, "month", 0);
			if (month < 1 || month > 12 || year < 1900 || year > DateTime.Now.Year)
				throw InvalidParameter("birth month");
			user.birth_year_month = year.ToString("D4") + "-" + month.ToString("D2");
			return new { user.birth_year_month };
		}

		// The masters with each relative banner image_url made a CDN URL.
		JsonNode Masters()
		{
			var masters = data["masters"].DeepClone();
			foreach (var banner in masters["banners"].AsArray())
			{
				string url = (string)banner["image_url"];
				if (!url.StartsWith("http"))
					banner["image_url"] = Url + "/cdn/" + url;
			}
			return masters;
		}

		JsonNode FindStore(string productId)
		{
			return data["masters"]["stores"].AsArray().FirstOrDefault(s => (string)s["product_id"] == productId);
		}

		static JsonNode ParseData(Dictionary<string, string> form)
		{
			try
			{
				return JsonNode.Parse(Field(form, "data")) ?? throw InvalidParameter("data");
			}
			catch (JsonException)
			{
				throw InvalidParameter("data");
			}
		}

		static double Number(JsonNode node)
		{
			if (node == null)
				return 0;
			if (node.GetValueKind() == JsonValueKind.String)
				return double.TryParse((string)node, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var n) ? n : 0;
			return node.GetValue<double>();
		}

		static bool UnderSixteen(User user)
		{
			if (user.birth_year_month.Length != 7)
				return false;
			int months = int.Parse(user.birth_year_month.Substring(0, 4)) * 12 + int.Parse(user.birth_year_month.Substring(5, 2));
			return DateTime.Now.Year * 12 + DateTime.Now.Month - months < 16 * 12;
		}

		object DepositCreate(Dictionary<string, string> form)
		{
			var user = Me(form);
			var d = ParseData(form);
			string productId = d["product_id"]?.ToString();
			int campaignCode = (int)Number(d["campaign_code"]);
			double price = Number(d["price"]);
			if (FindStore(productId) == null)
				throw InvalidParameter("product");
			if (UnderSixteen(user) && user.charge_money_this_month + price > 5000)
				throw new ApiError(400, "DALTALOR_CESAAgeError", "[E3001] monthly limit for minors");
			if (campaignCode != 0 && (Campaign == null || Campaign.code != campaignCode || Campaign.expire <= 0))
				throw new ApiError(400, "Play_ExpiredCampaignError", "[E3002] campaign is over");
			if (user.free_gem + user.paid_gem >= 99999)
				throw new ApiError(400, "User_ResourceOverflowError", "[E3003] too many gems");
			int id = nextTransId++;
			deposits[id] = new Deposit { uuid = user.uuid, product_id = productId, campaign_code = campaignCode, price = price };
			return new { bridgeTransId = id.ToString() };
		}

		object DepositUpdate(Dictionary<string, string> form)
		{
			var user = Me(form);
			int id = (int)Number(ParseData(form)["bridge_trans_id"]);
			if (!deposits.TryGetValue(id, out var deposit) || !deposit.open)
				throw new ApiError(400, "DALTALOR_DepositError", "[E3103] already updated");
			var store = FindStore(deposit.product_id);
			int paid = (int)store["paid_gem"], free = (int)store["free_gem"], coin = (int)store["coin"];
			if (Campaign != null && deposit.campaign_code == Campaign.code)
			{
				var bonus = Campaign.campaign_stores.Find(s => s.store_code == (int)store["code"]);
				if (bonus != null && bonus.expire_count > 0)
				{
					free += bonus.free_gem;
					coin += bonus.coin;
					bonus.expire_count--;
				}
			}
			user.paid_gem += paid;
			user.free_gem += free;
			user.coin += coin;
			user.charge_money_this_month += (int)Math.Round(deposit.price);
			deposit.open = false;
			return new { product = new { paid_gem = paid, free_gem = free, coin }, user = new { user.paid_gem, user.free_gem, user.coin } };
		}
	}
}
