// Stand-in for the game's server and CDN: an HttpListener on 127.0.0.1 answering the connection server, the CDN, the bridge pages and the API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
	public partial class GameServer : IDisposable
	{
		// Every access to the state below, by the server loop or by its host, holds this lock.
		public readonly object Gate = new object();
		public List<User> Users = new List<User>();
		public bool Maintenance;
		public Campaign Campaign;
		public LoginBonus LoginBonus = LoginBonus.Week("normal", 1);
		public List<string> Requests = new List<string>();
		// The master rows /api/masters answers; a test may change them (holding Gate).
		public JsonNode MasterRows { get { return data["masters"]; } }

		public int Port { get; }
		public string Url { get { return "http://127.0.0.1:" + Port; } }

		static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		readonly HttpListener listener = new HttpListener();
		readonly JsonObject data;
		readonly Dictionary<string, string> bundles = new Dictionary<string, string>();
		readonly Dictionary<int, Deposit> deposits = new Dictionary<int, Deposit>();
		readonly Random random = new Random();
		int nextTransId = 1001;
		bool stopped;

		public GameServer(int port)
		{
			data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json"))).AsObject();
			Campaign = new Campaign { code = 1, expire = 3600 };
			foreach (var row in data["masters"]["campaign_stores"].AsArray())
				if ((int)row["campaign_code"] == 1)
					Campaign.campaign_stores.Add(new CampaignStore { code = (int)row["code"], store_code = (int)row["store_code"], free_gem = (int)row["free_gem"], coin = (int)row["coin"], expire_count = (int)row["expire_count"] });
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			listener.Prefixes.Add(Url + "/");
			listener.Start();
			new Thread(Loop) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			lock (Gate)
			{
				if (stopped)
					return;
				stopped = true;
			}
			listener.Close();
		}

		public void Dispose()
		{
			Stop();
		}

		public void SetBundle(string name, string json)
		{
			lock (Gate)
				bundles[name] = json;
		}

		public User AddUser(string name)
		{
			lock (Gate)
			{
				var user = NewUser(Guid.NewGuid().ToString());
				user.name = name;
				return user;
			}
		}

		public User FindUser(string uuid)
		{
			if (string.IsNullOrEmpty(uuid))
				return null;
			lock (Gate)
				return Users.Find(u => u.uuid == uuid);
		}

		User NewUser(string uuid)
		{
			string tag;
			do
				tag = ((uint)random.NextInt64(0, 1L << 32)).ToString("X8");
			while (Users.Exists(u => u.tag_name == tag));
			var user = new User { id = Users.Count == 0 ? 1 : Users.Max(u => u.id) + 1, uuid = uuid, tag_name = tag };
			Users.Add(user);
			return user;
		}

		void Loop()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch
				{
					return;
				}
				try
				{
					Handle(context);
				}
				catch
				{
					// the client went away
				}
			}
		}

		void Handle(HttpListenerContext context)
		{
			string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
			string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
			int status = 200;
			object result;
			lock (Gate)
			{
				Requests.Add(path);
				try
				{
					result = Route(context.Request.HttpMethod, path, ParseForm(body));
				}
				catch (ApiError e)
				{
					status = e.Status;
					result = new { error_code = e.Code, message = e.Message };
				}
				catch (Exception e)
				{
					status = 500;
					result = new { error_code = "Request_ServerError", message = "[E9500] " + e.Message };
				}
			}
			byte[] bytes;
			string type;
			if (result is byte[] png)
			{
				bytes = png;
				type = "image/png";
			}
			else if (result is string html)
			{
				bytes = Encoding.UTF8.GetBytes(html);
				type = "text/html; charset=utf-8";
			}
			else
			{
				bytes = JsonSerializer.SerializeToUtf8Bytes(result, Options);
				type = "application/json";
			}
			var response = context.Response;
			response.StatusCode = status;
			response.ContentType = type;
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}

		object Route(string method, string path, Dictionary<string, string> form)
		{
			if (path == "/connection")
				return new { ap_server = Url, cdn_server = Url + "/cdn/", resource_version = (string)data["resource_version"] };
			if (path.StartsWith("/cdn/"))
				return Cdn(path);
			if (path.StartsWith("/bridge/"))
				return Bridge(method, path, form);
			if (path.StartsWith("/api/") && Maintenance)
				throw new ApiError(503, "Request_MaintenanceMode", "[E9001] maintenance");
			if (path.StartsWith("/api/"))
				return Api(path, form);
			throw NotFound();
		}

		static ApiError NotFound()
		{
			return new ApiError(404, "Request_NotFound", "[E9404] not found");
		}

		object Cdn(string path)
		{
			string rest = path.Substring("/cdn/".Length);
			if (rest == "masters/bundle_masters.json")
				return data["bundle_masters"];
			if (rest == "bundles/list.json")
				return new { version = int.Parse((string)data["resource_version"]), bundles = data["download_bundles"] };
			if (rest.StartsWith("bundles/"))
			{
				// Bundles lie under the resource version's folder.
				string name = rest.Substring("bundles/".Length);
				string version = (string)data["resource_version"] + "/";
				if (name.StartsWith(version))
					name = name.Substring(version.Length);
				if (bundles.TryGetValue(name, out var json))
					return JsonNode.Parse(json);
				return data["bundles"][name] ?? new JsonObject();
			}
			if (rest.EndsWith(".png"))
				return Png();
			return "<html><body>" + path + "</body></html>";
		}

		// The change-of-device pages: backup_reg shows the tag name to note down, backup_update moves that user to this device's uuid.
		object Bridge(string method, string path, Dictionary<string, string> form)
		{
			bool update = path.EndsWith("/backup_update");
			if (!update && !path.EndsWith("/backup_reg"))
				throw NotFound();
			form.TryGetValue("UUID", out var uuid);
			if (method != "POST")
				return "<html><body><form method=\"post\"><input name=\"UUID\"><input name=\"tag_name\"><input type=\"submit\"></form></body></html>";
			if (!update)
			{
				var me = FindUser(uuid);
				return "<html><body>" + (me == null ? "user not found" : "tag name: " + me.tag_name) + "</body></html>";
			}
			form.TryGetValue("tag_name", out var tag);
			var user = Users.Find(u => u.tag_name == tag);
			if (user == null || string.IsNullOrEmpty(uuid))
				return "<html><body>tag name not found</body></html>";
			foreach (var other in Users)
				if (other.uuid == uuid)
					other.uuid = "";
			user.uuid = uuid;
			return "<html><body>takeover done: " + WebUtility.HtmlEncode(user.name) + "</body></html>";
		}

		static Dictionary<string, string> ParseForm(string body)
		{
			var form = new Dictionary<string, string>();
			foreach (var pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string key = eq < 0 ? pair : pair.Substring(0, eq);
				string value = eq < 0 ? "" : pair.Substring(eq + 1);
				form[Uri.UnescapeDataString(key.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
			}
			return form;
		}

		// A 1x1 opaque white PNG: signature, IHDR, IDAT (a zlib stream with one stored block), IEND.
		static byte[] Png()
		{
			var png = new List<byte> { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
			Chunk(png, "IHDR", new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 8, 6, 0, 0, 0 });
			byte[] raw = { 0, 255, 255, 255, 255 };
			uint a = 1, b = 0;
			foreach (byte x in raw)
			{
				a = (a + x) % 65521;
				b = (b + a) % 65521;
			}
			var zlib = new List<byte> { 0x78, 0x01, 0x01, 5, 0, 0xFA, 0xFF };
			zlib.AddRange(raw);
			zlib.AddRange(BigEndian((b << 16) | a));
			Chunk(png, "IDAT", zlib.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Chunk(List<byte> png, string type, byte[] body)
		{
			png.AddRange(BigEndian((uint)body.Length));
			var typed = Encoding.ASCII.GetBytes(type).Concat(body).ToArray();
			png.AddRange(typed);
			uint crc = 0xFFFFFFFF;
			foreach (byte x in typed)
			{
				crc ^= x;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			png.AddRange(BigEndian(~crc));
		}

		static byte[] BigEndian(uint v)
		{
			return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
		}
	}

	class ApiError : Exception
	{
		public int Status;
		public string Code;

		public ApiError(int status, string code, string message) : base(message)
		{
			Status = status;
			Code = code;
		}
	}
}
