// Stands in for the Facebook SDK for Unity: FB. There is no Facebook here: the SDK counts as ready, nobody
// is ever logged in, and each call prints what was asked on standard output. Login answers as a sign-in
// that was not completed (no error, still logged out), so the caller's flow goes on; API calls get no
// answer.
using System;
using UnityEngine;

public delegate void FacebookDelegate(FBResult result);

public sealed class FB
{
	public static bool IsInitialized { get { return true; } }

	public static bool IsLoggedIn { get { return false; } }

	public static string AccessToken { get { return ""; } }

	public static void Login(string scope, FacebookDelegate callback)
	{
		Console.WriteLine("[Facebook] Login " + scope);
		if (callback != null) {
			EngineLoop.Post(() => callback(new FBResult("", null)));
		}
	}

	public static void Logout()
	{
		Console.WriteLine("[Facebook] Logout");
	}

	public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback)
	{
		Console.WriteLine("[Facebook] API " + method + " " + query);
	}
}
