/*
 * Holds a serializable fever period and multiplier; IsFever is true while GameTime.Now lies
 * inclusively within it.
 */
using System;

[Serializable]
public class EvtKingOrderFever
{
    public GameTime startAt;
    public GameTime endAt;
    public float multiplier;

    public bool IsFever
    {
        get
        {
            var now = GameTime.Now;
            return startAt <= now && now <= endAt;
        }
    }
}
