/*
 * Fetches asset bundles over HTTP, keeps their raw bytes in an on-disk cache, and turns a loaded
 * bundle's main asset into the type the caller asks for. Initialize must run first. Its
 * LoadManifest fills the server manifest of path-to-version numbers and reads the local cache
 * manifest, and a path counts as cached only while both hold the same version for it. Load runs
 * LoadAssetBundleFromHTTP, which reads the cached bytes or falls back to Download; a successful
 * download saves the bytes and records the server version. The in-memory cache manifest is written
 * to disk on scene load, pause and destroy, and failures surface as exceptions whose message is an
 * error-code JSON string.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CielaSpike;

public class AssetBundleLoader : SingletonBehaviour<AssetBundleLoader>
{
    // サーバに上がっているアセットバンドルとそれに対応するマニフェスト
    private Dictionary<string, int> manifest;

    // クライアントにキャッシュで保存されているアセットとそれに対応するマニフェスト
    private Dictionary<string, int> cacheManifest;

    // マニフェストの準備状態
    private bool isReady;

    // 現在読み込み中のアセットバンドルを保持する辞書
    private Dictionary<string, AssetBundleCreateRequest> loadingAssets = new Dictionary<string, AssetBundleCreateRequest>();

    /// <summary>
    /// Both LoadManifest and Download prefix their request URLs with this root.
    /// </summary>
    public static string AssetBundleRootPath()
    {
        return "/assets/android/";
    }

    // 初期化が終わった状態
    public bool IsReady { get { return this.isReady; } }

    /// <summary>
    /// In-flight loads are cancelled and the ready flag cleared before the manifest load starts, so
    /// IsReady turns true only for the new manifest. Callers can yield on the returned Coroutine to
    /// wait for it.
    /// </summary>
    public Coroutine Initialize()
    {
        AbortAll();
        this.isReady = false;

        return StartCoroutine(LoadManifest());
    }

    private void Download(string path, Action<byte[]> onDownload)
    {
        this.Download(path, onDownload, null);
    }

    private void Download(string path, Action<byte[]> onDownload, Action onError)
    {
        // The server file name is the request path with its extension replaced, e.g. "Icons/Item"
        // becomes "/assets/android/Icons/Item.unity3d".
        Net.HTTP.GetAssetBundle(AssetBundleLoader.AssetBundleRootPath() + System.IO.Path.ChangeExtension(path, "unity3d"),
                                //200
                                (data, http) =>
                                {
                                    // onDownload runs before the bytes are cached, so the caller's
                                    // handler sees the data even if SaveAssetBundleCacheData then
                                    // fails and deletes the cache file.
                                    if (onDownload != null) onDownload(data);
                                    SaveAssetBundleCacheData(path, data);
                                },
                                //error
                                http =>
                                {
                                    var errorMessage = "Asset bundle load error : " + path;
                                    if (http.request.Exception != null) errorMessage += " exception  : " + http.request.Exception.ToString();
                                    // onError runs before the throw so that a loader coroutine
                                    // polling on downloadFailed can stop waiting.
                                    if (onError != null) onError();
                                    throw new Exception(GenerateErrorHandlingJson(ErrorHandlingCode.AssetBundleLoadError, errorMessage));
                                }, null);
    }

    // マニフェストの読み込み
    IEnumerator LoadManifest()
    {
        // manifest
        Net.HTTP.GetAssetBundleManifest(AssetBundleLoader.AssetBundleRootPath() + "manifest.json",
                                        //200
                                        (http) =>
                                        {
                                            try
                                            {
                                                // A 304 reply reuses a manifest already in memory;
                                                // with no manifest yet, the body is parsed as a
                                                // fresh one.
                                                if (http.response.StatusCode == ZaldeTia.HTTP.StatusCode.NotModified && this.manifest != null)
                                                {
                                                    Debug.Log("assetbundle manifest already loaded");
                                                    this.isReady = true;
                                                }
                                                else
                                                {
                                                    // isReady is set only inside this completion
                                                    // callback, and that is what releases the wait loop
                                                    // at the end of LoadManifest.
                                                    JsonStreamDeserializer.Deserialize<Dictionary<string, int>>(http, (data) =>
                                                                                                                {
                                                                                                                    this.manifest = data;
                                                                                                                    Debug.Log("assetbundle manifest was downloaded");
                                                                                                                    this.isReady = true;
                                                                                                                }, false);
                                                }

                                            }
                                            catch
                                            {
                                                // Any exception thrown while checking the reply or
                                                // starting the parse is replaced by one carrying the
                                                // ManifestParseError code.
                                                throw new Exception(GenerateErrorHandlingJson(ErrorHandlingCode.ManifestParseError, "assetbundle manifest parse error"));
                                            }
                                        },
                                        //error
                                        (http) =>
                                        {
                                            throw new Exception(GenerateErrorHandlingJson(ErrorHandlingCode.ManifestLoadError, "assetbundle manifest load error"));
                                        }, null);

        //キャッシュマニフェストのロード
        this.LoadCacheManifest();

        //初期化終了まで待つ
        while (!this.IsReady)
        {
            // Polls once per frame until a manifest callback sets IsReady; LoadCacheManifest has
            // already run synchronously by this point, right after the request was issued.
            yield return null;
        }
    }

    //アセットバンドルをロードしてくるコルーチン
    private IEnumerator LoadAssetBundleFromHTTP<T>(string path, Action<T> onComplete) where T : UnityEngine.Object
    {
        // Paths missing from the server manifest, and every path before Initialize has loaded one,
        // complete at once with null.
        if (this.manifest == null || !this.manifest.ContainsKey(path))
        {
            Debug.LogWarning("manifest nothing : " + path);
            if (onComplete != null) onComplete(null);
            yield break;
        }

        T asset = null;
        AssetBundleCreateRequest createRequest = null;
        // Only Download's error callback sets this flag.
        bool downloadFailed = false;

        // 読み込み中だったら終わるまで待つ
        while (this.loadingAssets.ContainsKey(path))
        {
            // loadingAssets doubles as a per-path lock: a second request for the same path waits
            // here until the first removes its entry, then does its own load.
            yield return null;
        }

        // ダウンロード中に変更
        this.loadingAssets.Add(path, createRequest);

        // キャッシュに存在しているか?
        if (IsCacheExists(path))
        {
            // A failed cache read deletes the cache file and leaves createRequest null, so the
            // next check falls through to a download.
            LoadAssetBundleCacheData(path, out createRequest);
            this.loadingAssets[path] = createRequest;
        }
        // Reached when there was no current cached copy or reading it failed.
        if (createRequest == null) this.Download(path, (data) =>
        {
			createRequest = AssetBundle.CreateFromMemory(data);
			createRequest.allowSceneActivation = false;
			// The ContainsKey check skips the update when AbortAll has cleared the entry during
			// the download.
			if (this.loadingAssets.ContainsKey(path)) this.loadingAssets[path] = createRequest;
        }, () => downloadFailed = true);
        
        // The loop ends once a request exists and is done, or the download fails. The download
        // callback is what sets createRequest.
        while (!downloadFailed && (createRequest == null || !createRequest.isDone))
        {
           yield return null;
        }

        if (downloadFailed)
        {
            // On a failed download the path is freed for the next caller, and onComplete is not
            // called.
            this.loadingAssets.Remove(path);
            yield break;
        }

        //ダウンロード終了
        this.loadingAssets.Remove(path);

		try
		{
			createRequest.allowSceneActivation = true;
			// Reading assetBundle gives null for bytes that are not a bundle. That case is turned
			// into an exception so the cached file is dropped below. bundle.Unload(false) frees
			// the bundle while the converted asset stays usable.
			AssetBundle bundle = createRequest.assetBundle;

			if (bundle == null) throw new Exception("Not Assetbundle : " + path);

			// assetbundle -> object
			asset = Convert<T>(bundle.mainAsset);

			// unload
			bundle.Unload(false);
		}
		catch (Exception e)
		{
			//エラー時はキャッシュを削除
            DeleteAssetBundleCacheData(path);
			// Any failure deletes the cached file so the next load downloads again, then rethrows
			// with the AssetBundleParseError code and the original message.
			throw new Exception(GenerateErrorHandlingJson(ErrorHandlingCode.AssetBundleParseError, "asset bundle load exception : " + path + " exception message : " + e.Message));
		}
        
        // Runs after the bundle has been unloaded. The asset is the converted main asset, or null
        // when it is not a T.
        if (onComplete != null) onComplete(asset);
    }

    // アセットのロード
    public void Load<T>(string path, Action<T> onComplete) where T : UnityEngine.Object
    {
        // The coroutine belongs to this loader, so stopping coroutines on the caller's object does
        // not cancel a load already running.
        StartCoroutine(LoadAssetBundleFromHTTP<T>(path, (asset) =>
        {
            if (onComplete != null) onComplete(asset);
        }));
    }
    
    // ダウンロード中のアセット全て破棄
    public void AbortAll() {
        // Finished requests have their bundle unloaded while keeping objects already loaded;
        // unfinished ones have activation switched off. Entries that are still null are dropped by
        // the Clear.
        foreach(var key in this.loadingAssets) {
            if(key.Value != null) {
                if(key.Value.isDone) key.Value.assetBundle.Unload(false);
                else key.Value.allowSceneActivation = false;
            }
        }
        // Coroutines still waiting on these paths keep running, and their final Remove then finds
        // nothing.
        this.loadingAssets.Clear();
    }

    // ダウンロードしたアセットの破棄
    public void Unload(UnityEngine.Object asset) {
        // Assets implementing IDisposable release themselves; everything else goes through
        // AssetResources.Unload.
        if (asset is IDisposable)
        {
            IDisposable d = asset as IDisposable;
            d.Dispose();
        }
        else {
            AssetResources.Unload(asset);
        }
    }


    // クライアントのキャッシュにあるかのチェック
    public bool IsCacheExists(string path)
    {
        // A cached copy counts only when both manifests hold the path with the same number, e.g.
        // server 3 and cache 2 gives false, so the bundle is downloaded again.
        if (this.cacheManifest.ContainsKey(path) && this.manifest.ContainsKey(path) && this.manifest[path] == this.cacheManifest[path])
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public int AssetVersion(string path)
    {
        // The dictionary indexer throws KeyNotFoundException for a path missing from the server
        // manifest.
        return manifest[path];
    }



    //アセットバンドルのキャッシュの保存フォルダ
    private string AssetBundleCacheRoot { get { return string.Format("{0}/{1}", Application.temporaryCachePath, "assetbundles"); } }
    
    //キャッシュマニフェストの保存パス
    private string CacheManifestPath { get { return string.Format("{0}/cacheManifest.dat", this.AssetBundleCacheRoot); } }
    
    //アセットバンドルのキャッシュの保存パス
    private string AssetBundleCachePath(string path) { return string.Format("{0}/{1}.dat", this.AssetBundleCacheRoot, path); }

    // キャッシュのマニフェストのロード
    private void LoadCacheManifest()
    {
        try
        {
            // A missing file starts with an empty cache manifest. An empty or unparsable file is
            // deleted and replaced by an empty dictionary, so every bundle counts as uncached.
            if (ES2.Exists(this.CacheManifestPath))
            {
                var fileInfo = new System.IO.FileInfo(this.CacheManifestPath);
                if(fileInfo.Length == 0)
                {
                    throw new Exception("cache manifest zero size");
                }

                var json = ES2.Load<string>(this.CacheManifestPath);
                this.cacheManifest = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, int>>(json);
                if (cacheManifest == null)
                {
                    throw new Exception("cache manifest null error");
                }
            }
            else
            {
                this.cacheManifest = new Dictionary<string, int>();
            }
        }
        catch
        {
            ES2.Delete(this.CacheManifestPath);
            this.cacheManifest = new Dictionary<string, int>();
        }
    }

    // アセットバンドルマニフェストの保存
    private void SaveCacheManifest()
    {
        // Nothing is written before the server manifest is ready, and write errors are swallowed;
        // the in-memory dictionary stays the working copy.
        if (!IsReady)
            return;

        try
        {
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(this.cacheManifest);
            ES2.Save(json, this.CacheManifestPath);
        }
        catch
        {

        }
    }

    // キャッシュマニフェストを更新する
    private void UpdateCacheManifest(string path)
    {
        //キャッシュを更新する（サーバのマニフェストはinitで読み込んである前提）
        this.cacheManifest[path] = manifest[path];
    }

    // キャッシュからアセットバンドルを復活させる
    private bool LoadAssetBundleCacheData(string name, out AssetBundleCreateRequest createRequest)
    {
        try
        {
            // The cache file for "Icons/Item" lives at temporaryCachePath +
            // "/assetbundles/Icons/Item.dat".
            createRequest = AssetBundle.CreateFromMemory(ES2.LoadArray<byte>(AssetBundleCachePath(name)));
            return true;
        }
        catch
        {
            Debug.LogWarning("LoadAssetBundleCache Error : " + AssetBundleCachePath(name));
            DeleteAssetBundleCacheData(name);
            createRequest = null;
            return false;
        }
    }

    // アセットバンドルのキャッシュを保存する
    private bool SaveAssetBundleCacheData(string name, byte[] data)
    {
        try
        {
            // The file is written before the manifest entry, so a failure in either step deletes
            // the file and leaves the manifest's previous version for the path.
            ES2.Save(data, AssetBundleCachePath(name));
            UpdateCacheManifest(name);
            return true;
        }
        catch
        {
            Debug.LogWarning("SaveAssetBundleCache Error : " + AssetBundleCachePath(name));
            DeleteAssetBundleCacheData(name);
            return false;
        }
    }

    // アセットバンドルのキャッシュを削除
    private bool DeleteAssetBundleCacheData(string name)
    {
        try
        {
            // Returns false instead of throwing, and the shown callers ignore the result.
            ES2.Delete(AssetBundleCachePath(name));
            return true;
        }
        catch
        {
            return false;
        }
    }

    //アセットバンドルのキャッシュの更新
    public void UpdateCache(string path, Action callback)
    {
        // A current cached copy needs nothing. Otherwise Download fetches and stores the bytes
        // without opening them, and callback runs on success just before they are saved.
        if (IsCacheExists(path))
        {
            if (callback != null) callback();
            return;
        }
        this.Download(path, (data) =>
        {
            if (callback != null) callback();
        });
    }

    /// <summary>
    /// Scene loads, pausing (pauseStatus true) and destruction each persist the cache manifest.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        SaveCacheManifest();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            SaveCacheManifest();
        }
    }

    void OnDestroy()
    {
        SaveCacheManifest();
    }

    [ContextMenu("CacheAllClear")]
    public Coroutine CacheAllClear()
    {
        // The in-memory manifest is emptied and saved first, so IsCacheExists reports false for
        // every path even before the files are gone.
        if (this.cacheManifest != null)
        {
            this.cacheManifest.Clear();
        }
        this.SaveCacheManifest();

        var path = this.AssetBundleCacheRoot;
        // CacheClear runs through StartCoroutineAsync and deletes the whole cache folder,
        // including the manifest file just saved.
        return this.StartCoroutineAsync(this.CacheClear(path));
    }

    IEnumerator CacheClear(string path)
    {
        if (System.IO.Directory.Exists(path))
        {
            try
            {
                // Deletes recursively; any IO failure becomes a plain "clean cache error."
                // exception.
                System.IO.Directory.Delete(path, true);
            }
            catch
            {
                throw new Exception("clean cache error.");
            }
        }

        // Yielding Ninja.JumpToUnity moves the rest of the coroutine back to Unity's main thread
        // before logging.
        yield return Ninja.JumpToUnity;

        Debug.Log("all cache cleared.");
    }

    string GenerateErrorHandlingJson(ErrorHandlingCode code,string message)
    {
        // The exceptions thrown by this loader carry this JSON string as their message, pairing an
        // ErrorHandlingCode with the text.
        var exception = new ErrorHandlingObject(code, message);
        return exception.ToErrorCodeJsonString();
    }

    // AssetBundleから読み込んだ場合は変換する必要がある(Spriteに特化)
    public static T Convert<T>(UnityEngine.Object asset) where T : UnityEngine.Object
    {
        // When T is Sprite and the asset is a Texture2D, the whole texture is wrapped in a new
        // Sprite with a centred pivot, e.g. a 256x128 texture gives Rect(0, 0, 256, 128) and pivot
        // (0.5, 0.5).
        if (typeof(T) == typeof(Sprite))
        {
            var tex2d = asset as Texture2D;
            if (tex2d != null)
            {
                var sprite = Sprite.Create(tex2d, new Rect(0, 0, tex2d.width, tex2d.height), new Vector2(0.5f, 0.5f));
                return sprite as T;
            }
        }
        // Every other pairing is a plain cast, which gives null when the asset is not a T.
        return asset as T;
    }

}
