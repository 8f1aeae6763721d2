#if UNITY_ANDROID || UNITY_IOS
using UnityEngine;
#endif // UNITY_ANDROID || UNITY_IOS

namespace Core
{
	public class Location
	{
		public delegate void Callback ();

		public enum Status
		{
			NotDetermined = 0,	
			Restricted = 1,
			Denied = 2,
			Authorized = 3
		}

		private static readonly string s_mdPermissionRequestKey = "MdPermissionRequest";

		private static Callback s_callback;
		#if UNITY_ANDROID
		private static bool s_initialized;
		private static Status s_status = Status.Authorized;

		public static void Initialize (Callback callback)
		{
			s_callback = callback;
			if (s_initialized) {
				return;
			}

			AndroidJavaClass cls_check = new AndroidJavaClass ("com.daltalor.cookinglibs.LocationStatusReceiver");
			cls_check.CallStatic ("register");

			cls_check.CallStatic("setStatusUpdateCallback", new StatusUpdateCallback_Android());

			AndroidJavaClass cls_api = new AndroidJavaClass ("com.daltalor.cookinglibs.Location");
			s_status = (Status)cls_api.CallStatic<int>("getStatus");

			s_initialized = true;
		}

		public static void OnStatusUpdated (int result)
		{
			s_status = (Status)result;
			if (s_callback != null) {
				s_callback();
			}
		}

		public static Status GetStatus ()
		{
			return s_status;
		}

		public static bool IsStatusOff ()
		{
			AndroidJavaClass cls_api = new AndroidJavaClass ("com.daltalor.cookinglibs.Location");
			if (!cls_api.CallStatic<bool> ("hasPermission")) {
				return true;
			}
			return s_status == Status.Restricted || s_status == Status.Denied;
		}

		public static bool IsEnabledSettings ()
		{
			return true;
		}

		public static void Settings ()
		{
			AndroidJavaClass cls_api = new AndroidJavaClass ("com.daltalor.cookinglibs.Location");
			if (!HasPermissionBeenRequestedEvenOnce()&& !cls_api.CallStatic<bool> ("requestPermission"))
			{
                PermissionRequested();
				return;
			}
			if (s_status == Status.Authorized) {
				cls_api.CallStatic("applicationSettings");
			} else {
				cls_api.CallStatic("locationSettings");
			}
		}

		public static bool RequestPermission ()
		{
			AndroidJavaClass cls_api = new AndroidJavaClass ("com.daltalor.cookinglibs.Location");
			if(HasPermissionBeenRequestedEvenOnce()
			   && !cls_api.CallStatic<bool>("hasPermission") 
			   && cls_api.CallStatic<bool>("isRequestForPermissionDenied"))
			{
				return false;
			}
			if (!cls_api.CallStatic<bool> ("requestPermission")) {
				PermissionRequested();
				return false;
			}

			return true;
		}

		private static bool HasPermissionBeenRequestedEvenOnce()
		{
			var beenRequested = PlayerPrefs.GetInt(s_mdPermissionRequestKey, 0);
			return beenRequested != 0;
		}

		private static void PermissionRequested()
		{
			PlayerPrefs.SetInt(s_mdPermissionRequestKey, 1);
		}

		private class StatusUpdateCallback_Android : AndroidJavaProxy
		{
			public StatusUpdateCallback_Android (): base("com.daltalor.cookinglibs.LocationStatusListener")
			{
			}

			public void onReceive (int result)
			{
				Location.OnStatusUpdated(result);
			}
		}
		#endif // UNITY_ANDROID
	}
}
