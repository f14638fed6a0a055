/*
 * Holds a business event's settings, read through the shared Evt instance: its active and display
 * periods, activation costs, per-state timings, rewards and the requests players can take on.
 * Exist and Current both read Evt.Instance.evtBusiness, so Exist should be checked before members
 * of Current are used. IsActive and IsDisplay compare GameTime.Now with startAt and with either
 * endAt or displayUntil. ExistNotRecievedReward pairs the reward list with a player's current
 * state to find rewards that are earned but not yet claimed.
 */
using System.Collections.Generic;

public class EvtBusiness
{
    public GameTime startAt;
    public GameTime endAt;
    public GameTime displayUntil;
    public string bannerPath;
    public string webUrl;
    public int dailyBusinessStartCount;
    public Setting setting;
    public List<EvtBusinessReward> evtBusinessRewards;
    public List<EvtBusinessRequest> mstBusinessRequests;

    public struct Setting
    {
        public StateSecond secondByState;
        public int moneyForActivate;
        public int crystalForActivate;
        public int crystalForOb;
        public int pollingInterval;

        public struct StateSecond
        {
            public int deathMarch;
            public int trouble;
            public int normal;
            public int fine;
            public int swift;
        }
    }

    public struct EvtBusinessRequest
    {
        public int id;
        public string name;
        public string description;
        public List<Condition> conditions;

        /// <summary>
        /// 指定されたIDの依頼を返す。見つからない場合は既定値を返す。
        /// </summary>
        public static EvtBusinessRequest FindById(int id)
        {
            // Because the request is a struct, a miss yields id 0 with null name, description and
            // conditions, never null.
            return Evt.Instance.evtBusiness.mstBusinessRequests.Find(r => r.id == id);
        }

        public struct Condition
        {
            public Requirement requirement;
            public Sign sign;
            public int value;
            public int star;
            public bool IsUpper { get { return sign == Sign.Upper; } }

            public enum Requirement
            {
                Age = 0,
                Gender = 1,
                Vitality = 2,
                Charm = 3,
                Intelligence = 4,
                Personality = 5,
                Farming = 6,
                Smithing = 7,
                Fishing = 8,
                Cooking = 9,
                Hunting = 10,
                Tailoring = 11,
                Mining = 12,
                Marry = 13,
            }

            public enum Sign
            {
                Upper = 0,
                Lower = 1,
            }
        }
    }

    public static bool Exist { get { return Evt.Instance.evtBusiness != null; } }

    public static EvtBusiness Current { get { return Evt.Instance.evtBusiness; } }
    public bool IsActive
    {
        get
        {
            var now = GameTime.Now;
            return startAt <= now && now <= endAt;
        }
    }

    public bool IsDisplay
    {
        get
        {
            var now = GameTime.Now;
            // Both bounds are inclusive; when displayUntil is later than endAt, the event stays
            // displayed after IsActive has turned false.
            return startAt <= now && now <= displayUntil;
        }
    }

    public bool ExistNotRecievedReward(BusinessRewardModel.CurrentState cs)
    {
        var completedRewards = evtBusinessRewards.FindAll(r => r.IsCompleted(cs));
        foreach (var reward in completedRewards)
        {
            // A completed reward counts as unclaimed when its id is absent from receivedRewardIds.
            // Example: rewards 1 and 2 completed with received [1] returns true at reward 2.
            var exist = cs.receivedRewardIds.Exists(i => i == reward.id);
            if (!exist)
            {
                return true;
            }
        }

        return false;
    }
}
