using UnityEngine;
using System.Text.RegularExpressions;

#if UNITY_ANDROID
	using MiniJSON;
#endif

public class InAppProduct {
#if UNITY_ANDROID
	public string productId;
	public string title;
	public string description;
	public string price;

	public InAppProduct(GoogleSkuInfo gki) {
		productId = gki.productId;

		var target = Regex.Match(Regex.Match(gki.title, @"\([^\)]*\)$").Value, @"\([^(]*");
		var hit = string.Empty;
		while (target.Success) {
			hit = target.Value;
			target = target.NextMatch();
		}
		
		title = Regex.Replace(gki.title, Regex.Escape(hit), string.Empty);
		description = gki.description;
		price = gki.price;
	}
#endif
}
