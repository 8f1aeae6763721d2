#if UNITY_ANDROID
using UnityEngine;
using System;

namespace Core
{
	public class BeaconManager : MonoBehaviour
	{
		public delegate void CallbackOnEventFired (string shopId);

		public struct ActionData
		{
			public string action;
			public KeyValues key_values;
		}

		public struct Beacon
		{
			public uint beacon_id;
			public string uuid;
			public uint major;
			public uint minor;
			public Location location;
			public LocationCheck location_check;
		}

		public struct BeaconEvent
		{
			public uint event_id;
			public uint priority;
			public ActionData action_data;
			public Trigger[] triggers;
			public string trigger_condition;
		}

		public struct KeyValues
		{
			public string shop_id;
		}

		public struct Location
		{
			public string longitude;
			public string latitude;
		}

		public struct LocationCheck
		{
			public uint type;
			public uint term_of_validity;
			public uint distance;
		}

		public struct Trigger
		{
			public Beacon[] beacons;
			public Type type;
			public string region_condition;
			public string signal_condition;
			public string time;
			public string datetime;
			public uint trigger_id;
			public string delay;
		}

		public struct Type
		{
			public bool region;
			public bool signal;
			public bool datetime;
			public bool time;
			public bool delay;
		}

		private static readonly string s_activationKey = "YOUR_BEACAPP_ACTIVATION_KEY";
		private static readonly string s_secretKey = "YOUR_BEACAPP_SECRET_KEY";


		private bool m_initialized;
		private bool m_eventUpdating;
		private bool m_eventUpdated;
		private bool m_scanning;
		private CallbackOnEventFired m_onEventFired;

		// アクセス用プロパティ
		protected static BeaconManager s_instance;
		protected static GameObject s_parent;

		public static BeaconManager getInstance { 
			get { 
				if (s_instance == null) {
					s_parent = new GameObject ("BeaconManager");
					DontDestroyOnLoad (s_parent);
					s_instance = s_parent.AddComponent<BeaconManager> ();
				}

				return s_instance; 
			}
		}


		public static bool IsEnabledDevice ()
		{
			var api = UnityUtils.GetAndroidApiLevel ();
			if (api < 18) {
				return false;
			}

			return true;
		}


		public static bool IsLocationUsed ()
		{
			var api = UnityUtils.GetAndroidApiLevel ();
			if (api < 23) {
				return false;
			}

			return true;
		}

		public bool IsScanning ()
		{
			return m_scanning;
		}

		public bool StartBeacapp (CallbackOnEventFired onEventFired)
		{
			if (onEventFired != null) {
				m_onEventFired = onEventFired;
			}

			if (!IsEnabledDevice ()) {
				return false;
			}

			if (!m_initialized) {
				if (!InitializeBeacapp ()) {
					return false;
				}
				m_initialized = true;
			}

			if (!m_eventUpdated) {
				if (!m_eventUpdating) {
					m_eventUpdating = UpdateEvent ();
				}
				return true;
			}

			if (!m_scanning) {
				m_scanning = StartScan ();
			}

			return true;
		}

		public bool RestartBeacapp ()
		{
			if (StopBeacapp ()) {
				m_initialized = false;
				m_eventUpdated = m_eventUpdating;
				return StartBeacapp (null);
			}
			return false;
		}

		public bool StopBeacapp ()
		{
			if (m_scanning) {
				if (StopScan ()) {
					m_scanning = false;
				}
			}
			return !m_scanning;
		}

		private bool InitializeBeacapp ()
		{
			BeacappBinding.eventCallback = EventUpdated;
			BeacappBinding.fireEventCallback = EventFired;
			BeacappBinding.BeacappResponceCode result = BeacappBinding.initializeBeacapp_ (s_activationKey, s_secretKey);

			return result.Equals (BeacappBinding.BeacappResponceCode.SUCCESS);
		}

		private bool UpdateEvent ()
		{
			BeacappBinding.BeacappResponceCode result = BeacappBinding.updateEvent_ ();

			return result.Equals (BeacappBinding.BeacappResponceCode.SUCCESS);
		}

		// Update イベント処理
		private void EventUpdated (BeacappBinding.BeacappResponceCode responceCode)
		{
			m_eventUpdating = false;
			if (!responceCode.Equals (BeacappBinding.BeacappResponceCode.SUCCESS)) {
				return;
			}

			m_eventUpdated = true;
			m_scanning = StartScan ();
		}

		private bool StartScan ()
		{
			BeacappBinding.BeacappResponceCode result = BeacappBinding.startScan_ ();

			return result.Equals (BeacappBinding.BeacappResponceCode.SUCCESS);
		}

		private bool StopScan ()
		{
			BeacappBinding.BeacappResponceCode result = BeacappBinding.stopScan_ ();

			return result.Equals (BeacappBinding.BeacappResponceCode.SUCCESS);
		}

		// アプリ起動イベント処理
		private void EventFired (string json)
		{
			BeaconEvent beacon = LitJson.JsonMapper.ToObject<BeaconEvent> (json);

			if (!beacon.action_data.action.Equals ("jbcp_custom_key_value")) {
				return;
			}
				
			if (m_onEventFired != null) {
				m_onEventFired (beacon.action_data.key_values.shop_id);
			}
		}

		public void ClearActivationData ()
		{
			BeacappBinding.BeacappResponceCode result = BeacappBinding.clearActivationData_ ();
			if (!result.Equals (BeacappBinding.BeacappResponceCode.SUCCESS)) {
				return;
			}

			m_initialized = false;
			m_eventUpdating = false;
			m_eventUpdated = false;
			m_scanning = false;
		}

	}
}
#endif // UNITY_ANDROID
