using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using BestHTTP;
using Newtonsoft.Json;
using UnityEngine;

namespace ZaldeTia
{
	/// <summary>
	/// Signs in to the game server. It posts the current time on the game's clock to
	/// /api/authentication, signed with the shared secret, and gets the session token back:
	///   POST {baseUrl}/api/authentication   body timestamp=&lt;unix seconds&gt;
	///   X-Signature: lowercase hex HMAC-MD5 (key: the shared secret) of the path followed by the body
	///   answer 200 {"token":"..."}
	/// Anything else goes to onError. The errors are the caller's alone: none reaches
	/// HTTP.OnErrorGlobal.
	/// </summary>
	public static class Authenticator
	{
		private const string Path = "/api/authentication";

		public static void Authenticate(string baseUrl, string sharedSecret, Action<string> onSuccess, Action<HTTP> onError, Action<HTTP> onBeforeSend, Action<HTTP> onComplete)
		{
			WWWForm form = new WWWForm();
			form.AddField("timestamp", GameTime.Now.ToUnixTimeSeconds().ToString());
			string signature = Sign(sharedSecret, Path + Encoding.UTF8.GetString(form.data));

			HTTP.Request(
				new Uri(baseUrl + Path),
				HTTPMethods.Post,
				form,
				delegate (HTTP http) {
					string token = (http.response.StatusCode == HTTP.StatusCode.OK) ? ReadToken(http.response.DataAsText) : null;
					if (string.IsNullOrEmpty(token))
					{
						if (onError != null) onError(http);
						return;
					}
					if (onSuccess != null) onSuccess(token);
				},
				delegate (HTTP http) {
					if (onError != null) onError(http);
					return false;
				},
				delegate (HTTP http) {
					http.request.SetHeader("X-Signature", signature);
					if (onBeforeSend != null) onBeforeSend(http);
					return true;
				},
				delegate (HTTP http) {
					if (onComplete != null) onComplete(http);
					return true;
				}
			);
		}

		/// <summary>
		/// The token of {"token":"..."}, or null when the body is not that.
		/// </summary>
		private static string ReadToken(string body)
		{
			try
			{
				Dictionary<string, object> answer = JsonConvert.DeserializeObject<Dictionary<string, object>>(body);
				object token;
				if (answer != null && answer.TryGetValue("token", out token) && token is string)
				{
					return (string)token;
				}
			}
			catch (JsonException)
			{
			}
			return null;
		}

		private static string Sign(string sharedSecret, string message)
		{
			using (HMACMD5 hmac = new HMACMD5(Encoding.UTF8.GetBytes(sharedSecret)))
			{
				byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(message));
				StringBuilder hex = new StringBuilder(hash.Length * 2);
				foreach (byte b in hash)
				{
					hex.Append(b.ToString("x2"));
				}
				return hex.ToString();
			}
		}
	}
}
