#if UNITY_ANDROID || UNITY_IOS
using UnityEngine;
#endif // UNITY_ANDROID || UNITY_IOS

namespace Core
{
	public class Bluetooth
	{
		public delegate void Callback ();

		public enum State
		{
			Unsupported = -1,
			Off = 0,
			On = 1
		}

		private static Callback s_callback;
		private static bool s_initialized;

		#if UNITY_ANDROID
		private static State s_state = State.On;

		public static void Initialize (Callback callback)
		{
			s_callback = callback;
			if (s_initialized) {
				return;
			}

			AndroidJavaClass cls_check = new AndroidJavaClass ("com.daltalor.cookinglibs.BluetoothStateReceiver");
			cls_check.CallStatic ("register");

			cls_check.CallStatic("setStateUpdateCallback", new StateUpdateCallback_Android());

			AndroidJavaClass cls_api = new AndroidJavaClass ("com.daltalor.cookinglibs.Bluetooth");
			s_state = (State)cls_api.CallStatic<int>("getState");

			s_initialized = true;
		}

		public static void OnStateUpdated (int result)
		{
			s_state = (State)result;
			if (s_callback != null) {
				s_callback();
			}
		}

		public static State GetState ()
		{
			return s_state;
		}

		public static bool IsEnabledSettings ()
		{
			return true;
		}

		public static void Settings ()
		{
			AndroidJavaClass cls_api = new AndroidJavaClass ("com.daltalor.cookinglibs.Bluetooth");
			cls_api.CallStatic ("bluetoothSettings");
		}

		private class StateUpdateCallback_Android : AndroidJavaProxy
		{
			public StateUpdateCallback_Android (): base("com.daltalor.cookinglibs.BluetoothStateListener")
			{
			}

			public void onReceive (int result)
			{
				Bluetooth.OnStateUpdated(result);
			}
		}
		#endif // UNITY_ANDROID
	}
}
