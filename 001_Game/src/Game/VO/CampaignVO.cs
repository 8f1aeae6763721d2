using System.Collections.Generic;
using UnityEngine;

namespace Game.VO
{
	/// <summary>
	/// The running campaign; its remaining time counts down from the server's answer.
	/// </summary>
	public class CampaignVO
	{
		public class Data
		{
			public int code;
			public int expire;
			public List<CampaignStoreVO.Data> campaign_stores;
		}

		private Data m_data;
		private float m_updatedTime;
		private CampaignMasterVO m_campaignMaster;
		private List<CampaignStoreVO> m_campaignStores = new List<CampaignStoreVO> ();

		public CampaignVO (Data data)
		{
			Update (data);
		}

		public void Update (Data data)
		{
			m_data = data;
			m_updatedTime = Time.realtimeSinceStartup;
			m_campaignStores = new List<CampaignStoreVO> ();
		}

		public int GetCode ()
		{
			return m_data.code;
		}

		public CampaignMasterVO GetCampaignMaster ()
		{
			return m_campaignMaster;
		}

		public void SetCampaignMaster (CampaignMasterVO campaignMaster)
		{
			m_campaignMaster = campaignMaster;
		}

		public void SetCampaignStores (List<CampaignStoreVO> campaignStores)
		{
			m_campaignStores = campaignStores;
		}

		/// <summary>
		/// The campaign store of the product, or null.
		/// </summary>
		public CampaignStoreVO GetCampaignStore (int productCode)
		{
			return m_campaignStores.Find (s => s.GetStoreCode () == productCode);
		}

		public bool IsCampaign ()
		{
			return m_data.code != 0 && GetCampaignExpire () > 0;
		}

		/// <summary>
		/// Seconds left, 0 once the campaign has ended.
		/// </summary>
		public int GetCampaignExpire ()
		{
			int expire = m_data.expire - (int)(Time.realtimeSinceStartup - m_updatedTime);
			return (expire > 0) ? expire : 0;
		}
	}
}
