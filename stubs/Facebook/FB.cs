// Stands in for the Facebook SDK for Unity: FB. There is no Facebook here: the SDK counts as ready, and Login
// signs in at once as a stand-in account (not a real one: its token, "stand-in-facebook-token", and its two
// friends' ids below are made up here), so the program's link and friend sync run. Each call prints what was
// asked on standard output. Of the Graph API, the stand-in answers the calls the program makes: its friends
// page by page ("me/friends?...&offset=N"), and the removal of its permissions (which signs it out).
using System;
using System.Text.RegularExpressions;
using UnityEngine;

public delegate void FacebookDelegate(FBResult result);

public sealed class FB
{
	static readonly string[] friendIds = { "100000000000002", "100000000000003" };

	static bool loggedIn;

	public static bool IsInitialized { get { return true; } }

	public static bool IsLoggedIn { get { return loggedIn; } }

	public static string AccessToken { get { return loggedIn ? "stand-in-facebook-token" : ""; } }

	public static void Login(string scope, FacebookDelegate callback)
	{
		Console.WriteLine("[Facebook] Login " + scope);
		loggedIn = true;
		if (callback != null) {
			EngineLoop.Post(() => callback(new FBResult("", null)));
		}
	}

	public static void Logout()
	{
		Console.WriteLine("[Facebook] Logout");
		loggedIn = false;
	}

	public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback)
	{
		Console.WriteLine("[Facebook] API " + method + " " + query);
		string text = "{}";
		if (query.StartsWith("me/friends")) {
			Match offset = Regex.Match(query, "offset=([0-9]+)");
			int from = offset.Success ? int.Parse(offset.Groups[1].Value) : 0;
			text = "{\"data\":[";
			for (int i = from; i < friendIds.Length; i++) {
				text += (i > from ? "," : "") + "{\"id\":\"" + friendIds[i] + "\"}";
			}
			text += "]}";
		}
		else if (query == "me/permissions" && method == Facebook.HttpMethod.DELETE) {
			loggedIn = false;
			text = "{\"success\":true}";
		}
		if (callback != null) {
			EngineLoop.Post(() => callback(new FBResult(text, null)));
		}
	}
}
