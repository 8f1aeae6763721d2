/*
 * Keeps two sets of master rows: bundle masters (languages and profile lists) fetched from the CDN
 * by a coroutine, and home masters fetched from the game server. The language rows are flattened
 * into a key-to-text dictionary for the user's language, which GetLocalizationString reads. The
 * home master getters wrap stored rows in new VOs on every call. While nothing is loaded they fall
 * back to an empty set, so callers get empty lists or null instead of an exception.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Game.VO;
using LitJson;

namespace Game.Model
{
	/// <summary>
	/// Master data: the language and profile masters from the CDN, the home masters from the
	/// server (kept in PlayerPrefs for offline starts).
	/// </summary>
	public class MasterProxy
	{
		public class BundleMasters
		{
			public List<LanguageMasterVO.Data> languages = new List<LanguageMasterVO.Data> ();
			public List<ProfileMasterVO.Data> countries = new List<ProfileMasterVO.Data> ();
			public List<ProfileMasterVO.Data> constellations = new List<ProfileMasterVO.Data> ();
			public List<ProfileMasterVO.Data> favorite_animals = new List<ProfileMasterVO.Data> ();
			public List<ProfileMasterVO.Data> favorite_foods = new List<ProfileMasterVO.Data> ();
		}

		public class HomeMasters
		{
			public List<StoreMasterVO.Data> stores = new List<StoreMasterVO.Data> ();
			public List<CampaignMasterVO.Data> campaigns = new List<CampaignMasterVO.Data> ();
			public List<CampaignStoreMasterVO.Data> campaign_stores = new List<CampaignStoreMasterVO.Data> ();
			public List<BannerMasterVO.Data> banners = new List<BannerMasterVO.Data> ();
			public List<TipsMasterVO.Data> tips = new List<TipsMasterVO.Data> ();
			public List<ShopMasterVO.Data> shops = new List<ShopMasterVO.Data> ();
			public List<RankingEventProxy.Data> ranking_events = new List<RankingEventProxy.Data> ();
		}

		private static readonly string s_homeMastersKey = ".HomeMasters";

		private BundleMasters m_bundleMasters = new BundleMasters ();
		private HomeMasters m_homeMasters;
		private Dictionary<string, string> m_ownLanguages = new Dictionary<string, string> ();

		/// <summary>
		/// Loads the language and profile masters from the CDN, then applies the own language.
		/// </summary>
		public IEnumerator CreateBundleLanguageMasters ()
		{
			// The URL is the CDN host plus a fixed path, so RootProxy.CdnServerHost has to be set
			// before this runs.
			using (WWW www = new WWW (RootProxy.CdnServerHost + "masters/bundle_masters.json")) {
				yield return www;
				// On a download error the earlier bundle masters stay, and the language table is
				// not rebuilt.
				if (!string.IsNullOrEmpty (www.error)) {
					yield break;
				}
				m_bundleMasters = JsonMapper.ToObject<BundleMasters> (www.text);
			}
			CreateOwnLanguages (RootProxy.GetInstance.GetUserProxy ().GetOwnLanguage ());
		}

		public void CreateOwnLanguages (LanguageMasterVO.LANGUAGE language)
		{
			// Cleared first so that keys of a previous language don't linger; a key that appears
			// twice keeps the text of its last row.
			m_ownLanguages.Clear ();
			foreach (var row in m_bundleMasters.languages) {
				LanguageMasterVO master = new LanguageMasterVO (row);
				m_ownLanguages [master.GetKey ()] = master.GetText (language);
			}
		}

		public string GetLocalizationString (string key)
		{
			if (string.IsNullOrEmpty (key)) {
				return string.Empty;
			}
			string text;
			// A missing key or null text falls back to the key itself, so with no table loaded a
			// key such as ERROR_OFFLINE_MODE comes back unchanged.
			if (m_ownLanguages.TryGetValue (key, out text) && text != null) {
				return text;
			}
			return key;
		}

		public List<ProfileMasterVO> GetCountryMastersToList ()
		{
			return ProfileMasterVO.ToList (m_bundleMasters.countries);
		}

		public List<ProfileMasterVO> GetConstellationMastersToList ()
		{
			return ProfileMasterVO.ToList (m_bundleMasters.constellations);
		}

		public List<ProfileMasterVO> GetFavoriteAnimalMastersToList ()
		{
			return ProfileMasterVO.ToList (m_bundleMasters.favorite_animals);
		}

		public List<ProfileMasterVO> GetFavoriteFoodMastersToList ()
		{
			return ProfileMasterVO.ToList (m_bundleMasters.favorite_foods);
		}

		/// <summary>
		/// Loads the home masters from the server; when that fails the ones kept from an earlier
		/// start are used. Records in GamePrefs whether masters are initialized.
		/// </summary>
		public void LoadHomeMasters (Game.Common.MyMonoBehaviour.Callback onLoaded)
		{
			ApiLoader.GetInstance ().Load ("/api/masters", (byte[] bytes) => {
				// On success the bytes are parsed, the raw JSON is kept under DbName plus
				// .HomeMasters for later offline starts, and masters are marked initialized.
				m_homeMasters = BaseProxy.ParseVO<HomeMasters> (bytes, false);
				PlayerPrefs.SetString (RootProxy.DbName + s_homeMastersKey, System.Text.Encoding.UTF8.GetString (bytes));
				Core.GamePrefs.SetBool (Game.Scene.BaseScene.IS_INITIALIZZE_MASTERS, true);
				Game.Common.MyMonoBehaviour.SafePerform (onLoaded);
			}, (UnityEngine.Networking.UnityWebRequest www) => {
				// On failure, an empty kept string sets the flag false and leaves m_homeMasters as
				// it was, possibly null. Kept JSON is parsed instead, and the flag is left
				// unchanged. onLoaded runs in both branches.
				string kept = PlayerPrefs.GetString (RootProxy.DbName + s_homeMastersKey, string.Empty);
				if (string.IsNullOrEmpty (kept)) {
					Core.GamePrefs.SetBool (Game.Scene.BaseScene.IS_INITIALIZZE_MASTERS, false);
				} else {
					m_homeMasters = JsonMapper.ToObject<HomeMasters> (kept);
				}
				Game.Common.MyMonoBehaviour.SafePerform (onLoaded);
			}, 0L);
		}

		public bool IsLoadedHomeMasters ()
		{
			// True after either a successful load or a restore from PlayerPrefs.
			return m_homeMasters != null;
		}

		private HomeMasters GetHomeMasters ()
		{
			// The empty fallback is not stored, so a later load still fills m_homeMasters.
			return m_homeMasters ?? new HomeMasters ();
		}

		public List<StoreMasterVO> GetStoreMasters ()
		{
			// Each call builds a new list of new VOs.
			return GetHomeMasters ().stores.ConvertAll (data => new StoreMasterVO (data));
		}

		public CampaignMasterVO GetCampaignMaster (int code)
		{
			// Returns the first row with the code, or null when none matches.
			var data = GetHomeMasters ().campaigns.Find (m => m.code == code);
			return (data == null) ? null : new CampaignMasterVO (data);
		}

		public CampaignStoreMasterVO GetCampaignStoreMaster (int code)
		{
			var data = GetHomeMasters ().campaign_stores.Find (m => m.code == code);
			return (data == null) ? null : new CampaignStoreMasterVO (data);
		}

		public BannerMasterVO[] GetBannerMasters ()
		{
			return GetHomeMasters ().banners.ConvertAll (data => new BannerMasterVO (data)).ToArray ();
		}

		public List<TipsMasterVO> GetTipsMasters (TipsMasterVO.DisplayScene scene)
		{
			// Rows are filtered by comparing display_scene with the enum's integer value.
			return GetHomeMasters ().tips.FindAll (m => m.display_scene == (int)scene).ConvertAll (data => new TipsMasterVO (data));
		}

		public ShopMasterVO GetShopMaster (int code)
		{
			var data = GetHomeMasters ().shops.Find (m => m.code == code);
			return (data == null) ? null : new ShopMasterVO (data);
		}

		public List<ShopMasterVO> GetShopMasters ()
		{
			return GetHomeMasters ().shops.ConvertAll (data => new ShopMasterVO (data));
		}

		public List<RankingEventProxy.Data> GetRankingEvents ()
		{
			// Unlike the other getters, this returns the stored row list itself, not VOs; when
			// nothing is loaded it is a fresh empty list.
			return GetHomeMasters ().ranking_events;
		}
	}
}
