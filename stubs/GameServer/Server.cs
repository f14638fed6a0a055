// Stands in for the game's server: a plain stand-in that answers the client's /api paths, its asset
// paths and its billing path from data files and one player's state kept in memory for the run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>
	/// One request as the handlers see it: the path arguments of the matched route and the form
	/// fields of the query string and the body together.
	/// </summary>
	public class Req
	{
		public string Method;
		public string Path;
		public string Body;
		public List<KeyValuePair<string, string>> Form = new List<KeyValuePair<string, string>>();
		public Dictionary<string, string> Args = new Dictionary<string, string>();
		public HttpListenerRequest Http;

		public string Get(string key)
		{
			string value = null;
			foreach (var pair in Form)
			{
				if (pair.Key == key) value = pair.Value;
			}
			return value;
		}

		public List<string> All(string key)
		{
			var values = new List<string>();
			foreach (var pair in Form)
			{
				if (pair.Key == key) values.Add(pair.Value);
			}
			return values;
		}

		public int Int(string key, int fallback = 0)
		{
			int value;
			return int.TryParse(Get(key), out value) ? value : fallback;
		}

		public int? IntOrNull(string key)
		{
			int value;
			return int.TryParse(Get(key), out value) ? value : (int?)null;
		}

		public bool Bool(string key)
		{
			return Get(key) == "true";
		}

		public int Arg(string name)
		{
			return int.Parse(Args[name]);
		}

		public int Id { get { return Arg("id"); } }
	}

	/// <summary>
	/// An answer other than plain 200 JSON.
	/// </summary>
	public class Reply
	{
		public int Status = 200;
		public string ContentType = "application/json";
		public byte[] Bytes = new byte[0];
		public Dictionary<string, string> Headers = new Dictionary<string, string>();

		public static Reply Json(int status, JToken body)
		{
			return new Reply { Status = status, Bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None)) };
		}

		public static Reply Error(int status, string message)
		{
			return Json(status, new JObject { ["error"] = new JObject { ["message"] = message } });
		}
	}

	public static class Server
	{
		class Route
		{
			public string Method;
			public Regex Pattern;
			public Func<Req, object> Handler;
		}

		static readonly List<Route> routes = new List<Route>();
		static readonly HashSet<string> tokens = new HashSet<string>();
		static HttpListener listener;
		static string secret;

		public static Store Store;

		/// <summary>
		/// Starts listening on 127.0.0.1 (port 0 takes a free port) and returns the base URL.
		/// </summary>
		public static string Start(int port)
		{
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			secret = Environment.GetEnvironmentVariable("GAME_SHARED_SECRET") ?? "YOUR_SHARED_SECRET";
			Store = new Store();
			tokens.Clear();
			if (routes.Count == 0)
			{
				StartHandlers.Register();
				FarmHandlers.Register();
				FamilyHandlers.Register();
				SocialHandlers.Register();
				EventHandlers.Register();
			}
			string baseUrl = "http://127.0.0.1:" + port;
			listener = new HttpListener();
			listener.Prefixes.Add(baseUrl + "/");
			listener.Start();
			var current = listener;
			new Thread(() => Listen(current)) { IsBackground = true, Name = "GameServer" }.Start();
			return baseUrl;
		}

		public static void Stop()
		{
			if (listener == null) return;
			listener.Stop();
			listener.Close();
			listener = null;
		}

		public static int Main(string[] args)
		{
			int port = 0;
			string setting = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
			if (setting != null) port = int.Parse(setting);
			Console.WriteLine("GameServer listening on " + Start(port));
			Console.WriteLine("player: " + Store.PlayerName + ", data: " + Store.DataDir);
			var done = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; done.Set(); };
			done.WaitOne();
			Stop();
			return 0;
		}

		/// <summary>
		/// Adds a route; "{id}" in the pattern matches a number, another "{name}" one path segment.
		/// </summary>
		public static void Add(string method, string pattern, Func<Req, object> handler)
		{
			string regex = Regex.Replace(pattern, @"\{id\}", "(?<id>-?\\d+)");
			regex = "^" + Regex.Replace(regex, @"\{(\w+)\}", "(?<$1>[^/]+)") + "/?$";
			routes.Add(new Route { Method = method, Pattern = new Regex(regex), Handler = handler });
		}

		public static Reply Conflict(string message)
		{
			return Reply.Error(409, message);
		}

		static void Listen(HttpListener current)
		{
			while (current.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = current.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Serve(context));
			}
		}

		static void Serve(HttpListenerContext context)
		{
			Reply reply;
			try
			{
				lock (routes)
				{
					reply = Dispatch(context.Request);
				}
			}
			catch (Missing e)
			{
				reply = Conflict(e.Message);
			}
			catch (Exception e)
			{
				Console.WriteLine("500 " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + ": " + e);
				reply = Reply.Error(500, e.Message);
			}
			try
			{
				var response = context.Response;
				response.StatusCode = reply.Status;
				response.ContentType = reply.ContentType;
				foreach (var header in reply.Headers) response.Headers[header.Key] = header.Value;
				response.ContentLength64 = reply.Bytes.Length;
				if (context.Request.HttpMethod != "HEAD") response.OutputStream.Write(reply.Bytes, 0, reply.Bytes.Length);
				response.Close();
			}
			catch (Exception)
			{
				// The client went away.
			}
		}

		static Reply Dispatch(HttpListenerRequest http)
		{
			var req = new Req { Method = http.HttpMethod, Path = http.Url.AbsolutePath, Http = http };
			using (var reader = new StreamReader(http.InputStream, Encoding.UTF8))
			{
				req.Body = reader.ReadToEnd();
			}
			ParseForm(http.Url.Query.TrimStart('?'), req.Form);
			ParseForm(req.Body, req.Form);

			// Assets, and the paths the client calls before signing in, need no token.
			bool open = !req.Path.StartsWith("/api/") && !req.Path.StartsWith("/in_app_purchase")
				|| req.Path == "/api/game/client_version" || req.Path == "/api/game/environment"
				|| req.Path == "/api/authentication";
			if (!open)
			{
				string token = Token(http.Headers["Authorization"]);
				if (token == null || !tokens.Contains(token)) return Reply.Error(401, "unauthorized");
				if (req.Body.Length > 0 && req.Method != "GET" && req.Method != "HEAD"
					&& http.Headers["Content-MD5"] != Sign(req.Path + req.Body + token))
				{
					return Reply.Error(401, "bad signature");
				}
			}

			foreach (var route in routes)
			{
				if (route.Method != req.Method) continue;
				var match = route.Pattern.Match(req.Path);
				if (!match.Success) continue;
				foreach (string name in route.Pattern.GetGroupNames())
				{
					if (!char.IsDigit(name[0])) req.Args[name] = match.Groups[name].Value;
				}
				object result = route.Handler(req);
				if (result is Reply) return (Reply)result;
				// Nothing to answer is an empty body, which also reads as null where the client parses it.
				return result == null ? new Reply() : Reply.Json(200, (JToken)result);
			}
			Console.WriteLine("404 " + req.Method + " " + req.Path);
			return Reply.Error(404, "not found");
		}

		static void ParseForm(string text, List<KeyValuePair<string, string>> form)
		{
			if (string.IsNullOrEmpty(text)) return;
			foreach (string part in text.Split('&'))
			{
				if (part.Length == 0) continue;
				int eq = part.IndexOf('=');
				string key = eq < 0 ? part : part.Substring(0, eq);
				string value = eq < 0 ? "" : part.Substring(eq + 1);
				form.Add(new KeyValuePair<string, string>(WebUtility.UrlDecode(key), WebUtility.UrlDecode(value)));
			}
		}

		/// <summary>
		/// The token of an "Authorization: Token token="..."" header.
		/// </summary>
		static string Token(string header)
		{
			if (header == null) return null;
			var match = Regex.Match(header, "^Token token=\"(.*)\"$");
			return match.Success ? match.Groups[1].Value : null;
		}

		/// <summary>
		/// Lowercase hex HMAC-MD5 keyed with the shared secret, as the client signs.
		/// </summary>
		public static string Sign(string text)
		{
			using (var hmac = new HMACMD5(Encoding.UTF8.GetBytes(secret)))
			{
				return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
			}
		}

		/// <summary>
		/// POST /api/authentication: body "timestamp=...", X-Signature over the path and the body.
		/// </summary>
		public static object Authenticate(Req r)
		{
			if (r.Http.Headers["X-Signature"] != Sign(r.Path + r.Body)) return Reply.Error(401, "bad signature");
			string action = r.Http.Headers["X-ACTION"], device = r.Http.Headers["X-Vendor-Id"];
			if (action == "link-device" && r.Http.Headers["X-LINKING-CODE"] != (string)Store.Player["linkingCode"])
			{
				return Conflict("The code does not match any player.");
			}
			// The player plays on one device: the first to sign in, or the last to take the player over by code or by swap.
			if (action != "link-device" && action != "swap-device" && Store.Player["device"] != null && (string)Store.Player["device"] != device)
			{
				return Reply.Error(428, "This player is now playing on another device. Play on this one instead?");
			}
			Store.Player["device"] = device;
			string token = Guid.NewGuid().ToString("N");
			tokens.Add(token);
			return new JObject { ["token"] = token };
		}
	}
}
