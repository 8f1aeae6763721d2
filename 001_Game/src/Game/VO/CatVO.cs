namespace Game.VO
{
	public class CatVO
	{
		public class Data
		{
			public int code;
			public string asset_bundle = string.Empty;
			public string prefab_path = string.Empty;
			public bool is_new;
		}

		private Data m_data;

		public CatVO (Data data)
		{
			m_data = data;
		}

		public int GetCode ()
		{
			return m_data.code;
		}

		public string GetAssetBundleName ()
		{
			return m_data.asset_bundle;
		}

		/// <summary>
		/// The prefab's path in its bundle, also the key of the loaded instances.
		/// </summary>
		public string GetPrefabPath ()
		{
			return m_data.prefab_path;
		}

		public bool IsStreaming ()
		{
			return false;
		}

		/// <summary>
		/// A cat that just came gets the appear effect.
		/// </summary>
		public bool IsNew ()
		{
			return m_data.is_new;
		}
	}
}
