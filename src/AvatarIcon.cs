/*
 * Holds one icon texture with a use count; setting Texture destroys the previous texture and fires
 * OnReady, and the final Release destroys the texture.
 */
using UnityEngine;
using System;

[Serializable]
public class AvatarIcon
{
    public const int Width = 92;
    public const int Height = 112;

    private Texture2D texture;

    private int refCount = 0;

    public Action OnReady;

    public Texture2D Texture
    {
        set { ReleaseTexture(); texture = value; if(OnReady != null) OnReady(); }
        get { return texture; }
    }

    public bool IsReady { get { return texture != null; } }

    private void ReleaseTexture()
    {
        if(texture == null)
            return;

        // Destruction waits 0.1 seconds.
        UnityEngine.Object.Destroy(texture, 0.1f);
        texture = null;
    }

    public void Retain()
    {
        refCount++;
    }

    public void Release()
    {
        refCount--;
        if (refCount <= 0)
            ReleaseTexture();
    }
}
