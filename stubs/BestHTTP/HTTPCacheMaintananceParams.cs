// Stands in for BestHTTP: BestHTTP.Caching.HTTPCacheMaintananceParams, what the cache upkeep removes:
// entries older than DeleteOlder, and the oldest entries while the cache is larger than MaxCacheSize bytes.
using System;

namespace BestHTTP.Caching
{
	public sealed class HTTPCacheMaintananceParams
	{
		public HTTPCacheMaintananceParams(TimeSpan deleteOlder, ulong maxCacheSize)
		{
			DeleteOlder = deleteOlder;
			MaxCacheSize = maxCacheSize;
		}

		public TimeSpan DeleteOlder { get; private set; }

		public ulong MaxCacheSize { get; private set; }
	}
}
