// Stand-in for the Facebook SDK (Facebook.Unity): logs in a local account and answers the Graph request with its id and picture URL.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result);

	public enum HttpMethod { GET, POST, DELETE }

	public interface ILoginResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
	}

	public interface IGraphResult
	{
		string Error { get; }
		string RawResult { get; }
	}

	class Result : ILoginResult, IGraphResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public string RawResult { get; set; }
	}

	public static class FB
	{
		// Stand-in switches and the local account.
		public static bool LoginFails;
		public static bool ApiFails;
		public static string LocalUserId = "100000000000001";
		public static string LocalPictureUrl = "https://graph.example/100000000000001/picture";

		public static bool IsLoggedIn { get; private set; }

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			Host.Post(() => {
				var r = new Result();
				if (LoginFails)
					r.Error = "Login failed";
				else
				{
					IsLoggedIn = true;
					r.RawResult = "{\"user_id\":\"" + LocalUserId + "\",\"access_token\":\"stand-in-token\"}";
				}
				if (callback != null) callback(r);
			});
		}

		public static void LogOut()
		{
			IsLoggedIn = false;
		}

		/// <summary>
		/// The query and method are ignored: every successful call answers with the local id and
		/// picture URL, while the Graph API answers the query asked.
		/// </summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			Host.Post(() => {
				var r = new Result();
				if (!IsLoggedIn || ApiFails)
					r.Error = IsLoggedIn ? "Graph request failed" : "Not logged in";
				else
					r.RawResult = "{\"id\":\"" + LocalUserId + "\",\"picture\":{\"data\":{\"url\":\"" + LocalPictureUrl + "\"}}}";
				if (callback != null) callback(r);
			});
		}

		public static void ResetStandIn()
		{
			IsLoggedIn = false;
			LoginFails = false;
			ApiFails = false;
			LocalUserId = "100000000000001";
			LocalPictureUrl = "https://graph.example/100000000000001/picture";
		}
	}
}
