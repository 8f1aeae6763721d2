using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Core;
using Game.Common;
using Game.Model;
using Game.VO;
using Game.View.HomeParts;
using Xunit;

namespace Game.Tests
{
	public class HomeTests
	{
		// A registered user who has agreed to the terms taps start on the title, and the game goes
		// through GotoHome to Home.
		private static void StartGame (TestGame game, Action<GameServer.User> setUp = null)
		{
			var user = game.Server.AddUser ("Taro");
			lock (game.Server.Gate) {
				setUp?.Invoke (user);
			}
			PlayerPrefs.SetString (game.Server.Url + ".User", LitJson.JsonMapper.ToJson (new UserVO.Data { id = user.id, uuid = user.uuid, tag_name = user.tag_name }));
			GamePrefs.SetBool ("TitleScene.AgreedGuidelines", true);
			GamePrefs.SetBool ("TitleScene.AgreedEndUserLicense", true);
			game.StartTitle ().OnGameStart ();
			Assert.True (Host.RunUntil (() => Host.ActiveScene == "Home", 1200), "Home was not reached");
		}

		private static AlertBox[] Alerts ()
		{
			return Host.Roots.SelectMany (r => r.GetComponentsInChildren<AlertBox> ()).ToArray ();
		}

		private static string[] Requests (TestGame game)
		{
			lock (game.Server.Gate) {
				return game.Server.Requests.ToArray ();
			}
		}

		[Fact]
		public void GotoHomeActivatesHomeAfterAllItsParts ()
		{
			using (var game = new TestGame ()) {
				// A font file left from an older version is fetched again once.
				string font = LocalizeText.GetFontAssetbundleName ();
				string fontFile = DownloadProxy.GetDownlodFileSavePath () + font;
				Directory.CreateDirectory (Path.GetDirectoryName (fontFile));
				File.WriteAllText (fontFile, "stale");

				StartGame (game);
				// On activation every part has loaded.
				Assert.NotNull (HomeProxy.GetInstance.GetLoginBonus ());
				Assert.Single (HomeProxy.GetInstance.GetProgresses ());
				Assert.True (GamePrefs.GetBool ("LoadedFont." + font, false));
				string[] requests = Requests (game);
				foreach (string path in new[] { "/api/users/me", "/api/progresses", "/api/login_bonus", "/api/ranking_events/check_reward",
					"/api/users/info", "/api/achievements/count", "/api/friends", "/api/play_logs", "/api/rankings/info", "/api/tutorials/cleared",
					"/cdn/bundles/3/" + font, "/cdn/bundles/3/home_pack", "/cdn/bundles/3/banner" }) {
					Assert.Contains (path, requests);
				}
				// The login bonus group ends before the user info group starts.
				Assert.True (Array.IndexOf (requests, "/api/ranking_events/check_reward") < Array.IndexOf (requests, "/api/users/info"));
				Assert.True (Array.IndexOf (requests, "/api/users/me") < Array.IndexOf (requests, "/cdn/bundles/3/home_pack"));
				Assert.Equal ("{}", File.ReadAllText (fontFile));
				Assert.True (GamePrefs.GetBool ("UserSettingKeys.DOWNLOADED_MASTERS", false));
				// The curtain is gone, and a normal login bonus opens no comeback popup.
				Host.RunFrames (2);
				Assert.Null (Loading.GetCurrentSource ());
				Assert.Empty (Host.Find ("Home").GetComponentsInChildren<ComebackLoginBonus> (true));
			}
		}

		[Fact]
		public void GotoHomeFailsWithoutMastersOrUser ()
		{
			using (var game = new TestGame ()) {
				// Offline with masters never initialized.
				Application.internetReachability = NetworkReachability.NotReachable;
				game.LoadScene ("GotoHome");
				Assert.True (Host.RunUntil (() => Alerts ().Length == 1, 60));
				Assert.Equal ("ERROR_DATA_DOWNLOAD_FAILED", Alerts () [0].transform.Find ("Message").GetComponent<Text> ().text);

				// Online, masters that never load: the wait gives up after 120 s.
				game.Restart ();
				game.LoadScene ("GotoHome");
				Host.RunFrames (60 * 119);
				Assert.Empty (Alerts ());
				Assert.True (Host.RunUntil (() => Alerts ().Length == 1, 120));

				// Masters loaded, the user fails: a failure before any earlier run got that far.
				game.Restart ();
				var user = game.Server.AddUser ("Taro");
				PlayerPrefs.SetString (game.Server.Url + ".User", LitJson.JsonMapper.ToJson (new UserVO.Data { id = user.id, uuid = user.uuid, tag_name = user.tag_name }));
				game.StartTitle ();
				RootProxy.GetInstance.GetMasterProxy ().LoadHomeMasters (null);
				Assert.True (Host.RunUntil (() => RootProxy.GetInstance.GetMasterProxy ().IsLoadedHomeMasters (), 60));
				lock (game.Server.Gate) {
					game.Server.Maintenance = true;
				}
				game.LoadScene ("GotoHome");
				Assert.True (Host.RunUntil (() => Alerts ().Length == 1, 120));
				Assert.DoesNotContain ("/api/progresses", Requests (game));

				// After a run that got there, it goes on with what it has.
				GamePrefs.SetBool ("UserSettingKeys.DOWNLOADED_MASTERS", true);
				game.LoadScene ("GotoHome");
				Assert.True (Host.RunUntil (() => Host.ActiveScene == "Home", 600));
				Assert.Contains ("/api/progresses", Requests (game));
			}
		}

