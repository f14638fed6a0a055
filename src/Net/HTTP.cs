/*
 * Static wrapper that builds server requests from BaseUrl, or from AssetBaseUrl for asset bundles.
 * On each API request it sets a JSON Accept header, the current game time, the language, a token
 * Authorization header and client identity headers. Bodies sent by POST, PATCH, PUT or DELETE also
 * get an HMAC-MD5 signature. Authenticate stores the token in the shared static authToken, which
 * Request and the signature both read; until it succeeds, requests carry an empty token. A failed
 * request passes through a chain: a 409 with an onConflict handler gets the server's message,
 * otherwise shouldRetry may resend once with rebuilt headers, and only then does the caller's
 * onError run. The ...AndParse variants hand a successful body to JsonStreamDeserializer as a
 * typed model.
 */
using BestHTTP;
using BestHTTP.Caching;
using Newtonsoft.Json;
using ZaldeTia;
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Net {
  /// <summary>
  /// Wrapper over ZaldeTia.HTTP that prefixes BaseUrl and adds the auth token, the client headers,
  /// the body signature and one retry.
  /// </summary>
  public class HTTP {
    protected static ZaldeTia.HTTP http;
    /// <summary>
    /// Set by Authenticate on success and set to null on a non-conflict failure; because
    /// concatenating null gives an empty string, a missing token goes out as Token token="" and
    /// adds nothing to the signature.
    /// </summary>
    protected static string authToken;
    protected static string language;
    protected static string userAgent;
    protected static string vendorId;
    protected static string version;

    public static string BaseUrl { get; set; }
    public static string AssetBaseUrl { get; set; }

    /// <summary>
    /// Compared with http.retryCount in shouldRetry: with 1, a request is resent at most once, and
    /// a second failure reaches onError.
    /// </summary>
    private static int MAX_RETRIES = 1;

    /// <summary>
    /// Runs once, on first use of the class; BaseUrl and AssetBaseUrl can be reassigned later
    /// through their setters, while the language, vendor id, version and user agent stay fixed.
    /// </summary>
    static HTTP() {
      BaseUrl      = ServerConfig.ServerBaseUrl;
      AssetBaseUrl = ServerConfig.AssetBaseUrl;
      language     = ZaldeTia.HTTP.LanguageCode();
      vendorId     = BundleInfo.Udid;
      version      = BundleInfo.ShortVersion;
      // For identifier a.b, version 1.2 and operating system X, the header value is a.b/1.2 (X).
      userAgent    = BundleInfo.Identifier + "/" + version + " (" + SystemInfo.operatingSystem + ")";
    }

    public static void Initialize() {
      // クロスドメインに対するCookieを無効にする
      HTTPManager.IsCookiesEnabled   = false;
      // HTTResponseのKeepAliveを無効にする
      HTTPManager.KeepAliveDefaultValue = false;
      // 同一ホストへの平行通信数を4にする（既定値4）
      HTTPManager.MaxConnectionPerServer = 4;
      // TCPコネクション確立のタイムアウト時間を5秒に設定
      HTTPManager.ConnectTimeout = TimeSpan.FromSeconds(5);
      // サーバからのレスポンス受信のタイムアウト時間を15秒に設定
      HTTPManager.RequestTimeout = TimeSpan.FromSeconds(15);
      // CacheディレクトリをiOS, Androidで切り替え
      HTTPManager.RootCacheFolderProvider = () => { return Application.temporaryCachePath; };
      HTTPManager.Setup();

      // Cache maintenance keeps entries up to 7 days old and limits the cache to 104857600 bytes,
      // which is 100 × 1024 × 1024 (100 MiB).
      var maintananceParam = new HTTPCacheMaintananceParams(TimeSpan.FromDays(7), 104857600);
      HTTPCacheService.BeginMaintainence(maintananceParam);
    }

    /// <summary>
    /// Get, Head, Post, Patch, Put and Delete differ only in the method they pass to Request; param
    /// is the form body, and the callbacks follow Request's rules.
    /// </summary>
    public static ZaldeTia.HTTP Get(string path, WWWForm param = null, Action<ZaldeTia.HTTP> onSuccess = null, Action<string> onConflict = null, Func<ZaldeTia.HTTP, bool> onError = null, Func<ZaldeTia.HTTP, bool> onBeforeSend = null, Func<ZaldeTia.HTTP, bool> onComplete = null, Action<int, int> onProgress = null) {
      return Request(path, HTTPMethods.Get, param, onSuccess, onConflict, onError, onBeforeSend, onComplete, onProgress);
    }
    public static ZaldeTia.HTTP Head(string path, WWWForm param = null, Action<ZaldeTia.HTTP> onSuccess = null, Action<string> onConflict = null, Func<ZaldeTia.HTTP, bool> onError = null, Func<ZaldeTia.HTTP, bool> onBeforeSend = null, Func<ZaldeTia.HTTP, bool> onComplete = null, Action<int, int> onProgress = null){
      return Request(path, HTTPMethods.Head, param, onSuccess, onConflict, onError, onBeforeSend, onComplete, onProgress);
    }
    public static ZaldeTia.HTTP Post(string path, WWWForm param = null, Action<ZaldeTia.HTTP> onSuccess = null, Action<string> onConflict = null, Func<ZaldeTia.HTTP, bool> onError = null, Func<ZaldeTia.HTTP, bool> onBeforeSend = null, Func<ZaldeTia.HTTP, bool> onComplete = null, Action<int, int> onProgress = null) {
      return Request(path, HTTPMethods.Post, param, onSuccess, onConflict, onError, onBeforeSend, onComplete, onProgress);
    }
    public static ZaldeTia.HTTP Patch(string path, WWWForm param = null, Action<ZaldeTia.HTTP> onSuccess = null, Action<string> onConflict = null, Func<ZaldeTia.HTTP, bool> onError = null, Func<ZaldeTia.HTTP, bool> onBeforeSend = null, Func<ZaldeTia.HTTP, bool> onComplete = null, Action<int, int> onProgress = null) {
      return Request(path, HTTPMethods.Patch, param, onSuccess, onConflict, onError, onBeforeSend, onComplete, onProgress);
    }
    public static ZaldeTia.HTTP Put(string path, WWWForm param = null, Action<ZaldeTia.HTTP> onSuccess = null, Action<string> onConflict = null, Func<ZaldeTia.HTTP, bool> onError = null, Func<ZaldeTia.HTTP, bool> onBeforeSend = null, Func<ZaldeTia.HTTP, bool> onComplete = null, Action<int, int> onProgress = null) {
      return Request(path, HTTPMethods.Put, param, onSuccess, onConflict, onError, onBeforeSend, onComplete, onProgress);
    }
    public static ZaldeTia.HTTP Delete(string path, WWWForm param = null, Action<ZaldeTia.HTTP> onSuccess = null, Action<string> onConflict = null, Func<ZaldeTia.HTTP, bool> onError = null, Func<ZaldeTia.HTTP, bool> onBeforeSend = null, Func<ZaldeTia.HTTP, bool> onComplete = null, Action<int, int> onProgress = null) {
      return Request(path, HTTPMethods.Delete, param, onSuccess, onConflict, onError, onBeforeSend, onComplete, onProgress);
    }

    /// <summary>
    /// Sends the token request with ServerConfig.sharedSecret; on success the token is stored for
    /// every later request before onSuccess runs.
    /// </summary>
    public static void Authenticate(Action onSuccess = null, Action<string> onConflict = null, Action<ZaldeTia.HTTP> onBeforeSend = null, Action<ZaldeTia.HTTP> onComplete = null, Action< ZaldeTia.HTTP> onError = null) {
      ZaldeTia.Authenticator.Authenticate(
        BaseUrl,
        ServerConfig.sharedSecret,
        delegate (string token) {
          authToken = token;
          if (onSuccess != null) {
            onSuccess();
          }
        },
        delegate (ZaldeTia.HTTP http) {
          // A 409 with an onConflict handler reports the server's message and keeps the current
          // token; any other failure clears the token, so later requests go out with an empty
          // token until Authenticate succeeds again.
          if (onConflict != null && isConflicting(http.response)) {
            onConflict(decodeErrorMessage(http.response));
          } else {
            authToken = null;
            if (onError != null) {
              onError(http);
            }
          }
        },
        delegate (ZaldeTia.HTTP http) {
          // Only identity headers are set here, with no Authorization or signature; the device
          // name and model are joined as name@model and URL-escaped to form the From value.
          http.request.SetHeader("From", WWW.EscapeURL(SystemInfo.deviceName + "@" + SystemInfo.deviceModel));
          http.request.SetHeader("User-Agent", userAgent);
          http.request.SetHeader("X-Client-Version", version);
          http.request.SetHeader("X-Vendor-Id", vendorId);
          if (onBeforeSend != null) {
            onBeforeSend(http);
          }
        },
        delegate (ZaldeTia.HTTP http) {
          if (onComplete != null) {
            onComplete(http);
          }
        }
      );
    }

    /// <summary>
    /// Bypasses Request, so no auth headers and no retry; the pre-send hook turns off keep-alive
    /// and the cache and raises the timeout to 60 s from the 15 s set in Initialize, and onSuccess
    /// receives the raw body bytes.
    /// </summary>
    public static void GetAssetBundle(string path, Action<byte[], ZaldeTia.HTTP> onSuccess, Func<ZaldeTia.HTTP, bool> onError = null, Func<ZaldeTia.HTTP, bool> onComplete = null) {
      Action<ZaldeTia.HTTP> localOnSuccess = delegate (ZaldeTia.HTTP http) {
        onSuccess(http.response.Data, http);
      };
      ZaldeTia.HTTP.Get(
        new Uri(AssetBaseUrl + path),
        null,
        localOnSuccess,
        onError,
        delegate (ZaldeTia.HTTP http) {
          http.request.IsKeepAlive = false;
          http.request.DisableCache = true;
          http.request.Timeout = TimeSpan.FromSeconds(60);
          return false;
        },
        onComplete
      );
    }

    /// <summary>
    /// Same as GetAssetBundle, except that the cache stays enabled and onSuccess receives the whole
    /// HTTP object rather than its bytes.
    /// </summary>
    public static void GetAssetBundleManifest(string path, Action<ZaldeTia.HTTP> onSuccess, Func<ZaldeTia.HTTP, bool> onError = null, Func<ZaldeTia.HTTP, bool> onComplete = null) {
      Action<ZaldeTia.HTTP> localOnSuccess = delegate (ZaldeTia.HTTP http) {
        onSuccess(http);
      };
      ZaldeTia.HTTP.Get(
        new Uri(AssetBaseUrl + path),
        null,
        localOnSuccess,
        onError,
        delegate (ZaldeTia.HTTP http) {
          http.request.IsKeepAlive = false;
          http.request.Timeout = TimeSpan.FromSeconds(60);
          return false;
        },
        onComplete
      );
    }

    protected static ZaldeTia.HTTP Request(string path, HTTPMethods method, WWWForm param = null, Action<ZaldeTia.HTTP> onSuccess = null, Action<string> onConflict = null, Func<ZaldeTia.HTTP, bool> onError = null, Func<ZaldeTia.HTTP, bool> onBeforeSend = null, Func<ZaldeTia.HTTP, bool> onComplete = null, Action<int, int> onProgress = null) {
      return ZaldeTia.HTTP.Request(
        new Uri(BaseUrl + path),
        method,
        param,
        onSuccess,
        delegate (ZaldeTia.HTTP http) {
          // Conflict is checked first, so a 409 with a handler is never retried and never reaches
          // onError; the hook returns false whenever this wrapper dealt with the failure itself,
          // and true when no onError is given.
          if (onConflict != null && isConflicting(http.response)) {
            onConflict(decodeErrorMessage(http.response));
            return false;
          }
          // Headers are rebuilt before the resend because both the Authorization header and the
          // signature embed authToken, which may differ from its value at the first send.
          if (shouldRetry(http)) {
            reconstructHeadersForRetry(http, param);
            http.Retry(0.3);
            return false;
          }
          return (onError == null || onError(http));
        },
        delegate (ZaldeTia.HTTP http) {
          http.request.SetHeader("Accept", "application/json");
          // Game time converted to UTC and formatted with the "R" (RFC 1123) pattern.
          http.request.SetHeader("Accept-DateTime", GameTime.Now.ToUniversalTime().ToString("R"));
          http.request.SetHeader("Accept-Language", language);
          http.request.SetHeader("Authorization", "Token token=\"" + authToken + "\"");
          // The header value is the hex HMAC from generateContentMD5, not a plain digest of the
          // body.
          if (shouldUseContentMD5(http, param)) {
            http.request.SetHeader("Content-MD5", generateContentMD5(http, param));
          }
          http.request.SetHeader("User-Agent", userAgent);
          http.request.SetHeader("X-Client-Version", version);
          if (ServerConfig.ProxyUrl != null)
            http.request.Proxy = new HTTPProxy(new Uri(ServerConfig.ProxyUrl));
          // The caller's hook runs after all of these headers are set, so it can override any of
          // them; with no hook the result is true.
          return (onBeforeSend == null || onBeforeSend(http));
        },
        onComplete,
        onProgress
      );
    }

    public static ZaldeTia.HTTP GetAndParse<T>(string path, WWWForm param = null, Action<T> onSuccess = null, Action<string> onConflict = null, Func<ZaldeTia.HTTP, bool> onError = null, Func<ZaldeTia.HTTP, bool> onBeforeSend = null, Func<ZaldeTia.HTTP, bool> onComplete = null, Action<int, int> onProgress = null) {
      return RequestAndParse<T>(path, HTTPMethods.Get, param, onSuccess, onConflict, onError, onBeforeSend, onComplete, onProgress);
    }
    public static ZaldeTia.HTTP PostAndParse<T>(string path, WWWForm param = null, Action<T> onSuccess = null, Action<string> onConflict = null, Func<ZaldeTia.HTTP, bool> onError = null, Func<ZaldeTia.HTTP, bool> onBeforeSend = null, Func<ZaldeTia.HTTP, bool> onComplete = null, Action<int, int> onProgress = null) {
      return RequestAndParse<T>(path, HTTPMethods.Post, param, onSuccess, onConflict, onError, onBeforeSend, onComplete, onProgress);
    }
    public static ZaldeTia.HTTP PatchAndParse<T>(string path, WWWForm param = null, Action<T> onSuccess = null, Action<string> onConflict = null, Func<ZaldeTia.HTTP, bool> onError = null, Func<ZaldeTia.HTTP, bool> onBeforeSend = null, Func<ZaldeTia.HTTP, bool> onComplete = null, Action<int, int> onProgress = null) {
      return RequestAndParse<T>(path, HTTPMethods.Patch, param, onSuccess, onConflict, onError, onBeforeSend, onComplete, onProgress);
    }
    public static ZaldeTia.HTTP PutAndParse<T>(string path, WWWForm param = null, Action<T> onSuccess = null, Action<string> onConflict = null, Func<ZaldeTia.HTTP, bool> onError = null, Func<ZaldeTia.HTTP, bool> onBeforeSend = null, Func<ZaldeTia.HTTP, bool> onComplete = null, Action<int, int> onProgress = null) {
      return RequestAndParse<T>(path, HTTPMethods.Put, param, onSuccess, onConflict, onError, onBeforeSend, onComplete, onProgress);
    }
    public static ZaldeTia.HTTP DeleteAndParse<T>(string path, WWWForm param = null, Action<T> onSuccess = null, Action<string> onConflict = null, Func<ZaldeTia.HTTP, bool> onError = null, Func<ZaldeTia.HTTP, bool> onBeforeSend = null, Func<ZaldeTia.HTTP, bool> onComplete = null, Action<int, int> onProgress = null) {
      return RequestAndParse<T>(path, HTTPMethods.Delete, param, onSuccess, onConflict, onError, onBeforeSend, onComplete, onProgress);
    }

    protected static ZaldeTia.HTTP RequestAndParse<T>(string path, HTTPMethods method, WWWForm param = null, Action<T> onSuccess = null, Action<string> onConflict = null, Func<ZaldeTia.HTTP, bool> onError = null, Func<ZaldeTia.HTTP, bool> onBeforeSend = null, Func<ZaldeTia.HTTP, bool> onComplete = null, Action<int, int> onProgress = null) {
      // A no-op stands in for a missing onSuccess, so the success path still runs the body through
      // the deserializer.
      if (onSuccess == null) onSuccess = delegate(T m) { };
      return Request(
        path,
        method,
        param,
        delegate (ZaldeTia.HTTP http) {
          JsonStreamDeserializer.Deserialize<T>(http, delegate (T models) { onSuccess(models); }, false);
        },
        onConflict,
        onError,
        onBeforeSend,
        onComplete,
        onProgress
      );
    }

    public static void AbortAll() {
      ZaldeTia.HTTP.AbortAll();
    }

    /// <summary>
    /// Needs a non-empty form body and one of POST, PATCH, PUT or DELETE; GET and HEAD are never
    /// signed.
    /// </summary>
    private static bool shouldUseContentMD5(ZaldeTia.HTTP http, WWWForm param) {
      if (param == null || param.data.Length <= 0) return false;
      HTTPMethods method = http.request.MethodType;
      // FYI: enum HTTPMethods.Get == 0 == null
      // Sign is not mandatory at GET method
      if (method.Equals(HTTPMethods.Post) || method.Equals(HTTPMethods.Patch) || method.Equals(HTTPMethods.Put) || method.Equals(HTTPMethods.Delete)) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Joins the URI path (without the query), the body decoded as UTF-8 and authToken, in that
    /// order, then signs them with HMAC-MD5 keyed by the UTF-8 shared secret. Each of the 16 hash
    /// bytes becomes two lowercase hex digits (0x0a gives 0a), so the result is always 32
    /// characters and the final PadLeft adds nothing.
    /// </summary>
    private static string generateContentMD5(ZaldeTia.HTTP http, WWWForm param) {
      StringBuilder str = new StringBuilder();
      str.Append(http.request.Uri.AbsolutePath);
      str.Append(Encoding.UTF8.GetString(param.data));
      str.Append(authToken);
      byte[] data = Encoding.UTF8.GetBytes(str.ToString());
      HMACMD5 hmac = new HMACMD5(Encoding.UTF8.GetBytes(ServerConfig.sharedSecret));
      byte[] hash = hmac.ComputeHash(data);
      StringBuilder ret = new StringBuilder();
      for (int i = 0; i < hash.Length; ++i) {
        ret.Append(Convert.ToString(hash[i], 16).PadLeft(2, '0'));
      }
      return ret.ToString().PadLeft(32, '0');
    }

    /// <summary>
    /// A missing response, as after a connection failure, is never treated as a conflict.
    /// </summary>
    private static bool isConflicting(HTTPResponse res) {
      if (res == null) return false;
      return res.StatusCode == 409;
    }

    private static string decodeErrorMessage(HTTPResponse res) {
      // Expects the 409 body to be JSON holding error.message; that message is what onConflict
      // receives.
      var r = JsonConvert.DeserializeObject<ZaldeTia.HTTP.Error>(res.DataAsText);
      return r.error.message;
    }

    // コネクトがタイムアウトしたかサーバからのレスポンスが受信できなかった場合はリトライする
    // また、認証エラーの場合もリトライする
    private static bool shouldRetry(ZaldeTia.HTTP http) {
      // GET alone is retried on transport failure; any method is retried on 401 or 419. A POST
      // that times out with no response returns false at the null check, while a POST answered 401
      // is resent with a fresh token and signature.
      if (http.retryCount >= MAX_RETRIES) return false;
      if (http.request.MethodType == HTTPMethods.Get) {
        if (http.response == null || http.request.Exception != null) {
          return true;
        }
      }
      if (http.response == null) return false;
      return (http.response.StatusCode == 401) || (http.response.StatusCode == 419);
    }

    private static void reconstructHeadersForRetry(ZaldeTia.HTTP http, WWWForm param) {
      http.request.SetHeader("Authorization", "Token token=\"" + authToken + "\"");
      if (shouldUseContentMD5(http, param)) {
        http.request.SetHeader("Content-MD5", generateContentMD5(http, param));
      }
    }

    /// <summary>
    /// Empty subclasses that expose the ZaldeTia error and status-code types under Net.HTTP.
    /// </summary>
    public class Error: ZaldeTia.HTTP.Error {
    }
    public class StatusCode: ZaldeTia.HTTP.StatusCode {
    }
  }
}
