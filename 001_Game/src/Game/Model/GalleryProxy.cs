using Game.Common;

namespace Game.Model
{
	public class GalleryProxy : BaseProxy
	{
		public class AchievementCountResponse
		{
			public int count;
		}

		private static GalleryProxy s_instance;

		private int m_achievementCount;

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
			Request ("/api/achievements/count", (byte[] bytes) => {
				m_achievementCount = ParseVO<AchievementCountResponse> (bytes, false).count;
			}, done);
		}

		public int GetAchievementCount ()
		{
			return m_achievementCount;
		}
	}
}
