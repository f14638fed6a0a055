using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using BestHTTP;
using UnityEngine;

namespace ZaldeTia
{
	/// <summary>
	/// One HTTP exchange over BestHTTP with its callbacks. onBeforeSend runs before each send (and
	/// each retry) to set headers on request. A 2xx or 304 answer goes to onSuccess; anything else,
	/// including no answer at all, to onError. onError answers whether the error should also go to
	/// OnErrorGlobal (no onError counts as yes); it may call Retry instead, and then the exchange
	/// goes on. onComplete runs when an exchange has ended either way. The answers of onBeforeSend
	/// and onComplete are the same "pass it on" as onError's, but only errors have a global
	/// handler, so nothing reads them. Callbacks run on the main thread, as BestHTTP calls back.
	/// </summary>
	public class HTTP
	{
		//======================================================================
		// Nested
		//======================================================================
		/// <summary>
		/// The error body the server sends: {"error":{"message":"..."}}.
		/// </summary>
		public class Error
		{
			public Detail error;

			public class Detail
			{
				public string message;
			}
		}

		/// <summary>
		/// Status codes that decide between success and error.
		/// </summary>
		public class StatusCode
		{
			public const int OK = 200;
			public const int MultipleChoices = 300;
			public const int NotModified = 304;
		}

		/// <summary>
		/// Runs the delayed sends of Retry.
		/// </summary>
		private class Runner : MonoBehaviour
		{
		}

		//======================================================================
		// Static
		//======================================================================
		/// <summary>
		/// Every error that the request's own onError passes on (or that has no onError).
		/// </summary>
		public static event Action<HTTP> OnErrorGlobal;

		private static readonly List<HTTP> running = new List<HTTP>();
		private static Runner runner;

		public static HTTP Request(Uri uri, HTTPMethods method, WWWForm param, Action<HTTP> onSuccess = null, Func<HTTP, bool> onError = null, Func<HTTP, bool> onBeforeSend = null, Func<HTTP, bool> onComplete = null, Action<int, int> onProgress = null)
		{
			HTTP http = new HTTP(uri, method, param, onSuccess, onError, onBeforeSend, onComplete, onProgress);
			http.Send();
			return http;
		}

		public static HTTP Get(Uri uri, WWWForm param = null, Action<HTTP> onSuccess = null, Func<HTTP, bool> onError = null, Func<HTTP, bool> onBeforeSend = null, Func<HTTP, bool> onComplete = null, Action<int, int> onProgress = null)
		{
			return Request(uri, HTTPMethods.Get, param, onSuccess, onError, onBeforeSend, onComplete, onProgress);
		}

		/// <summary>
		/// Stops every exchange in flight and every pending retry. None of their callbacks runs.
		/// </summary>
		public static void AbortAll()
		{
			List<HTTP> aborting = new List<HTTP>(running);
			running.Clear();
			if (runner != null)
			{
				runner.StopAllCoroutines();
			}
			foreach (HTTP http in aborting)
			{
				http.aborted = true;
				http.request.Abort();
			}
		}

		/// <summary>
		/// The device language as the Accept-Language code: "ja" for Japanese, else "en".
		/// </summary>
		public static string LanguageCode()
		{
			return (Application.systemLanguage == SystemLanguage.Japanese) ? "ja" : "en";
		}

		private static bool IsSuccessCode(int code)
		{
			return (code >= StatusCode.OK && code < StatusCode.MultipleChoices) || code == StatusCode.NotModified;
		}

		private static Runner GetRunner()
		{
			if (runner == null)
			{
				GameObject go = new GameObject("ZaldeTia.HTTP");
				UnityEngine.Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<Runner>();
			}
			return runner;
		}

		//======================================================================
		// Instance
		//======================================================================
		private readonly Action<HTTP> onSuccess;
		private readonly Func<HTTP, bool> onError;
		private readonly Func<HTTP, bool> onBeforeSend;
		private readonly Func<HTTP, bool> onComplete;

		private bool aborted = false;
		private bool retrying = false;

		public HTTPRequest request { get; private set; }
		public HTTPResponse response { get; private set; }
		public int retryCount { get; private set; }

		private HTTP(Uri uri, HTTPMethods method, WWWForm param, Action<HTTP> onSuccess, Func<HTTP, bool> onError, Func<HTTP, bool> onBeforeSend, Func<HTTP, bool> onComplete, Action<int, int> onProgress)
		{
			this.onSuccess = onSuccess;
			this.onError = onError;
			this.onBeforeSend = onBeforeSend;
			this.onComplete = onComplete;

			// GET and HEAD carry the form in the query string, the other methods as the body.
			bool inQuery = (method == HTTPMethods.Get || method == HTTPMethods.Head);
			if (inQuery && param != null && param.data.Length > 0)
			{
				UriBuilder builder = new UriBuilder(uri);
				string query = Encoding.UTF8.GetString(param.data);
				builder.Query = string.IsNullOrEmpty(builder.Query) ? query : builder.Query.Substring(1) + "&" + query;
				uri = builder.Uri;
			}

			request = new HTTPRequest(uri, method, OnFinished);
			if (!inQuery && param != null)
			{
				request.SetFields(param);
			}
			if (onProgress != null)
			{
				request.OnProgress = (HTTPRequest r, int downloaded, int length) => onProgress(downloaded, length);
			}
		}

		/// <summary>
		/// Sends the same request again after delaySeconds, with the headers as they are then. Its
		/// answer goes through the same callbacks.
		/// </summary>
		public void Retry(double delaySeconds)
		{
			retryCount++;
			retrying = true;
			if (!running.Contains(this))
			{
				running.Add(this);
			}
			GetRunner().StartCoroutine(SendLater(delaySeconds));
		}

		private IEnumerator SendLater(double delaySeconds)
		{
			yield return new WaitForSeconds((float)delaySeconds);
			if (!aborted)
			{
				Send();
			}
		}

		private void Send()
		{
			retrying = false;
			response = null;
			if (!running.Contains(this))
			{
				running.Add(this);
			}
			if (onBeforeSend != null)
			{
				onBeforeSend(this);
			}
			request.Send();
		}

		private void OnFinished(HTTPRequest finished, HTTPResponse answer)
		{
			if (aborted || finished.State == HTTPRequestStates.Aborted)
			{
				running.Remove(this);
				return;
			}

			response = answer;
			try
			{
				if (finished.State == HTTPRequestStates.Finished && answer != null && IsSuccessCode(answer.StatusCode))
				{
					if (onSuccess != null)
					{
						onSuccess(this);
					}
				}
				else
				{
					bool passOn = (onError == null) || onError(this);
					if (retrying)
					{
						return;
					}
					if (passOn && OnErrorGlobal != null)
					{
						OnErrorGlobal(this);
					}
				}

				if (onComplete != null)
				{
					onComplete(this);
				}
			}
			finally
			{
				if (!retrying)
				{
					running.Remove(this);
				}
			}
		}
	}
}
