using System.Text;
using LitJson;
using Game.Common;

namespace Game.Model
{
	public class BaseProxy
	{
		public static T ParseVO<T> (byte[] bytes, bool log)
		{
			string json = Encoding.UTF8.GetString (bytes);
			if (log) {
				UnityEngine.Debug.Log (json);
			}
			return JsonMapper.ToObject<T> (json);
		}

		/// <summary>
		/// Calls the API; onLoaded gets the answer, and done runs once either way.
		/// </summary>
		protected static void Request (string apiPath, System.Action<byte[]> onLoaded, MyMonoBehaviour.Callback done)
		{
			ApiLoader.GetInstance ().Load (apiPath, (byte[] bytes) => {
				if (onLoaded != null) {
					onLoaded (bytes);
				}
				MyMonoBehaviour.SafePerform (done);
			}, (UnityEngine.Networking.UnityWebRequest www) => {
				MyMonoBehaviour.SafePerform (done);
			}, 0L);
		}
	}
}
