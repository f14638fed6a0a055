// Stands in for BestHTTP: BestHTTP.HTTPRequest. Send hands the request to System.Net.Http on a worker
// thread, with its method, headers, body, keep-alive, proxy and timeouts; the outcome comes back on the
// main thread through EngineLoop.Post: State and Response (or Exception) are set there and then Callback
// runs, so the program's callbacks run on the main thread as in the engine. A request that has ended may
// be sent again. This stand-in keeps no response cache, so DisableCache changes nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
	public class HTTPRequest
	{
		readonly Dictionary<string, List<string>> headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		WWWForm form;
		// The running send; Abort cancels it, and a later Send replaces it.
		Sending sending;

		public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
		{
			Uri = uri;
			MethodType = methodType;
			Callback = callback;
			State = HTTPRequestStates.Initial;
			IsKeepAlive = HTTPManager.KeepAliveDefaultValue;
			ConnectTimeout = HTTPManager.ConnectTimeout;
			Timeout = HTTPManager.RequestTimeout;
		}

		public Uri Uri { get; set; }

		public HTTPMethods MethodType { get; set; }

		public OnRequestFinishedDelegate Callback { get; set; }

		public OnDownloadProgressDelegate OnProgress { get; set; }

		public HTTPRequestStates State { get; private set; }

		public HTTPResponse Response { get; private set; }

		/// <summary>Why the request ended without a response (Error, ConnectionTimedOut, TimedOut).</summary>
		public Exception Exception { get; private set; }

		/// <summary>The longest wait for a connection to open.</summary>
		public TimeSpan ConnectTimeout { get; set; }

		/// <summary>The longest wait for the whole exchange, from sending to the last byte of the body.</summary>
		public TimeSpan Timeout { get; set; }

		public bool IsKeepAlive { get; set; }

		public bool DisableCache { get; set; }

		public HTTPProxy Proxy { get; set; }

		/// <summary>Whatever the caller wants to carry along.</summary>
		public object Tag { get; set; }

		/// <summary>The body as it is, before any form.</summary>
		public byte[] RawData { get; set; }

		//==== Headers and body

		/// <summary>Sets the header, replacing its earlier values.</summary>
		public void SetHeader(string name, string value)
		{
			headers[name] = new List<string> { value };
		}

		/// <summary>Adds a field to the url-encoded form body.</summary>
		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		/// <summary>Takes the form's encoded data and content type as the body.</summary>
		public void SetFields(WWWForm wwwForm)
		{
			form = wwwForm;
		}

		//==== Sending

		public HTTPRequest Send()
		{
			var current = new Sending();
			sending = current;
			State = HTTPRequestStates.Processing;
			Response = null;
			Exception = null;

			// Built here, on the caller's thread, from the request as it is now.
			HttpRequestMessage message = BuildMessage();
			HttpClient client = HTTPManager.GetClient(Proxy);
			TimeSpan timeout = Timeout;
			Task.Run(() => Exchange(client, message, timeout, current));
			return this;
		}

		/// <summary>Stops the request; its callback then runs with State Aborted and no response.</summary>
		public void Abort()
		{
			if (sending != null && State == HTTPRequestStates.Processing) {
				sending.Aborted = true;
				sending.Cancel.Cancel();
			}
		}

		HttpRequestMessage BuildMessage()
		{
			var message = new HttpRequestMessage(ToHttpMethod(MethodType), Uri);
			message.Options.Set(HTTPManager.RequestOption, this);
			if (!IsKeepAlive) {
				message.Headers.ConnectionClose = true;
			}

			if (RawData != null) {
				message.Content = new ByteArrayContent(RawData);
			} else if (form != null) {
				message.Content = new ByteArrayContent(form.data);
				foreach (var header in form.headers) {
					message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
			} else if (fields.Count > 0) {
				var body = new StringBuilder();
				foreach (var field in fields) {
					if (body.Length > 0) body.Append('&');
					body.Append(Uri.EscapeDataString(field.Key)).Append('=').Append(Uri.EscapeDataString(field.Value ?? ""));
				}
				message.Content = new ByteArrayContent(Encoding.UTF8.GetBytes(body.ToString()));
				message.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			}

			foreach (var header in headers) {
				if (message.Headers.TryAddWithoutValidation(header.Key, header.Value)) {
					continue;
				}
				// Not a request header, so a header of the body (Content-Type, Content-MD5, ...).
				if (message.Content == null) {
					message.Content = new ByteArrayContent(new byte[0]);
				}
				message.Content.Headers.Remove(header.Key);
				message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
			}
			return message;
		}

		static HttpMethod ToHttpMethod(HTTPMethods method)
		{
			switch (method) {
				case HTTPMethods.Head: return HttpMethod.Head;
				case HTTPMethods.Post: return HttpMethod.Post;
				case HTTPMethods.Put: return HttpMethod.Put;
				case HTTPMethods.Delete: return HttpMethod.Delete;
				case HTTPMethods.Patch: return HttpMethod.Patch;
				default: return HttpMethod.Get;
			}
		}

		// Runs on a worker thread.
		async Task Exchange(HttpClient client, HttpRequestMessage message, TimeSpan timeout, Sending current)
		{
			HTTPRequestStates state;
			HTTPResponse response = null;
			Exception error = null;
			using (var timer = new CancellationTokenSource(timeout))
			using (var linked = CancellationTokenSource.CreateLinkedTokenSource(current.Cancel.Token, timer.Token)) {
				try {
					using (message)
					using (var received = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, linked.Token).ConfigureAwait(false)) {
						var responseHeaders = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
						foreach (var header in received.Headers) {
							AddHeader(responseHeaders, header.Key, header.Value);
						}
						foreach (var header in received.Content.Headers) {
							AddHeader(responseHeaders, header.Key, header.Value);
						}
						byte[] data = await ReadBody(received.Content, current, linked.Token).ConfigureAwait(false);
						response = new HTTPResponse((int)received.StatusCode, received.ReasonPhrase ?? "", responseHeaders, data);
						state = HTTPRequestStates.Finished;
					}
				} catch (Exception) when (current.Aborted) {
					state = HTTPRequestStates.Aborted;
				} catch (Exception e) when (FindConnectTimeout(e) != null) {
					state = HTTPRequestStates.ConnectionTimedOut;
					error = FindConnectTimeout(e);
				} catch (OperationCanceledException) when (timer.IsCancellationRequested) {
					state = HTTPRequestStates.TimedOut;
					error = new TimeoutException("The request to " + Uri + " timed out after " + timeout.TotalSeconds + " s");
				} catch (Exception e) {
					state = HTTPRequestStates.Error;
					error = e;
				}
			}

			EngineLoop.Post(() => Finish(current, state, response, error));
		}

		// Runs on the main thread.
		void Finish(Sending current, HTTPRequestStates state, HTTPResponse response, Exception error)
		{
			if (current != sending) {
				return; // sent again since; that send reports instead
			}
			if (current.Aborted) {
				state = HTTPRequestStates.Aborted;
				response = null;
				error = null;
			}
			State = state;
			Response = response;
			Exception = error;
			if (Callback != null) {
				Callback(this, response);
			}
		}

		async Task<byte[]> ReadBody(HttpContent content, Sending current, CancellationToken token)
		{
			long? length = content.Headers.ContentLength;
			var body = new MemoryStream();
			var buffer = new byte[81920];
			using (Stream stream = await content.ReadAsStreamAsync(token).ConfigureAwait(false)) {
				int read;
				while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0) {
					body.Write(buffer, 0, read);
					if (OnProgress != null) {
						int downloaded = (int)body.Length;
						int total = length.HasValue ? (int)length.Value : downloaded;
						EngineLoop.Post(() => {
							if (current == sending && !current.Aborted && OnProgress != null) OnProgress(this, downloaded, total);
						});
					}
				}
			}
			return body.ToArray();
		}

		static void AddHeader(Dictionary<string, List<string>> headers, string name, IEnumerable<string> values)
		{
			string key = name.ToLowerInvariant();
			List<string> list;
			if (!headers.TryGetValue(key, out list)) {
				list = new List<string>();
				headers[key] = list;
			}
			list.AddRange(values);
		}

		static ConnectTimeoutException FindConnectTimeout(Exception e)
		{
			for (; e != null; e = e.InnerException) {
				if (e is ConnectTimeoutException) return (ConnectTimeoutException)e;
			}
			return null;
		}

		sealed class Sending
		{
			public readonly CancellationTokenSource Cancel = new CancellationTokenSource();
			public volatile bool Aborted;
		}
	}
}
