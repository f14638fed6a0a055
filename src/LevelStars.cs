/*
 * Shows as many of three star sprites as the level: 0 shows none, 2 shows two, 3 or more shows
 * three.
 */
using System;
[Serializable]
public struct LevelStars
{
    public UISprite firstStarSprite;
    public UISprite secondStarSprite;
    public UISprite thirdStartSprite;

    public void SetSprites(int level)
    {
        firstStarSprite.enabled = (level > 0);
        secondStarSprite.enabled = (level > 1);
        thirdStartSprite.enabled = (level > 2);
    }
}
