/*
 * Drives the gem shop popups end to end against the test server. Ready prices two store products,
 * gives a server user a birth month, stores that user as the local account, restarts the game and
 * loads the home masters; each test then opens the shop with Shop.Start and advances frames.
 * Popups are found by name under Title/Popups, and the tests call their handlers (OnBuyProduct,
 * OnRegister, OnClose) directly. They then check texts, the server user's fields, the products'
 * PlayerPrefs entries and the requests the server saw. Switches on StoreCatalogue, on network
 * reachability and on the server select which failure a test meets.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Game.Common;
using Game.Model;
using Game.View.GemShop;
using Xunit;
using Shop = Game.View.GemShop.GemShop;

namespace Game.Tests
{
	public class GemShopTests
	{
		const string Popups = "Title/Popups/";
		/// <summary>
		/// Read once when the class loads; the birth month tests build their years from it.
		/// </summary>
		static readonly int s_thisYear = DateTime.Now.Year;

		// A user of the server with the given birth month, the title started and the home masters loaded.
		static GameServer.User Ready (TestGame game, string birthYearMonth)
		{
			// The prices are set before the title starts; the gem001 row shows ¥120, and the
			// purchase event later reports 120.
			StoreCatalogue.SetPrice ("jp.example.gem001", 120m, "¥120", "JPY");
			StoreCatalogue.SetPrice ("jp.example.gem002", 600m, "¥600", "JPY");
			game.StartTitle ();
			var user = game.Server.AddUser ("Taro");
			user.birth_year_month = birthYearMonth;
			// Stores the server user as the local account record under RootProxy.DbName + ".User",
			// so after Restart the game runs as that user.
			PlayerPrefs.SetString (RootProxy.DbName + ".User", LitJson.JsonMapper.ToJson (new Game.VO.UserVO.Data { id = user.id, uuid = user.uuid, tag_name = user.tag_name, language = 1 }));
			game.Restart ();
			LoadMasters (game);
			return user;
		}

		static void LoadMasters (TestGame game)
		{
			game.StartTitle ();
			// Asks for the home masters with no callback and waits up to 60 for them; every
			// restart in these tests is followed by this call.
			RootProxy.GetInstance.GetMasterProxy ().LoadHomeMasters (null);
			Assert.True (Host.RunUntil (() => RootProxy.GetInstance.GetMasterProxy ().IsLoadedHomeMasters (), 60));
		}

		static T Popup<T> (string name) where T : class
		{
			return TestGame.Find<T> (Popups + name);
		}

		static string Text (string path)
		{
			return TestGame.Find<Text> (Popups + path).text;
		}

		static string Text (GemPanel panel, string child)
		{
			return panel.transform.Find (child).GetComponent<Text> ().text;
		}

		static GemPanel[] Panels ()
		{
			// The rows come in hierarchy order, and panels[0] is the gem001 row, as the prices
			// asserted show.
			return Host.Find (Popups + "GemShop01/ScrollView/Content").GetComponentsInChildren<GemPanel> ();
		}

		// Runs a few frames, then closes the alert after checking its message.
		static void CloseAlert (string message)
		{
			// The message check needs the alert to be up after these five frames, so the helper
			// also proves the alert appeared.
			Host.RunFrames (5);
			Assert.Equal (message, Text ("GemShopAlert/Message"));
			Popup<GemShopAlert> ("GemShopAlert").OnClose ();
			Host.RunFrames (5);
		}

		[Fact]
		public void TheShopOpensToGemShop01WithTheProductsAndTheCampaign ()
		{
			using (var game = new TestGame ()) {
				Ready (game, "1990-04");
				int opened = 0;
				// The shop shows NowLoading until it opens, then calls the second callback once.
				Shop.Start (null, () => opened++);
				Assert.True (NowLoading.IsOpen ());
				Host.RunFrames (10);
				Assert.False (NowLoading.IsOpen ());
				Assert.Equal (1, opened);
				// The offer timer reads one hour, and 60 frames later one second less, so these
				// tests run at 60 frames a second.
				Assert.Equal ("01:00:00", Text ("GemShop01/OfferTime"));
				Assert.Equal ("Bonus gem campaign", Text ("GemShop01/Campaign/Title"));
				Host.RunFrames (60);
				Assert.Equal ("00:59:59", Text ("GemShop01/OfferTime"));

				// Android and Japan rows that are available: the iOS row and the unavailable one are left out.
				GemPanel[] panels = Panels ();
				Assert.Equal (2, panels.Length);
				// The campaign row shows its extras as base plus bonus, 0+5 gems and 0+100 coins,
				// with one campaign purchase left; later tests see these fall back to the base 0.
				Assert.Equal (new[] { "10", "0+5", "0+100", "あと1回", "¥120" }, new[] { "PaidGem", "FreeGem", "Coin", "Campaign/ExpireCount", "Price" }.Select (c => Text (panels [0], c)));
				Assert.True (panels [0].IsCampaign ());
				Assert.True (panels [0].transform.Find ("Tier1").gameObject.activeSelf);
				Assert.Equal (new[] { "50", "5", "500", "¥600" }, new[] { "PaidGem", "FreeGem", "Coin", "Price" }.Select (c => Text (panels [1], c)));
				Assert.False (panels [1].transform.Find ("Campaign").gameObject.activeSelf);
				Assert.True (panels [1].transform.Find ("Tier2").gameObject.activeSelf);
				Assert.False (panels [1].transform.Find ("Tier1").gameObject.activeSelf);

				var shop01 = Popup<GemShop01> ("GemShop01");
				// The legal notice link opens the fund settlement page and a WebViewWindow popup.
				shop01.OnGemShop02 ();
				Host.RunFrames (2);
				Assert.EndsWith ("/pages/3/fund_settlement_law.html", Application.OpenedURLs.Last ());
				Assert.NotNull (Popup<Game.View.Common.WebViewWindow> ("WebViewWindow"));

				// Closing waits for the loading to end, then asks the campaign again.
				NowLoading.Open ();
				// While NowLoading is open, OnClose leaves the shop open; after NowLoading closes,
				// OnClose closes GemShop01 and asks /api/campaigns/info once more, so the count
				// rises by exactly one.
				shop01.OnClose ();
				Host.RunFrames (2);
				Assert.NotNull (Popup<GemShop01> ("GemShop01"));
				NowLoading.Close ();
				int asked = game.Server.Requests.Count (r => r == "/api/campaigns/info");
				shop01.OnClose ();
				Host.RunFrames (5);
				Assert.Null (Popup<GemShop01> ("GemShop01"));
				Assert.Equal (asked + 1, game.Server.Requests.Count (r => r == "/api/campaigns/info"));
			}
		}

		[Fact]
		public void OpeningFailuresShowTheAlert ()
		{
			using (var game = new TestGame ()) {
				Ready (game, "1990-04");
				// Each failure is set up alone and reset before the next one, and each ends in its
				// own alert.
				StoreCatalogue.CanMakePayments = false;
				Shop.Start ();
				CloseAlert ("この端末では購入できません。");
				StoreCatalogue.CanMakePayments = true;
				Application.internetReachability = NetworkReachability.NotReachable;
				Shop.Start ();
				CloseAlert ("通信に失敗しました。電波の良い所で再度お試しください。");
				Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
				StoreCatalogue.InitializeFailure = InitializationFailureReason.AppNotKnown;
				Shop.Start ();
				CloseAlert ("ストアに接続できませんでした。");
				StoreCatalogue.InitializeFailure = null;
				StoreCatalogue.NeverAnswers = true;
				Shop.Start ();
				// 30 * 60 - 10 = 1790 frames leave no alert, while ten more plus CloseAlert's five
				// show it, so the store wait gives up near 1800 frames, 30 seconds at 60 frames a
				// second.
				Host.RunFrames (30 * 60 - 10);
				Assert.Null (Popup<GemShopAlert> ("GemShopAlert"));
				Host.RunFrames (10);
				CloseAlert ("通信に失敗しました。電波の良い所で再度お試しください。");
				StoreCatalogue.NeverAnswers = false;
				StoreCatalogue.Clear ();
				Shop.Start ();
				CloseAlert ("購入できる商品がありません。");
				Assert.False (NowLoading.IsOpen ());
			}
		}

		[Fact]
		public void ABirthYearAndMonthIsRegisteredThroughGemShop04And05 ()
		{
			using (var game = new TestGame ()) {
				// An empty birth month makes Shop.Start open GemShop04 so that one can be
				// registered.
				var user = Ready (game, "");
				Shop.Start ();
				Host.RunFrames (10);
				var year = TestGame.Find<Dropdown> (Popups + "GemShop04/Year");
				var month = TestGame.Find<Dropdown> (Popups + "GemShop04/Month");
				var register = TestGame.Find<Button> (Popups + "GemShop04/RegisterButton");
				// The year has 102 options and the month 13; month index 0 keeps the button off,
				// and year index 101 is the current year.
				Assert.Equal (102, year.options.Count);
				Assert.Equal (13, month.options.Count);
				Assert.False (register.interactable);
				year.value = 101;
				month.value = 12;
				Assert.Equal (s_thisYear.ToString (), year.options [101].text);
				// The current year with December counts as valid only when it is December now, so
				// a month still to come keeps the button off.
				Assert.Equal (DateTime.Now.Month == 12, register.interactable);
				// Year indices step up one year at a time to 101 for this year, so 1990 sits at
				// 101 − (thisYear − 1990), which is what this expression computes.
				year.value = 1990 - (s_thisYear - 100) + 1;
				Assert.True (register.interactable);
				month.value = 0;
				Assert.False (register.interactable);
				month.value = 4;
				Popup<GemShop04> ("GemShop04").OnRegister ();
				Host.RunFrames (2);
				Assert.Null (Popup<GemShop04> ("GemShop04"));
				Assert.StartsWith ("1990年4月生まれ", Text ("GemShop05/Body"));

				// Back reopens GemShop04 with the values entered.
				Popup<GemShop05> ("GemShop05").OnClose ();
				Host.RunFrames (2);
				Assert.Equal ("1990", TestGame.Find<Dropdown> (Popups + "GemShop04/Year").options [TestGame.Find<Dropdown> (Popups + "GemShop04/Year").value].text);
				Assert.Equal (4, TestGame.Find<Dropdown> (Popups + "GemShop04/Month").value);
				Popup<GemShop04> ("GemShop04").OnRegister ();
				Host.RunFrames (2);

				// A failure shows its alert over GemShop05.
				Application.internetReachability = NetworkReachability.NotReachable;
				// Offline, OnRegister shows the network alert while GemShop05 stays open, so the
				// second OnRegister can succeed and write 1990-04 to the server user.
				Popup<GemShop05> ("GemShop05").OnRegister ();
				CloseAlert ("通信に失敗しました。電波の良い所で再度お試しください。");
				Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
				Popup<GemShop05> ("GemShop05").OnRegister ();
				Host.RunFrames (5);
				Assert.Equal ("1990-04", user.birth_year_month);
				Assert.Null (Popup<GemShop05> ("GemShop05"));
				Popup<GemShop01> ("GemShop01").OnGemShop03 ();
				Host.RunFrames (5);
				// GemShop03 shows the registered month and this month's charge.
				Assert.Equal ("生年月登録情報：1990年　4月　生まれ\n当月の課金額：0円", Text ("GemShop03/Body"));
			}
		}

		[Fact]
		public void AnUnpaidPurchaseShowsTheDeclineAndACancelShowsNothing ()
		{
			using (var game = new TestGame ()) {
				var user = Ready (game, "1990-04");
				Shop.Start ();
				Host.RunFrames (10);
				// With the purchase answer left as it is, the store declines: the alert shows, the
				// shop closes, the server user gets no gems, and the product's PlayerPrefs entry
				// stays at 1001.
				Popup<GemShop01> ("GemShop01").OnBuyProduct (0);
				CloseAlert ("お支払いが承認されませんでした。");
				Assert.Equal (1001, PlayerPrefs.GetInt ("jp.example.gem001", 0));
				Assert.Equal (0, user.paid_gem);
				Assert.Null (Popup<GemShop01> ("GemShop01"));

				// A cancel by the user shows no alert and leaves GemShop01 open with NowLoading
				// closed.
				StoreCatalogue.PurchaseAnswer = PurchaseFailureReason.UserCancelled;
				Shop.Start ();
				Host.RunFrames (10);
				Popup<GemShop01> ("GemShop01").OnBuyProduct (1);
				Host.RunFrames (5);
				Assert.Null (Popup<GemShopAlert> ("GemShopAlert"));
				Assert.NotNull (Popup<GemShop01> ("GemShop01"));
				Assert.False (NowLoading.IsOpen ());
			}
		}

		[Fact]
		public void APaidPurchaseIsCreditedAndConfirmed ()
		{
			using (var game = new TestGame ()) {
				var user = Ready (game, "1990-04");
				int finished = 0;
				Shop.Start (() => finished++);
				Host.RunFrames (10);
				// A null answer lets the store purchase succeed.
				StoreCatalogue.PurchaseAnswer = null;
				Popup<GemShop01> ("GemShop01").OnBuyProduct (0);
				Host.RunFrames (5);
				Assert.Equal ("購入が完了しました。\n有償ジェム：10個\n無償ジェム：5個\nコイン：100枚", Text ("GemShopAlert/Message"));
				var local = RootProxy.GetInstance.GetUserProxy ().GetUser ();
				// After crediting, the local user's gems and coins match the server's, and the
				// product's PlayerPrefs entry is cleared to 0.
				Assert.Equal (new[] { user.paid_gem, user.free_gem, user.coin }, new[] { local.GetPaidGem (), local.GetFreeGem (), local.GetCoin () });
				Assert.Equal (10, user.paid_gem);
				Assert.Equal (120.0, AdProxy.GetPurchaseEvents ().Last ().price);
				Assert.Equal (0, PlayerPrefs.GetInt ("jp.example.gem001", -1));

				// The last campaign purchase of the only campaign product ends the campaign's display.
				Assert.Equal ("あと0回", Text (Panels () [0], "Campaign/ExpireCount"));
				Assert.Equal ("0", Text (Panels () [0], "FreeGem"));
				Assert.False (Host.Find (Popups + "GemShop01/OfferTime").activeSelf);
				// The callback has run once by now, with the result alert still open.
				Assert.Equal (1, finished);
			}
		}

		[Fact]
		public void CreateAndUpdateErrorsAndRecovery ()
		{
			using (var game = new TestGame ()) {
				// The user was born in January, ten years before the current year, and has already
				// paid 4950 this month; buying the 120 product brings up GemShopAgeAlert instead
				// of the purchase, and closing it shows GemShop03.
				var user = Ready (game, (s_thisYear - 10) + "-01");
				user.charge_money_this_month = 4950;
				Shop.Start ();
				Host.RunFrames (10);
				Popup<GemShop01> ("GemShop01").OnBuyProduct (0);
				Host.RunFrames (5);
				Popup<GemShopAgeAlert> ("GemShopAgeAlert").OnClose ();
				Host.RunFrames (5);
				Assert.Equal ("生年月登録情報：" + (s_thisYear - 10) + "年　1月　生まれ\n当月の課金額：4950円", Text ("GemShop03/Body"));

				// Maintenance at the update keeps the purchase pending, through a restart.
				user.charge_money_this_month = 0;
				StoreCatalogue.PurchaseAnswer = null;
				Popup<GemShop01> ("GemShop01").OnBuyProduct (0);
				// Waits until the store purchase has written the product's PlayerPrefs entry, then
				// turns maintenance on under the server's Gate lock so that crediting the purchase
				// fails.
				Assert.True (Host.RunUntil (() => PlayerPrefs.GetInt ("jp.example.gem001", 0) != 0, 30));
				lock (game.Server.Gate) {
					game.Server.Maintenance = true;
				}
				// The alert names code E9001 and the product id, and the server user still has no
				// gems.
				CloseAlert ("購入の反映に失敗しました。通信の良い所でショップを開き直してください。\n(E9001 jp.example.gem001)");
				Assert.Equal (0, user.paid_gem);
				lock (game.Server.Gate) {
					game.Server.Maintenance = false;
				}
				game.Restart ();
				LoadMasters (game);
				int recovered = 0;
				// After the restart, Recover credits the pending 10 paid gems, but it calls its
				// callback only once the result alert is closed; the PlayerPrefs entry then reads
				// 0.
				Shop.Recover (() => recovered++);
				Host.RunFrames (10);
				Assert.Equal (10, user.paid_gem);
				Assert.Equal (0, recovered);
				CloseAlert ("購入が完了しました。\n有償ジェム：10個\n無償ジェム：5個\nコイン：100枚");
				Assert.Equal (1, recovered);
				Assert.Equal (0, PlayerPrefs.GetInt ("jp.example.gem001", -1));
			}
		}

		[Fact]
		public void TheCampaignsEndDropsTheExtrasOnce ()
		{
			using (var game = new TestGame ()) {
				Ready (game, "1990-04");
				lock (game.Server.Gate) {
					// The campaign ends two seconds after the shop opens.
					game.Server.Campaign.expire = 2;
				}
				int finished = 0;
				Shop.Start (() => finished++);
				Host.RunFrames (10);
				Assert.Equal ("00:00:02", Text ("GemShop01/OfferTime"));
				// After 120 frames, two seconds, the campaign block is hidden and the row loses
				// its bonus, with Coin back to 0.
				Host.RunFrames (120);
				Assert.False (Host.Find (Popups + "GemShop01/Campaign").activeSelf);
				Assert.False (Panels () [0].IsCampaign ());
				Assert.Equal ("0", Text (Panels () [0], "Coin"));
				// Another second passes with the callback still at one call.
				Host.RunFrames (60);
				Assert.Equal (1, finished);
			}
		}
	}
}
