/*
 * Holds the user's record as the server sends it and exposes it field by field. The setters for
 * gems, coins, language and UUID write straight into the one Data object, which GetData returns as
 * is. Info turns the profile inputs into a parameter table, and Changeable carries offline edits
 * that Update applies. GetCats builds fresh CatVO wrappers over the stored cat rows on each call.
 */
using System.Collections;
using System.Collections.Generic;

namespace Game.VO
{
	public class UserVO
	{
		/// <summary>
		/// The user as the server sends it and the device keeps it.
		/// </summary>
		public class Data
		{
			public int id;
			public string uuid = string.Empty;
			public string tag_name = string.Empty;
			public string name = string.Empty;
			public int language;
			public int country;
			public int constellation;
			public int favorite_animal;
			public int favorite_food;
			public int free_gem;
			public int paid_gem;
			public int coin;
			public string facebook_id = string.Empty;
			public string picture_url = string.Empty;
			public int shop_code;
			public List<CatVO.Data> cats = new List<CatVO.Data> ();
		}

		/// <summary>
		/// The profile entered in InputName.
		/// </summary>
		public class Info
		{
			public string name = string.Empty;
			public int language;
			public int country;
			public int constellation;
			public int favorite_animal;
			public int favorite_food;

			public Hashtable ToParameters ()
			{
				// The keys match the Data field names of the same values, so the table lines up
				// with the user record's own fields.
				Hashtable parameters = new Hashtable ();
				parameters ["name"] = name;
				parameters ["language"] = language;
				parameters ["country"] = country;
				parameters ["constellation"] = constellation;
				parameters ["favorite_animal"] = favorite_animal;
				parameters ["favorite_food"] = favorite_food;
				return parameters;
			}
		}

		/// <summary>
		/// Profile values changed while offline; a null name leaves the name as it is.
		/// </summary>
		public class Changeable
		{
			public string name;
		}

		private Data m_data;

		public UserVO (Data data)
		{
			m_data = data;
		}

		public Data GetData ()
		{
			return m_data;
		}

		public int GetId ()
		{
			return m_data.id;
		}

		/// <summary>
		/// A registered user while the device is online.
		/// </summary>
		public bool IsOnLine ()
		{
			// An id of 0 or less counts as not registered, so such a user reads as offline even
			// with a connection.
			return m_data.id > 0 && Core.UnityUtils.IsOnline ();
		}

		public void Update (Changeable changeable)
		{
			// Only null leaves the name as it is; any other string, even an empty one, overwrites
			// it.
			if (changeable.name != null) {
				m_data.name = changeable.name;
			}
		}

		public string GetName ()
		{
			return m_data.name;
		}

		public int GetLanguage ()
		{
			return m_data.language;
		}

		public void SetLanguage (int language)
		{
			m_data.language = language;
		}

		public int GetCountry ()
		{
			return m_data.country;
		}

		public int GetConstellation ()
		{
			return m_data.constellation;
		}

		public int GetFavoriteAnimal ()
		{
			return m_data.favorite_animal;
		}

		public int GetFavoriteFood ()
		{
			return m_data.favorite_food;
		}

		public string GetFacebookId ()
		{
			return m_data.facebook_id;
		}

		public string GetUUID ()
		{
			return m_data.uuid;
		}

		public void SetUUID (string uuid)
		{
			m_data.uuid = uuid;
		}

		public string GetTagName ()
		{
			return m_data.tag_name;
		}

		public int GetFreeGem ()
		{
			return m_data.free_gem;
		}

		public int GetPaidGem ()
		{
			return m_data.paid_gem;
		}

		public void SetGem (int freeGem, int paidGem)
		{
			// Both counts are replaced, not added to, so pass the current value to keep one
			// unchanged.
			m_data.free_gem = freeGem;
			m_data.paid_gem = paidGem;
		}

		public int GetCoin ()
		{
			return m_data.coin;
		}

		public void SetCoin (int coin)
		{
			m_data.coin = coin;
		}

		public int GetShopCode ()
		{
			return m_data.shop_code;
		}

		public List<CatVO> GetCats ()
		{
			// The list is new on each call, but its CatVO objects wrap the stored Data rows
			// themselves.
			return m_data.cats.ConvertAll (data => new CatVO (data));
		}
	}
}
