/*
 * Builds the game's web addresses, either as relative page paths, as CDN addresses through
 * RootProxy.MakeCdnUrl, or under the server host. The connection server address is read once from
 * the Settings text asset and cached.
 */
using UnityEngine;
using Game.Model;
using LitJson;

namespace Game.Common
{
	/// <summary>
	/// The game's web pages. The connection server comes from the settings file in Resources.
	/// </summary>
	public static class GameUrls
	{
		public class Settings
		{
			/// <summary>
			/// If the settings file lacks connection_server, this yields an empty string, and that
			/// still counts as cached.
			/// </summary>
			public string connection_server = string.Empty;
		}

		public static string BRIDGE_BACKUP_REG_URL = "backup_reg";
		public static string BRIDGE_BACKUP_UPDATE_URL = "backup_update";

		private static string s_connectionServerUrl;

		/// <summary>
		/// A format string: {0} is the device type, the page follows.
		/// </summary>
		public static string BRIDGE_URL {
			// Used with string.Format: a device type d gives ServerHost + "/bridge/d/", and a page
			// such as backup_reg is appended after it.
			get { return RootProxy.ServerHost + "/bridge/{0}/"; }
		}

		public static string GetConnectionServerUrl ()
		{
			// Passing null to SetConnectionServerUrl makes the next call read the file again.
			if (s_connectionServerUrl == null) {
				TextAsset settings = Resources.Load<TextAsset> ("Settings");
				s_connectionServerUrl = JsonMapper.ToObject<Settings> (settings.text).connection_server;
			}
			return s_connectionServerUrl;
		}

		public static void SetConnectionServerUrl (string url)
		{
			s_connectionServerUrl = url;
		}

		public static string GetTermsUrl (string resourceVersion, string language)
		{
			// For example, "12" and "en" give "pages/12/en/terms.html", a path with no host.
			return "pages/" + resourceVersion + "/" + language + "/terms.html";
		}

		public static string GetCredits (string resourceVersion)
		{
			return "pages/" + resourceVersion + "/credits.html";
		}

		public static string GetCopyRightsUrl (string resourceVersion)
		{
			return "pages/" + resourceVersion + "/copyrights.html";
		}

		public static string GetFundSettlementLawUrl (string resourceVersion)
		{
			return RootProxy.MakeCdnUrl ("pages/" + resourceVersion + "/fund_settlement_law.html");
		}

		public static string GetPlaivacyPolicyUrl ()
		{
			return RootProxy.MakeCdnUrl ("pages/privacy.html");
		}

		public static string GetSupportUrl ()
		{
			return RootProxy.ServerHost + "/support";
		}
	}
}
