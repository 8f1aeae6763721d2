using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using Game.Model;

namespace Core
{
	public static class Utils
	{
		/// <summary>
		/// The text of the key in the own language; the key itself when the masters have none.
		/// </summary>
		public static string GetLocalizationString (string key)
		{
			return RootProxy.GetInstance.GetMasterProxy ().GetLocalizationString (key);
		}

		public static string ZeroPadding (int value, int digits)
		{
			return value.ToString ().PadLeft (digits, '0');
		}

		public static void SafePerform<T> (Action<T> callback, T arg)
		{
			if (callback != null) {
				callback (arg);
			}
		}

		public static string CreateUUID ()
		{
			return Guid.NewGuid ().ToString ();
		}

		/// <summary>
		/// Writes a page whose form posts the fields to url as soon as it is opened.
		/// </summary>
		public static void CreatePostHtml (string filePath, string url, Dictionary<string, string> fields)
		{
			string inputs = string.Empty;
			foreach (var field in fields) {
				inputs += "<input type=\"hidden\" name=\"" + SecurityElement.Escape (field.Key) + "\" value=\"" + SecurityElement.Escape (field.Value) + "\" />";
			}
			File.WriteAllText (filePath, "<html><body onload=\"document.forms[0].submit();\">"
				+ "<form method=\"POST\" action=\"" + SecurityElement.Escape (url) + "\">" + inputs + "</form>"
				+ "</body></html>");
		}
	}
}
