/*
 * Produces avatar icon textures, either from PNG files cached on disk or by rendering the avatar
 * with an offscreen camera. Generate returns an empty AvatarIcon at once, and the CacheOrGenerate
 * coroutine fills it later. Renders run one at a time, guarded by currentRendering, and each one
 * retains its atlas through RenderAtlas while it runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AvatarIconManager : SingletonBehaviour<AvatarIconManager>
{
    /// <summary>
    /// One render request: the model, the texture to fill, and whether reading the pixels worked.
    /// </summary>
    private class Rendering
    {
        public AvatarModel model = null;
        public Texture2D texture = null;
        public bool success = false;

        public Rendering(AvatarModel model, Texture2D texture)
        {
            this.model = model;
            this.texture = texture;
        }
    }

    [SerializeField]
    private Camera renderCamera;
    private RenderTexture renderTexture;

    [SerializeField]
    private AvatarPartsRenderer partsRenderer;

    private Rendering currentRendering = null;
    private AvatarAtlas renderAtlas;

    private CacheCleaner cleaner;

    private static string CacheDirectory { get { return Application.temporaryCachePath + "/AvatarIcons"; } }
    private static string CachePath(string key) { return CacheDirectory + "/" + key + ".png"; }

    private List<AvatarIcon> renderingIcons = new List<AvatarIcon>();

    /// <summary>
    /// Empty atlas used to blank the renderer: part renderers get null sprites and are disabled,
    /// while shadow renderers still get the shadow.
    /// </summary>
    private AvatarAtlas nullAtlas = new AvatarAtlas();

    private AvatarAtlas RenderAtlas {
        get { return renderAtlas; }
        // Releases the old atlas before retaining the new one, so setting null drops this
        // manager's hold.
        set
        {
            if(renderAtlas != null) renderAtlas.Release();
            renderAtlas = value;
            if(renderAtlas != null) renderAtlas.Retain();
        }
    }

    private void Awake()
    {
        renderTexture = renderCamera.targetTexture;
        renderCamera.transform.position = new Vector3(10000, 10000, 10000);

        cleaner = new CacheCleaner(CacheDirectory, "png");
    }

    public AvatarIcon Generate(AvatarModel model)
    {
        AvatarIcon icon = new AvatarIcon();

        renderingIcons.Add(icon);
        // Balanced by the Release at the end of CacheOrGenerate, or by Cleanup if stopped.
        icon.Retain();

        StartCoroutine(CacheOrGenerate(model, icon));

        return icon;
    }

    private IEnumerator CacheOrGenerate(AvatarModel model, AvatarIcon icon)
    {
        string key = string.Empty;
        // Models with an atlasName share a key based on that name; others use the part-version
        // hash.
        if (model.atlasName != null)
            key = "npc_icon_" + model.atlasName;
        else
            key = AvatarAtlas.HashKey(model);

        Texture2D texture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);

        if (ES2.Exists(CachePath(key)))
        {
            // Waits one frame before decoding the cached PNG.
            yield return null;
            texture.LoadImage(ES2.LoadRaw(CachePath(key)));
            icon.Texture = texture;
        }
        else
        {
            Rendering rendering = new Rendering(model, texture);

            yield return StartCoroutine(RenderIcon(rendering));

            if (rendering.success)
            {
                // The cache is written only after a successful render.
                ES2.Delete(CachePath(key));
                ES2.SaveImage(texture, CachePath(key));
            }

            // The icon gets the texture even when rendering failed, in which case no pixels were
            // read into it.
            icon.Texture = texture;
        }

        renderingIcons.Remove(icon);
        // If no caller retained the icon, its count drops to zero here and its texture is
        // destroyed.
        icon.Release();
    }

    private void TakeRenderingFlag(Rendering rendering)
    {
        currentRendering = rendering;
    }
    
    private void GiveRenderingFlag()
    {
        currentRendering = null;
    }

    private void PrepareRender()
    {
        partsRenderer.Initialize(renderAtlas);
        partsRenderer.SetAvatarSprites();
    }

    private void ClearRender()
    {
        partsRenderer.Initialize(nullAtlas);
        partsRenderer.SetAvatarSprites();
    }

    private IEnumerator RenderIcon(Rendering rendering)
    {
        // Waits until no other render holds the flag.
        while (currentRendering != null)
            yield return null;

        TakeRenderingFlag(rendering);
        
        AtlasCache.CacheLevel cl = new AtlasCache.CacheLevel();
        this.RenderAtlas = SingletonBehaviour<AvatarManager>.Instance.GetAtlas(rendering.model, cl);

        // Waits for the atlas to finish loading and packing.
        while (RenderAtlas.IsReady == false)
            yield return null;

        PrepareRender();

        // One frame lets the renderers update; WaitForEndOfFrame then lets the camera render
        // before pixels are read.
        yield return null;

        yield return new WaitForEndOfFrame();

        try
        {
            RenderTexture.active = renderCamera.targetTexture;
            // ReadPixels copies from the active render texture, which was just set to the camera's
            // target.
            rendering.texture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            rendering.texture.Apply();
            rendering.success = true;
        }
        catch
        {
            Debug.LogWarning("Avatar Icon Render Error.");
        }
        finally
        {
            // Runs whether or not the read failed: blanks the renderer, drops the atlas and frees
            // the flag.
            ClearRender();
            RenderAtlas = null;
            GiveRenderingFlag();
        }

    }

    public void Cleanup()
    {
        // Stopped coroutines do not reach their own releases, so icons and render state are reset
        // here.
        StopAllCoroutines();

        foreach (AvatarIcon icon in renderingIcons)
            icon.Release();

        ClearRender();
        RenderAtlas = null;

        GiveRenderingFlag();

        cleaner.TryCleanup();
    }

    public UnityEngine.Coroutine CacheAllClear()
    {
        return cleaner.CacheAllClearAsync(this);
    }

}
