/*
 * Unloads an asset through Resources.UnloadAsset; for a Sprite it unloads the sprite's texture,
 * not the sprite object itself.
 */
using UnityEngine;
using System;

public class AssetResources
{
    public static void Unload(UnityEngine.Object obj)
    {
        if (obj is GameObject)
        {
            obj = null;
        }
        else if (obj is Sprite)
        {
            Sprite sprite = obj as Sprite;
            Resources.UnloadAsset(sprite.texture);
        }
        else
        {
            Resources.UnloadAsset(obj);
        }
    }
}
