/*
 * Sets up the home screen when the scene initializes. It hides the loading screen, opens the
 * banner strip with every banner master, and places one cat prefab for each cat the user owns. It
 * then opens the comeback login bonus popup, but only when the server's bonus is of that type. A
 * banner tap only plays the tap sound and turns touches back on.
 */
using UnityEngine;
using Game.Model;
using Game.VO;
using Game.View.HomeParts;

namespace Game.Scene
{
	/// <summary>
	/// The home scene's script: the banners, the user's cats and the comeback login bonus.
	/// </summary>
	public class HomeScene : BaseScene
	{
		protected override void Initialize ()
		{
			ShowLoading (false, TipsMasterVO.DisplayScene.Disable);
			OpenBanners ();
			PutCats ();
			OpenComebackLoginBonus ();
		}

		private void OpenBanners ()
		{
			BannerController banner = GetComponent<BannerController> (CreatePrefab ("Prefab/HomeUI/Banner"));
			banner.SetBannerMastersVO (RootProxy.GetInstance.GetMasterProxy ().GetBannerMasters ());
			banner.SetOnclickBanner (OnClickBanner);
			banner.SetBannerButtons ();
			banner.Open ();
		}

		private void OnClickBanner (BannerMasterVO banner)
		{
			PlaySe (Core.SoundManager.Se.Tap);
			// Nothing opens here to give the touches back on its close.
			Game.Common.TouchListener.EnabledTouches ();
		}

		private void PutCats ()
		{
			// GetCats builds new CatVO wrappers on each call, so each cat in the user's data gets
			// its own Cat instance.
			foreach (CatVO vo in HomeProxy.GetInstance.GetUser ().GetCats ()) {
				Cat cat = GetComponent<Cat> (CreatePrefab ("Prefab/Home/Cat"));
				cat.SetCat (vo);
				cat.Appear (null);
			}
		}

		private void OpenComebackLoginBonus ()
		{
			SpecialLoginBonusVO bonus = HomeProxy.GetInstance.GetLoginBonus ();
			// A missing bonus, or a bonus of any other type, opens nothing.
			if (bonus == null || !bonus.IsComeback ()) {
				return;
			}
			GameObject go = ComebackLoginBonus.Build ();
			ComebackLoginBonus popup = GetComponent<ComebackLoginBonus> (go);
			popup.SetReward (bonus);
			// Receiving the reward only closes the popup; nothing else happens after it.
			popup.SetOpenReceivedCallback (() => popup.Close ());
			SetPopup (go);
			popup.Open ();
		}
	}
}
