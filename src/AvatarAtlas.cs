/*
 * Gathers part textures, packs them into one texture, cuts that texture into named sprites and
 * tells waiting callbacks when this is done. Register(BindAssetPath) starts an asynchronous bundle
 * load and raises loadingCounter until the load returns. Once CanPack is true, Pack builds the
 * atlas texture, turns the packed areas into pixel rects, unloads the bundles and calls Build.
 * Build creates the sprites, sets packed and runs the queued callbacks. Retain and Release count
 * users, and the texture is destroyed once a ready atlas has none left, unless the atlas is
 * eternal. HashKey builds a cache key from the model's age variant and its part asset versions.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

[Serializable]
public class AvatarAtlas
{
    /// <summary>
    /// Passed to Sprite.Create as pixels-per-unit, so one texture pixel spans one world unit.
    /// </summary>
    private const int textureSize = 1;
    /// <summary>
    /// Gap in pixels that PackTextures leaves between packed textures.
    /// </summary>
    private const int padding = 1;

    /// <summary>
    /// When true, Retain and Release return at once, so Release never destroys this atlas's
    /// texture.
    /// </summary>
    private bool eternalAtlas;
    /// <summary>
    /// Number of bundle loads still pending: the first Register raises it and its loader callback
    /// lowers it.
    /// </summary>
    private int loadingCounter;
    private bool packed;
    private int refCount;

    private Texture2D texture;

    private Dictionary<string, Rect> rects;
    private List<BindAsset> bindAssets;

    /// <summary>
    /// Textures waiting for Pack, keyed by sprite key; Pack pairs its i-th packed rect with the
    /// i-th key.
    /// </summary>
    private Dictionary<string, Texture2D> unpackedTexture;

    /// <summary>
    /// Callbacks that PackedCall runs once and then removes.
    /// </summary>
    private List<Action> onPacked = new List<Action>();

    private Dictionary<string, UnityEngine.Sprite> sprites;

    public string hashKey;

    public AvatarAtlas() : this(false) {}

    public AvatarAtlas(bool eternal)
    {
        eternalAtlas = eternal;
        sprites = new Dictionary<string, Sprite>();
        rects = new Dictionary<string, Rect>();
        refCount = 0;
        bindAssets = new List<BindAsset>();
        unpackedTexture = new Dictionary<string, Texture2D>();
    }

    public Texture2D Texture
    {
        set { texture = value; }
        get { return texture; }
    }

    public Dictionary<string, Rect> Rects
    {
        set { rects = value; }
        get { return rects; }
    }

    /// <summary>
    /// Write-only: adds the callback, and if packing already happened, runs the queue at once.
    /// </summary>
    public Action PackedCallback
    {
        set
        {
            onPacked.Add(value);
            if(packed) PackedCall();
        }
    }

    public bool IsReferenced { get { return refCount > 0; } }

    public Dictionary<string, UnityEngine.Sprite> Sprites { get { return sprites; } }

    public UnityEngine.Sprite SpriteFromKey(string key)
    {
        if(sprites.ContainsKey(key))
            return sprites[key];

        return null;
    }

    public bool HasHood
    {
        get
        {
            // Needs all three hood sprites; AvatarPartsRenderer hides every hair part when this is
            // true.
            return sprites.ContainsKey("m_0_hood_000_00_F")
                && sprites.ContainsKey("m_0_hood_000_00_B")
                && sprites.ContainsKey("m_1_hood_000_00_B");
        }
    }

    public bool CanPack()
    {
        return loadingCounter <= 0;
    }

    public bool IsReady
    {
        // Ready means packed, with no textures waiting to pack and no bundle loads in flight.
        get { return packed && unpackedTexture.Count <= 0 && loadingCounter <= 0; }
    }
    
    public void Register(BindAssetPath bindAssetPath)
    {
        if(IsReady)
        {
            Debug.LogWarning("Already packed AvatarAtlas.");
            return;
        }

        loadingCounter++;
        
        // The callback can arrive frames later, and until then the raised counter keeps CanPack
        // false.
        SingletonBehaviour<AssetBundleLoader>.Instance.Load<BindAsset>(bindAssetPath.assetPath, (bindAsset) => {
            
            // A failed load (null) still lowers the counter but adds no textures.
            if(bindAsset != null)
            {
                bindAssets.Add(bindAsset);

                foreach(KeyValuePair<string, string> pp in bindAssetPath.partsPathList)
                {
                    // Parts that are missing or not a Texture2D give null, which Register(string,
                    // Texture2D) ignores.
                    Texture2D t = bindAsset.Get(pp.Value) as Texture2D;
                    Register(pp.Key, t);
                }
            }
            loadingCounter--;
        });
    }
    
    public void Register(string key, Texture2D t)
    {
        // The first texture registered under a key is kept; later ones with that key are dropped.
        if(t != null && !unpackedTexture.ContainsKey(key))
            unpackedTexture.Add(key, t);
    }
    
    public void Add(string key, UnityEngine.Sprite sprite)
    {
        if(sprite == null)
        {
            Debug.LogWarning("Error: Common Atlas Sprite null!");
            return;
        }

        // Removing first lets Add replace an existing sprite instead of throwing on a duplicate
        // key.
        sprites.Remove(key);
        sprites.Add(key, sprite);
    }
    
    public void Build()
    {
        foreach(string key in rects.Keys)
        {
            Rect r = rects[key];
            // Normalized pivot at the sprite's center.
            Vector2 v = new Vector2(0.5f, 0.5f);
            Sprite s = Sprite.Create(texture, r, v, textureSize);
            s.name = key;

            Add(key, s);
        }
        // This runs even when rects is empty, so an atlas filled only by Add still becomes packed.
        packed = true;

        PackedCall();
    }
    
    public bool Pack()
    {
        if(IsReady)
            return true;

        // PackTextures grows this 1x1 texture to fit and returns normalized (0..1) rects in input
        // order.
        texture = new Texture2D(1, 1);
        Rect[] packed = texture.PackTextures(unpackedTexture.Values.ToArray(), padding);

        texture.name = "avatar atlas";

        for(int i=0; i<packed.Length; i++)
        {
            Rect uv = packed[i];
            // Example: on a 512-wide atlas, uv.x 0.25 and uv.width 0.125 give x 128 and width 64
            // pixels.
            Rect r = new Rect(uv.x * texture.width, uv.y * texture.height, uv.width * texture.width, uv.height * texture.height);
            string key = unpackedTexture.Keys.ElementAt(i);

            rects.Remove(key);
            rects.Add(key, r);
        }
        // Emptied so that IsReady can become true.
        unpackedTexture.Clear();

        foreach(var bindAsset in bindAssets)
        {
            // The pixels are already copied into the atlas, so the source bundles are unloaded.
            SingletonBehaviour<AssetBundleLoader>.Instance.Unload(bindAsset);
        }
        bindAssets.Clear();

        Build();

        return true;
    }

    private void PackedCall()
    {
        // Takes the count first, then on each pass removes the front entry before calling it,
        // skipping null entries.
        int count = onPacked.Count;
        if(count <= 0) return;

        for(int i=0; i<count; i++)
        {
            Action action = onPacked[0];
            onPacked.Remove(action);

            if(action != null)
                action();
        }
        onPacked.Clear();
    }

    public void RemovePackedCallback(Action callback)
    {
        onPacked.Remove(callback);
    }

    public void Retain()
    {
        if(eternalAtlas)
            return;

        refCount++;
    }

    public void Release()
    {
        if(eternalAtlas)
            return;

        refCount--;

        // A Release on an atlas that is not yet ready keeps the texture even when the count
        // reaches zero.
        if(IsReady && !IsReferenced)
        {
            ReleaseUnmanagedResource();
        }
    }

    private void ReleaseUnmanagedResource()
    {
        if(texture != null)
        {
            // Frees the texture at once rather than at the end of the frame.
            UnityEngine.Object.DestroyImmediate(texture);
            texture = null;
        }
    }

    public static string HashKey(AvatarModel model, bool forceAdult = false)
    {
        string key = string.Empty;

        // forceAdult makes a baby model produce the adult key.
        key += (model.IsBaby && !forceAdult) ? "baby" : "adult";

        key += GetVersion(model.resource.BaseBindAssetPath());
        key += GetVersion(model.resource.HeadBindAssetPath());
        key += GetVersion(model.resource.FrontHairBindAssetPath());
        key += GetVersion(model.resource.BackHairBindAssetPath());
        key += GetVersion(model.resource.EyebrowAssetPath());
        key += GetVersion(model.resource.EyeLBindAssetPath());
        key += GetVersion(model.resource.EyeRBindAssetPath());
        key += GetVersion(model.resource.MouthAssetPath());
        // Non-male models add nothing for the beard, so their keys ignore the beard asset's
        // version.
        key += (!model.IsMale) ? string.Empty : GetVersion(model.resource.BeardBindAssetPath());
        key += GetVersion(model.resource.CostumeBindAssetPath());

        // Example: an adult male key is "adult" followed by ten version strings, then hashed with
        // MD5.
        return MD5.Generate(key);
    }

    private static string GetVersion(BindAssetPath bindAssetPath)
    {
        return (SingletonBehaviour<AssetBundleLoader>.Instance.AssetVersion(bindAssetPath.assetPath)).ToString();
    }
}
