using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Game.Lib
{
	public static class GameUtils
	{
		public static string ToString (byte[] bytes)
		{
			return Encoding.UTF8.GetString (bytes);
		}

		public static string GetOfflineModeErrorMessage ()
		{
			return Core.Utils.GetLocalizationString ("ERROR_OFFLINE_MODE");
		}

		/// <summary>
		/// The support form's keyword: the MD5 of the tag name, in lower-case hex.
		/// </summary>
		public static string GetSupportKeyword (string tag)
		{
			using (MD5 md5 = MD5.Create ()) {
				byte[] hash = md5.ComputeHash (Encoding.UTF8.GetBytes (tag ?? string.Empty));
				StringBuilder keyword = new StringBuilder ();
				foreach (byte b in hash) {
					keyword.Append (b.ToString ("x2"));
				}
				return keyword.ToString ();
			}
		}

		/// <summary>
		/// Free bytes on the drive of the persistent data path.
		/// </summary>
		public static ulong GetStorageFreeSpace ()
		{
			Directory.CreateDirectory (Application.persistentDataPath);
			return (ulong)new DriveInfo (Path.GetFullPath (Application.persistentDataPath)).AvailableFreeSpace;
		}

		public static string GetDeviceType ()
		{
			return (Application.platform == RuntimePlatform.IPhonePlayer) ? "ios" : "android";
		}
	}
}
