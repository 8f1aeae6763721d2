// Stand-in for the Java side of the Beacapp beacon SDK binding (androidBeacappBinding): key check, event update, scanning, and beacon events the host or a test raises.
using System.Collections.Generic;
using UnityEngine;

namespace Android.Java
{
	public static class Beacapp
	{
		public const string DeviceId = "beacapp-device-0001";
		public static bool AlreadyNewest;
		public static bool Scanning { get; private set; }
		static AndroidJavaProxy s_updateListener, s_shouldUpdateListener, s_fireListener;

		internal static void Reset()
		{
			AlreadyNewest = false;
			Scanning = false;
			s_updateListener = s_shouldUpdateListener = s_fireListener = null;
		}

		public static int initializeBeacapp(object context, string requestToken, string secretKey)
		{
			return string.IsNullOrEmpty(requestToken) || string.IsNullOrEmpty(secretKey) ? 1000 : 0;
		}

		public static string getDeviceId() { return DeviceId; }
		public static void setUpdateEventsListener(AndroidJavaProxy listener) { s_updateListener = listener; }
		public static void setShouldUpdateEventsListener(AndroidJavaProxy listener) { s_shouldUpdateListener = listener; }
		public static void setFireEventListener(AndroidJavaProxy listener) { s_fireListener = listener; }

		// Asks shouldUpdate on the next frame, then reports the finished update (code 0).
		public static int startUpdateEvents()
		{
			var should = s_shouldUpdateListener;
			var update = s_updateListener;
			Host.Post(() => {
				if (should != null)
				{
					var map = new JavaMap();
					map.entries["alreadyNewest"] = new JavaBoolean(AlreadyNewest);
					should.Invoke("shouldUpdate", new AndroidJavaObject(map));
				}
				if (update != null)
					update.Invoke("onFinished", new AndroidJavaObject(new UpdateResult()));
			});
			return 0;
		}

		public static int startScan() { Scanning = true; return 0; }
		public static int stopScan() { Scanning = false; return 0; }
		public static int setAdditionalLog(string log) { return 0; }
		public static int sendCustomLog(string log) { return 0; }
		public static int clearActivationData() { Scanning = false; return 0; }

		// A beacon event reaching the device: handed to the fire listener as JSON text while scanning.
		public static void RaiseBeaconEvent(string json)
		{
			if (Scanning && s_fireListener != null)
				s_fireListener.Invoke("fireEvent", new AndroidJavaObject(new EventData { json = json }));
		}

		public class JavaMap
		{
			internal readonly Dictionary<object, object> entries = new Dictionary<object, object>();
			public object get(object key) { object v; return entries.TryGetValue(key, out v) ? v : null; }
		}

		public class JavaBoolean
		{
			readonly bool m_value;
			public JavaBoolean(bool value) { m_value = value; }
			public bool booleanValue() { return m_value; }
		}

		public class UpdateResult
		{
			public int getCode() { return 0; }
		}

		public class EventData
		{
			internal string json;
			public string toString() { return json; }
		}
	}
}
