/*
 * Shows one gem product in the shop list and reports taps on its buy button. The caller fills each
 * part through the setters: the icons from GemShop01, the paid gems, and the free gems and coins
 * with any campaign extras added as "value+extra". It also sets the campaign marker, the purchases
 * left, the price string and the tier art. SetOnBuy stores this panel's index, so a single handler
 * shared by all panels can tell which one was tapped. The campaign flag is kept so IsCampaign can
 * report it later.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Game.Common;

namespace Game.View.GemShop
{
	//########################################################################################
	/// <summary>
	/// A product of GemShop01: its gems and coins with the campaign's extras, the campaign
	/// purchases left, the price, the tier's art and the buy button.
	/// </summary>
	public class GemPanel : MyMonoBehaviour
	{
		//########################################################################################
		[SerializeField] private Text			m_paidGemText;
		[SerializeField] private Text			m_freeGemText;
		[SerializeField] private Text			m_coinText;
		[SerializeField] private Image			m_freeGemIcon;
		[SerializeField] private Image			m_coinIcon;
		[SerializeField] private GameObject		m_campaignGO;
		[SerializeField] private Text			m_expireCountText;
		[SerializeField] private Text			m_priceText;
		[SerializeField] private GameObject[]	m_tiers;
		//########################################################################################
		private bool							m_campaign;
		private int								m_index;
		private Action<int>						m_onBuy;

		//########################################################################################
		public void SetGemShop01(GemShop01 gemShop01)
		{
			SetSprite(m_freeGemIcon, gemShop01.GetGemIcon());
			SetSprite(m_coinIcon, gemShop01.GetCoinIcon());
		}

		//########################################################################################
		public void SetPaidGem(int paidGem)
		{
			SetText(m_paidGemText, paidGem);
		}

		//########################################################################################
		public void SetCampaign(bool campaign)
		{
			// The flag is stored as well as shown, so IsCampaign answers without reading the
			// GameObject's active state.
			m_campaign = campaign;
			SetActive(m_campaignGO, campaign);
		}

		//########################################################################################
		public void SetFreeItems(int freeGem, int campaignFreeGem, int coin, int campaignCoin)
		{
			SetText(m_freeGemText, WithExtra(freeGem, campaignFreeGem));
			SetText(m_coinText, WithExtra(coin, campaignCoin));
		}

		//########################################################################################
		public void SetExpireCount(int expireCount)
		{
			// The count fills the {0} slot of the fixed text; for example, 3 appears when three
			// purchases with extras remain.
			SetText(m_expireCountText, string.Format("あと{0}回", expireCount));
		}

		//########################################################################################
		public void SetPrice(string price)
		{
			SetText(m_priceText, price);
		}

		//########################################################################################
		public void SetTier(int tier)
		{
			// Tier 1 shows the first art.
			for(int i = 0; i < m_tiers.Length; i++)
			{
				// Tiers 1 to m_tiers.Length each switch on exactly one art object; tier 0 or any
				// out-of-range tier hides them all. With 3 art objects, tier 2 turns on index 1
				// only.
				SetActive(m_tiers[i], i == tier - 1);
			}
		}

		//########################################################################################
		public void SetOnBuy(int index, Action<int> onBuy)
		{
			m_index = index;
			m_onBuy = onBuy;
		}

		//########################################################################################
		public bool IsCampaign()
		{
			return m_campaign;
		}

		//########################################################################################
		public void OnBuy()
		{
			// The index stored by SetOnBuy goes back to the handler, which uses it to pick the
			// product this panel shows.
			SafePerform(m_onBuy, m_index);
		}

		//########################################################################################
		static private string WithExtra(int value, int extra)
		{
			// An extra of 0 or less shows the plain value. For example, WithExtra(100, 20) gives
			// "100+20" and WithExtra(100, 0) gives "100".
			return (extra > 0) ? string.Format("{0}+{1}", value, extra) : value.ToString();
		}
	}
}
