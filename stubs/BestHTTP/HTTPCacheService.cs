// Stands in for BestHTTP: BestHTTP.Caching.HTTPCacheService, the response cache's upkeep. This stand-in
// keeps no response cache (every request goes to the server), so there is nothing to trim or clear.
namespace BestHTTP.Caching
{
	public static class HTTPCacheService
	{
		public static void BeginMaintainence(HTTPCacheMaintananceParams maintananceParam)
		{
		}

		public static void BeginClear()
		{
		}
	}
}
