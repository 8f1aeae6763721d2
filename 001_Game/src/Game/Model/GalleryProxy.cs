/*
 * Asks the server for the achievement count through BaseProxy.Request; the answer is dropped and
 * done runs when the call ends.
 */
using Game.Common;

namespace Game.Model
{
	public class GalleryProxy : BaseProxy
	{
		private static GalleryProxy s_instance;

		public static GalleryProxy GetInstance {
			get {
				if (s_instance == null) {
					s_instance = new GalleryProxy ();
				}
				return s_instance;
			}
		}

		public void RequestAchievementCount (MyMonoBehaviour.Callback done)
		{
			Request ("/api/achievements/count", null, done);
		}
	}
}
