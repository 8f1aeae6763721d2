using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// The game as the example runs it: the scenes of example/Scenes, a game server of the test's
	/// own with the connection setting pointed at it, and a fresh persistent data path.
	/// </summary>
	public sealed class TestGame : IDisposable
	{
		private static bool s_scenesRegistered;
		private static Dictionary<FieldInfo, object> s_initialStatics;

		public GameServer.GameServer Server = new GameServer.GameServer (0);

		public TestGame ()
		{
			if (!s_scenesRegistered) {
				Example.Scenes.Register ();
				s_scenesRegistered = true;
			}
			Application.persistentDataPath = Path.Combine (Path.GetTempPath (), "game-tests-" + Guid.NewGuid ().ToString ("N"));
			Facebook.Unity.FB.ResetStandIn ();
			GooglePlayGames.PlayGamesPlatform.ResetStandIn ();
			Android.Java.Device.ResetStandIn ();
			UnityEngine.Purchasing.StoreCatalogue.Clear ();
			Restart ();
		}

		/// <summary>
		/// Like a new start of the app: no objects, the game's statics as at load, the data on the
		/// device kept.
		/// </summary>
		public void Restart ()
		{
			Host.Reset ();
			if (s_initialStatics == null) {
				s_initialStatics = new Dictionary<FieldInfo, object> ();
				foreach (Type type in typeof (Game.Scene.BaseScene).Assembly.GetTypes ()) {
					if (type.ContainsGenericParameters) {
						continue;
					}
					RuntimeHelpers.RunClassConstructor (type.TypeHandle);
					foreach (FieldInfo field in type.GetFields (BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) {
						if (!field.IsLiteral && !field.IsInitOnly) {
							s_initialStatics [field] = field.GetValue (null);
						}
					}
				}
			}
			foreach (var initial in s_initialStatics) {
				initial.Key.SetValue (null, initial.Value);
			}
			Game.Common.GameUrls.SetConnectionServerUrl (Server.Url + "/connection");
		}

		public void LoadScene (string name)
		{
			SceneManager.LoadSceneAsync (name);
			Assert.True (Host.RunUntil (() => Host.ActiveScene == name, 600), name + " was not loaded");
		}

		/// <summary>
		/// Starts at the Title scene and runs until its InitParams has shown the version.
		/// </summary>
		public Game.Scene.TitleScene StartTitle ()
		{
			LoadScene ("Title");
			Assert.True (Host.RunUntil (() => Find<UnityEngine.UI.Text> ("Title/Version").text != null && Find<UnityEngine.UI.Text> ("Title/Version").text.StartsWith ("Version"), 600));
			return Find<Game.Scene.TitleScene> ("Title");
		}

		public static T Find<T> (string path) where T : class
		{
			GameObject go = Host.Find (path);
			return (go == null) ? null : go.GetComponent<T> ();
		}

		public void Dispose ()
		{
			Host.Reset ();
			Server.Dispose ();
			if (Directory.Exists (Application.persistentDataPath)) {
				Directory.Delete (Application.persistentDataPath, true);
			}
		}
	}
}
