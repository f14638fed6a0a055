/*
 * Stores ready-made part sprites, each tagged with a name, facing, region and position, as a
 * ScriptableObject asset. The first read of atlas builds an eternal AvatarAtlas from these
 * sprites, and reference counting never frees it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class AvatarAtlasHolder : ScriptableObject
{
    public enum Position
    {
        None = 0,
        Left = 1,
        Right = 2,
        Center = 3,
        Front = 4,
        Back = 5
    }

    public enum Region
    {
        Body = 0,
        Head = 1,
        Hair = 2,
        Beard = 3,
        Eye = 4,
        EyeBrow = 5,
        Mouth = 6,
        Leg = 7,
        Arm= 8,
        Hat = 9,
        Glass = 10,
        Tops = 11,
        Bottoms = 12,
        Skirt = 13,
        Item = 14
    }

    public enum Direction {
        Front = 0,
        Back = 1
    }

    [Serializable]
    public struct PartsSprite
    {
        public string name;
        public Sprite sprite;

        public Direction direction;
        public Region region;
        public Position position;
    }

    /// <summary>
    /// Built lazily by the atlas getter and kept after that.
    /// </summary>
    AvatarAtlas _atlas = null;
    public Texture2D texture = null;
    public List<PartsSprite> sprites;

    public AvatarAtlas atlas
    {
        get
        {
            if (_atlas == null) {
                BuildAtlas();
            }

            return _atlas;
        }
    }

    public void BuildAtlas(){
        _atlas = new AvatarAtlas(true);

        foreach (PartsSprite ps in sprites) {
            // A null sprite is only logged here; AvatarAtlas.Add then rejects it, so the entry is
            // skipped.
            if(ps.sprite == null)
            {
                Debug.LogWarning("Avatar Atlas Holder : Sprite is Null !!!!");
            }

            _atlas.Add(ps.name, ps.sprite);
        }

        // With no rects, Build only marks the atlas packed and runs callbacks, which makes it
        // ready.
        _atlas.Build();

    }
}
