/*
 * Requests the ranking info; the answer is dropped, and done still runs.
 */
using Game.Common;

namespace Game.Model
{
	public class RankingProxy : BaseProxy
	{
		public void RequestRankingInfo (MyMonoBehaviour.Callback done)
		{
			Request ("/api/rankings/info", null, done);
		}
	}
}
