/*
 * Walks the start of the game from the Title scene: the agreement popups and name entry for a new
 * user, server errors during registration, the user check for a registered user, and the back key
 * on alerts. StartRegistered, which TitleButtonsTests also uses, writes a stored user and both
 * agreement flags to prefs and then restarts, so the second StartTitle reads them the way a
 * relaunch would. Popups are driven by calling their handlers, and results are read from the
 * server's users and requests, from prefs and from the active scene.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Core;
using Game.Common;
using Game.Model;
using Game.View.Common;
using Game.View.TitleParts;
using Xunit;

namespace Game.Tests
{
	public class TitleStartTests
	{
		/// <summary>
		/// The title of a user registered on the server and kept on the device, terms agreed.
		/// </summary>
		internal static GameServer.User StartRegistered (TestGame game)
		{
			game.StartTitle ();
			var user = game.Server.AddUser ("Taro");
			// Only id, uuid and tag_name are set in the stored UserVO.Data JSON. The game reads
			// this key after the restart below.
			PlayerPrefs.SetString (RootProxy.DbName + ".User", LitJson.JsonMapper.ToJson (new Game.VO.UserVO.Data { id = user.id, uuid = user.uuid, tag_name = user.tag_name }));
			GamePrefs.SetBool ("TitleScene.AgreedGuidelines", true);
			GamePrefs.SetBool ("TitleScene.AgreedEndUserLicense", true);
			// Restart clears objects and statics but keeps prefs and the data path, so the next
			// StartTitle sees a stored, agreed user.
			game.Restart ();
			game.StartTitle ();
			return user;
		}

		/// <summary>
		/// Runs a frame first so a new alert exists, and returns null while none is shown.
		/// </summary>
		static string Alert ()
		{
			Host.RunFrames (1);
			Text message = TestGame.Find<Text> ("Title/Popups/AlertBox/Message");
			return (message == null) ? null : message.text;
		}

		static void EnterName (string name)
		{
			// Sets the field's text directly, then calls OK as a tap would.
			TestGame.Find<InputField> ("Title/Popups/InputName/Name").text = name;
			TestGame.Find<InputName> ("Title/Popups/InputName").OnOk ();
		}

		[Fact]
		public void ANewUserWalksFromTheGuidelinesToTheGotoHomeScene ()
		{
			using (var game = new TestGame ()) {
				game.StartTitle ().OnGameStart ();
				// Agreeing stores its pref and closes Guidelines; after the frame, EndUserLicense
				// is the popup shown.
				TestGame.Find<Guidelines> ("Title/Popups/Guidelines").OnAgree ();
				Host.RunFrames (1);
				Assert.True (GamePrefs.GetBool ("TitleScene.AgreedGuidelines", false));
				Assert.Null (Host.Find ("Title/Popups/Guidelines"));
				var license = TestGame.Find<EndUserLicense> ("Title/Popups/EndUserLicense");
				license.OnTerms ();
				license.OnPrivacy ();
				// Terms opens the pages/3/ja path and privacy the plain path, and each link also
				// adds its own WebViewWindow, two in all.
				Assert.Equal (new[] { game.Server.Url + "/cdn/pages/3/ja/terms.html", game.Server.Url + "/cdn/pages/privacy.html" }, Application.OpenedURLs);
				Assert.Equal (2, Host.Find ("Title/Popups").GetComponentsInChildren<WebViewWindow> ().Length);
				license.OnAgree ();
				Host.RunFrames (1);
				Assert.True (GamePrefs.GetBool ("TitleScene.AgreedEndUserLicense", false));
				// Index 1 in both dropdowns leads the server to record language 1 and country 2.
				TestGame.Find<Dropdown> ("Title/Popups/InputName/Language").value = 1;
				TestGame.Find<Dropdown> ("Title/Popups/InputName/Country").value = 1;
				EnterName ("King");
				Assert.True (Host.RunUntil (() => Loading.GetCurrentSource () != null, 60));
				// The scene waits for the curtain's close animation (0.5 s).
				int frames = 0;
				// Incrementing frames in each evaluation counts the frames until GotoHome.
				// Requiring at least 30 matches the 0.5 s close animation at 60 frames a second.
				Assert.True (Host.RunUntil (() => ++frames > 0 && Host.ActiveScene == "GotoHome", 600));
				Assert.True (frames >= 30);
				var user = game.Server.Users.Single ();
				Assert.Equal (new object[] { "King", 1, 2 }, new object[] { user.name, user.language, user.country });
				Assert.Equal (user.uuid, RootProxy.GetInstance.GetUserProxy ().GetUUID ());
				// After registration the localization follows the chosen language, in which
				// COUNTRY_1 reads Japan.
				Assert.Equal ("Japan", Utils.GetLocalizationString ("COUNTRY_1"));
			}
		}

		[Fact]
		public void ARejectedNameShowsItsAlertOtherErrorsTheCommonWindowAndTheUserTriesAgain ()
		{
			using (var game = new TestGame ()) {
				// Both agreements are preset, so OnGameStart goes straight to name input after one
				// frame.
				GamePrefs.SetBool ("TitleScene.AgreedGuidelines", true);
				GamePrefs.SetBool ("TitleScene.AgreedEndUserLicense", true);
				game.StartTitle ().OnGameStart ();
				Host.RunFrames (1);
				// The server rejects this name, which gives its own message rather than the
				// communication error.
				EnterName ("admin");
				Assert.True (Host.RunUntil (() => Alert () != null, 60));
				Assert.Equal ("この名前は使えません。別の名前を入力してください。", Alert ());
				TestGame.Find<AlertBox> ("Title/Popups/AlertBox").OnOk ();

				// With maintenance on, registration fails with the common error, the loading
				// screen closes, and no user is created.
				game.Server.Maintenance = true;
				EnterName ("Taro");
				Assert.True (Host.RunUntil (() => Alert () != null, 60));
				Assert.StartsWith ("通信エラー", Alert ());
				Assert.False (NowLoading.IsOpen ());
				Assert.Empty (game.Server.Users);
				TestGame.Find<AlertBox> ("Title/Popups/AlertBox").OnOk ();

				game.Server.Maintenance = false;
				// InputName stays open through both alerts, so the retry with maintenance off
				// registers the user.
				EnterName ("Taro");
				Assert.True (Host.RunUntil (() => Host.ActiveScene == "GotoHome", 600));
				Assert.Equal ("Taro", game.Server.Users.Single ().name);
			}
		}

		[Fact]
		public void ARegisteredUsersTapChecksTheUserOnceAndGoesToGotoHomeAFailedCheckGoesBackToTitle ()
		{
			using (var game = new TestGame ()) {
				StartRegistered (game);
				// During maintenance the user check fails with the download-failure alert, and the
				// new-user popups never open.
				game.Server.Maintenance = true;
				TestGame.Find<Game.Scene.TitleScene> ("Title").OnGameStart ();
				Assert.True (Host.RunUntil (() => Alert () != null, 60));
				Assert.Equal ("データのダウンロードに失敗しました。", Alert ());
				Assert.Null (Host.Find ("Title/Popups/Guidelines"));
				Assert.Null (Host.Find ("Title/Popups/InputName"));

				game.Server.Maintenance = false;
				TestGame.Find<AlertBox> ("Title/Popups/AlertBox").OnOk ();
				// The wait also checks the version text, so the reloaded Title has finished its
				// setup before it is tapped.
				Assert.True (Host.RunUntil (() => Host.ActiveScene == "GotoTitle", 60));
				Assert.True (Host.RunUntil (() => Host.ActiveScene == "Title" && (TestGame.Find<Text> ("Title/Version").text ?? "").StartsWith ("Version"), 600));
				var title = TestGame.Find<Game.Scene.TitleScene> ("Title");
				// Two taps before loading starts and one during it still send a single check, so
				// the count is two including the failed one.
				title.OnGameStart ();
				title.OnGameStart ();
				Assert.True (Host.RunUntil (() => Loading.GetCurrentSource () != null, 60));
				title.OnGameStart ();
				Assert.True (Host.RunUntil (() => Host.ActiveScene == "GotoHome", 600));
				// Requests is read under the server's Gate lock.
				lock (game.Server.Gate) {
					Assert.Equal (2, game.Server.Requests.Count (r => r == "/api/users/check"));
				}
			}
		}

		[Fact]
		public void TheBackKeyOnAnOkAlertDoesWhatOkDoes ()
		{
			using (var game = new TestGame ()) {
				StartRegistered (game);
				game.Server.Maintenance = true;
				TestGame.Find<Game.Scene.TitleScene> ("Title").OnGameStart ();
				Assert.True (Host.RunUntil (() => Alert () != null, 60));
				game.Server.Maintenance = false;
				// Escape on this OK alert acts as OK and reloads through GotoTitle.
				Host.PressKey (KeyCode.Escape);
				Assert.True (Host.RunUntil (() => Host.ActiveScene == "GotoTitle", 60));
				Assert.True (Host.RunUntil (() => Host.ActiveScene == "Title" && (TestGame.Find<Text> ("Title/Version").text ?? "").StartsWith ("Version"), 600));

				// The quit alert's back key only closes it; the start goes on from there.
				Host.PressKey (KeyCode.Escape);
				Assert.Equal ("アプリを終了しますか？", Alert ());
				// The second Escape closes the quit alert without quitting, and the game can still
				// start afterwards.
				Host.PressKey (KeyCode.Escape);
				Assert.Null (Alert ());
				Assert.False (Application.QuitCalled);
				TestGame.Find<Game.Scene.TitleScene> ("Title").OnGameStart ();
				Assert.True (Host.RunUntil (() => Host.ActiveScene == "GotoHome", 600));
			}
		}
	}
}
