// Stands in for BestHTTP: BestHTTP.HTTPResponse, a received response: status line, headers (names in
// lower case) and the whole body.
using System;
using System.Collections.Generic;
using System.Text;

namespace BestHTTP
{
	public class HTTPResponse
	{
		string dataAsText;

		internal HTTPResponse(int statusCode, string message, Dictionary<string, List<string>> headers, byte[] data)
		{
			StatusCode = statusCode;
			Message = message;
			Headers = headers;
			Data = data;
		}

		public int StatusCode { get; private set; }

		public string Message { get; private set; }

		/// <summary>A 2xx status, or 304 Not Modified.</summary>
		public bool IsSuccess
		{
			get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; }
		}

		public Dictionary<string, List<string>> Headers { get; private set; }

		public byte[] Data { get; private set; }

		/// <summary>The body as UTF-8 text.</summary>
		public string DataAsText
		{
			get
			{
				if (dataAsText == null && Data != null) {
					dataAsText = Encoding.UTF8.GetString(Data);
				}
				return dataAsText;
			}
		}

		/// <summary>The first value of the header, or null when the response has none.</summary>
		public string GetFirstHeaderValue(string name)
		{
			List<string> values;
			if (Headers.TryGetValue(name.ToLowerInvariant(), out values) && values.Count > 0) {
				return values[0];
			}
			return null;
		}
	}
}
