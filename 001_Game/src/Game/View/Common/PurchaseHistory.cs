using UnityEngine;
using UnityEngine.UI;
using Game.Common;

namespace Game.View.Common
{
	/// <summary>
	/// The user's gems, paid and free, as the server counts them.
	/// </summary>
	public class PurchaseHistory : BasePopup
	{
		[SerializeField] private Text m_paidGem;
		[SerializeField] private Text m_freeGem;

		public static GameObject Build ()
		{
			return Build ("Prefab/Option/PurchaseHistory", new Param (true, false, false));
		}

		protected override void Initialize ()
		{
			SetBackButton (OnClose);
		}

		public void SetGem (int paidGem, int freeGem)
		{
			SetText (m_paidGem, paidGem);
			SetText (m_freeGem, freeGem);
		}

		public void OnClose ()
		{
			Close (true, true);
		}
	}
}
