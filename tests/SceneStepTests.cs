/*
 * Checks the scene steps that load asset bundles and server data before switching scenes, and how
 * the back key is routed to scenes. Register adds a server user and saves it on the device under a
 * key built from RootProxy.DbName. Prepare then restarts to the title and waits for both the user
 * and the home masters, which every loading-scene fact needs before it loads its scene.
 * AssertLoaded compares each bundle's loaded state in the bundle store with the expected value.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Game.Assets;
using Game.Common;
using Game.Model;
using Game.Scene;
using Xunit;

namespace Game.Tests
{
	public class SceneStepTests
	{
		/// <summary>
		/// Minimal scene subclasses that count back-key calls, so the last fact can see which kind
		/// of scene receives Escape.
		/// </summary>
		private class Plain : BaseScene
		{
			public int m_backKeys;

			protected override void OnBackKey ()
			{
				m_backKeys++;
			}
		}

		private class Sub : SubScene
		{
			public int m_backKeys;

			protected override void OnBackKey ()
			{
				m_backKeys++;
			}
		}

		/// <summary>
		/// A user registered on the server and kept on the device.
		/// </summary>
		private static GameServer.User Register (TestGame game)
		{
			game.StartTitle ();
			var user = game.Server.AddUser ("Taro");
			PlayerPrefs.SetString (RootProxy.DbName + ".User", LitJson.JsonMapper.ToJson (new Game.VO.UserVO.Data { id = user.id, uuid = user.uuid, tag_name = user.tag_name }));
			return user;
		}

		/// <summary>
		/// A new start up to the title, then the user and the home masters from the server.
		/// </summary>
		private static void Prepare (TestGame game)
		{
			game.Restart ();
			game.StartTitle ();
			// Both loads run at the same time; the wait ends only when both callbacks have fired,
			// within 60 frames.
			bool user = false, masters = false;
			HomeProxy.GetInstance.LoadUser (() => user = true, null);
			RootProxy.GetInstance.GetMasterProxy ().LoadHomeMasters (() => masters = true);
			Assert.True (Host.RunUntil (() => user && masters, 60));
		}

		private static void AssertLoaded (bool loaded, params string[] names)
		{
			foreach (string name in names) {
				// The bundle name is the assertion message, so a failure names the bundle whose
				// state was wrong.
				Assert.True (AssetBundlesStorehouse.GetInstance.IsLoaded (name) == loaded, name);
			}
		}

		[Fact]
		public void GotoUpgradeLoadsTheShopsBundlesAfterTheCurtainThenActivatesUpgrade ()
		{
			using (var game = new TestGame ()) {
				Register (game);
				Prepare (game);
				game.LoadScene ("GotoUpgrade");
				// Three frames in, the loading tips are showing and the kitchen bundle is not
				// loaded yet, so bundle loading starts only after the curtain is up.
				Host.RunFrames (3);
				Assert.Equal ("お店を改装するとお客さんが増えます。", TestGame.Find<Text> ("Loading/Tips").text);
				AssertLoaded (false, "cafe/kitchen");
				Assert.True (NowLoading.IsOpen ());

				Assert.True (Host.RunUntil (() => Host.ActiveScene == "Upgrade", 600));
				AssertLoaded (true, "cafe/kitchen", "cafe/upgrade_interior", "upgrade_common", "window/collabo_select_level", "md_ui");
				Assert.False (NowLoading.IsOpen ());
			}
		}

		[Fact]
		public void ReloadStageTakesTheBundlesOfTheShopsKindAndOfItsOpenRankingEvent ()
		{
			using (var game = new TestGame ()) {
				var user = Register (game);
				// MD collaboration shop: md_ui, not the level-select or event bundles even with its event open.
				LoadStage (game, user, 3, 3);
				AssertLoaded (true, "sushi/cooking", "md_ui");
				AssertLoaded (false, "window/select_level", "event", "sushi/interior");
				// Collaboration shop, the event open for another shop.
				LoadStage (game, user, 2, 1);
				AssertLoaded (true, "window/collabo_select_level", "window/select_level");
				AssertLoaded (false, "md_ui", "event", "ramen/interior");
				// Normal shop with its event open.
				LoadStage (game, user, 1, 1);
				AssertLoaded (true, "window/select_level", "event", "ranking_event", "cafe/interior", "cafe/upgrade_interior");
				AssertLoaded (false, "md_ui", "window/collabo_select_level");
			}
		}

		private static void LoadStage (TestGame game, GameServer.User user, int shopCode, int eventShopCode)
		{
			// Sets the user's shop and moves the first ranking event to eventShopCode and opens
			// it, under the server's Gate lock as other server-state changes are made; Prepare
			// then restarts so the client fetches these values.
			lock (game.Server.Gate) {
				user.shop_code = shopCode;
				game.Server.MasterRows ["ranking_events"] [0] ["shop_code"] = eventShopCode;
				game.Server.MasterRows ["ranking_events"] [0] ["open"] = true;
			}
			Prepare (game);
			game.LoadScene ("ReloadStage");
			Host.RunFrame ();
			// ReloadStage shows the cooking tips on its first frame and reaches Stage within 600
			// frames.
			Assert.Equal ("注文をよく見て調理しましょう。", TestGame.Find<Text> ("Loading/Tips").text);
			Assert.True (Host.RunUntil (() => Host.ActiveScene == "Stage", 600));
		}

		[Fact]
		public void GotoQuestionnaireLoadsInSequenceThenActivatesAtTheFadesEnd ()
		{
			using (var game = new TestGame ()) {
				Register (game);
				Prepare (game);
				game.LoadScene ("GotoQuestionnaire");
				// By the time the FadeOut object exists, the questionnaire bundle is loaded and
				// both questionnaire requests have been made, masters before state.
				Assert.True (Host.RunUntil (() => Host.Find ("FadeOut") != null, 600));
				AssertLoaded (true, "questionnaire");
				lock (game.Server.Gate) {
					Assert.Equal (new[] { "/api/questionnaires/masters", "/api/questionnaires/state" }, game.Server.Requests.Where (r => r.StartsWith ("/api/questionnaires")));
				}

				// 25 frames into the fade the scene has not switched yet and alpha is between 0.7
				// and 0.99; the switch follows within 10 more frames, at the end of the fade.
				Host.RunFrames (25);
				Assert.Equal ("GotoQuestionnaire", Host.ActiveScene);
				Assert.InRange (TestGame.Find<Image> ("FadeOut").color.a, 0.7f, 0.99f);
				Assert.True (Host.RunUntil (() => Host.ActiveScene == "Questionnaire", 10));
			}
		}

		[Fact]
		public void DownloadSceneShowsTheRateAndTheCountEachFrame ()
		{
			using (var game = new TestGame ()) {
				game.StartTitle ();
				game.LoadScene ("Download");
				var counts = new List<string> ();
				// Records each distinct counter text and, on every frame with a two-part count,
				// checks that the bar's x scale equals done over total, with a total of 0 giving
				// 0; for example, 2 / 3 gives a scale of 2/3.
				Assert.True (Host.RunUntil (() => {
					string count = TestGame.Find<Text> ("Download/Counter").text;
					if (counts.LastOrDefault () != count) {
						counts.Add (count);
					}
					string[] n = count.Split (" / ");
					if (n.Length == 2) {
						Assert.Equal ((n [1] == "0") ? 0f : float.Parse (n [0]) / float.Parse (n [1]), Host.Find ("Download/Bar").transform.localScale.x);
					}
					return count == "3 / 3";
				}, 600));
				// The counter starts empty, shows 0 / 0, then advances one file at a time to 3 /
				// 3.
				Assert.Equal (new[] { "", "0 / 0", "1 / 3", "2 / 3", "3 / 3" }, counts);
				Assert.True (System.IO.File.Exists (DownloadProxy.GetDownlodFileSavePath () + "ui/common"));
			}
		}

		[Fact]
		public void ASubSceneTakesNoBackKeyFromItsWake ()
		{
			using (var game = new TestGame ()) {
				var plain = new GameObject ("Plain").AddComponent<Plain> ();
				var sub = new GameObject ("Sub").AddComponent<Sub> ();
				// Within two frames Escape reaches the plain scene once, while the sub scene's
				// override is never called.
				Host.PressKey (KeyCode.Escape);
				Host.RunFrames (2);
				Assert.Equal (1, plain.m_backKeys);
				Assert.Equal (0, sub.m_backKeys);
			}
		}
	}
}
