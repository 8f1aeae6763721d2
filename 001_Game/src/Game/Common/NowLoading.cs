using UnityEngine;

namespace Game.Common
{
	/// <summary>
	/// The small overlay that blocks input while a request runs. Close without Open does nothing.
	/// </summary>
	public class NowLoading : MonoBehaviour
	{
		private static NowLoading s_instance;

		public static void Open ()
		{
			if (s_instance == null) {
				GameObject obj = new GameObject ("NowLoading");
				DontDestroyOnLoad (obj);
				s_instance = obj.AddComponent<NowLoading> ();
			}
		}

		public static void Close ()
		{
			if (s_instance != null) {
				Destroy (s_instance.gameObject);
				s_instance = null;
			}
		}

		public static bool IsOpen ()
		{
			return s_instance != null;
		}
	}
}
