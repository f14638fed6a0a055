// Stands in for BestHTTP: BestHTTP.HTTPProxy, the HTTP proxy a request goes through.
using System;

namespace BestHTTP
{
	public class HTTPProxy
	{
		public HTTPProxy(Uri address)
		{
			Address = address;
		}

		public Uri Address { get; private set; }
	}
}
