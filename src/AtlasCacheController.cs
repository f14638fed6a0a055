/*
 * Hands out avatar texture atlases, trying a named NPC atlas first, then an in-memory cache keyed
 * by the atlas hash, then a copy saved on disk, and only then building a new atlas from assets,
 * whose packing finishes later in a coroutine. Each atlas in the cache dictionary is wrapped in
 * AtlasCache, which retains it on entry and releases it on removal. Each entry has a depth, which
 * says whether it is cached in memory and also saved to disk, and a priority; both come from the
 * two reserve collections set by Reserve. Adding an entry when the upper limit is reached evicts
 * one entry first, and Refresh recomputes priorities and trims Secondary entries down to the
 * retain count.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Holds one reference to an atlas while it sits in the controller's cache: the constructor retains
/// it and Dispose releases it, so every entry taken out of the cache must be disposed to balance
/// the retain.
/// </summary>
public class AtlasCache : IDisposable
{
    public enum Depth
    {
        /// <summary>
        /// NoCache keeps the atlas out of the memory cache; MemoryAndDisk also writes the packed
        /// atlas to disk after generation.
        /// </summary>
        NoCache = 0, Memory, MemoryAndDisk
    }

    public enum Priority
    {
        /// <summary>
        /// Secondary entries are evicted first, and they are the only ones Refresh trims.
        /// </summary>
        Secondary = 0, Primary
    }

    public struct CacheLevel
    {
        public Depth depth;
        public Priority priority;
    }

    AvatarAtlas atlas;
    CacheLevel level;

    public AtlasCache(AvatarAtlas at, CacheLevel lv)
    {
        atlas = at; level = lv;
        atlas.Retain();
    }

    public string HashKey { get { return atlas.hashKey; } }
    public AvatarAtlas Atlas { get { return atlas; } }
    /// <summary>
    /// Level is a struct, so changing one field means reading it, editing the copy and assigning it
    /// back, as Refresh does.
    /// </summary>
    public CacheLevel Level { get { return level; } set { level = value; } }

    public void Dispose()
    {
        atlas.Release();
    }
}

public class AtlasCacheController : MonoBehaviour
{
    /// <summary>
    /// Trim target used by Refresh; SetCacheLimit overwrites it in Awake.
    /// </summary>
    static int CacheRetainOnMemory = 40;
    /// <summary>
    /// Upper bound checked before each insert; once the count reaches it, one entry is evicted.
    /// </summary>
    static int CacheLimitOnMemory = 75;

    /// <summary>
    /// アトラス再生成を抑えるための記憶範囲。
    /// 参照カウントが０になっても、ここで参照されているアトラスは再生成しない。
    /// ただし、キャッシュは持っていられないのでメモリは解放される。
    /// </summary>
    AvatarCollection reservePrimary = new AvatarCollection();
    /// <summary>
    /// Models whose atlases are saved to disk as well as kept in memory; in Refresh they win over
    /// reservePrimary when both give the same hash.
    /// </summary>
    AvatarCollection reserveDisk = new AvatarCollection();

    /// <summary>
    /// Hash key to cache entry; each entry holds one retain on its atlas.
    /// </summary>
    Dictionary<string, AtlasCache> caching = new Dictionary<string, AtlasCache>();
    CacheCleaner cleaner;

    /// <summary>
    /// Built once in Awake and returned by name ahead of any cache lookup, so these atlases never
    /// enter caching.
    /// </summary>
    [SerializeField] AvatarAtlasHolder[] npcAtlases;
    [SerializeField] Texture2D[] babyTextures;

    public void Awake()
    {
        // The limits are static and outlive any one instance, so they are set again here before
        // anything can be cached.
        SetCacheLimit();

        cleaner = new CacheCleaner(CacheDirectory, "atlas");

        foreach (var holder in npcAtlases) {
            holder.BuildAtlas();
        }
    }

    void SetCacheLimit()
    {
        // Large-memory devices retain 60 entries and allow up to 150; other devices retain 40 and
        // allow 75.
        if (DeviceMemory.IsLarge) {
            CacheRetainOnMemory = 60;
            CacheLimitOnMemory = 150;
        } else {
            CacheRetainOnMemory = 40;
            CacheLimitOnMemory = 75;
        }
    }

    public Dictionary<string, AtlasCache> Caching { get { return caching; } }

    static string CacheDirectory {
        get { return Application.temporaryCachePath + "/AvatarAtlases"; }
    }

    static string AtlasPath(string hash)
    {
        return CacheDirectory + "/" + hash + ".atlas";
    }

    /// <summary>
    /// The PNG bytes and the rects are stored as two ES2 tags of the same .atlas file, so
    /// LoadAtlasFromDisk checks only that file for existence.
    /// </summary>
    static string PngPath(string hash)
    {
        return AtlasPath(hash) + "?tag=texture";
    }

    static string RectsPath(string hash)
    {
        return AtlasPath(hash) + "?tag=rects";
    }

    /// <summary>
    /// Replaces both collections; new GetAvatarAtlas calls use the new sets at once, but cached
    /// entries keep their old levels until Refresh.
    /// </summary>
    public void Reserve(AvatarCollection primary, AvatarCollection disk)
    {
        reservePrimary = primary;
        reserveDisk = disk;
    }

    AtlasCache.CacheLevel DefaultCacheLevel(AvatarModel model)
    {
        var result = new AtlasCache.CacheLevel();

        // A model without an id gets the default struct, NoCache and Secondary, so its atlas is
        // never kept in caching.
        if (model.id == null) { return result; }

        // Head atlases go to disk too, whether or not they are reserved.
        if (reserveDisk.Exists((a) => a.id == model.id) || model.IsHead) {
            result.depth = AtlasCache.Depth.MemoryAndDisk;
        } else {
            result.depth = AtlasCache.Depth.Memory;
        }

        if (reservePrimary.Exists((a) => a.id == model.id)) {
            result.priority = AtlasCache.Priority.Primary;
        } else {
            result.priority = AtlasCache.Priority.Secondary;
        }

        return result;
    }

    void SaveAtlasToDisk(AvatarAtlas atlas)
    {
        if (atlas.Texture == null) { return; }

        // Save errors are logged and swallowed; the atlas stays usable in memory.
        try {
            ES2.Save(atlas.Texture.EncodeToPNG(), PngPath(atlas.hashKey));
            ES2.Save(atlas.Rects, RectsPath(atlas.hashKey));

        } catch {
            Debug.LogWarning("Save Atlas Faild.");
        }
    }

    AvatarAtlas LoadAtlasFromMemory(string hash)
    {
        if (caching.ContainsKey(hash)) {
            return caching[hash].Atlas;
        }

        return null;
    }

    AvatarAtlas LoadAtlasFromDisk(string hash)
    {
        // Any failure while reading or building returns null, and GetAvatarAtlas then builds the
        // atlas from assets.
        if (ES2.Exists(AtlasPath(hash))) {
            try {
                var atlas = new AvatarAtlas();
                atlas.hashKey = hash;
                // 128x128 is only the starting size; LoadImage replaces both size and contents
                // with the decoded PNG.
                atlas.Texture = new Texture2D(128, 128, TextureFormat.ARGB32, false);
                atlas.Texture.LoadImage(ES2.LoadArray<byte>(PngPath(hash)));
                atlas.Rects = ES2.LoadDictionary<string, Rect>(RectsPath(hash));

                atlas.Build();

                return atlas;

            } catch {
                Debug.LogWarning("Load Atlas Faild.");
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the atlas before packing has run; AsyncGenerateAtlas packs it on a later frame.
    /// </summary>
    AvatarAtlas CreateAtlasFromAsset(string hash, AvatarModel model, bool forceAdult, AtlasCache.CacheLevel level)
    {
        var atlas = new AvatarAtlas();
        atlas.hashKey = hash;

        if (!forceAdult && model.IsBaby) RegistBabyAtlas(model, atlas);
        else RegistAtlas(model, atlas);

        StartCoroutine(AsyncGenerateAtlas(atlas, level));

        return atlas;
    }

    void RemoveCache(AtlasCache cache)
    {
        // The entry is removed from the dictionary before its atlas is released.
        caching.Remove(cache.HashKey);
        cache.Dispose();
    }

    /// <summary>
    /// Evicts at most one entry: the first Secondary in the dictionary's enumeration order, or,
    /// when shiftLevel is Primary and no Secondary exists, the first entry of any priority. Returns
    /// false when nothing was evicted, which ends the trim loop in Refresh.
    /// </summary>
    bool ShiftCache(AtlasCache.Priority shiftLevel = AtlasCache.Priority.Primary)
    {
        if (caching.Count == 0) return false;

        var caches = new List<AtlasCache>(caching.Values);

        var target = caches.Find((i) => i.Level.priority == AtlasCache.Priority.Secondary);

        if (target == null && shiftLevel == AtlasCache.Priority.Primary) {
            target = caches[0];
        }

        if (target == null) return false;

        RemoveCache(target);

        return true;
    }

    /// <summary>
    /// 指定されたアトラスをキャッシュに入れるか
    /// </summary>
    void CacheControl(AvatarAtlas atlas, AtlasCache.CacheLevel level)
    {
        // メモリキャッシュしない
        if (level.depth == AtlasCache.Depth.NoCache) return;

        // キャッシュがいっぱいの場合
        if (caching.Count >= CacheLimitOnMemory) {
            // Makes room for one insert; with Primary passed, a Primary entry is evicted if no
            // Secondary exists.
            ShiftCache(AtlasCache.Priority.Primary);
        }

        // The key cannot already be present, because GetAvatarAtlas only gets here after the
        // memory lookup missed.
        caching.Add(atlas.hashKey, new AtlasCache(atlas, level));
    }

    public AvatarAtlas GetAvatarAtlas(AvatarModel model, bool forceAdult = false)
    {
        var level = DefaultCacheLevel(model);
        return GetAvatarAtlas(model, level, forceAdult);
    }

    public AvatarAtlas GetAvatarAtlas(AvatarModel model, AtlasCache.CacheLevel level, bool forceAdult = false)
    {
        // NPC atlases bypass hashing, caching and reference counting.
        if (model.atlasName != null) {
            foreach (var holder in npcAtlases) {
                if (holder.name == model.atlasName) { return holder.atlas; }
            }
        }

        var hash = AvatarAtlas.HashKey(model, forceAdult);

        // RAM Cache
        var atlas = LoadAtlasFromMemory(hash);
        if (atlas != null) { return atlas; }


        // Disk Cache
        atlas = LoadAtlasFromDisk(hash);
        // An atlas from disk is already built; only a miss creates a new atlas, whose packing runs
        // in a coroutine.
        if (atlas == null) {
            atlas = CreateAtlasFromAsset(hash, model, forceAdult, level);
        }

        // An atlas that is still being packed is cached too, so AsyncGenerateAtlas finds it in
        // caching and does not release it.
        CacheControl(atlas, level);

        return atlas;
    }

    void RegistAtlas(AvatarModel model, AvatarAtlas atlas)
    {
        atlas.Register(model.resource.BaseBindAssetPath());
        atlas.Register(model.resource.HeadBindAssetPath());
        atlas.Register(model.resource.FrontHairBindAssetPath());
        atlas.Register(model.resource.BackHairBindAssetPath());

        atlas.Register(model.resource.EyebrowAssetPath());
        atlas.Register(model.resource.EyeLBindAssetPath());
        atlas.Register(model.resource.EyeRBindAssetPath());
        atlas.Register(model.resource.MouthAssetPath());

        if (model.IsMale) {
            atlas.Register(model.resource.BeardBindAssetPath());
        }

        atlas.Register(model.resource.CostumeBindAssetPath());
    }

    /// <summary>
    /// Returns null when no texture has that name, and the null is passed on to Register as it is.
    /// </summary>
    Texture2D FindBabyTexture(string name)
    {
        foreach (var tex in babyTextures) {
            if (tex.name == name) { return tex; }
        }

        return null;
    }

    void RegistBabyAtlas(AvatarModel model, AvatarAtlas atlas)
    {
        // Baby hair, mouth and costume use fixed keys with textures picked from babyTextures; the
        // other parts come from asset paths, as for adults.
        atlas.Register("m_0_hair_000_00_F", FindBabyTexture(model.resource.BabyHairName()));
        atlas.Register("m_0_mouth_000_00", FindBabyTexture(model.resource.BabyMouthName()));

        atlas.Register(model.resource.BaseBindAssetPath());
        atlas.Register(model.resource.HeadBindAssetPath());
        atlas.Register(model.resource.EyebrowAssetPath());
        atlas.Register(model.resource.EyeLBindAssetPath());
        atlas.Register(model.resource.EyeRBindAssetPath());

        atlas.Register("m_0_tops_000_00_C", FindBabyTexture(model.resource.BabyFrontCostumeName()));
        atlas.Register("m_1_tops_000_00_C", FindBabyTexture(model.resource.BabyBackCostumeName()));
    }

    IEnumerator AsyncGenerateAtlas(AvatarAtlas atlas, AtlasCache.CacheLevel level)
    {
        // wait to finish registration.
        while (!atlas.CanPack()) { yield return null; }

        // Packing is tried once; a failure only logs an error, and the atlas is neither saved nor
        // released.
        bool success = atlas.Pack();

        if (!success) {
            Debug.LogError("Error: generate atlas failed.");

        } else {
            // ディスクに保存する
            if (level.depth == AtlasCache.Depth.MemoryAndDisk) {
                // Only MemoryAndDisk atlases are saved, and that is what lets a later
                // LoadAtlasFromDisk find them.
                SaveAtlasToDisk(atlas);
            }

            // キャッシュされないアトラスの場合
            if (!atlas.IsReferenced && !caching.ContainsKey(atlas.hashKey)) {
                // An atlas that no cache entry holds and that IsReferenced reports as unused is
                // released here, for example one requested with NoCache.
                atlas.Release();
            }
        }
    }

    public void Refresh()
    {
        var hashModels = new Dictionary<string, AvatarModel>();

        // 今のレベルを全部とりあえずSecondaryに設定する
        foreach (var cache in caching.Values) {
            var level = cache.Level;
            // Everything is demoted first, so entries that are no longer in either reserve
            // collection end up Secondary.
            level.priority = AtlasCache.Priority.Secondary;
            cache.Level = level;
        }

        // hashとモデルの組み合わせを作る
        // ディスク優先のモデル
        foreach (var model in reserveDisk) {
            // Disk models are added first, so when both collections give the same hash, the disk
            // model sets the level.
            var hash = AvatarAtlas.HashKey(model, false);
            if (!hashModels.ContainsKey(hash)) hashModels.Add(hash, model);
        }

        // メモリのみのモデル
        foreach (var model in reservePrimary) {
            // Hashes use forceAdult false, so atlases built with forceAdult stay Secondary.
            var hash = AvatarAtlas.HashKey(model, false);
            if (!hashModels.ContainsKey(hash)) hashModels.Add(hash, model);
        }

        // ハッシュに対応するモデルがキャッシュされていたら、関連度を変える
        foreach (KeyValuePair<string, AvatarModel> i in hashModels) {
            if (caching.ContainsKey(i.Key)) {
                caching[i.Key].Level = DefaultCacheLevel(i.Value);
            }
        }

        // ある程度キャッシュしておく
        while (caching.Count > CacheRetainOnMemory) {
            if (!ShiftCache(AtlasCache.Priority.Secondary)) {
                break;
            }
        }

        cleaner.TryCleanup();
    }

    /// <summary>
    /// This MonoBehaviour is passed so the cleaner can run its coroutine on it.
    /// </summary>
    public Coroutine ClearAllLocalCache()
    {
        return cleaner.CacheAllClearAsync(this);
    }
}
