/*
 * Drives the Title scene's buttons and checks what each one leaves behind: files in the persistent
 * data path, requests and user fields on the local game server, opened URLs, the active scene,
 * popups and alerts. Each test builds its own TestGame in a using block, which gives it a fresh
 * data path, server and statics and removes them again on dispose. Tests that need a registered
 * user go through TitleStartTests.StartRegistered, which restarts the game once before returning
 * at the Title. Popups are found by their path under Title/Popups and driven by calling their
 * handlers directly once a frame has let them appear.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Core;
using Game.Common;
using Game.Model;
using Game.Scene;
using Game.View.Common;
using Xunit;

namespace Game.Tests
{
	public class TitleButtonsTests
	{
		static TitleScene Title ()
		{
			return TestGame.Find<TitleScene> ("Title");
		}

		/// <summary>
		/// Runs one frame before the lookup so that a popup opened by the previous call exists. It
		/// returns null while no AlertBox message is present, which is the condition the RunUntil
		/// calls poll on.
		/// </summary>
		static string Alert ()
		{
			Host.RunFrames (1);
			Text message = TestGame.Find<Text> ("Title/Popups/AlertBox/Message");
			return (message == null) ? null : message.text;
		}

		/// <summary>
		/// File.ReadAllText throws if the game never wrote the page, and that exception fails the
		/// test.
		/// </summary>
		static string Page (string name)
		{
			return File.ReadAllText (Path.Combine (Application.persistentDataPath, name));
		}

		[Fact]
		public void RecoveryResetsTheBundlesAndReloadsThroughGotoTitle ()
		{
			using (var game = new TestGame ()) {
				TitleStartTests.StartRegistered (game);
				// The header file stands for cached bundles in the download save folder, so its
				// removal shows that recovery cleared that folder.
				string saved = DownloadProxy.GetDownlodFileSavePath () + "header";
				Directory.CreateDirectory (Path.GetDirectoryName (saved));
				File.WriteAllText (saved, "{}");
				// OnRecovery only opens the Recovery popup. The frame lets it appear before the
				// popup's own OnRecovery confirms.
				Title ().OnRecovery ();
				Host.RunFrames (1);
				TestGame.Find<Game.View.TitleParts.Recovery> ("Title/Popups/Recovery").OnRecovery ();
				Assert.False (File.Exists (saved));
				// Recovery reloads through the GotoTitle scene, which then loads Title again.
				Assert.True (Host.RunUntil (() => Host.ActiveScene == "GotoTitle", 60));
				Assert.True (Host.RunUntil (() => Host.ActiveScene == "Title", 600));
			}
		}

		[Fact]
		public void ChangeOfDevicePostsTheUuidToTheBridgeAndTakesTheUserOverOnClose ()
		{
			using (var game = new TestGame ()) {
				var user = game.Server.AddUser ("Taro");
				// The user exists only on the server and the device stores none, so the title
				// writes and opens the update page rather than the registration page.
				game.StartTitle ().OnChangeDevice ();
				Assert.Equal ("file://" + Path.Combine (Application.persistentDataPath, "change_device_update.html"), Application.OpenedURLs [0]);
				string page = Page ("change_device_update.html");
				Assert.Contains ("action=\"" + game.Server.Url + "/bridge/android/backup_update\"", page);
				// Group 1 is empty when the hidden UUID field is missing, so the equality below
				// fails rather than throwing.
				string uuid = Regex.Match (page, "name=\"UUID\" value=\"([^\"]+)\"").Groups [1].Value;
				Assert.Equal (RootProxy.GetInstance.GetUserProxy ().GetUUID (), uuid);
				// What the web page does: posts the UUID with the tag name the user types in.
				var post = UnityEngine.Networking.UnityWebRequest.Post (game.Server.Url + "/bridge/android/backup_update", new Dictionary<string, string> { { "UUID", uuid }, { "tag_name", user.tag_name } });
				// The server links the posted UUID to the user with that tag name, which the check
				// of user.uuid confirms.
				post.SendWebRequest ();
				Assert.True (Host.RunUntil (() => post.isDone, 60));
				Assert.Equal (uuid, user.uuid);
				Host.RunFrames (1);
				// Closing the web view after the post makes the game recover the linked user and
				// reach GotoHome holding the server's id.
				TestGame.Find<WebViewWindow> ("Title/Popups/WebViewWindow").OnClose ();
				Assert.True (Host.RunUntil (() => Host.ActiveScene == "GotoHome", 600));
				Assert.Equal (user.id, RootProxy.GetInstance.GetUserProxy ().GetUser ().GetId ());

				// Now registered: the registration page with its UUID, and closing recovers nothing.
				game.Restart ();
				game.StartTitle ().OnChangeDevice ();
				Assert.Contains ("action=\"" + game.Server.Url + "/bridge/android/backup_reg\"", Page ("change_device_reg.html"));
				Assert.Contains ("value=\"" + uuid + "\"", Page ("change_device_reg.html"));
				// Counts the recovery requests before closing, so the equality after five frames
				// proves that closing the registration page sent none.
				int recoveries = game.Server.Requests.Count (r => r == "/api/users/recovery");
				TestGame.Find<WebViewWindow> ("Title/Popups/WebViewWindow").OnClose ();
				Host.RunFrames (5);
				Assert.Equal (recoveries, game.Server.Requests.Count (r => r == "/api/users/recovery"));
				Assert.Equal ("Title", Host.ActiveScene);
			}
		}

		[Fact]
		public void SupportPostsTheTagNameAndItsKeywordAFailureOnlyClosesTheLoading ()
		{
			using (var game = new TestGame ()) {
				game.StartTitle ().OnQuery ();
				// Without a registered user OnQuery opens nothing: after three frames neither the
				// loading screen nor a web view remains.
				Host.RunFrames (3);
				Assert.False (NowLoading.IsOpen ());
				Assert.Null (Host.Find ("Title/Popups/WebViewWindow"));

				var user = TitleStartTests.StartRegistered (game);
				Title ().OnQuery ();
				Assert.True (Host.RunUntil (() => Host.Find ("Title/Popups/WebViewWindow") != null, 60));
				Assert.False (NowLoading.IsOpen ());
				string page = Page ("support.html");
				Assert.Contains ("action=\"" + game.Server.Url + "/support\"", page);
				Assert.Contains ("name=\"tagname\" value=\"" + user.tag_name + "\"", page);
				// k is the lower-case hex MD5 of the UTF-8 tag name (32 characters), computed here
				// the same way for the comparison.
				string md5 = System.Convert.ToHexString (System.Security.Cryptography.MD5.HashData (System.Text.Encoding.UTF8.GetBytes (user.tag_name))).ToLower ();
				Assert.Contains ("name=\"k\" value=\"" + md5 + "\"", page);
				Assert.Equal ("file://" + Path.Combine (Application.persistentDataPath, "support.html"), Application.OpenedURLs [0]);
			}
		}

		[Fact]
		public void DataDownloadLoadsTheListedCommonBundlesOnYesAndNothingOnNo ()
		{
			using (var game = new TestGame ()) {
				game.StartTitle ();
				Host.RunFrames (10);
				string path = DownloadProxy.GetDownlodFileSavePath ();
				// Deleting the save folder drops the bundles loaded during the title start, so the
				// checks below see only what the download writes.
				Directory.Delete (path, true);
				Title ().OnDownloadData ();
				Host.RunFrames (1);
				// No closes the window without downloading, and sound/bgm is still absent five
				// frames later.
				TestGame.Find<DataDownloadWindow> ("Title/Popups/DataDownloadWindow").OnNo ();
				Host.RunFrames (5);
				Assert.Null (Host.Find ("Title/Popups/DataDownloadWindow"));
				Assert.False (File.Exists (path + "sound/bgm"));

				Title ().OnDownloadData ();
				Host.RunFrames (1);
				TestGame.Find<DataDownloadWindow> ("Title/Popups/DataDownloadWindow").OnYes ();
				// Yes opens the loading screen within the same call, and the download ends when
				// the screen closes.
				Assert.True (NowLoading.IsOpen ());
				Assert.True (Host.RunUntil (() => !NowLoading.IsOpen (), 600));
				Assert.True (File.Exists (path + "sound/bgm"));
				// Only the listed common bundles arrive: cat/cat01 and the header stay absent,
				// while the font bundle's LoadedFont pref is set.
				Assert.False (File.Exists (path + "cat/cat01"));
				Assert.False (File.Exists (path + "header"));
				Assert.True (GamePrefs.GetBool ("LoadedFont." + LocalizeText.GetFontAssetbundleName (), false));
			}
		}

		[Fact]
		public void FacebookLoginLinksTheUserAndLogoutUnlinks ()
		{
			using (var game = new TestGame ()) {
				FB.ResetStandIn ();
				var user = TitleStartTests.StartRegistered (game);
				Title ().OnLogIn ();
				// The buttons swap once login has finished and the server has stored
				// FB.LocalUserId as the user's facebook_id.
				Assert.True (Host.RunUntil (() => Host.Find ("Title/LogoutButton").activeSelf, 60));
				Assert.False (Host.Find ("Title/LoginButton").activeSelf);
				Assert.Equal (FB.LocalUserId, user.facebook_id);
				Assert.False (NowLoading.IsOpen ());

				Title ().OnLogOut ();
				Assert.True (Host.RunUntil (() => Host.Find ("Title/LoginButton").activeSelf, 60));
				Assert.False (Host.Find ("Title/LogoutButton").activeSelf);
				// Logout clears the id on the server to an empty string and logs out of FB.
				Assert.Equal ("", user.facebook_id);
				Assert.False (FB.IsLoggedIn);
			}
		}

		[Fact]
		public void FacebookFailuresShowTheirAlertAndRestoreTheButtons ()
		{
			using (var game = new TestGame ()) {
				FB.ResetStandIn ();
				var user = TitleStartTests.StartRegistered (game);
				// A failing FB login gives an alert whose OK leaves the login button shown and no
				// loading screen open.
				FB.LoginFails = true;
				Title ().OnLogIn ();
				Assert.True (Host.RunUntil (() => Alert () != null, 60));
				TestGame.Find<AlertBox> ("Title/Popups/AlertBox").OnOk ();
				Assert.True (Host.Find ("Title/LoginButton").activeSelf);
				Assert.False (NowLoading.IsOpen ());

				FB.LoginFails = false;
				// Here FB login succeeds, but with maintenance on the link request fails with the
				// communication error, and facebook_id stays empty.
				game.Server.Maintenance = true;
				Title ().OnLogIn ();
				Assert.True (Host.RunUntil (() => Alert () != null, 60));
				Assert.StartsWith ("通信エラー", Alert ());
				Assert.True (Host.Find ("Title/LoginButton").activeSelf);
				Assert.False (Host.Find ("Title/LogoutButton").activeSelf);
				Assert.Equal ("", user.facebook_id);
				Assert.False (NowLoading.IsOpen ());
				FB.ResetStandIn ();
			}
		}

		[Fact]
		public void TheBackKeyClosesAPopupFirstThenAsksToQuit ()
		{
			using (var game = new TestGame ()) {
				game.StartTitle ().OnDownloadData ();
				Host.RunFrames (1);
				// The first Escape closes the open DataDownloadWindow and raises no alert.
				Host.PressKey (KeyCode.Escape);
				Host.RunFrames (2);
				Assert.Null (Host.Find ("Title/Popups/DataDownloadWindow"));
				Assert.Null (Alert ());
				// With no popup open, Escape asks whether to quit, and Quit is recorded only after
				// OK.
				Host.PressKey (KeyCode.Escape);
				Assert.Equal ("アプリを終了しますか？", Alert ());
				Assert.False (Application.QuitCalled);
				TestGame.Find<AlertBox> ("Title/Popups/AlertBox").OnOk ();
				Assert.True (Application.QuitCalled);
			}
		}
	}
}
