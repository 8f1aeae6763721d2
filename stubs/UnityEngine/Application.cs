// Stand-in for the Unity engine: Application, PlayerPrefs, Handheld, Input, Time, Debug, Mathf and enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum RuntimePlatform { OSXEditor, WindowsEditor, IPhonePlayer, Android, LinuxPlayer }
	public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
	public enum KeyCode { None, Escape, Return, Space }

	public static class Application
	{
		// Stand-in-only: what OpenURL and Quit were asked to do.
		public static readonly List<string> OpenedURLs = new List<string>();
		public static bool QuitCalled;

		/// <summary>
		/// Settable here and Android by default; in Unity the platform is read-only and reflects
		/// where the player runs.
		/// </summary>
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-standin");
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static string version { get; set; } = "1.0.0";

		/// <summary>
		/// Only records the URL; Unity opens it in the system browser.
		/// </summary>
		public static void OpenURL(string url) { OpenedURLs.Add(url); }

		/// <summary>
		/// Only sets QuitCalled; Unity shuts the player down.
		/// </summary>
		public static void Quit() { QuitCalled = true; }
	}

	// In memory, kept in <persistentDataPath>/PlayerPrefs.json.
	public static class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		internal static string loadedFrom;
		static Store store;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Store S
		{
			get
			{
				if (loadedFrom != Application.persistentDataPath)
				{
					loadedFrom = Application.persistentDataPath;
					// Prefs live in a JSON file under persistentDataPath, unlike Unity, which uses
					// the platform's own preference store.
					store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
				}
				return store;
			}
		}

		static void Set<T>(Dictionary<string, T> dict, string key, T value)
		{
			DeleteKey(key);
			dict[key] = value;
			Save();
		}

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return S.ints.TryGetValue(key, out var v) ? v : defaultValue; }
		public static void SetInt(string key, int value) { Set(S.ints, key, value); }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return S.floats.TryGetValue(key, out var v) ? v : defaultValue; }
		public static void SetFloat(string key, float value) { Set(S.floats, key, value); }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return S.strings.TryGetValue(key, out var v) ? v : defaultValue; }
		public static void SetString(string key, string value) { Set(S.strings, key, value); }
		public static bool HasKey(string key) { return S.ints.ContainsKey(key) || S.floats.ContainsKey(key) || S.strings.ContainsKey(key); }

		public static void DeleteKey(string key)
		{
			S.ints.Remove(key);
			S.floats.Remove(key);
			S.strings.Remove(key);
			Save();
		}

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(S));
		}
	}

	public static class Handheld
	{
		// Stand-in-only: the movies asked for.
		public static readonly List<string> PlayedMovies = new List<string>();

		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
		{
			// Plays nothing and always reports success; Unity shows the movie.
			PlayedMovies.Add(path);
			return true;
		}
	}

	public static class Input
	{
		public static bool GetKeyDown(KeyCode key) { return Host.keysDown.Contains(key); }

		// The pointer (button 0 only) as the host set it before the frame: Down and Up in the first frame of a change.
		public static bool GetMouseButtonDown(int button) { return button == 0 && Host.pointerDown && !Host.pointerWasDown; }
		public static bool GetMouseButton(int button) { return button == 0 && Host.pointerDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && !Host.pointerDown && Host.pointerWasDown; }
		public static Vector3 mousePosition { get { return Host.pointer; } }
	}

	// Simulated time: a fixed step of 1/60 s a frame.
	public static class Time
	{
		/// <summary>
		/// Fixed at 1/60 s, unlike Unity, which measures each real frame.
		/// </summary>
		public static float deltaTime { get { return 1f / 60f; } }
		public static float time { get { return (float)Host.Now; } }
		public static float realtimeSinceStartup { get { return (float)Host.Now; } }
		public static int frameCount { get { return Host.frameCount; } }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
	}

	public static class Mathf
	{
		public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }
		public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
	}
}
