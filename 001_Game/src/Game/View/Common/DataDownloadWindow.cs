/*
 * A yes/no popup that closes itself and then sends YES_HANDLE or NO_HANDLE through Call. The back
 * button takes the no path.
 */
using UnityEngine;
using Game.Common;

namespace Game.View.Common
{
	/// <summary>
	/// Asks whether to download all the game data now.
	/// </summary>
	public class DataDownloadWindow : BasePopup
	{
		public static string YES_HANDLE = "YES_HANDLE";
		public static string NO_HANDLE = "NO_HANDLE";

		public static GameObject Build ()
		{
			return Build ("Prefab/Common/DataDownloadWindow", new Param (true, false, false));
		}

		protected override void Initialize ()
		{
			SetBackButton (OnNo);
		}

		public void OnYes ()
		{
			// Close is called before Call, so the window has already been asked to close when the
			// handler runs.
			Close ();
			Call (YES_HANDLE);
		}

		public void OnNo ()
		{
			Close ();
			Call (NO_HANDLE);
		}
	}
}
