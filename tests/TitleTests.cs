/*
 * Checks the Title scene's setup for a new user and for a registered one, its fallback when the
 * connection server fails, the first-launch movie, BGM looping and the GotoTitle scene. Each test
 * runs its own TestGame, whose Restart points the connection setting at the test server. That
 * setting is what supplies the hosts asserted here.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Core;
using Game.Model;
using Xunit;

namespace Game.Tests
{
	public class TitleTests
	{
		[Fact]
		public void TitleReachesInitParamsForANewUserThenForARegisteredOne ()
		{
			using (var game = new TestGame ()) {
				game.StartTitle ();
				// The hosts come from the connection server and are built on the test server's
				// URL, with /cdn/ and /cdn/bundles/ below it.
				Assert.Equal (game.Server.Url, RootProxy.ServerHost);
				Assert.Equal (game.Server.Url + "/cdn/", RootProxy.CdnServerHost);
				Assert.Equal (game.Server.Url + "/cdn/bundles/", RootProxy.AssetBundleUrl);
				// With no stored user, recovery and query are disabled, neither login button is
				// shown and the id text is empty.
				Assert.False (TestGame.Find<Button> ("Title/RecoveryButton").interactable);
				Assert.False (TestGame.Find<Button> ("Title/QueryButton").interactable);
				Assert.False (Host.Find ("Title/LoginButton").activeSelf);
				Assert.False (Host.Find ("Title/LogoutButton").activeSelf);
				Assert.Equal ("", TestGame.Find<Text> ("Title/Id").text);
				Assert.Equal ("Version : 1.0.0", TestGame.Find<Text> ("Title/Version").text);
				Assert.Equal ("日本", Utils.GetLocalizationString ("COUNTRY_1"));
				// Forty frames give the title's BGM time to start playing.
				Host.RunFrames (40);
				Assert.True (Host.Find ("BgmDatahome").GetComponent<AudioSource> ().isPlaying);

				var user = game.Server.AddUser ("Taro");
				// The stored language 1 makes COUNTRY_1 resolve to Japan after the restart.
				PlayerPrefs.SetString (RootProxy.DbName + ".User", LitJson.JsonMapper.ToJson (new Game.VO.UserVO.Data { id = user.id, uuid = user.uuid, tag_name = user.tag_name, language = 1 }));
				game.Restart ();
				game.StartTitle ();
				Assert.True (TestGame.Find<Button> ("Title/RecoveryButton").interactable);
				Assert.True (TestGame.Find<Button> ("Title/QueryButton").interactable);
				Assert.True (Host.Find ("Title/LoginButton").activeSelf);
				Assert.Equal ("ID : " + user.tag_name, TestGame.Find<Text> ("Title/Id").text);
				Assert.Equal ("Japan", Utils.GetLocalizationString ("COUNTRY_1"));
			}
		}

		[Fact]
		public void InitParamsRunsWithTheHostsItHasWhenTheConnectionServerFails ()
		{
			using (var game = new TestGame ()) {
				// Overrides the URL that Restart set. The failed fetch leaves ServerHost empty and
				// loads no strings, so the key itself is returned, yet the title still finishes
				// without a loading screen.
				Game.Common.GameUrls.SetConnectionServerUrl (game.Server.Url + "/no_such_page");
				game.StartTitle ();
				Assert.Equal ("", RootProxy.ServerHost);
				Assert.False (Game.Common.NowLoading.IsOpen ());
				Assert.Equal ("COUNTRY_1", Utils.GetLocalizationString ("COUNTRY_1"));
			}
		}

		[Fact]
		public void TheMoviePlaysOnTheFirstLaunchOnly ()
		{
			using (var game = new TestGame ()) {
				game.StartTitle ();
				// The first start plays the movie, and the second start after Restart plays none.
				Assert.Equal (new[] { "tim_170330_v10_vbr_2.mp4" }, Handheld.PlayedMovies);
				game.Restart ();
				game.StartTitle ();
				Assert.Empty (Handheld.PlayedMovies);
			}
		}

		[Fact]
		public void BgmLoopsBackToTheLoopIndex ()
		{
			using (var game = new TestGame ()) {
				game.StartTitle ();
				float[] samples = Enumerable.Range (1, 20).Select (i => (float)i).ToArray ();
				// A mono clip of the samples 1 to 20 at 600 Hz. ResetAssetBundles makes the next
				// load fetch this bundle.
				game.Server.SetBundle ("sound/bgm", "{\"assets/bgm/test.ogg\":{\"audio\":{\"frequency\":600,\"channels\":1,\"samples\":20,\"data\":[" + string.Join (",", samples) + "]}}}");
				Game.Assets.AssetBundlesStorehouse.GetInstance.ResetAssetBundles (null);
				// Index 15 is the loop point, and the block assertion below traces the wrap to it.
				BgmData bgm = BgmData.Create ("test", 15);
				bgm.Play (0.0f);
				Assert.True (Host.RunUntil (() => bgm.GetComponent<AudioSource> () != null && bgm.GetComponent<AudioSource> ().LastBlock != null, 60));
				// Twenty-nine frames later the last block is still silent; the clip's data appears
				// in the following three frames.
				Host.RunFrames (29);
				Assert.True (bgm.GetComponent<AudioSource> ().LastBlock.All (s => s == 0));
				Host.RunFrames (3);
				// 10 samples a frame: 1..10, 11..20, then back to frame 15: 16..20, 16..20.
				Assert.Equal (new float[] { 16, 17, 18, 19, 20, 16, 17, 18, 19, 20 }, bgm.GetComponent<AudioSource> ().LastBlock);

				// With a delay of 1 s, the clip is first pulled a second after Play.
				BgmData late = BgmData.Create ("test", 15);
				float played = Time.realtimeSinceStartup;
				late.Play (1.0f);
				Assert.True (Host.RunUntil (() => late.GetComponent<AudioSource> () != null && late.GetComponent<AudioSource> ().LastBlock != null, 120));
				// The delay is measured on the real-time clock and allows up to 0.1 s of frame
				// slack.
				Assert.InRange (Time.realtimeSinceStartup - played, 1.0f, 1.1f);
			}
		}

		[Fact]
		public void GotoTitleLoadsTheTitleAtOnceWithoutTips ()
		{
			using (var game = new TestGame ()) {
				game.StartTitle ();
				// A loading screen with tips is opened first, so the test can see that GotoTitle
				// loads Title within 10 frames and leaves no loading source.
				Game.Scene.BaseScene.ShowLoading (true, Game.VO.TipsMasterVO.DisplayScene.GotoHome);
				game.LoadScene ("GotoTitle");
				Assert.True (Host.RunUntil (() => Host.ActiveScene == "Title", 10));
				Assert.Null (Game.Common.Loading.GetCurrentSource ());
			}
		}
	}
}
