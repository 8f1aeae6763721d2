namespace Game.Model
{
	/// <summary>
	/// Holds the server hosts and the proxies.
	/// </summary>
	public class RootProxy
	{
		public static string ServerHost { get; set; } = string.Empty;
		public static string CdnServerHost { get; set; } = string.Empty;
		public static string DbName { get; set; } = string.Empty;
		public static string AssetBundleUrl { get; private set; } = string.Empty;

		private static RootProxy s_instance;

		private MasterProxy m_masterProxy = new MasterProxy ();
		private UserProxy m_userProxy = new UserProxy ();
		private RankingEventProxy m_rankingEventProxy = new RankingEventProxy ();
		private RankingProxy m_rankingProxy = new RankingProxy ();
		private CollaboProxy m_collaboProxy = new CollaboProxy ();
		private MdCollaboProxy m_mdCollaboProxy = new MdCollaboProxy ();

		public static RootProxy GetInstance {
			get {
				if (s_instance == null) {
					s_instance = new RootProxy ();
				}
				return s_instance;
			}
		}

		/// <summary>
		/// Derives the URLs from the hosts.
		/// </summary>
		public static void Reload ()
		{
			AssetBundleUrl = CdnServerHost + "bundles/";
		}

		/// <summary>
		/// A path is put on the CDN host; a full URL stays as it is.
		/// </summary>
		public static string MakeCdnUrl (string url)
		{
			if (url.Contains ("://")) {
				return url;
			}
			return CdnServerHost + url;
		}

		public MasterProxy GetMasterProxy ()
		{
			return m_masterProxy;
		}

		public UserProxy GetUserProxy ()
		{
			return m_userProxy;
		}

		public RankingEventProxy GetRankingEventProxy ()
		{
			return m_rankingEventProxy;
		}

		public RankingProxy GetRankingProxy ()
		{
			return m_rankingProxy;
		}

		public CollaboProxy GetCollaboProxy ()
		{
			return m_collaboProxy;
		}

		public MdCollaboProxy GetMdCollaboProxy ()
		{
			return m_mdCollaboProxy;
		}
	}
}
