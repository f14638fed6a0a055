/*
 * Extends an order into a timed princess order that moves from Ready to Activated to Delivered.
 * All timing comes from activatedAt plus failSecond and recoverSecond in
 * Mst.Instance.princessOrderSetting. Enjoyment and rank-point rewards are also derived from those
 * settings. Several methods change state locally before the request is sent, and the
 * IsFailedToRecover getter keeps its own flag between calls. Server calls go to
 * /api/princess_order instead of the base order path.
 */
using System.Collections.Generic;

public class PrincessOrderModel : OrderModel
{
    public string title;
    public List<PrincessOrderProduct> products;
    public GameTime? activatedAt;
    public int enjoyment;
    public States princessOrderState;
    public int todayDeliveredCount;

    /// <summary>
    /// Remembers whether the previous IsFailedToRecover call saw the order failed.
    /// </summary>
    private bool prevFailedFlag;
    /// <summary>
    /// Starts at construction time and is moved forward on each day-change check.
    /// </summary>
    private GameTime prevTime = GameTime.Now;

    public static readonly int orderNumber = 1;
    public static readonly int activateRankLevel = 11;

    public bool IsRecovered
    {
        // Reads activatedAt.Value through RecoverAt, so an Activated order needs activatedAt set.
        get { return this.princessOrderState == States.Activated && this.RecoverAt < GameTime.Now; }
    }

    public int CurrentEnjoyment
    {
        get
        {
            var currentEnjoyment = this.enjoyment;
            // Example: enjoyment 50, reduceEnjoyment 20 and minEnjoyment 40 give 30, which is then
            // raised to 40.
            if (this.IsFailed || this.IsRecovered)
            {
                currentEnjoyment -= Mst.Instance.princessOrderSetting.reduceEnjoyment;
            }
            var minEnjoyment = Mst.Instance.princessOrderSetting.minEnjoyment;
            if (currentEnjoyment < minEnjoyment)
            {
                currentEnjoyment = minEnjoyment;
            }
            return currentEnjoyment;
        }
    }

    public int TodayRemainCount
    {
        // Not clamped at zero. Example: a limit of 3 with 4 deliveries gives -1, which
        // IsLimitOverTodayActivate also treats as over the limit.
        get { return Mst.Instance.princessOrderSetting.activateLimitCount - this.todayDeliveredCount; }
    }

    public int RewardRankPointBase(int rankLevel)
    {
        // Uses decimal math and rounds down. Example: rank 20 with a coefficient of 1.5 gives 30.
        var rewardRankPointBase = (int)System.Math.Floor((decimal)rankLevel * (decimal)Mst.Instance.princessOrderSetting.rewardRankPointCoef);
        return rewardRankPointBase;
    }

    public int GainedRankPoint(int rankLevel)
    {
        // Rounds up. Example: base 30 at enjoyment 45 gives 13.5, which becomes 14.
        return (int)System.Math.Ceiling((decimal)this.RewardRankPointBase(rankLevel) * this.CurrentEnjoyment / 100.0m);
    }

    public bool IsLimitOverTodayActivate
    {
        get { return this.princessOrderState == States.Ready && !(this.TodayRemainCount > 0); }
    }

    public void resetTodayDeliveredCountInChangeDay()
    {
        // Resets only when Day differs from the value seen at the previous call or at
        // construction.
        if(this.prevTime.Day != GameTime.Now.Day)
        {
            this.todayDeliveredCount = 0;
        }
        this.prevTime = GameTime.Now;
    }

    public void addAndTakeOverEnjoyment(PrincessOrderModel beforeOrder)
    {
        // Carries the earlier order's current enjoyment over and adds a bonus for the time left
        // before it would fail. Example: addEnjoymentBase 10, failSecond 600 and 300 seconds left
        // add 5. Past FailAt the remaining time is negative, so the bonus shrinks. beforeOrder
        // needs activatedAt set.
        this.enjoyment = beforeOrder.CurrentEnjoyment + (int)System.Math.Ceiling(Mst.Instance.princessOrderSetting.addEnjoymentBase * (beforeOrder.FailAt - GameTime.Now).TotalSeconds / Mst.Instance.princessOrderSetting.failSecond);
        if (this.enjoyment > Mst.Instance.princessOrderSetting.maxEnjoyment)
        {
            this.enjoyment = Mst.Instance.princessOrderSetting.maxEnjoyment;
        }
    }

    public struct PrincessOrderProduct
    {
        public int id;
        public int mstProductId;
        public int mstCostumeColorId;
        public int amount;

        public MstCostume mstCostume
        {
            get
            {
                // Goes from mstProductId to MstProduct, then to its productId, then to MstCostume.
                return MstCostume.FindByID(MstProduct.FindById(this.mstProductId).productId);
            }
        }
    }

    private static readonly string ResourcePath = "/api/princess_order";

    public System.Collections.Generic.Dictionary<System.Collections.Generic.KeyValuePair<int, int>, int> GetRequiredCostumeList(CostumeItemCollection costumeItems)
    {
        Dictionary<System.Collections.Generic.KeyValuePair<int, int>, int> dictionaly = new System.Collections.Generic.Dictionary<System.Collections.Generic.KeyValuePair<int, int>, int>();
        // The key is the costume id paired with the color id, and the value is the full required
        // amount. A duplicate pair makes Add throw.
        for (var i = 0; i < this.products.Count; i++)
        {
            var dst = costumeItems.FindByMstID(this.products[i].mstCostume.id);
            if (dst.Amount(this.products[i].mstCostumeColorId) < this.products[i].amount)
            {
                dictionaly.Add(new System.Collections.Generic.KeyValuePair<int, int>(dst.MstCostumeId, this.products[i].mstCostumeColorId), this.products[i].amount);
            }
        }
        return dictionaly;
    }

