// Stand-in for the Java side of the Android plug-ins the game calls (Bluetooth and Location of com.daltalor.cookinglibs, the Beacapp SDK binding, UnityPlayer, Build.VERSION); device state the host or a test changes.
using System.Collections.Generic;
using UnityEngine;

namespace Android.Java
{
	public static class Device
	{
		// Java class name -> the C# class standing in for it.
		internal static readonly Dictionary<string, System.Type> Classes = new Dictionary<string, System.Type>
		{
			{ "com.daltalor.cookinglibs.BluetoothStateReceiver", typeof(BluetoothStateReceiver) },
			{ "com.daltalor.cookinglibs.Bluetooth", typeof(Bluetooth) },
			{ "com.daltalor.cookinglibs.LocationStatusReceiver", typeof(LocationStatusReceiver) },
			{ "com.daltalor.cookinglibs.Location", typeof(Location) },
			{ "beacapp.jp.co.allatix.unitypluginandroidbeacapp.androidBeacappBinding", typeof(Beacapp) },
			{ "com.unity3d.player.UnityPlayer", typeof(UnityPlayer) },
			{ "android.os.Build$VERSION", typeof(BuildVersion) },
		};

		public static void ResetStandIn()
		{
			BluetoothStateReceiver.s_registered = false;
			BluetoothStateReceiver.s_listener = null;
			Bluetooth.s_state = 1;
			Bluetooth.SettingsOpened = 0;
			LocationStatusReceiver.s_registered = false;
			LocationStatusReceiver.s_listener = null;
			Location.s_status = 3;
			Location.PermissionGranted = true;
			Location.RequestPermissionResult = false;
			Location.RequestForPermissionDenied = false;
			Location.LastSettings = null;
			Beacapp.Reset();
			BuildVersion.SDK_INT = 26;
		}
	}

	public static class BluetoothStateReceiver
	{
		internal static bool s_registered;
		internal static AndroidJavaProxy s_listener;

		public static void register() { s_registered = true; }
		public static void setStateUpdateCallback(AndroidJavaProxy listener) { s_listener = listener; }
	}

	public static class Bluetooth
	{
		internal static int s_state = 1;
		public static int SettingsOpened;

		public static int getState() { return s_state; }
		public static void bluetoothSettings() { SettingsOpened++; }

		// -1 unsupported, 0 off, 1 on; the registered receiver hears the change.
		public static void SetDeviceState(int state)
		{
			s_state = state;
			if (BluetoothStateReceiver.s_registered && BluetoothStateReceiver.s_listener != null)
				BluetoothStateReceiver.s_listener.Invoke("onReceive", state);
		}
	}

	public static class LocationStatusReceiver
	{
		internal static bool s_registered;
		internal static AndroidJavaProxy s_listener;

		public static void register() { s_registered = true; }
		public static void setStatusUpdateCallback(AndroidJavaProxy listener) { s_listener = listener; }
	}

	public static class Location
	{
		internal static int s_status = 3;
		public static bool PermissionGranted = true;
		public static bool RequestPermissionResult;    // false: the permission dialog was shown
		public static bool RequestForPermissionDenied;
		public static string LastSettings;             // "application" or "location"

		public static int getStatus() { return s_status; }
		public static bool hasPermission() { return PermissionGranted; }
		public static bool requestPermission() { return RequestPermissionResult; }
		public static bool isRequestForPermissionDenied() { return RequestForPermissionDenied; }
		public static void applicationSettings() { LastSettings = "application"; }
		public static void locationSettings() { LastSettings = "location"; }

		// 0 not determined, 1 restricted, 2 denied, 3 authorized; the registered receiver hears the change.
		public static void SetDeviceStatus(int status)
		{
			s_status = status;
			if (LocationStatusReceiver.s_registered && LocationStatusReceiver.s_listener != null)
				LocationStatusReceiver.s_listener.Invoke("onReceive", status);
		}
	}

	public static class UnityPlayer
	{
		/// <summary>
		/// One fixed activity for the whole run, with one shared Context; in Unity, currentActivity
		/// is the running Android activity.
		/// </summary>
		public static readonly Activity currentActivity = new Activity();
	}

	public class Activity
	{
		static readonly Context s_context = new Context();
		public Context getApplicationContext() { return s_context; }
	}

	public class Context { }

	public static class BuildVersion
	{
		/// <summary>
		/// A writable field that defaults to 26 and is reset to 26 by ResetStandIn; on Android,
		/// SDK_INT is the device's fixed API level.
		/// </summary>
		public static int SDK_INT = 26;
	}
}
