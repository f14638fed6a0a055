using UnityEngine;

/// <summary>
/// Most pages hang off BASE_URL, but SerialCodeURL and InvitationURL follow
/// ServerConfig.ServerBaseUrl and so switch with ReviewMode.
/// </summary>
public class OfficialSite
{
	private const string BASE_URL = "https://game.example";
	private const string APP_STORE_URL = "https://itunes.apple.com/jp/app/id000000000";
	private const string PLAY_STORE_URL = "https://play.google.com/store/apps/details?id=com.example.game";

	public static string ActOnSettlementPolicyURL
	{
		get { return BASE_URL + "/unei/fund/index.html"; }
	}

	public static string SpecifiedCommercialTransactionActPolicyURL 
	{
		get{ return BASE_URL + "/unei/tokusyoho/index.html"; }
	}

	public static string WhatsNewURL
	{
		get{ return BASE_URL + "/unei/index.html"; }
	}

	public static string ContactURL
	{
		get{ return BASE_URL + "/unei/question/application_index.html"; }
	}

	public static string HelpURL
	{
		get{ return BASE_URL + "/unei/help/index.html"; }
	}

	public static string ChangeModelURL
	{
		// The #005 fragment jumps to a single entry on the FAQ page.
		get{ return BASE_URL + "/unei/faq/index.html#005"; }
	}

	public static string SerialCodeURL
	{
		get{ return ServerConfig.ServerBaseUrl + "/coupon"; }
	}

	public static string InvitationURL
	{
		get{ return ServerConfig.ServerBaseUrl + "/invitation"; }
	}

	public static string StoreURL
	{
		get{ return PLAY_STORE_URL; }
	}

	public static string PrivacyPolicyURL
	{
		get { return BASE_URL + "/unei/privacy/index.html"; }
	}

	public static string AcceptableUsePolicyURL
	{
		get { return BASE_URL + "/unei/policy/index.html"; }
	}

	public static string LobiURL
	{
		get{ return "https://web.lobi.co/game/tugume"; }
	}

	/// <summary>
	/// Fixed asset host, unlike ServerConfig.AssetBaseUrl, so ReviewMode does not change it.
	/// </summary>
	public static string PolicyAssetUrl{
		get{ 
			string baseUrl = Net.HTTP.AssetBaseUrl;
			return baseUrl + "/policies";
		}
	}
}
