/*
 * Wraps PlayerPrefs for the game's settings, storing each bool as the int 1 or 0 and each string
 * as it is.
 */
using UnityEngine;

namespace Core
{
	/// <summary>
	/// The game's settings, kept in PlayerPrefs.
	/// </summary>
	public static class GamePrefs
	{
		public static bool GetBool (string key, bool defaultValue)
		{
			// Any stored int other than 0 reads as true.
			return PlayerPrefs.GetInt (key, defaultValue ? 1 : 0) != 0;
		}

		public static void SetBool (string key, bool value)
		{
			PlayerPrefs.SetInt (key, value ? 1 : 0);
		}

		public static string GetString (string key, string defaultValue)
		{
			return PlayerPrefs.GetString (key, defaultValue);
		}

		public static void SetString (string key, string value)
		{
			PlayerPrefs.SetString (key, value);
		}
	}
}
