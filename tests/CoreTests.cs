/*
 * Tests the game's core managers against the test host, one Fact each. Every test but the last
 * opens a TestGame in a using block, calls a manager, advances frames with Host.RunFrames or
 * Host.RunUntil, and checks the callbacks it has collected into lists. The subjects are scene
 * loading with held activation, HTTP requests through LoaderProxy, the dropdown list's sorting
 * override, ads closing unrewarded, achievement sign-in and reporting, Bluetooth and location
 * state with the permission flag, beacon scanning with event filtering, and collabo reward typing.
 * Timing is part of what is tested: callbacks are often checked as absent before a frame runs and
 * present after it.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Core;
using Game.VO;
using GooglePlayGames;
using UnityEngine;
using Xunit;
using Java = Android.Java;

namespace Game.Tests
{
	public class CoreTests
	{
		[Fact]
		public void LoadLevelHoldsActivationForTheCallbackAndANewLoadStopsTheRunningOne ()
		{
			using (var game = new TestGame ()) {
				var manager = LoadLevelManager.GetInstance;
				var held = new List<AsyncOperation> ();
				// Issued before any frame runs, this Title load stops the GotoHome one, so held
				// ends up with one operation, and releasing it activates Title.
				manager.LoadLevelAsync ("GotoHome", op => held.Add (op));
				manager.LoadLevelAsync ("Title", op => held.Add (op));
				Host.RunFrames (5);
				Assert.Single (held);
				// The scene is loaded but not activated: progress waits at 0.9 and no scene is
				// active yet.
				Assert.Equal (0.9f, held [0].progress);
				Assert.Equal ("", Host.ActiveScene);
				held [0].allowSceneActivation = true;
				Assert.True (Host.RunUntil (() => Host.ActiveScene == "Title", 2));

				// Without a callback the scene activates by itself; GotoTitle then loads Title with its own.
				manager.LoadLevelAsync ("GotoTitle");
				Assert.True (Host.RunUntil (() => Host.ActiveScene == "GotoTitle", 3));
				Assert.True (Host.RunUntil (() => Host.ActiveScene == "Title", 10));
				// The instance found after two scene changes is the same object, so the manager
				// outlives the scenes it loads.
				Assert.Same (manager, LoadLevelManager.GetInstance);

				AsyncOperation added = null;
				manager.LoadLevelAdditiveAsync ("Stage", op => added = op);
				// An additive load reports back with progress 1, so its activation is not held;
				// the active scene stays Title and the Title object is still there.
				Assert.True (Host.RunUntil (() => added != null, 5));
				Assert.Equal (1f, added.progress);
				Assert.Equal ("Title", Host.ActiveScene);
				Assert.NotNull (Host.Find ("Title"));
			}
		}

		[Fact]
		public void LoaderProxyGetsOverHttpAndReportsFailedRequests ()
		{
			using (var game = new TestGame ()) {
				// Binding to port 0 picks a free port, and stopping the listener at once leaves a
				// port that refuses connections.
				var listener = new TcpListener (IPAddress.Loopback, 0);
				listener.Start ();
				int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
				listener.Stop ();
				string text = null;
				var failed = new List<string> ();
				var proxy = LoaderProxy.getInstance;
				// Three requests go out in one frame: the cdn page succeeds, the unknown api path
				// fails with 404, and the closed port fails to connect.
				proxy.sendRequest (game.Server.Url + "/cdn/page.html", www => text = www.text, www => failed.Add ("cdn"));
				proxy.sendRequest (game.Server.Url + "/api/nothing", www => failed.Add ("ok?"), www => failed.Add ("404"));
				proxy.sendRequest ("http://127.0.0.1:" + closedPort + "/", www => failed.Add ("ok?"), www => failed.Add ("refused"));
				Host.RunFrames (3);
				Assert.Contains ("/cdn/page.html", text);
				// Both failures reach the error callback within three frames, in the order they
				// were sent, and neither reaches the success callback.
				Assert.Equal (new[] { "404", "refused" }, failed.ToArray ());
			}
		}

		[Fact]
		public void DropdownManagerSwitchesOffTheListsSortingOverride ()
		{
			using (var game = new TestGame ()) {
				var dropdown = new GameObject ("Dropdown");
				dropdown.AddComponent<DropdownManager> ();
				// The manager runs a frame before the list exists, so it must catch a "Dropdown
				// List" child added later and turn that canvas's overrideSorting off on the
				// following frame.
				Host.RunFrames (1);
				var list = new GameObject ("Dropdown List");
				list.transform.SetParent (dropdown.transform);
				var canvas = list.AddComponent<Canvas> ();
				canvas.overrideSorting = true;
				Host.RunFrames (1);
				Assert.False (canvas.overrideSorting);
			}
		}

		[Fact]
		public void AdMobClosesAdsUnrewardedOnTheNextUpdate ()
		{
			using (var game = new TestGame ()) {
				var closed = new List<bool> ();
				// The close callback does not run inside ShowInterstitial; it comes on a later
				// frame with false, and the rewarded video also closes unrewarded.
				AdMobManager.getInstance.ShowInterstitial (r => closed.Add (r));
				Assert.Empty (closed);
				Host.RunFrames (1);
				AdMobManager.getInstance.ShowRewardBasedVideo (r => closed.Add (r));
				Host.RunFrames (3);
				Assert.Equal (new[] { false, false }, closed.ToArray ());
				Assert.False (AdMobManager.getInstance.IsRewardBasedVideoLoaded ());
			}
		}

		[Fact]
		public void AchievementsSignInLoadsTheListedOnesAndReportsOnlineOnly ()
		{
			using (var game = new TestGame ()) {
				// Clears the platform state before two achievements are listed; only the first of
				// them ends up in the manager's list.
				PlayGamesPlatform.ResetStandIn ();
				PlayGamesPlatform.AddAchievement ("CgkI6rWZiqYLEAIQDQ", 40, true);
				PlayGamesPlatform.AddAchievement ("other", 10, false);
				var manager = AchievementManager.getInstance;
				var results = new List<string> ();
				// Reported before sign-in, this answers false within the first frame, while both
				// Authenticate calls are still pending.
				manager.ReportProgress ("CgkI6rWZiqYLEAIQBw", r => results.Add ("signed out " + r));
				manager.Authenticate (r => results.Add ("first " + r));
				manager.Authenticate (r => results.Add ("second " + r));
				Host.RunFrames (1);
				Assert.True (manager.IsLoggedIn ());
				Assert.Equal (new[] { "signed out False" }, results.ToArray ());
				Host.RunFrames (3);
				// The player is signed in after one frame, but the first Authenticate callback
				// comes only some frames later, and the second call's callback never appears.
				Assert.Equal (new[] { "signed out False", "first True" }, results.ToArray ());
				// Reads the private dictionary by reflection: the listed id carries 40 percent and
				// the hidden flag from the platform, and the other id is left out.
				var listed = (Dictionary<string, AchievementManager.AchievementData>)typeof (AchievementManager).GetField ("m_achievementDict", BindingFlags.NonPublic | BindingFlags.Instance).GetValue (manager);
				Assert.True (listed ["CgkI6rWZiqYLEAIQDQ"].percentCompleted == 40 && listed ["CgkI6rWZiqYLEAIQDQ"].hidden);
				Assert.False (listed.ContainsKey ("other"));

				Application.internetReachability = NetworkReachability.NotReachable;
				// Offline, the report answers false at once, before any frame, so results[2] is
				// checked straight away; the online report answers true one frame later.
				manager.ReportProgress ("CgkI6rWZiqYLEAIQBw", r => results.Add ("offline " + r));
				Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
				manager.ReportProgress ("CgkI6rWZiqYLEAIQBw", 50.0, r => results.Add ("online " + r));
				Assert.Equal ("offline False", results [2]);
				Host.RunFrames (1);
				Assert.Equal ("online True", results [3]);
				double reported = 0;
				// The platform's own record for the id holds the 50.0 that was reported.
				Social.LoadAchievements (all => reported = System.Array.Find (all, a => a.id == "CgkI6rWZiqYLEAIQBw").percentCompleted);
				Host.RunFrames (1);
				Assert.Equal (50.0, reported);

				manager.ShowAchievementsUI ();
				// ShowAchievementsUI is called once signed in and once after SignOut; the second
				// call signs the player in again, and the platform counts the UI as shown once.
				manager.SignOut (r => results.Add ("sign out " + r));
				Assert.False (manager.IsLoggedIn ());
				manager.ShowAchievementsUI ();
				Host.RunFrames (3);
				Assert.True (manager.IsLoggedIn ());
				Assert.Equal (1, PlayGamesPlatform.AchievementsUIShown);
				Assert.Equal ("sign out True", results [4]);

				// From index 5 on, only the failed sign-in appears, answering false.
				manager.SignOut ();
				PlayGamesPlatform.SignInFails = true;
				manager.Authenticate (r => results.Add ("failed " + r));
				Host.RunFrames (3);
				Assert.Equal (new[] { "failed False" }, results.GetRange (5, results.Count - 5).ToArray ());
			}
		}

		[Fact]
		public void BluetoothAndLocationFollowTheDeviceAndKeepThePermissionFlag ()
		{
			using (var game = new TestGame ()) {
				Java.Device.ResetStandIn ();
				Java.Bluetooth.SetDeviceState (0);
				Java.Location.SetDeviceStatus (2);
				int heard = 0;
				// Bluetooth adds 1 to heard and location adds 10, so the 11 after the device
				// changes means each callback fired exactly once.
				Core.Bluetooth.Initialize (() => heard++);
				Core.Location.Initialize (() => heard += 10);
				Assert.Equal (Core.Bluetooth.State.Off, Core.Bluetooth.GetState ());
				Assert.True (Core.Location.IsStatusOff ());
				Java.Bluetooth.SetDeviceState (1);
				Java.Location.SetDeviceStatus (3);
				Assert.Equal (11, heard);
				Assert.Equal (Core.Bluetooth.State.On, Core.Bluetooth.GetState ());
				Assert.Equal (Core.Location.Status.Authorized, Core.Location.GetStatus ());
				Assert.False (Core.Location.IsStatusOff ());
				Core.Bluetooth.Settings ();
				Assert.Equal (1, Java.Bluetooth.SettingsOpened);

				// The first Settings only asks for the permission (the dialog shows) and keeps the flag.
				Core.Location.Settings ();
				Assert.Null (Java.Location.LastSettings);
				// The first Settings call stores 1 under MdPermissionRequest; the next call opens
				// the application settings, and once the status is set back to 2 the call opens
				// the location settings.
				Assert.Equal (1, PlayerPrefs.GetInt ("MdPermissionRequest"));
				Core.Location.Settings ();
				Assert.Equal ("application", Java.Location.LastSettings);
				Java.Location.SetDeviceStatus (2);
				Core.Location.Settings ();
				Assert.Equal ("location", Java.Location.LastSettings);

				PlayerPrefs.DeleteKey ("MdPermissionRequest");
				Java.Location.RequestPermissionResult = true;
				// A granted request returns true and leaves the flag unset, and a refused one
				// returns false and stores 1; with the permission not granted and the request
				// denied, even a true result gives false and the status reads off.
				Assert.True (Core.Location.RequestPermission ());
				Assert.False (PlayerPrefs.HasKey ("MdPermissionRequest"));
				Java.Location.RequestPermissionResult = false;
				Assert.False (Core.Location.RequestPermission ());
				Assert.Equal (1, PlayerPrefs.GetInt ("MdPermissionRequest"));
				Java.Location.PermissionGranted = false;
				Java.Location.RequestForPermissionDenied = true;
				Java.Location.RequestPermissionResult = true;
				Assert.False (Core.Location.RequestPermission ());
				Assert.True (Core.Location.IsStatusOff ());
			}
		}

		[Fact]
		public void BeaconManagerScansAfterTheUpdateAndPassesOnlyShopEvents ()
		{
			using (var game = new TestGame ()) {
				Java.Device.ResetStandIn ();
				var manager = BeaconManager.getInstance;
				var shops = new List<string> ();
				Java.BuildVersion.SDK_INT = 17;
				// The start at SDK 17 is refused, yet the callback given here is the one that
				// later receives S1, because the start at SDK 23 passes null.
				Assert.False (manager.StartBeacapp (id => shops.Add (id)));
				Java.BuildVersion.SDK_INT = 22;
				// SDK 22 passes the device check without location use, and SDK 23 needs location.
				Assert.True (BeaconManager.IsEnabledDevice () && !BeaconManager.IsLocationUsed ());
				Java.BuildVersion.SDK_INT = 23;
				Assert.True (BeaconManager.IsLocationUsed ());

				Assert.True (manager.StartBeacapp (null));
				// StartBeacapp returns true at once, but scanning starts only after the next
				// frame.
				Assert.False (manager.IsScanning () || Java.Beacapp.Scanning);
				Host.RunFrames (1);
				Assert.True (manager.IsScanning () && Java.Beacapp.Scanning);
				// Only the event whose action is jbcp_custom_key_value passes its shop_id on; the
				// jbcp_open_url event is dropped even though it carries a shop_id too.
				Java.Beacapp.RaiseBeaconEvent ("{\"event_id\":7,\"action_data\":{\"action\":\"jbcp_custom_key_value\",\"key_values\":{\"shop_id\":\"S1\"}},\"triggers\":[{\"beacons\":[{\"major\":1,\"minor\":2}],\"type\":{\"region\":true}}]}");
				Java.Beacapp.RaiseBeaconEvent ("{\"event_id\":8,\"action_data\":{\"action\":\"jbcp_open_url\",\"key_values\":{\"shop_id\":\"S2\"}}}");
				Assert.Equal (new[] { "S1" }, shops.ToArray ());

				Assert.True (manager.StopBeacapp ());
				Assert.False (Java.Beacapp.Scanning);
				// A restart, like a start, scans again only after a frame, and ClearActivationData
				// leaves the manager not scanning.
				Assert.True (manager.RestartBeacapp ());
				Host.RunFrames (1);
				Assert.True (Java.Beacapp.Scanning);
				manager.ClearActivationData ();
				Assert.False (manager.IsScanning ());

				// Empty keys give INVALID_ACTIVATION_KEY, and on the Windows editor platform
				// startScan answers NOT_SUPPOTED_PLATFORM.
				Assert.Equal (BeacappBinding.BeacappResponceCode.INVALID_ACTIVATION_KEY, BeacappBinding.initializeBeacapp_ ("", ""));
				Application.platform = RuntimePlatform.WindowsEditor;
				Assert.Equal (BeacappBinding.BeacappResponceCode.NOT_SUPPOTED_PLATFORM, BeacappBinding.startScan_ ());
			}
		}

		[Fact]
		public void CollaboRewardTakesTheTypeOfItsOwnMasterOnly ()
		{
			// With no master the type reads LotteryTicket; a master with code 6, which differs
			// from the reward's 5, is ignored, and only the code 5 master sets FreeGem.
			var reward = new CollaboRewardVO (new CollaboRewardVO.Data { code = 5, coin = 100 });
			Assert.Equal (CollaboRewardMasterVO.RewardType.LotteryTicket, reward.GetRewardType ());
			reward.SetCollaboRewardMaster (new CollaboRewardMasterVO (new CollaboRewardMasterVO.Data { code = 6, reward_type = (int)CollaboRewardMasterVO.RewardType.Coin }));
			Assert.Equal (CollaboRewardMasterVO.RewardType.LotteryTicket, reward.GetRewardType ());
			reward.SetCollaboRewardMaster (new CollaboRewardMasterVO (new CollaboRewardMasterVO.Data { code = 5, reward_type = (int)CollaboRewardMasterVO.RewardType.FreeGem }));
			Assert.Equal (CollaboRewardMasterVO.RewardType.FreeGem, reward.GetRewardType ());
		}
	}
}
