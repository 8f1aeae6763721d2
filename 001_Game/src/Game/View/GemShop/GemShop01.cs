/*
 * Shows the product list popup, one GemPanel per product from GemShopProxy, plus a campaign banner
 * with a countdown. Initialize reads the campaign, products and campaign master from the proxy,
 * registers this window's purchase handlers and builds the panels. Update polls the campaign time
 * each frame; when it reaches zero, the banner and panel campaign extras are removed. A panel's
 * buy button calls OnBuyProduct, which opens the loading overlay and asks the proxy to buy. The
 * result arrives in OnPurchaseSucceeded or OnPurchaseFailed, which update the panels and forward
 * to the callbacks the owner set before use.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core;
using Game.Common;
using Game.Model;
using Game.VO;
using Game.View.Common;

namespace Game.View.GemShop
{
	//########################################################################################
	public class GemShop01 : BasePopup
	{
		public delegate void CallbackOnGemShop04(int birthYear, int birthMonth, Callback onRegistered);

		//########################################################################################
		public delegate void CallbackOnPurchased
		(
			int productPaidGem,
			int productFreeGem,
			int productCoin,
			int paidGem, 
			int freeGem,
			int coin,
			Callback onClosed
		);

		//########################################################################################
		public delegate void CallbackOnPurchaseFailed
		(
			GemShopProxy.PurchaseError purchaseError, 
			string coinDepositUpdateErrorCrode, 
			string productId,
			Callback onClosed
		);

		//########################################################################################
		[SerializeField] private GameObject						m_campaignGO;
		/// <summary>
		/// SetActiveExpire shows or hides this object, the campaign object and the time text
		/// together.
		/// </summary>
		[SerializeField] private GameObject						m_saleGO;
		[SerializeField] private Text							m_offerTime;
		[SerializeField] private ScrollRect						m_scrollRect;
		[SerializeField] private Button							m_button_01;
		[SerializeField] private Button							m_button_02;
		[SerializeField] private Sprite							m_gemIcon;
		[SerializeField] private Sprite							m_coinIcon;
		/// <summary>
		/// Each callback in this group is null-checked before use, so any of them may be left
		/// unset.
		/// </summary>
		private Callback										m_onCampaignFinished;
		private Callback										m_onGemShop02;
		private Callback										m_onGemShop03;
		private CallbackOnPurchased								m_onPurchased;
		private CallbackOnPurchaseFailed						m_onPurchaseFailed;
		private Callback										m_onClose;
		/// <summary>
		/// This is the campaign time remaining as read from the proxy, and 0 means no campaign.
		/// SetExpire treats the value as a count of seconds.
		/// </summary>
		private int												m_expire;
		/// <summary>
		/// This records whether the panel being bought had no campaign at the moment of the tap.
		/// BuyProduct passes its negation to the proxy.
		/// </summary>
		private bool											m_expired;
		/// <summary>
		/// m_products and m_gemPanels are parallel lists: panel i shows product i. Every
		/// index-based helper relies on that alignment.
		/// </summary>
		private List<ProductVO>									m_products;
		private List<GameObject>								m_gemPanels = new List<GameObject>();
		/// <summary>
		/// The value stays -1 until a product is bought in this window. OnPurchaseSucceeded skips
		/// the panel update while it is negative.
		/// </summary>
		private int												m_index = -1;
		private Game.VO.CampaignMasterVO						m_campaignMaster;

		//########################################################################################
		public static GameObject Build()
		{
			return Build("Prefab/GemShop/GemShop01", new Param(true, false, false));
		}

		//########################################################################################
		public void SetOnClearCampaign(Callback onCampaignFinished)
		{
			m_onCampaignFinished = onCampaignFinished;
		}
		//########################################################################################
		public void SetOnGemShop02(Callback onGemShop02)
		{
			m_onGemShop02 = onGemShop02;
		}
		//########################################################################################
		public void SetOnGemShop03(Callback onGemShop03)
		{
			m_onGemShop03 = onGemShop03;
		}

		//########################################################################################
		public void SetOnPurchased(CallbackOnPurchased onPurchased)
		{
			m_onPurchased = onPurchased;
		}

		//########################################################################################
		public void SetOnPurchaseFailed(CallbackOnPurchaseFailed onPurchaseFailed)
		{
			m_onPurchaseFailed = onPurchaseFailed;
		}
		//########################################################################################
		public void SetOnClose(Callback onClose)
		{
			m_onClose = onClose;
		}

		//########################################################################################
		public void RemoveButtons()
		{
			SetActive(m_button_01, false);
			SetActive(m_button_02, false);
		}

		//########################################################################################
		protected override void Initialize()
		{
			// 更新対象のキャンペーン時間を取得
			m_expire = 0;
			// The campaign is read once here. After that, Update keeps m_expire current.
			CampaignVO campaign = GemShopProxy.getInstance.GetCampaign();
			if(campaign.IsCampaign())
			{
				m_expire = campaign.GetCampaignExpire();
			}
			// These handlers receive results of purchases started by BuyProduct.
			GemShopProxy.getInstance.SetPurchaseDelegates(OnPurchaseSucceeded, OnPurchaseFailed);

			// 一時停止で変化している場合もあるので
			m_products = GemShopProxy.getInstance.GetProducts();
			// This must be loaded before SetActiveExpire below, which reads the campaign title
			// from it.
			m_campaignMaster = GemShopProxy.getInstance.GetCampaignMaster();

			// 戻るボタン
			SetBackButton(OnClose);

			if(m_expire > 0)
			{
				// キャンペーン期間終了時間
				SetActiveExpire(true);
				// The countdown text is written once here so it shows before the first Update.
				SetExpire();
			}
			else
			{
				// キャンペーン期間
				SetActiveExpire(false);
			}

			// ジェムパネルを生成
			CreateGemPanels();
		}

		//########################################################################################
		private void Update()
		{
			// Polling runs only while a campaign is active. Once m_expire becomes 0 it stays 0,
			// and this block no longer runs.
			if(m_expire > 0)
			{
				// 動いているキャンペーンをチェック
				CampaignVO campaignVO = GemShopProxy.getInstance.GetCampaign();
				int expire = campaignVO.GetCampaignExpire();
				if(m_expire != expire)
				{
					m_expire = expire;
					// At zero, all panels lose their campaign extras and the campaign-finished
					// callback runs once. A change to another nonzero value only refreshes the
					// text.
					if(m_expire == 0)
					{
						SetActiveExpire(false);
						ClearGemPanelsCampaign();
						if(m_onCampaignFinished != null)
						{
							m_onCampaignFinished();
						}
					}
					else
					{
						SetExpire();
					}
				}
			}
		}

		//########################################################################################
		public void OnGemShop02()
		{
			if(m_onGemShop02 != null)
			{
				m_onGemShop02();
			}
			SoundManager.getInstance.PlaySe(SoundManager.Se.Tap);
		}
		//########################################################################################
		public void OnGemShop03()
		{
			if(m_onGemShop03 != null)
			{
				m_onGemShop03();
			}
			SoundManager.getInstance.PlaySe(SoundManager.Se.Tap);
		}

		//########################################################################################
		public void OnClose()
		{
			// Back and close requests are ignored while the loading overlay is open, for example
			// during a purchase.
			if(NowLoading.IsOpen())
			{
				return;
			}
			Close(m_onClose);
			SoundManager.getInstance.PlaySe(SoundManager.Se.Cancel);
		}

		//########################################################################################
		public void OnBuyProduct(int index)
		{
			m_index = index;
			// The campaign state is captured before buying because OnPurchaseSucceeded may change
			// that panel.
			m_expired = IsExpired(index);
			BuyProduct();
			SoundManager.getInstance.PlaySe(SoundManager.Se.Tap);			
		}

		//########################################################################################
		#region Privates

		//########################################################################################
		private void BuyProduct()
		{
			NowLoading.Open();
			GemShopProxy.getInstance.BuyProduct(m_index, !m_expired);
		}

		//########################################################################################
		private void OnPurchaseSucceeded(
			int productPaidGem, 
			int productFreeGem, 
			int productCoin,
			int paidGem, 
			int freeGem,
			int coin)
		{
			NowLoading.Close();

			// When a purchase arrives with no product chosen here, the panels are left unchanged.
			if(m_index >= 0)
			{
				UpdateGemPanelCampaign(m_index);

				// The campaign is ended locally once no panel still shows a campaign, even if time
				// remains. The campaign-finished callback then runs.
				if((m_expire > 0) && IsExpired())
				{
					m_expire = 0;
					SetActiveExpire(false);
					if(m_onCampaignFinished != null)
					{
						m_onCampaignFinished();
					}
				}
			}

			if(m_onPurchased != null)
			{
				// A null close callback means dismissing the result alert leaves this list open.
				m_onPurchased(productPaidGem, productFreeGem, productCoin, paidGem, freeGem, coin, null);
			}
		}

		//########################################################################################
		private void OnPurchaseFailed(GemShopProxy.PurchaseError purchaseError, string coinDepositUpdateErrorCrode, string productId)
		{
			NowLoading.Close();

			// A user cancellation closes the overlay and shows nothing.
			if(purchaseError != GemShopProxy.PurchaseError.UserCancelled)
			{
				if(m_onPurchaseFailed != null)
				{
					// Passing OnClose means that dismissing the error alert also closes this list,
					// unless the loading overlay is open.
					m_onPurchaseFailed(purchaseError, coinDepositUpdateErrorCrode, productId, OnClose);
				}
			}
		}

		//########################################################################################
		private void SetActiveExpire(bool flag)
		{
			if(m_campaignGO != null)
			{
				if(flag)
				{
					string titleKey = m_campaignMaster.GetTitle();
					if(string.IsNullOrEmpty(titleKey))
					{
						// An empty title key forces flag to false, so the banner, sale object and
						// timer are all hidden as if there were no campaign.
						flag = false;
					}
					else // if(string.IsNullOrEmpty(titleKey))
					{
						var titleTextObj = m_campaignGO.GetComponentInChildren<LocalizeText>();
						if(titleTextObj != null)
						{
							SetText(titleTextObj, Utils.GetLocalizationString(titleKey));
						}
					} // if(string.IsNullOrEmpty(titleKey))
				}
				m_campaignGO.SetActive(flag);
			}
			if(m_saleGO != null)
			{
				m_saleGO.SetActive(flag);
			}
			if(m_offerTime != null)
			{
				m_offerTime.gameObject.SetActive(flag);
			}
		}

		//########################################################################################
		private void SetExpire()
		{
			if(m_offerTime != null)
			{
				// For example, 3725 becomes 01:02:05 (3725/3600=1, 62%60=2, 3725%60=5). Hours are
				// not wrapped, so 90000 shows as 25:00:00.
				int hh = m_expire / (60 * 60);
				int mm = ((m_expire / 60) % 60);
				int ss = (m_expire % 60);
				m_offerTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}", hh, mm, ss);
			}
		}

		//########################################################################################
		private void CreateGemPanels()
		{
			if(m_scrollRect == null)
			{
				return;
			}

			// The campaign state is decided once for all panels from the time read in Initialize.
			bool campaign = (m_expire > 0);
			for(int i = 0; i < m_products.Count; i++)
			{
				GameObject panelGO = CreateGemPanel(campaign, i);
				// Adding panels in list order keeps panel i paired with product i.
				SetParent(panelGO, m_scrollRect.content, true);
				m_gemPanels.Add(panelGO);
			}
			// 1 is the top of the scroll range, so the list starts at its first product.
			m_scrollRect.verticalNormalizedPosition = 1f;
		}

		//########################################################################################
		private GameObject CreateGemPanel(bool campaign, int index)
		{
			GameObject panelGO = CreatePrefab("Prefab/GemShop/GemPanel", false);
			GemPanel gemPanel = GetComponent<GemPanel>(panelGO, false);
			if(gemPanel != null)
			{
				ProductVO product = m_products[index];
				gemPanel.SetGemShop01(this);
				gemPanel.SetPaidGem(product.GetPaidGem());
				gemPanel.SetCampaign(campaign && product.isCampaign());
				// Outside a campaign, the campaign bonus gem and coin amounts are passed as 0,
				// leaving only the base free items.
				gemPanel.SetFreeItems(product.GetFreeGem(), campaign ? product.GetCampaignFreeGem() : 0, product.GetCoin(), campaign ? product.GetCampaignCoin() : 0);
				gemPanel.SetExpireCount(product.GetExpireCount());
				gemPanel.SetPrice(product.GetLocalizedPriceString());
				gemPanel.SetTier(product.GetTier());
				gemPanel.SetOnBuy(index, OnBuyProduct);
			}
			return panelGO;
		}

		//########################################################################################
		private void ClearGemPanelsCampaign()
		{
			for(int i = 0; i < m_gemPanels.Count; i++)
			{
				ClearGemPanelCampaign(i);
			}
		}

		//########################################################################################
		private void UpdateGemPanelCampaign(int index)
		{
			// The index comes from OnBuyProduct and must be within both lists.
			GemPanel gemPanel = m_gemPanels[index].GetComponent<GemPanel>();
			if(gemPanel != null)
			{
				bool campaign = (m_expire > 0);
				ProductVO product = m_products[index];
				// A product whose expire count has run out loses its campaign extras, even while
				// the campaign itself continues.
				if(product.GetExpireCount() <= 0)
				{
					ClearGemPanelCampaign(index);
				}
				else // if(product.GetExpireCount() <= 0)
				{
					gemPanel.SetCampaign(campaign && product.isCampaign());
					gemPanel.SetFreeItems(product.GetFreeGem(), campaign ? product.GetCampaignFreeGem() : 0, product.GetCoin(), campaign ? product.GetCampaignCoin() : 0);
					gemPanel.SetExpireCount(product.GetExpireCount());
				}
			}
		}

		//########################################################################################
		private void ClearGemPanelCampaign(int index)
		{
			GemPanel gemPanel = m_gemPanels[index].GetComponent<GemPanel>();
			if(gemPanel != null)
			{
				ProductVO product = m_products[index];
				gemPanel.SetCampaign(false);
				// Only the base free gem and coin remain, and the expire count is reset to 0.
				gemPanel.SetFreeItems(product.GetFreeGem(), 0, product.GetCoin(), 0);
				gemPanel.SetExpireCount(0);
			}
		}

		//########################################################################################
		private bool IsExpired()
		{
			for(int i = 0; i < m_gemPanels.Count; i++)
			{
				if(!IsExpired(i))
				{
					return false;
				}
			}
			// With no panels at all this also returns true.
			return true;
		}

		//########################################################################################
		private bool IsExpired(int index)
		{
			GemPanel gemPanel = m_gemPanels[index].GetComponent<GemPanel>();
			// A panel without a GemPanel component counts as expired.
			if((gemPanel != null) && gemPanel.IsCampaign())
			{
				return false;
			}
			return true;
		}

		//########################################################################################
		protected override void FinishedOpenAnimation()
		{
			base.FinishedOpenAnimation();
		}

		#endregion // Privates

		public Sprite GetGemIcon()
		{
			return m_gemIcon;
		}

		public Sprite GetCoinIcon()
		{
			return m_coinIcon;
		}
	}
}
