/*
 * Holds a serializable invitation event; IsActive checks that GameTime.Now lies inclusively
 * between startAt and endAt, and Current reads it from Evt.Instance.
 */
using System;

[Serializable]
public class EvtInvitation
{
    public int crystal;
    public int limitNumber;
    public GameTime startAt;
    public GameTime endAt;

    public bool IsActive
    {
        get {   return 
                (startAt <= GameTime.Now && 
                 GameTime.Now <= endAt); 
        }
    }

    public static EvtInvitation Current { get { return Evt.Instance.evtInvitation; } }
}
