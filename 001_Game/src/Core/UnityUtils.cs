/*
 * Small static wrappers for network reachability, the Android SDK level read through Java interop,
 * and the persistent data path.
 */
using UnityEngine;

namespace Core
{
	public static class UnityUtils
	{
		public static bool IsOnline ()
		{
			return Application.internetReachability != NetworkReachability.NotReachable;
		}

		public static int GetAndroidApiLevel ()
		{
			return new AndroidJavaClass ("android.os.Build$VERSION").GetStatic<int> ("SDK_INT");
		}

		public static string GetPersistentDataPath ()
		{
			return Application.persistentDataPath;
		}
	}
}