		// The slot in the middle of the banner area.
		private static BannerItem Shown ()
		{
			return Host.Find ("Home/Banner/Mask/Slots").GetComponentsInChildren<BannerItem> ().OrderBy (b => Math.Abs (b.transform.position.x)).First ();
		}

		private static void Swipe (params float[] xs)
		{
			foreach (float x in xs) {
				Host.SetPointer (true, new Vector2 (x, 0));
				Host.RunFrame ();
			}
			Host.SetPointer (false, new Vector2 (xs [xs.Length - 1], 0));
			Host.RunFrame ();
		}

		private static bool Sliding ()
		{
			return Host.Find ("Home/Banner/Mask/Slots").GetComponent<iTween> () != null;
		}

		[Fact]
		public void BannersSlideSnapBackAndTap ()
		{
			using (var game = new TestGame ()) {
				StartGame (game);
				Host.RunFrames (5);
				GameObject banner = Host.Find ("Home/Banner");
				// Three banners: a dot each, the first selected, the neighbours beside it, each image loaded.
				Image[] dots = banner.transform.Find ("Counter").GetComponentsInChildren<Image> ();
				Assert.Equal (new[] { "Selected", "NotSelected", "NotSelected" }, dots.Select (d => d.sprite.name));
				Assert.Equal (0, Shown ().GetImageNumber ());
				Assert.Equal (2, TestGame.Find<BannerItem> ("Home/Banner/Mask/Slots/Pre").GetImageNumber ());
				Assert.Equal (1, TestGame.Find<BannerItem> ("Home/Banner/Mask/Slots/Next").GetImageNumber ());
				Assert.All (banner.GetComponentsInChildren<BannerItem> (), b => Assert.Equal (1, b.GetComponent<Image> ().sprite.texture.width));

				// Every 4 s it slides to the left by itself.
				Host.RunFrames (60 * 3);
				Assert.Equal (0, Shown ().GetImageNumber ());
				Assert.True (Host.RunUntil (() => Shown ().GetImageNumber () == 1 && !Sliding (), 120));
				Assert.Equal ("Selected", dots [1].sprite.name);
				Assert.Equal ("NotSelected", dots [0].sprite.name);
				float x = banner.transform.Find ("Mask/Slots").position.x;

				// Under 80 units it snaps back; over, it slides; past a full width, at once.
				Swipe (0, -50);
				Assert.True (Host.RunUntil (() => !Sliding (), 60));
				Assert.Equal (x, banner.transform.Find ("Mask/Slots").position.x, 3);
				Assert.Equal (1, Shown ().GetImageNumber ());
				Swipe (0, -100);
				Assert.True (Host.RunUntil (() => !Sliding (), 60));
				Assert.Equal (2, Shown ().GetImageNumber ());
				Swipe (0, -100, -200);
				Assert.False (Sliding ());
				Assert.Equal (0, Shown ().GetImageNumber ());

				// A press that moved under 10 units is a tap on the banner shown.
				BannerMasterVO tapped = null;
				banner.GetComponent<BannerController> ().SetOnclickBanner (b => tapped = b);
				Swipe (0, -30);
				Shown ().GetComponent<Button> ().onClick.Invoke ();
				Assert.Null (tapped);
				Assert.True (Host.RunUntil (() => !Sliding (), 60));
				Swipe (0, -5);
				Shown ().GetComponent<Button> ().onClick.Invoke ();
				Assert.Equal (1, tapped.GetCode ());
			}
		}

		[Fact]
		public void WithFourBannersATapGivesTheTouchBackForTheNextSwipe ()
		{
			using (var game = new TestGame ()) {
				StartGame (game, user => game.Server.MasterRows ["banners"].AsArray ().Add (System.Text.Json.Nodes.JsonNode.Parse ("{\"code\":4,\"image_url\":\"banners/4.png\"}")));
				Host.RunFrames (5);
				Image[] dots = Host.Find ("Home/Banner/Counter").GetComponentsInChildren<Image> ();
				Assert.Equal (new[] { "Selected", "NotSelected", "NotSelected", "NotSelected" }, dots.Select (d => d.sprite.name));

				// A tap on the banner shown, through the Home scene's handler, then a drag of 110 units.
				Swipe (0);
				Shown ().GetComponent<Button> ().onClick.Invoke ();
				Swipe (0, -110);
				Assert.True (Host.RunUntil (() => !Sliding (), 60));
				Assert.Equal (1, Shown ().GetImageNumber ());
			}
		}

