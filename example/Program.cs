using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// The host: starts the game server stand-in on the setting's port, loads the Title scene and
	/// runs frames, reading commands from standard input, one a line:
	///   frames N                       run N frames
	///   tap PATH METHOD [INT]          call a public method of a component of the object at PATH
	///   tap CLASS METHOD               call a public static method (a button outside this code)
	///   set PATH VALUE                 set a Slider, Dropdown or InputField value
	///   load SCENE                     load a scene by name
	///   key escape                     press the back key
	///   beacon JSON | bluetooth STATE | location STATUS    a device event
	///   print                          the active objects with their texts, the URLs opened, the alerts
	/// </summary>
	public static class Program
	{
		public static void Main (string[] args)
		{
			string settings = File.ReadAllText (Path.Combine (AppContext.BaseDirectory, "Resources", "Settings.json"));
			int port = new Uri (LitJson.JsonMapper.ToObject (settings) ["connection_server"].ToString ()).Port;
			using (var server = new GameServer.GameServer (port)) {
				Application.persistentDataPath = Path.Combine (Path.GetTempPath (), "game-example-" + Guid.NewGuid ().ToString ("N"));
				Scenes.Register ();
				// `-- comeback`: this start is a comeback login, for the home's comeback bonus.
				if (Array.IndexOf (args, "comeback") >= 0) {
					server.LoginBonus = GameServer.LoginBonus.Week ("comeback", 3);
				}
				// The store prices the store masters' products, like the real store.
				UnityEngine.Purchasing.StoreCatalogue.SetPrice ("jp.example.gem001", 120m, "¥120", "JPY");
				UnityEngine.Purchasing.StoreCatalogue.SetPrice ("jp.example.gem002", 600m, "¥600", "JPY");
				UnityEngine.Purchasing.StoreCatalogue.SetPrice ("jp.example.gem100", 1200m, "¥1,200", "JPY");
				SceneManager.LoadSceneAsync ("Title");
				Host.RunFrames (60);
				string line;
				while ((line = Console.ReadLine ()) != null) {
					Run (line.Trim ());
				}
			}
			Directory.Delete (Application.persistentDataPath, true);
		}

		private static void Run (string line)
		{
			string[] words = line.Split (new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words [0].StartsWith ("#")) {
				return;
			}
			Console.WriteLine ("> " + line);
			switch (words [0]) {
			case "frames":
				Host.RunFrames (int.Parse (words [1]));
				break;
			case "tap":
				Tap (words [1], words [2]);
				break;
			case "set":
				Set (Host.Find (words [1]), words [2]);
				break;
			case "load":
				SceneManager.LoadSceneAsync (words [1]);
				break;
			case "key":
				Host.PressKey (KeyCode.Escape);
				break;
			case "beacon":
				Android.Java.Beacapp.RaiseBeaconEvent (line.Substring (line.IndexOf (' ') + 1));
				break;
			case "bluetooth":
				Android.Java.Bluetooth.SetDeviceState (int.Parse (words [1]));
				break;
			case "location":
				Android.Java.Location.SetDeviceStatus (int.Parse (words [1]));
				break;
			case "print":
				Print ();
				break;
			default:
				Console.WriteLine ("unknown command");
				break;
			}
		}

		private static void Tap (string target, string call)
		{
			string[] parts = call.Split (' ');
			object[] arguments = (parts.Length > 1) ? new object[] { int.Parse (parts [1]) } : new object[0];
			GameObject go = Host.Find (target);
			if (go == null) {
				Type type = AppDomain.CurrentDomain.GetAssemblies ().Select (a => a.GetType (target)).FirstOrDefault (t => t != null);
				MethodInfo method = (type == null) ? null : type.GetMethods (BindingFlags.Public | BindingFlags.Static).FirstOrDefault (m => m.Name == parts [0]);
				if (method == null) {
					Console.WriteLine ("nothing at " + target);
					return;
				}
				method.Invoke (null, method.GetParameters ().Select (p => p.HasDefaultValue ? p.DefaultValue : null).ToArray ());
				return;
			}
			foreach (var component in go.GetComponents<MonoBehaviour> ()) {
				MethodInfo method = component.GetType ().GetMethod (parts [0], BindingFlags.Public | BindingFlags.Instance, null, arguments.Select (a => a.GetType ()).ToArray (), null);
				if (method != null) {
					method.Invoke (component, arguments);
					return;
				}
			}
			Console.WriteLine ("no " + parts [0] + " on " + target);
		}

		private static void Set (GameObject go, string value)
		{
			if (go == null) {
				Console.WriteLine ("nothing there");
			} else if (go.GetComponent<Slider> () != null) {
				go.GetComponent<Slider> ().value = float.Parse (value);
			} else if (go.GetComponent<Dropdown> () != null) {
				go.GetComponent<Dropdown> ().value = int.Parse (value);
			} else if (go.GetComponent<InputField> () != null) {
				go.GetComponent<InputField> ().text = value;
			}
		}

		private static void Print ()
		{
			Console.WriteLine ("scene: " + Host.ActiveScene);
			foreach (GameObject root in Host.Roots) {
				Print (root.transform, 0);
			}
			Console.WriteLine ("urls opened: " + string.Join (", ", Application.OpenedURLs));
			Console.WriteLine ("alerts shown: " + string.Join (", ", Host.Roots.SelectMany (r => r.GetComponentsInChildren<Game.Common.AlertBox> ())
				.Select (a => string.Join (" / ", a.GetComponentsInChildren<Text> ().Select (t => t.text).Where (t => t != "")))));
		}

		private static void Print (Transform transform, int depth)
		{
			if (!transform.gameObject.activeSelf) {
				return;
			}
			Text text = transform.GetComponent<Text> ();
			Selectable selectable = transform.GetComponent<Selectable> ();
			Console.WriteLine (new string (' ', depth * 2) + transform.name
				+ ((text != null) ? " \"" + text.text + "\"" : "")
				+ ((selectable != null && !selectable.interactable) ? " (not interactable)" : "")
				+ ((transform.localScale.x != 1f) ? " (x scale " + transform.localScale.x + ")" : ""));
			foreach (Transform child in transform) {
				Print (child, depth + 1);
			}
		}
	}
}
