/*
 * Drives the title scene's options popup through xUnit facts, each inside its own TestGame that is
 * disposed at the end. Open registers a user through the user proxy, restarts to a fresh title and
 * opens the options, so every fact starts with a user known to both the server and the device. The
 * helpers find popups under Title/Popups, read their texts, close the newest alert and wait for
 * the loading overlay to close. Server failures come from the server's Maintenance flag, offline
 * mode from the internet reachability setting, and Facebook login failures from FB.LoginFails,
 * which the Facebook fact resets in a finally block.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Core;
using Facebook.Unity;
using Game.Common;
using Game.Lib;
using Game.Model;
using Game.View.Common;
using Xunit;

namespace Game.Tests
{
	public class OptionTests
	{
		/// <summary>
		/// Prefix of every popup path the helpers look up; the options and the popups they open all
		/// sit under the title scene's Popups object.
		/// </summary>
		const string Popups = "Title/Popups/";
		/// <summary>
		/// Localization key of the communication error; facts compare alerts with its localized
		/// text from Utils.GetLocalizationString, not with the key itself.
		/// </summary>
		const string CommError = "ERROR_2_TSUSHINERAGAHASSEISHIMASHITATSUSHINKANKYONOYOITOKORODESAIDOSETSUZOKUOTAMESHITEMITEKUDASAI";

		// A user registered on the server, then the title of a new start, and the options opened.
		static GameServer.User Open (TestGame game)
		{
			game.StartTitle ();
			bool registered = false;
			// Registers through the client's proxy and waits up to 60 frames for the success
			// callback; the fixed UUID is what FindUser uses at the end to return the server's
			// record.
			RootProxy.GetInstance.GetUserProxy ().UserRegistration ("uuid-option", new Game.VO.UserVO.Info { name = "Taro" }, () => registered = true, null);
			Assert.True (Host.RunUntil (() => registered, 60));
			// Restart followed by StartTitle opens the options on a fresh title that already has
			// the registered user.
			game.Restart ();
			game.StartTitle ();
			Option.ShowOption ();
			Host.RunFrames (1);
			// Returns the server's record of the user; facts change its fields to set what later
			// server calls return, or read them to see what the client sent.
			return game.Server.FindUser ("uuid-option");
		}

		static Option01 Options ()
		{
			// Returns null once the options have been closed, which the volume fact relies on
			// after OnClose.
			return TestGame.Find<Option01> (Popups + "NewOption_01");
		}

		static string Text (string path)
		{
			return TestGame.Find<Text> (Popups + path).text;
		}

		// The message of the newest alert, which is then closed.
		static string TakeAlert ()
		{
			// Last picks the newest of several stacked alerts; OnOk closes it, and one frame lets
			// the close take effect before the next lookup.
			AlertBox alert = Host.Find ("Title/Popups").GetComponentsInChildren<AlertBox> ().Last ();
			string message = alert.transform.Find ("Message").GetComponent<Text> ().text;
			alert.OnOk ();
			Host.RunFrames (1);
			return message;
		}

		static void RunUntilLoaded ()
		{
			// Waits up to 60 frames for the loading overlay to close, which is when the server
			// call a fact started has finished and its alert or popup is in place.
			Assert.True (Host.RunUntil (() => !NowLoading.IsOpen (), 60));
		}

		[Fact]
		public void ShowOptionOpensOnceWithTheStoredFacebookState ()
		{
			using (var game = new TestGame ()) {
				Open (game);
				// A second ShowOption while the options are already open must not add another
				// popup, as Assert.Single checks.
				Option.ShowOption ();
				Host.RunFrames (1);
				Assert.Single (Host.Find ("Title").GetComponentsInChildren<Option01> ());
				Assert.Equal ("サインイン", Text ("NewOption_01/FacebookButton/Text"));

				Options ().OnClose ();
				bool linked = false;
				// Linking Facebook on the server between two openings shows that the button label
				// follows the stored link state each time the options open.
				RootProxy.GetInstance.GetUserProxy ().RequestLinkFacebook ("1", "http://picture", () => linked = true, null);
				Assert.True (Host.RunUntil (() => linked, 60));
				Option.ShowOption ();
				Host.RunFrames (1);
				Assert.Equal ("サインアウト", Text ("NewOption_01/FacebookButton/Text"));
			}
		}

		[Fact]
		public void VolumesFollowTheSlidersAndAreSavedOnClose ()
		{
			using (var game = new TestGame ()) {
				Open (game);
				Slider bgm = TestGame.Find<Slider> (Popups + "NewOption_01/BgmSlider");
				Slider se = TestGame.Find<Slider> (Popups + "NewOption_01/SeSlider");
				// Default volumes are BGM 0.4 and SE 1, shown in tenths, so 0.4 reads 4/10 and 1
				// reads 10/10.
				Assert.Equal (0.4f, bgm.value);
				Assert.Equal (1f, se.value);
				Assert.Equal ("4/10", Text ("NewOption_01/BgmVolume"));
				Assert.Equal ("10/10", Text ("NewOption_01/SeVolume"));

				bgm.value = 0.5f;
				se.value = 0f;
				Assert.Equal ("5/10", Text ("NewOption_01/BgmVolume"));
				Assert.Equal ("0/10", Text ("NewOption_01/SeVolume"));
				// Moving a slider applies its volume at once, to the BGM audio source and to the
				// SE config, before anything is saved.
				Assert.Equal (0.5f, Host.Find ("BgmDatahome").GetComponent<AudioSource> ().volume);
				Assert.Equal (0f, SoundManager.getInstance.m_config.seVolume);
				bgm.value = 1f;
				Assert.Equal ("10/10", Text ("NewOption_01/BgmVolume"));

				Options ().OnClose ();
				Host.RunFrames (1);
				Assert.Null (Options ());
				// A restart after closing shows that closing saved the values: the new run reads
				// BGM 1 and SE 0.
				game.Restart ();
				Assert.Equal (1f, SoundManager.getInstance.GetBgmVolume ());
				Assert.Equal (0f, SoundManager.getInstance.m_config.seVolume);
			}
		}

		[Fact]
		public void ProfileIsCheckedShownAndUpdatedOnTheServer ()
		{
			using (var game = new TestGame ()) {
				var user = Open (game);
				user.name = "Hanako";
				user.country = 2;
				// Counters for the language-changed and profile callbacks; they must stay 0
				// through the failed submissions and end at exactly 1 after the successful one.
				int updatedLanguage = 0, upgradedProfile = 0;
				Option.SetUpdatedLanguage (() => updatedLanguage++);
				Option.OnProfile (() => upgradedProfile++);
				RunUntilLoaded ();
				Host.RunFrames (1);
				Assert.Equal ("Hanako", TestGame.Find<InputField> (Popups + "InputName/Name").text);
				Dropdown country = TestGame.Find<Dropdown> (Popups + "InputName/Country");
				Assert.Equal (3, country.options.Count);
				// Country code 2 from the server is shown as index 1 of the dropdown's three
				// entries.
				Assert.Equal (1, country.value);
				Assert.Equal (3, TestGame.Find<Dropdown> (Popups + "InputName/FavoriteFood").options.Count);

				var input = TestGame.Find<Game.View.TitleParts.InputName> (Popups + "InputName");
				// A name the server refuses gets its own alert, while a server in maintenance gets
				// the communication error; neither changes the server's name or fires the profile
				// callback.
				TestGame.Find<InputField> (Popups + "InputName/Name").text = "admin";
				input.OnOk ();
				RunUntilLoaded ();
				Assert.Equal ("この名前は使えません。別の名前を入力してください。", TakeAlert ());
				game.Server.Maintenance = true;
				TestGame.Find<InputField> (Popups + "InputName/Name").text = "Jiro";
				input.OnOk ();
				RunUntilLoaded ();
				Assert.Equal (Utils.GetLocalizationString (CommError), TakeAlert ());
				Assert.Equal ("Hanako", user.name);
				Assert.Equal (0, upgradedProfile);

				game.Server.Maintenance = false;
				TestGame.Find<Dropdown> (Popups + "InputName/Language").value = 1;
				input.OnOk ();
				// The English text already shows right after OK, before the server call finishes,
				// so choosing language 1 switches localization immediately.
				Assert.Equal ("Sign in", Utils.GetLocalizationString ("COMMON_19_SAININ"));
				RunUntilLoaded ();
				Host.RunFrames (1);
				Assert.Equal ("Jiro", user.name);
				Assert.Equal (1, user.language);
				Assert.Null (Host.Find (Popups + "InputName"));
				Assert.Equal (1, updatedLanguage);
				Assert.Equal (1, upgradedProfile);
			}
		}

		[Fact]
		public void FacebookSignsInAndLinksThenUnlinks ()
		{
			using (var game = new TestGame ()) {
				var user = Open (game);
				// The finally block resets the FB class's static state, so a failure here cannot
				// leave LoginFails or a login in place for other facts.
				try {
					FB.LoginFails = true;
					Options ().OnFB ();
					RunUntilLoaded ();
					Assert.Equal (Utils.GetLocalizationString (CommError), TakeAlert ());
					Assert.Equal ("サインイン", Text ("NewOption_01/FacebookButton/Text"));
					FB.LoginFails = false;

					Options ().OnFB ();
					RunUntilLoaded ();
					// A successful sign-in links the server account to FB's local user ID and
					// picture URL.
					Assert.Equal (FB.LocalUserId, user.facebook_id);
					Assert.Equal (FB.LocalPictureUrl, user.picture_url);
					Assert.Equal ("サインアウト", Text ("NewOption_01/FacebookButton/Text"));

					// Pressed while linked, the button signs out: the server's ID becomes empty
					// and FB is logged out.
					Options ().OnFB ();
					RunUntilLoaded ();
					Assert.Equal ("", user.facebook_id);
					Assert.False (FB.IsLoggedIn);
					Assert.Equal ("サインイン", Text ("NewOption_01/FacebookButton/Text"));
				} finally {
					FB.ResetStandIn ();
				}
			}
		}

		[Fact]
		public void GemHistoryShowsTheServersGems ()
		{
			using (var game = new TestGame ()) {
				var user = Open (game);
				user.free_gem = 30;
				user.paid_gem = 12;
				// While the server is in maintenance, gem history ends with neither the history
				// popup nor an alert.
				game.Server.Maintenance = true;
				Options ().OnGem ();
				RunUntilLoaded ();
				Assert.Null (Host.Find (Popups + "PurchaseHistory"));
				Assert.Null (Host.Find (Popups + "AlertBox"));

				game.Server.Maintenance = false;
				Options ().OnGem ();
				RunUntilLoaded ();
				Assert.Equal ("12", Text ("PurchaseHistory/PaidGem"));
				Assert.Equal ("30", Text ("PurchaseHistory/FreeGem"));
				// The server's counts are also written to the local user record, not only
				// displayed.
				var local = RootProxy.GetInstance.GetUserProxy ().GetUser ();
				Assert.Equal (30, local.GetFreeGem ());
				Assert.Equal (12, local.GetPaidGem ());
			}
		}

		[Fact]
		public void OtherPagesOpenInWebViews ()
		{
			using (var game = new TestGame ()) {
				var user = Open (game);
				Options ().OnOther ();
				Host.RunFrames (1);
				Option02 other = TestGame.Find<Option02> (Popups + "NewOption_02");
				other.OnUserPolicy ();
				other.OnCredit ();
				other.OnCopyright ();
				string cdn = game.Server.Url + "/cdn/pages/3/";
				Assert.Equal (new[] { cdn + "ja/terms.html", cdn + "credits.html", cdn + "copyrights.html" }, Application.OpenedURLs);
				Assert.Equal (3, Host.Find ("Title/Popups").GetComponentsInChildren<WebViewWindow> ().Length);

				other.OnHelp ();
				RunUntilLoaded ();
				// Help writes a support page to persistent data and opens it as a file URL; the
				// page posts to the server's support endpoint with the user's tag name filled in.
				string path = Path.Combine (Application.persistentDataPath, "support.html");
				Assert.Equal ("file://" + path, Application.OpenedURLs.Last ());
				string html = File.ReadAllText (path);
				Assert.Contains ("action=\"" + game.Server.Url + "/support\"", html);
				Assert.Contains ("name=\"tagname\" value=\"" + user.tag_name + "\"", html);
			}
		}

		[Fact]
		public void OfflineProfileOpensLocallyAndFacebookAndGemsGoBackToTheTitle ()
		{
			using (var game = new TestGame ()) {
				Open (game);
				// Offline, the profile popup opens from local data without the loading overlay,
				// while Facebook and gems each show the offline message.
				Application.internetReachability = NetworkReachability.NotReachable;
				Options ().OnProfile ();
				Assert.NotNull (Host.Find (Popups + "InputName"));
				Assert.False (NowLoading.IsOpen ());

				Options ().OnFB ();
				Options ().OnGem ();
				AlertBox[] alerts = Host.Find ("Title/Popups").GetComponentsInChildren<AlertBox> ();
				Assert.Equal (2, alerts.Length);
				Assert.All (alerts, a => Assert.Equal (GameUtils.GetOfflineModeErrorMessage (), a.transform.Find ("Message").GetComponent<Text> ().text));
				Assert.Null (Host.Find (Popups + "PurchaseHistory"));
				// Confirming the second offline alert takes the game back through GotoTitle within
				// 120 frames.
				alerts [1].OnOk ();
				Assert.True (Host.RunUntil (() => Host.ActiveScene == "GotoTitle", 120));
			}
		}
	}
}
