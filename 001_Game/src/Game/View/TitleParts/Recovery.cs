using UnityEngine;
using Game.Common;

namespace Game.View.TitleParts
{
	/// <summary>
	/// Offers to repair the game data by downloading it again.
	/// </summary>
	public class Recovery : BasePopup
	{
		private Callback m_onRecovery;

		public static GameObject Build ()
		{
			return Build ("Prefab/Title/Recovery", new Param (true, false, false));
		}

		public void SetOnRecovery (Callback onRecovery)
		{
			m_onRecovery = onRecovery;
		}

		protected override void Initialize ()
		{
			SetBackButton (OnClose);
		}

		public void OnRecovery ()
		{
			Close (m_onRecovery);
		}

		public void OnClose ()
		{
			Close ();
		}
	}
}
