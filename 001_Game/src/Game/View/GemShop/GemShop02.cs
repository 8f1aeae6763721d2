/*
 * Shows a static popup whose only behavior is closing by the back button or OnClose, with the
 * cancel sound.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using Game.Common;
using Game.VO;
using Game.Model;

namespace Game.View.GemShop
{
	//########################################################################################
	public class GemShop02 : BasePopup
	{
		//########################################################################################
		public static GameObject Build()
		{
			return Build("Prefab/GemShop/GemShop02", new Param(true, false, false));
		}

		//########################################################################################
		protected override void Initialize()
		{
			// 戻るボタン
			SetBackButton(OnClose);
		}

		//########################################################################################
		public void OnClose()
		{
			// The sound plays after Close has been requested.
			Close();
			SoundManager.getInstance.PlaySe(Core.SoundManager.Se.Cancel);
		}
	}
}