		[Fact]
		public void WithNoBannersHomeOpensWithoutTheBannerSwipe ()
		{
			using (var game = new TestGame ()) {
				StartGame (game, user => game.Server.MasterRows ["banners"].AsArray ().Clear ());
				Host.RunFrames (5);
				Assert.NotNull (Host.Find ("Home/Cat"));
				Assert.Null (Host.Find ("BannerControllerTouchListener"));
			}
		}

		[Fact]
		public void ANewCatAppearsAfterItsEffects ()
		{
			using (var game = new TestGame ()) {
				game.Server.SetBundle ("cat/plain", "{\"assets/cat/plain.prefab\":{\"name\":\"plain\"}}");
				StartGame (game, user => {
					user.cats.Add (new GameServer.Cat { code = 2, asset_bundle = "cat/plain", prefab_path = "assets/cat/plain.prefab", is_new = true });
					user.cats.Add (new GameServer.Cat { code = 3, asset_bundle = "cat/cat01", prefab_path = "assets/cat/cat01.prefab", is_new = false });
				});
				Host.RunFrames (2);
				Cat[] cats = Host.Find ("Home").GetComponentsInChildren<Cat> ();
				Assert.Equal (3, cats.Length);
				Func<int, string, GameObject> at = (i, path) => (cats [i].transform.Find (path) == null) ? null : cats [i].transform.Find (path).gameObject;

				// A new cat: an effect on each Effect_NN, or one at the cat's place; the cat hidden.
				Assert.True (Host.RunUntil (() => at (0, "cat01/Effect_01/GetCatEffect")?.activeSelf == true && at (1, "GetCatEffect")?.activeSelf == true, 120));
				Assert.True (at (0, "cat01/Effect_02/GetCatEffect").activeSelf);
				Assert.False (at (0, "cat01").activeSelf);
				Assert.False (at (1, "plain").activeSelf);
				// One that is not new shows at once, with no effect.
				Assert.True (at (2, "cat01").activeSelf);
				Assert.DoesNotContain (cats [2].GetComponentsInChildren<Transform> (true), t => t.name == "GetCatEffect");

				// The new cats show 0.2 s after their effects.
				Host.RunFrames (10);
				Assert.False (at (0, "cat01").activeSelf);
				Host.RunFrames (3);
				Assert.True (at (0, "cat01").activeSelf);
				Assert.True (at (1, "plain").activeSelf);
			}
		}

		[Fact]
		public void TheComebackBonusShowsItsDaysAndClosesOnATapAfterTodaysEffects ()
		{
			using (var game = new TestGame ()) {
				var bonus = GameServer.LoginBonus.Week ("comeback", 3);
				bonus.rewards [0].received = false;
				bonus.rewards [1].gem = 3;
				lock (game.Server.Gate) {
					game.Server.LoginBonus = bonus;
				}
				StartGame (game);
				Host.RunFrames (2);
				GameObject popup = Host.Find ("Home/Popups/ComebackBonus");
				Func<string, GameObject> at = path => popup.transform.Find (path).gameObject;
				Func<string, string> text = path => at (path).GetComponent<Text> ().text;
				Assert.Equal ("カムバックボーナス 3日目", text ("Title"));

				// A past day not received is marked, a received one checked; coin, gem or both.
				Assert.True (at ("Day1/Missed").activeSelf);
				Assert.False (at ("Day1/Check").activeSelf);
				Assert.Equal ("100", text ("Day1/CoinOnly/Coin"));
				Assert.False (at ("Day1/Both").activeSelf);
				Assert.True (at ("Day2/Check").activeSelf);
				Assert.False (at ("Day2/Missed").activeSelf);
				Assert.Equal (new[] { "200", "3" }, new[] { text ("Day2/Both/Coin"), text ("Day2/Both/Gem") });
				Assert.False (at ("Day2/CoinOnly").activeSelf);
				Assert.False (at ("Day4/Missed").activeSelf || at ("Day4/Check").activeSelf || at ("Day4/Effect1").activeSelf);
				Assert.Equal ("5", text ("Day7/GemOnly/Gem"));
				Assert.False (at ("Day7/CoinOnly").activeSelf);

				// Today's two effects play in turn; a tap before they end is ignored.
				Assert.True (at ("Day3/Effect1").activeSelf);
				Button tap = popup.GetComponent<Button> ();
				tap.onClick.Invoke ();
				Assert.True (Host.RunUntil (() => at ("Day3/Effect2").activeSelf, 90));
				Assert.False (at ("Day3/Effect1").activeSelf);
				tap.onClick.Invoke ();
				Host.RunFrame ();
				Assert.NotNull (Host.Find ("Home/Popups/ComebackBonus"));
				Host.RunFrames (70);
				tap.onClick.Invoke ();
				Assert.Null (Host.Find ("Home/Popups/ComebackBonus"));
			}
		}
	}
}
