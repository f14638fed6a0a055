// Stands in for BestHTTP: BestHTTP.HTTPManager, the settings every request starts from, and the
// System.Net.Http clients that carry the requests (one per proxy, made on first use after Setup with the
// settings of that moment). Connections are opened with the connect timeout of the request that opens them.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
	public static class HTTPManager
	{
		static readonly Dictionary<string, HttpClient> clients = new Dictionary<string, HttpClient>();
		internal static readonly HttpRequestOptionsKey<HTTPRequest> RequestOption = new HttpRequestOptionsKey<HTTPRequest>("BestHTTP.HTTPRequest");

		public static bool IsCookiesEnabled { get; set; } = true;

		/// <summary>The IsKeepAlive of a new request.</summary>
		public static bool KeepAliveDefaultValue { get; set; } = true;

		public static byte MaxConnectionPerServer { get; set; } = 4;

		/// <summary>The ConnectTimeout of a new request.</summary>
		public static TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);

		/// <summary>The Timeout of a new request.</summary>
		public static TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(60);

		/// <summary>Where a response cache would be kept. This stand-in keeps no cache.</summary>
		public static Func<string> RootCacheFolderProvider { get; set; }

		/// <summary>Later requests go through clients made with the settings as they are now.</summary>
		public static void Setup()
		{
			lock (clients) {
				clients.Clear();
			}
		}

		internal static HttpClient GetClient(HTTPProxy proxy)
		{
			string key = proxy == null ? "" : proxy.Address.ToString();
			lock (clients) {
				HttpClient client;
				if (!clients.TryGetValue(key, out client)) {
					var handler = new SocketsHttpHandler {
						UseCookies = IsCookiesEnabled,
						MaxConnectionsPerServer = MaxConnectionPerServer,
						AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
						UseProxy = proxy != null,
						Proxy = proxy == null ? null : new WebProxy(proxy.Address),
						ConnectCallback = Connect,
					};
					client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
					clients[key] = client;
				}
				return client;
			}
		}

		static async ValueTask<System.IO.Stream> Connect(SocketsHttpConnectionContext context, CancellationToken cancellationToken)
		{
			HTTPRequest request;
			TimeSpan connectTimeout = context.InitialRequestMessage.Options.TryGetValue(RequestOption, out request)
				? request.ConnectTimeout
				: ConnectTimeout;
			var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
			using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken)) {
				timeout.CancelAfter(connectTimeout);
				try {
					await socket.ConnectAsync(context.DnsEndPoint, timeout.Token).ConfigureAwait(false);
				} catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested) {
					socket.Dispose();
					throw new ConnectTimeoutException(context.DnsEndPoint.Host + ":" + context.DnsEndPoint.Port, connectTimeout);
				} catch {
					socket.Dispose();
					throw;
				}
			}
			return new NetworkStream(socket, true);
		}
	}

	/// <summary>No connection could be made within the request's ConnectTimeout.</summary>
	internal sealed class ConnectTimeoutException : TimeoutException
	{
		public ConnectTimeoutException(string endPoint, TimeSpan timeout)
			: base("Connecting to " + endPoint + " timed out after " + timeout.TotalSeconds + " s")
		{
		}
	}
}
