/*
 * Keeps loaded assets in three path-keyed dictionaries, searched in this order: clientAssets for
 * objects from Resources, preloadAssets for bundles loaded up front, and cacheAssets for bundles
 * fetched on demand. Get serves a path from those, from the list of Resources paths it loads when
 * needed, by waiting on a load already running, or by starting a new load through
 * AssetBundleLoader. Cached assets age through releaseCounts. RetainReleaseCountCacheAssets raises
 * every cached path's count, Get resets the count of a path it serves, and UnloadCacheAssets
 * unloads paths whose count is above 3. RetainReleaseCountCacheAssets also bumps
 * loadingGeneration, so loads started before it are discarded when they finish.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class AssetManager : SingletonBehaviour<AssetManager>
{
    [SerializeField]
    List<string> debugResourcesLoadAssetPathList;
    
    //先にダウンロードしておくアセット（ネットが必要じゃないアセットはこれにいれる）
    List<string> predownloadAssetPathList = new List<string>();

    //先にロードしておくアセット（メモリーに置いておくアセット。タイトルで読んで他所では利用したくないちょいレア感のあるもの以外はここに入れる）
    List<string> preloadAssetPathList = new List<string>();
    
    //Resourcesフォルダに格納されたクライアントキャッシュリスト
    [SerializeField]
    List<string> cacheClientAssetPathList = new List<string>();

    //Resourcesフォルダから読み込んだアセットを保持する辞書
    Dictionary<string, UnityEngine.Object> clientAssets = new Dictionary<string, UnityEngine.Object>();

    //常にオブジェクトが存在するアセットを保持する辞書(勝手に該当シーンからはけたら破棄される)
    Dictionary<string, UnityEngine.Object> preloadAssets = new Dictionary<string, UnityEngine.Object>(); 

    //ずっと参照を保持するわけではないオブジェクトを保持する辞書
    Dictionary<string, UnityEngine.Object> cacheAssets = new Dictionary<string, UnityEngine.Object>(); 

    //参照カウントを保持する辞書
    Dictionary<string, int> releaseCounts = new Dictionary<string, int>();
    
    //ロードしようとしてるアセットを保持する辞書
    HashSet<string> loadingAssets = new HashSet<string>();

    //loadingAssetsがクリアされた回数
    int loadingGeneration = 0;


    //ダウンロードのプログレスを引き渡す
    Progress predownloadProgress;

    //ロードのプログレスを引き渡す
    Progress preloadProgress;

    /// <summary>
    /// Fills the predownload list from the tutorial's required assets and the bundle BGM names,
    /// then fixes the preload list. It also loads Resources folders so those assets are in place
    /// before any Get.
    /// </summary>
    public override void SingleAwake()
    {
        //チュートリアルで利用するアセットを先にダウンロードする
        predownloadAssetPathList.AddRange(SingletonBehaviour<TutorialManager>.Instance.RequireAssets);
        //BGMアセットを請求する（ファイルが多いためプレダウンロードはあり)
        predownloadAssetPathList.AddRange(SingletonBehaviour<BgmManager>.Instance.assetBundleBgms);
        preloadAssetPathList.Add("Icons/Item");
        preloadAssetPathList.Add("Icons/Shop");
        preloadAssetPathList.Add("Icons/Facility");
        preloadAssetPathList.Add("Sounds/SE/SEDB");
        
        //Resourcesフォルダ配置のクライアントキャッシュアセットをロードしておく
        LoadClientAssetFromResources("Prefabs/Facility");

        //デバッグ用アセットを読み込んでおく
        foreach (var debugAsset in debugResourcesLoadAssetPathList)
        {
            LoadClientAssetFromResources(debugAsset);
        }
    }

    int PredownloadCount()
    {
        // Uses the same cache test as PredownloadAssets, so the count matches the downloads
        // actually started.
        var count = 0;
        foreach (var path in predownloadAssetPathList)
        {
            if (!AssetBundleLoader.Instance.IsCacheExists(path)) count++;
        }
        return count;
    }

    int PreloadCount()
    {
        var count = 0;
        foreach (var path in preloadAssetPathList)
        {
            if (IsNeedReload(path)) count++;
        }
        return count;
    }

    bool IsNeedReload(string preloadPath)
    {
        // A preload path needs reloading when its cached bundle is missing or out of date, or when
        // it is in none of the dictionaries.
        return !AssetBundleLoader.Instance.IsCacheExists(preloadPath) || !IsLoaded(preloadPath);
    }
    
    public Progress PredownloadAssets()
    {
        predownloadProgress = new Progress();
        // max is computed before the loop. With nothing to fetch it is 0, and IsComplete is true
        // at once.
        predownloadProgress.max = PredownloadCount();
        
        foreach (var path in predownloadAssetPathList)
        {
            if (AssetBundleLoader.Instance.IsCacheExists(path)) continue;
            AssetBundleLoader.Instance.UpdateCache(path, () =>
            {
                // Only successful downloads raise loaded, so a failed one keeps the progress below
                // max.
                predownloadProgress.loaded++;
            });
        }
        return predownloadProgress;
    }

    public Progress PreloadAssets()
    {
        preloadProgress = new Progress();
        preloadProgress.max = PreloadCount();

        foreach (var path in preloadAssetPathList)
        {
            if (!IsNeedReload(path)) continue;
            // Drops any stale copy first, so the new registration in RegisterPreloadAssets does
            // not meet an existing key.
            Unload(path);
            PreloadAsset(path, (obj) =>
            {
                preloadProgress.loaded++;
            });
        }
        return preloadProgress;
    }

    public void ResourcesLoadRankAssets(int rankLevel)
    {
        var keys = this.LoadClientAssetFromResources(GetRankFacilityAssetRootPath(rankLevel));
        // e.g. rank 5 loads folder 0 and, since 5 % 5 == 0, folder 1 as well; rank 7 loads only
        // folder 1.
        if (rankLevel % 5 == 0)
        {
            var nextRankLevelKeys = this.LoadClientAssetFromResources(GetRankFacilityAssetRootPath(rankLevel + 1));
            keys.AddRange(nextRankLevelKeys);
        }
        foreach (var key in keys)
        {
            // Keys just loaded into clientAssets are taken off the list of Resources paths loaded
            // when needed, so RetainReleaseCountCacheAssets no longer counts them.
            this.cacheClientAssetPathList.Remove(key);
        }
    }

    Dictionary<string, UnityEngine.Object> FindDictionary(string path)
    {
        // The first dictionary holding the path wins, so a Resources copy hides a bundle copy
        // under the same key.
        if (clientAssets.ContainsKey(path)) return clientAssets;
        if (preloadAssets.ContainsKey(path)) return preloadAssets;
        if (cacheAssets.ContainsKey(path)) return cacheAssets;
        return null;
    }

    public bool IsLoaded(string path)
    {
        return FindDictionary(path) != null;
    }

    UnityEngine.Object FindAsset(string path)
    {
        if (!IsLoaded(path)) return null;
        var dic = FindDictionary(path);
        return dic[path];
    }

    // パスにある全てのアセットをプリロードアセットに保持する
    void RegisterPreloadAssets(string path, UnityEngine.Object asset)
    {
        // A null result from a failed load registers nothing.
        if(asset == null) return;

        if(asset is BindAsset)
        {
            BindAsset bundle = asset as BindAsset;
            foreach(UnityEngine.Object o in bundle.objects)
            {
                // Each child of a BindAsset is also reachable as "path/childName", skipping names
                // already present. The parent path goes in with Add, which throws if the key
                // exists.
                string key = path + "/" + o.name;
                if(!preloadAssets.ContainsKey(key)) preloadAssets.Add(key, o);
            }
        }
        preloadAssets.Add(path, asset);
    }

    // アセットのプリロード
    void PreloadAsset(string path, Action<UnityEngine.Object> onComplete)
    {
        if(IsLoaded(path)) {
            // An already loaded path completes at once with its preloadAssets entry, without
            // downloading.
            if (onComplete != null) onComplete(preloadAssets[path]);
            return;
        }

        AssetBundleLoader.Instance.Load<UnityEngine.Object>(path, (asset) =>
        {
            // Registration happens before onComplete, so the progress callback counts only assets
            // that can already be found.
            RegisterPreloadAssets(path, asset);
            if (onComplete != null) onComplete(asset);
        });
    }
    
    // 参照カウントを加算する
    void RetainReleaseCount(string path)
    {
        // Paths that are not loaded are ignored. A first retain creates the count at 0 and then
        // raises it to 1.
        if (!IsLoaded(path)) return;
        if (!this.releaseCounts.ContainsKey(path)) this.releaseCounts.Add(path, 0);
        this.releaseCounts[path]++;
    }

    // 参照カウントをリセットする
    void ResetReleaseCount(string path)
    {
        if (!this.releaseCounts.ContainsKey(path)) return;
        // Only existing counts are reset, so a Get on a path that was never retained does not
        // start tracking it.
        this.releaseCounts[path] = 0;

    }
    // リリースする
    void Release(string path)
    {
        if (!IsLoaded(path)) return;
        var dic = FindDictionary(path);
        var obj = dic[path];
        if (obj is BindAsset)
        {
            var bundle = obj as BindAsset;
            foreach (UnityEngine.Object o in bundle.objects)
            {
                // Child keys added by RegisterPreloadAssets are removed together with the parent
                // and its count.
                dic.Remove(path + "/" + o.name);
            }
        }
        dic.Remove(path);
        this.releaseCounts.Remove(path);

    }

    // アセットのアンロード
    void Unload(string path)
    {
        if (!IsLoaded(path)) return;
        // The object is taken before Release removes it from the dictionaries, then handed to
        // AssetBundleLoader.Unload.
        var obj = FindAsset(path);
        this.Release(path);
        AssetBundleLoader.Instance.Unload(obj);
    }
    
    // Resourcesフォルダからアセットをロードしてくる
    List<string> LoadClientAssetFromResources(string path)
    {
        var objs = Resources.LoadAll(path);

        var list = new List<string>();
        foreach (var obj in objs)
        {
            // Keys are folder plus object name, e.g. "Prefabs/Facility" with an object named
            // "Shop" gives "Prefabs/Facility/Shop". Only newly added keys are returned.
            var key = path + "/" + obj.name;
            if (!this.clientAssets.ContainsKey(key)) {
                this.clientAssets.Add(key, obj);
                list.Add(key);
            }
        }
        return list;
    }

    // 見つける(PreloadとCacheから探す)
    T Find<T>(string path) where T : UnityEngine.Object
    {
        return AssetBundleLoader.Convert<T>(FindAsset(path));
    }

    // アセットを取得する
    public void Get<T>(string path, Action<T> onSuccess) where T : UnityEngine.Object
    {
        // Lookup order is: already loaded, then the Resources paths loaded when needed, then a
        // load in progress, then a new bundle load.
        var asset = Find<T>(path);
        // 取ってきたのが本当にオブジェクトか?
        if (asset != null)
        {
            ResetReleaseCount(path);
            // A callback with a null Target, such as a static method, is skipped. So is one whose
            // target is a destroyed UnityEngine.Object, for which Equals(null) is true.
            if (onSuccess != null && onSuccess.Target != null && !onSuccess.Target.Equals(null))
            {
                onSuccess(asset);
            }
        }
        else if (this.cacheClientAssetPathList.Contains(path))
        {
            // The result is stored under the path in clientAssets, so later calls take the first
            // branch.
            asset = Resources.Load<T>(path);
            this.clientAssets[path] = asset;
            if (onSuccess != null && onSuccess.Target != null && !onSuccess.Target.Equals(null))
            {
                onSuccess(asset);
            }
        }
        else if (this.loadingAssets.Contains(path))
        {
            // Waits for the other caller's load, then looks the path up again; the result can be
            // null if that load delivered nothing.
            StartCoroutine(this.WaitForLoad(path, () =>
            {
                if (onSuccess != null && onSuccess.Target != null && !onSuccess.Target.Equals(null))
                {
                    onSuccess(Find<T>(path));
                }
            }));
        }
        else
        {
            //どこにも存在しないから読みこませる
            this.loadingAssets.Add(path);
            // Captures the generation at the start of the load. If RetainReleaseCountCacheAssets
            // has since cleared loadingAssets, the result is dropped and onSuccess is not called.
            var generation = this.loadingGeneration;

            AssetBundleLoader.Instance.Load<T>(path, (loadAsset) =>
            {
                if (generation == this.loadingGeneration && this.loadingAssets.Contains(path)) this.loadingAssets.Remove(path);
                else return;

                // Null results are not cached, so the next Get tries the load again.
                if (loadAsset != null && !this.cacheAssets.ContainsKey(path))
                {
                    this.cacheAssets.Add(path, loadAsset);
                    //ゲーム開始直後は呼ばれない
                    //ここのテクスチャを参照する可能性があるのはゲーム中だけだから、ここで参照カウントを増やさなくても一瞬でアンロードされる心配はない。
                }

                if (onSuccess != null && onSuccess.Target != null && !onSuccess.Target.Equals(null))
                {
                    onSuccess(loadAsset);
                }
            });
        }
    }

    IEnumerator WaitForLoad(string path, Action onLoad)
    {
        // Polled once per frame. The StopAllCoroutines call in RetainReleaseCountCacheAssets ends
        // these waits without calling onLoad.
        while (this.loadingAssets.Contains(path))
        {
            yield return null;
        }
        onLoad();
    }

    /// <summary>
    /// CacheAssetsとCache用のResourcesリソースに参照を増やす
    /// </summary>
    public void RetainReleaseCountCacheAssets()
    {
        //loading中の処理を止める
        StopAllCoroutines();
        // StopAllCoroutines halts only this component's coroutines. Bundle loads running on
        // AssetBundleLoader carry on, and the generation bump makes their callbacks return early.
        loadingAssets.Clear();
        loadingGeneration++;

        foreach (var path in this.cacheAssets.Keys)
        {
            RetainReleaseCount(path);
        }
        // RetainReleaseCount skips unloaded paths, so a Resources path here is counted only once
        // Get has put it into clientAssets.
        foreach (var path in this.cacheClientAssetPathList)
        {
            RetainReleaseCount(path);
        }
    }

    // キャッシュされてるオブジェクトを破棄する
    public void UnloadCacheAssets()
    {
        // Iterates over a copy of the keys because Unload removes entries from releaseCounts. A
        // path unloads once its count is above 3, e.g. after four retains with no Get in between.
        foreach (var path in new List<string>(this.releaseCounts.Keys))
        {
            if (this.releaseCounts[path] > 3)
            {
                Unload(path);
            }
        }
        Resources.UnloadUnusedAssets();
    }

    public static string GetRankFacilityAssetRootPath(int rankLevel)
    {
        var rootPath = "Prefabs/RankFacility";
        // Ranks 1 to 5 map to folder 0 and ranks 6 to 10 to folder 1, e.g. rank 7 gives
        // "Prefabs/RankFacility/1".
        var rankLevelDigit = (rankLevel - 1) / 5;
        return rootPath + "/" + rankLevelDigit;
    }

    // 進捗を通知する
    public class Progress
    {
        public int max = 0;
        public int loaded = 0;
        /// <summary>
        /// Complete only when loaded equals max exactly.
        /// </summary>
        public bool IsComplete() { return max == loaded; }
    }
}