    public override bool IsComplete
    {
        get { return this.princessOrderState == States.Delivered; }
    }

    public override bool IsEnabled
    {
        get { return this.princessOrderState == States.Activated && !this.IsFailed; }
    }

    public GameTime RecoverAt
    {
        get
        {
            var setting = Mst.Instance.princessOrderSetting;
            // Example: failSecond 600 and recoverSecond 300 after activation at T give failure at
            // T+600 and recovery at T+900.
            return this.activatedAt.Value + System.TimeSpan.FromSeconds(setting.failSecond + setting.recoverSecond);
        }
    }

    public GameTime FailAt
    {
        get { return this.activatedAt.Value + System.TimeSpan.FromSeconds(Mst.Instance.princessOrderSetting.failSecond); }
    }

    public bool IsFailed
    {
        get
        {
            if (this.activatedAt == null) return false;
            var now = GameTime.Now;
            // Failed means the half-open span [FailAt, RecoverAt).
            return this.princessOrderState == States.Activated && this.FailAt <= now && now < this.RecoverAt;
        }
    }

    public bool IsFailedToRecover
    {
        get
        {
            // Returns true once per failure: one call must see the failed window and a later call
            // the recovered state. The next call returns false again. If no call lands inside the
            // failed window, it never returns true.
            if (this.IsFailed == this.IsRecovered) return false;
            if (this.prevFailedFlag && this.IsRecovered)
            {
                this.prevFailedFlag = false;
                return true;
            }
            this.prevFailedFlag = this.IsFailed;
            return false;
        }
    }

    /// <summary>
    /// An overload, not an override: it checks costumes by color and does not look at
    /// IsDisAppeared.
    /// </summary>
    public bool IsPossible(CostumeCollection costumes)
    {
        for (var i = 0; i < this.products.Count; i++)
        {
            var c = this.products[i];
            var mstCostume = c.mstCostume;
            if (costumes.Amount(mstCostume.id, products[i].mstCostumeColorId) < this.products[i].amount) return false;
        }
        return true;
    }

    public static void Create(System.Action<PrincessOrderModel> onSuccess = null)
    {
        System.Action<PrincessOrderModel> onSuccess1 = model => { if (onSuccess != null) onSuccess(model); };

        Net.HTTP.PostAndParse<PrincessOrderModel>(
            PrincessOrderModel.ResourcePath,
            null,
            onSuccess1);
    }

    public void Activate(System.Action onSuccess = null)
    {
        // The local state, time and daily count change before the PATCH is sent, and no error
        // callback is given.
        this.activatedAt = GameTime.Now;
        this.princessOrderState = States.Activated;
        this.todayDeliveredCount++;

        System.Action<ZaldeTia.HTTP> onSuccess1 = http => { if (onSuccess != null) onSuccess(); };

        Net.HTTP.Patch(
            PrincessOrderModel.ResourcePath + "/activate",
            null,
            onSuccess1,
            null,
            null);
    }

    public static void Recover(System.Action<PrincessOrderModel> onSuccess = null)
    {
        System.Action<PrincessOrderModel> onSuccess1 = model => { if (onSuccess != null) onSuccess(model); };

        Net.HTTP.PatchAndParse<PrincessOrderModel>(
            PrincessOrderModel.ResourcePath + "/recover",
            null,
            onSuccess1);
    }

    public struct GainedReward
    {
        public int rankPoint;
        public int enjoyment;
    }

    public static void Reward(System.Action<GainedReward> onSuccess = null)
    {
        System.Action<GainedReward> onSuccess1 = reward => { if (onSuccess != null) onSuccess(reward); };

        Net.HTTP.PatchAndParse<GainedReward>(
            PrincessOrderModel.ResourcePath + "/reward",
            null,
            onSuccess1);
    }

    public override void Complete(
        System.Action<OrderModel> onSuccess = null,
        System.Action onError = null)
    {
        // Marked Delivered locally before the server confirms. The parsed princess order is handed
        // back typed as OrderModel.
        this.princessOrderState = States.Delivered;

        System.Action<PrincessOrderModel> onSuccess1 = model => { if (onSuccess != null) onSuccess((OrderModel)model); };

        Net.HTTP.PatchAndParse<PrincessOrderModel>(
            PrincessOrderModel.ResourcePath + "/deliver",
            null,
            onSuccess1,
            null,
            http => { if (onError != null) onError(); return true; });
    }

    public override void Vend(System.Action<OrderModel> onSuccess = null)
    {
        // Also marks Delivered up front, but the request goes to the alchemize path.
        this.princessOrderState = States.Delivered;

        System.Action<PrincessOrderModel> onSuccess1 = model => { if (onSuccess != null) onSuccess((OrderModel)model); };

        Net.HTTP.PatchAndParse<PrincessOrderModel>(
            PrincessOrderModel.ResourcePath + "/alchemize",
            null,
            onSuccess1
        );
    }

    public enum States
    {
        Ready = 0,
        Activated = 1,
        Delivered = 2,
    }
}
