using Game.VO;

namespace Game.Model
{
	/// <summary>
	/// The cooking stage of the user's current shop. LoadStageMasters and ResetCookwareVO run on a
	/// ThreadManager worker thread.
	/// </summary>
	public class CookingProxy
	{
		private static CookingProxy s_instance;

		public static CookingProxy GetInstance {
			get {
				if (s_instance == null) {
					s_instance = new CookingProxy ();
				}
				return s_instance;
			}
		}

		/// <summary>
		/// The stage's masters are the home masters, already loaded; the stage scenes that read
		/// more are not in this code, so nothing is left to load here.
		/// </summary>
		public void LoadStageMasters ()
		{
		}

		/// <summary>
		/// The cookware VOs belong to the stage scenes, which are not in this code; nothing is
		/// kept here to reset.
		/// </summary>
		public void ResetCookwareVO ()
		{
		}

		/// <summary>
		/// The master of the user's current shop.
		/// </summary>
		public ShopMasterVO GetShopMaster ()
		{
			RootProxy root = RootProxy.GetInstance;
			return root.GetMasterProxy ().GetShopMaster (root.GetUserProxy ().GetUser ().GetShopCode ());
		}
	}
}
