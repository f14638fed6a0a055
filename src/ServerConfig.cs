using UnityEngine;

/// <summary>
/// Every getter reads ReviewMode on each call; a URL built before ReviewMode changes keeps the old
/// host.
/// </summary>
public class ServerConfig {
	public static string ServerBaseUrl{
		get{
			if (ReviewMode) {
				return "https://iosreview-api.game.example";
			} else {
				return "https://api.game.example";
			}
		}
	}
	public static string AssetBaseUrl {
		get{ 
			if (ReviewMode) {
				return "http://ios-review.asset.game.example";
			} else {
				return "http://asset.game.example";
			}
		}
	}


	/// 共有シークレット
	public static string sharedSecret {
		get {
			/* REVIEW用 */
			if (ReviewMode) {
				return "YOUR_SHARED_SECRET";
			} else {
				return "YOUR_SHARED_SECRET";
			}
		}
	}


	//proxyURI
	public static string ProxyUrl{
		get{ 
			return null;
		}
	}

	/// <summary>
	/// Defaults to false, so the api and asset hosts are used unless it is set.
	/// </summary>
	static bool _reviewMode = false;
	public static bool ReviewMode {
		get { return _reviewMode;}
		set { _reviewMode = value;}
	}
}
