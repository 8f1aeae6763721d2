using UnityEngine;
using Game.Common;

namespace Game.View.Common
{
	/// <summary>
	/// The notes on playing, to agree to before the first game.
	/// </summary>
	public class Guidelines : BasePopup
	{
		private Callback m_onAgree;

		public static GameObject Build ()
		{
			return Build ("Prefab/Common/Guidelines", new Param (true, false, false));
		}

		public void SetOnCallback (Callback onAgree)
		{
			m_onAgree = onAgree;
		}

		public void Open ()
		{
		}

		public void OnAgree ()
		{
			Close (m_onAgree);
		}
	}
}
