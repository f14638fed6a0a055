/*
 * Holds a login-bonus event read through Evt.Instance, with an inclusive active period, and counts
 * its rewards as MaxDay.
 */
using System;
using System.Collections.Generic;

public class EvtLoginBonus
{
    public int id;
    public GameTime startAt;
    public GameTime endAt;
    public List<EvtLoginBonusReward> evtLoginBonusRewards;
    public string name;

    public static EvtLoginBonus Current { get { return Evt.Instance.evtLoginBonus; } }

    public static bool Exist { get { return Evt.Instance.evtLoginBonus != null; } }

    public List<EvtLoginBonusReward> EvtLoginBonusRewards
    {
        get
        {
            // Each read sorts the stored list in place by ascending dayNumber, so the field keeps
            // that order afterwards; equal days may swap, as List.Sort is unstable.
            evtLoginBonusRewards.Sort((a, b) =>
            {
                return a.dayNumber.CompareTo(b.dayNumber);
            });
            return evtLoginBonusRewards;
        }
    }

    public bool IsActive
    {
        get
        {
            var now = GameTime.Now;
            return startAt <= now && now <= endAt;
        }
    }

    public int MaxDay
    {
        get
        {
            return evtLoginBonusRewards.Count;
        }
    }
}
