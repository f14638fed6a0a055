/*
 * Loads the server's game settings and runs two light checks, a HEAD for the client version and a
 * GET ping. Each check passes a custom error hook whose boolean result is handed back to Net.HTTP.
 */
using System;
using BestHTTP;
using UnityEngine;
using UniRx;

public class GameEnvironment
{
	private static readonly string ResourcePath = "/api/game/environment";
	public int gameYear;
	public string serverTime;
	public int sessionInterval;
	public int adoptionInterval;
	public int pollingInterval = 60;
	public bool enableSNS = true;

	public static void Load (Action<GameEnvironment> onSuccess, Action onError = null)
	{
		Action<GameEnvironment> _onSuccess = delegate (GameEnvironment env) {
			// onSuccess is called without a null check, so callers must supply it.
			onSuccess(env);
		};
		Net.HTTP.GetAndParse<GameEnvironment> (ResourcePath, null, _onSuccess, null, (http) => {
			if (onError != null) onError();
			return true;
		});
	}

	public static void CheckClientVersion (Action<string> onSuccess, bool globalHook)
	{
		Func<ZaldeTia.HTTP, bool> customHook = delegate (ZaldeTia.HTTP http) {
			// On error this hook calls nothing and returns globalHook unchanged.
			return globalHook;
		};

		Net.HTTP.Head ("/api/game/client_version", null, delegate (ZaldeTia.HTTP http) {
			// Uses the first value of the x-client-state header and falls back to "release" when
			// the header is absent.
			if(http.response.Headers.ContainsKey("x-client-state")) {
				onSuccess(http.response.Headers["x-client-state"][0]);
			} else {
				onSuccess("release");
			}
		}, null, customHook);
	}

	public static void Ping (Action<ZaldeTia.HTTP> onSuccess, Action<ZaldeTia.HTTP> onError = null, bool withDefaultCallback = true)
	{
		Func<ZaldeTia.HTTP, bool> customHook = delegate (ZaldeTia.HTTP http) {
			if(onError != null) {
				onError(http);
			}
			// onError runs first, then the hook returns withDefaultCallback.
			return withDefaultCallback;
		};
		
		Net.HTTP.Get ("/api/game/ping", null, delegate (ZaldeTia.HTTP http) {
			onSuccess(http);
		}, null, customHook);
	}
}
