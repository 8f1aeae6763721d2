// Stand-in for the Unity engine: WWW and UnityWebRequest over real HTTP, results published on the main thread.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	internal sealed class HttpResult
	{
		internal int status;
		internal string reason, failure;
		internal byte[] body;
	}

	// Requests run on background tasks; Host.RunFrame waits for them and publishes the results.
	internal static class Http
	{
		internal static readonly List<(Task<HttpResult> task, Action<HttpResult> done)> jobs = new List<(Task<HttpResult>, Action<HttpResult>)>();
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(30) };

		internal static void Start(HttpRequestMessage request, Action<HttpResult> done)
		{
			jobs.Add((Task.Run(() => Send(request)), done));
		}

		static async Task<HttpResult> Send(HttpRequestMessage request)
		{
			var r = new HttpResult();
			try
			{
				using var response = await client.SendAsync(request);
				r.status = (int)response.StatusCode;
				r.reason = response.ReasonPhrase;
				r.body = await response.Content.ReadAsByteArrayAsync();
			}
			catch (Exception e)
			{
				r.failure = e.Message;
			}
			return r;
		}

		internal static void Publish()
		{
			if (jobs.Count == 0) return;
			var all = jobs.ToArray();
			// Blocks the frame for up to 30 s on all pending requests, so any request that
			// finishes within that wait is delivered in this frame; Unity never waits like this.
			// Requests still running stay queued for later frames.
			Task.WaitAll(Array.ConvertAll(all, j => (Task)j.task), TimeSpan.FromSeconds(30));
			foreach (var j in all)
			{
				if (!j.task.IsCompleted) continue;
				jobs.Remove(j);
				j.done(j.task.Result);
			}
		}
	}

	public class DownloadHandler
	{
		public byte[] data { get; internal set; }
		public string text { get { return data == null ? "" : Encoding.UTF8.GetString(data); } }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class UnityWebRequest : IDisposable
	{
		readonly HttpMethod method;
		readonly HttpContent content;
		UnityWebRequestAsyncOperation operation;

		UnityWebRequest(string url, HttpMethod method, HttpContent content)
		{
			this.url = url;
			this.method = method;
			this.content = content;
		}

		public static UnityWebRequest Get(string url) { return new UnityWebRequest(url, HttpMethod.Get, null); }

		public static UnityWebRequest Post(string url, Dictionary<string, string> formFields)
		{
			return new UnityWebRequest(url, HttpMethod.Post, new FormUrlEncodedContent(formFields));
		}

		public string url { get; }
		public DownloadHandler downloadHandler { get; } = new DownloadHandler();
		public string error { get; private set; }
		public bool isDone { get; private set; }
		public bool isError { get; private set; }
		public bool isHttpError { get; private set; }
		public long responseCode { get; private set; }
		public float uploadProgress { get; private set; }
		public ulong uploadedBytes { get; private set; }
		public float downloadProgress { get; private set; }
		public ulong downloadedBytes { get; private set; }

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			operation = new UnityWebRequestAsyncOperation { webRequest = this };
			var m = new HttpRequestMessage(method, url) { Content = content };
			ulong sent = content == null ? 0 : (ulong)content.ReadAsByteArrayAsync().Result.Length;
			Http.Start(m, r =>
			{
				responseCode = r.status;
				isError = r.failure != null;
				isHttpError = r.status >= 400;
				error = r.failure ?? (isHttpError ? "HTTP/1.1 " + r.status + " " + r.reason : null);
				downloadHandler.data = r.body;
				// Progress jumps straight to 1 on completion, whereas Unity reports it as bytes
				// move.
				uploadProgress = 1f;
				uploadedBytes = sent;
				downloadProgress = 1f;
				downloadedBytes = r.body == null ? 0 : (ulong)r.body.Length;
				isDone = true;
				operation.progress = 1f;
				operation.isDone = true;
			});
			return operation;
		}

		/// <summary>
		/// Does nothing; Unity's Dispose frees the request's native resources.
		/// </summary>
		public void Dispose() { }
	}
}

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		public WWW(string url)
		{
			this.url = url;
			Networking.Http.Start(new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, url), r =>
			{
				error = r.failure ?? (r.status >= 400 ? r.status + " " + r.reason : null);
				bytes = r.body ?? new byte[0];
				isDone = true;
			});
		}

		public string url { get; }
		public bool isDone { get; private set; }
		public string error { get; private set; }
		public byte[] bytes { get; private set; } = new byte[0];
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }

		public void Dispose() { }
	}
}
