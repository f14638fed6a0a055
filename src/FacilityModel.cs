/*
 * Client-side model of one placed facility: it holds server-synced fields, looks up master data
 * lazily, derives timing state locally from GameTime.Now, and sends HTTP requests through
 * Net.HTTP. Most mutating methods change local state before or alongside the request, and callers
 * learn of completion only through the success callback. Construction work is simulated from the
 * builders list: CreateBuilders appends builders, BuildEndAt turns their speeds into a finish
 * time, and IsBuildEnded and ConstructionStatus read that result. Harbor timing runs on a
 * repeating cycle anchored at operationalAt. Nested Explorer objects get a local return time when
 * sent out and are collected per explorer id.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

[Serializable]
public class FacilityModel : BaseModel
{
    private static readonly string ResourcePath = "/api/facilities";

    /// <summary>
    /// The harbor cycle repeats every SHIP_SPAN_HOUR hours from operationalAt, and IsLeaving is
    /// true from hour STAY_SPAN_HOUR to the end of each cycle.
    /// </summary>
    private static readonly int STAY_SPAN_HOUR = 8;
    private static readonly int SHIP_SPAN_HOUR = 12;

    /// <summary>
    /// IsWithered compares a tree's totalCollected against this limit.
    /// </summary>
    public static readonly int FETCH_LIMIT = 15;
    public static readonly int DESTROY_GAIN_EXP_POINT = 1;
    public static readonly int DESTROY_GAIN_RANK_POINT = 1;
    public static readonly int DESTROY_GAIN_ITEM_AMOUNT = 1;

    public int mstFacilityId;
    public int? assignedAvatarId;
    public int? mstFacilityExpansionId;
    public int? capacity;
    /// <summary>
    /// Sent as its integer value in forms, so Front is 0 and Back is 1.
    /// </summary>
    public Direction direction;
    public int? u;
    public int? v;
    public int totalCollected;
    public int? mstFacilityDropId;
    /// <summary>
    /// A null value makes IsOperational false.
    /// </summary>
    public GameTime? operationalAt;
    public List<FacilitySlotModel> slots = new List<FacilitySlotModel>();
    public List<FacilityModel.Builder> builders = new List<FacilityModel.Builder>();
    public List<FacilityModel.Explorer> explorers = new List<FacilityModel.Explorer>();
    public bool activated;
    /// <summary>
    /// Create invokes this before its own onSuccess callback.
    /// </summary>
    public Action onCreated;

    #region utilizer
    /// <summary>
    /// A null coordinate reads as 0, so Create, Move and Set send 0 for an axis that has no value.
    /// </summary>
    public int U { get { return u ?? 0; } set { u = value; } }
    public int V { get { return v ?? 0; } set { v = value; } }
    public bool IsOperational
    {
        get
        {
            // Operational only once a time is set and that time has been reached; ReduceBuilders
            // sets it to the current time.
            var operational = operationalAt != null && operationalAt <= GameTime.Now;
            return operational;
        }
    }
    public bool IsExistUtilizingSlotModel
    {
        get
        {
            foreach(var slot in slots)
            {
                if(slot.IsUtilizing)return true;
            }
            return false;
        }
    }
    public bool IsBuildRequirementsMet(UserModel user)
    {
        return IsRequiredRankLevelMet(user) && IsRequiredLevelMet(user);
    }
    public bool IsRequiredRankLevelMet(UserModel user)
    {
        return user.RankLevel >= this.Mst.requiredRankLevel;
    }
    public bool IsRequiredLevelMet(UserModel user)
    {
        return user.Level >= this.Mst.requiredLevel;
    }
    /// <summary>
    /// Only trees can be felled; ChopDown and the other chop-down requests clear activated on their
    /// conflict paths.
    /// </summary>
    public bool IsFelled { get { return Mst.IsTree() && !activated; } }
    /// <summary>
    /// Example: with FETCH_LIMIT 15, a tree becomes withered on its 15th collection.
    /// </summary>
    public bool IsWithered { get { return Mst.IsTree() && totalCollected >= FETCH_LIMIT; } }
    public bool IsUnseted
    {
        get
        {
            // Not new per IsNew and with both coordinates null, which Unset produces by clearing u
            // and v.
            var ret = !IsNew() && u == null && v == null;
            return ret;
        }
    }

    public string LockedMessage
    {
        get
        {
            string ret = null;
            // Categories not listed below leave the message null.
            switch (this.Mst.category)
            {
                case FacilityCategory.School:
                case FacilityCategory.ShoppingCart:
                case FacilityCategory.Church:
                case FacilityCategory.Workshop:
                    {
                        // Rank-gated categories show the rank's name, looked up from the required
                        // rank level.
                        var rank = MstRank.FindByRankLevel(this.Mst.requiredRankLevel).name;
                        ret = Localization.Format("FacilityLockedRankMessage", rank);
                        break;
                    }
                case FacilityCategory.Mountain:
                case FacilityCategory.Sea:
                case FacilityCategory.Mine:
                    {
                        ret = Localization.Format("FacilityLockedLevelMessage", this.Mst.requiredLevel);
                        break;
                    }
                case FacilityCategory.TradeShip:
                    {
                        ret = Localization.Get("HarborFacilityLockedMessage");
                        break;
                    }
            }
            return ret;
        }
    }


    public int Capacity
    {
        get
        {
            return capacity ?? 0;
        }
    }

    #endregion
    public override string EntryPoint() { return ResourcePath; }

    #region lazy

    public MstFacility Mst
    {
        get
        {
            // Cached after the first lookup, so a later direct change to mstFacilityId is not
            // picked up; the setter keeps the id and the cache in step.
            if (mstFacility == null) {
                mstFacility = MstFacility.FindByID(mstFacilityId);
            }
            return mstFacility;
        }
        set
        {
            mstFacility = value;
            mstFacilityId = mstFacility.id;
        }
    }
    private MstFacility mstFacility;

    public MstFacilityExpansion NextExpansion
    {
        get
        {
            // The cache is kept in line with mstFacilityExpansionId by UpdateNextExpansion; a null
            // id leaves this null.
            if (mstFacilityExpansion == null) {
                mstFacilityExpansion = MstFacilityExpansion.FindByID(mstFacilityExpansionId);
            }
            return mstFacilityExpansion;
        }
    }
    private MstFacilityExpansion mstFacilityExpansion;

    public MstFacilityDrop Drop
    {
        get
        {
            // Not cached; a null drop id is passed to the lookup as 0.
            return MstFacilityDrop.FindByID(mstFacilityDropId ?? 0);
        }
    }
    #endregion

    /// <summary>
    /// 施設を魅せる情報をセットする
    /// </summary>
    /// <param name="u">u.</param>
    /// <param name="v">V.</param>
    /// <param name="direction">Direction.</param>
    public void SetTransform(int u, int v, Direction direction)
    {
        U = u;
        V = v;
        this.direction = direction;
    }

    // 座礁しているとき(ゲーム内時間基準)
    public bool IsLeaving
    {
        get
        {
            // Before operationalAt is reached the ship counts as away.
            if (GameTime.Now < operationalAt.GetValueOrDefault())return true;
            var passedTime = GameTime.Now - (operationalAt.GetValueOrDefault());
            // Example: 9.5 hours after operationalAt, 9.5 % 12 = 9.5 ≥ 8, so it is away; after 14
            // hours, 14 % 12 = 2 and it is in port.
            return STAY_SPAN_HOUR <= passedTime.TotalHours % SHIP_SPAN_HOUR;
        }
    }

    // 船がでかけるまでの時間(ゲーム内時間基準)
    public GameTime LeaveTime()
    {
        var passedTime = GameTime.Now - (operationalAt.GetValueOrDefault());
        // Time left in the in-port part of the cycle. Example: 3 hours into a cycle gives 8 − 3 =
        // 5 hours from now; at 10 hours it gives now minus 2 hours.
        var sleepTime = new TimeSpan(STAY_SPAN_HOUR, 0, 0) - TimeSpan.FromHours(passedTime.TotalHours % SHIP_SPAN_HOUR);
        return GameTime.Now + sleepTime;
    }

    // 船が帰港するまでの時間(ゲーム内時間基準)
    public GameTime EntryTime()
    {
        // Before the first operational time the ship arrives at operationalAt itself.
        if (GameTime.Now < operationalAt.GetValueOrDefault()) {
            var entryTime = operationalAt.GetValueOrDefault() - GameTime.Now;
            return GameTime.Now + entryTime;
        }

        var passedTime = GameTime.Now - (operationalAt.GetValueOrDefault());
        // Time until the current cycle ends. Example: 9 hours into a cycle gives 12 − 9 = 3 hours
        // from now.
        var wakeTime = TimeSpan.FromHours(SHIP_SPAN_HOUR - passedTime.TotalHours % SHIP_SPAN_HOUR);
        return GameTime.Now + wakeTime;
    }

    public void Expand(ItemCollection itemCollection, Action onSuccess = null)
    {
        // Does nothing when no further expansion level exists, so ExpandCommon can assume
        // NextExpansion is set.
        if (this.NextExpansion == null) return;

        ExpandCommon("expand", (ingredient) =>
        {
            itemCollection.UseItem(ingredient.mstItemId, ingredient.amount);
        }, onSuccess);
    }

    public void ExpandWithCrystal(ItemCollection itemCollection, Action onSuccess = null)
    {
        if (this.NextExpansion == null) return;

        ExpandCommon("alchemize_expand", (ingredient) =>
        {
            var item = itemCollection.FindByMstID(ingredient.mstItemId);
            // Each ingredient reduces the held item by at most the amount held, so the count never
            // goes below zero.
            var amount = Mathf.Clamp(ingredient.amount, 0, item.amount);
            item.DecreaseAmount(amount);
        }, onSuccess);
    }

    public bool ShowedBuildComplete
    {
        set
        {
            // Stored through FacilityStorage under this facility's id rather than on the model, so
            // id must have a value.
            var record = FacilityStorage.GetOrCreate(id.Value);
            record.activated = value;

        }
        get
        {
            var record = FacilityStorage.GetOrCreate(id.Value);
            return record.activated;
        }
    }

    #region network
    public static void Index(Action<FacilityModel[]> onSuccess, Action onError = null)
    {
        // Only successful responses are forwarded; the parsed array goes to onSuccess.
        Action<FacilityModel[]> wrappedOnSuccess = (models) =>
        {
            onSuccess.Invoke(models);
        };
        Net.HTTP.GetAndParse(ResourcePath, null, wrappedOnSuccess);
    }

    public void Create(bool payWithCrystal, Action<FacilityModel> onSuccess = null, Action onError = null)
    {
        WWWForm form = new WWWForm();
        form.AddField("mst_facility_id", mstFacilityId);
        form.AddField("u", U);
        form.AddField("v", V);
        form.AddField("direction", (int)direction);
        // The pay_with field carries either "crystal" or "money".
        form.AddField("pay_with", (payWithCrystal ? "crystal" : "money"));

        Net.HTTP.PostAndParse<FacilityModel>(EntryPoint(), form, (FacilityModel model) =>
        {
            // The server reply is merged into this instance, keeping its local placement and
            // master data, instead of replacing it.
            this.id = model.id;
            this.slots = model.slots;
            this.mstFacilityDropId = model.mstFacilityDropId;

            if (onCreated != null) onCreated();
            if (onSuccess != null) onSuccess(this);
        });
    }

    public void Move(Action onSuccess = null)
    {
        WWWForm form = new WWWForm();
        form.AddField("u", U);
        form.AddField("v", V);
        form.AddField("direction", (int)direction);

        Net.HTTP.Patch(EntryPoint(ResourcePath, "move"), form, (http) =>
        {
            if (onSuccess != null) onSuccess();
        });
    }

    public void Activate(Action onSuccess = null, Action onError = null)
    {
        // No form is sent, only the activate action on this facility.
        Net.HTTP.Patch(EntryPoint(ResourcePath, "activate"), null, (http) =>
        {
            if (onSuccess != null) {
                // onSuccess runs before activated is set, so the callback still sees the old
                // value.
                onSuccess();
            }
            activated = true;
        });
    }

    public void Set(Action onSuccess = null)
    {
        WWWForm form = new WWWForm();
        form.AddField("u", U);
        form.AddField("v", V);
        form.AddField("direction", (int)direction);

        Net.HTTP.Patch(EntryPoint(ResourcePath, "set"), form, (http) =>
        {
            if (onSuccess != null) onSuccess();
        });
    }

    public void Unset(Action onSuccess = null)
    {
        // Coordinates are cleared locally before the request, so IsUnseted turns true at once.
        u = null;
        v = null;

        Net.HTTP.Patch(EntryPoint(ResourcePath, "unset"), null, (http) =>
        {
            if (onSuccess != null) onSuccess();
        });
    }

    private void ExpandCommon(string actionName, Action<MstFacilityExpansionIngredient> ingredientAction, Action onSuccess = null)
    {
        var expansion = this.NextExpansion;

        // Nullable arithmetic: if capacity is null the sum stays null.
        capacity = capacity + expansion.sizeIncrease;
        // Capacity, ingredients and the next expansion level all change locally before the PATCH
        // is sent; onSuccess waits for the response.
        foreach (var ingredient in expansion.Ingredients)
        {
            ingredientAction(ingredient);
        }
        UpdateNextExpansion();

        Net.HTTP.Patch(EntryPoint(ResourcePath, actionName), null, (http) =>
        {
            if (onSuccess != null) onSuccess();
        });
    }

    public void UpdateNextExpansion()
    {
        var expansion = this.NextExpansion;
        // Expansion levels are found by taking the next id. Example: level 41 leads to 42; if 42
        // is missing or belongs to another mstFacilityId, no further expansion remains and both
        // the id and the cache are cleared.
        var expandableExpansion = MstFacilityExpansion.FindByID(expansion.id + 1);
        if (expandableExpansion == null || expandableExpansion.mstFacilityId != this.mstFacilityId) {
            mstFacilityExpansionId = null;
            mstFacilityExpansion = null;
        }
        else {
            mstFacilityExpansionId = expandableExpansion.id;
            mstFacilityExpansion = expandableExpansion;
        }
    }

    public void ForceRipen(Action onSuccess)
    {
        Net.HTTP.Post(EntryPoint("/api/trees", "force_ripen"), null, (http) =>
        {
            if (onSuccess != null) onSuccess();
        });
    }

    static private ChopDownConflict PerseChopDown(string str)
    {
        // The conflict response text is read as JSON into a ChopDownConflict.
        return Newtonsoft.Json.JsonConvert.DeserializeObject<ChopDownConflict>(str);
    }

    public void ChopDown(Action onSuccess, Action<ChopDownConflict> onConflict)
    {
        Net.HTTP.Delete(EntryPoint("/api/trees", "chop_down"), null, (http) =>
        {
            if (onSuccess != null) onSuccess();
        }, (str) =>
        {
            // On the conflict path the tree is marked inactive before the conflict details are
            // handed on.
            activated = false;
            if (onConflict != null) onConflict(PerseChopDown(str));
        });
    }

    public void AlchemizeChopDown(Action onSuccess, Action<ChopDownConflict> onConflict)
    {
        Net.HTTP.Delete(EntryPoint("/api/trees", "alchemize_chop_down"), null, (http) =>
        {
            if (onSuccess != null) onSuccess();
        }, (str) =>
        {
            activated = false;
            if (onConflict != null) onConflict(PerseChopDown(str));
        });
    }

    public void NeighborChopDown(int userId, Action onSuccess, Action<ChopDownConflict> onConflict)
    {
        WWWForm form = new WWWForm();
        form.AddField("user_id", userId);
        // The neighbor endpoints name the tree and its owner in the form instead of in the path,
        // so id must have a value.
        form.AddField("tree_id", id.Value);

        Net.HTTP.Delete("/api/neighbor/tree_chop_down", form, (http) =>
        {
            // Unlike ChopDown, the neighbor variants clear activated on both the success and the
            // conflict path.
            this.activated = false;
            if (onSuccess != null) onSuccess();
        }, (str) =>
        {
            activated = false;
            if (onConflict != null) onConflict(PerseChopDown(str));
        });
    }

    public void NeighborAlchemizeChopDown(int userId, Action onSuccess, Action<ChopDownConflict> onConflict)
    {
        WWWForm form = new WWWForm();
        form.AddField("user_id", userId);
        form.AddField("tree_id", id.Value);

        Net.HTTP.Delete("/api/neighbor/tree_alchemize_chop_down", form, (http) =>
        {
            this.activated = false;
            if (onSuccess != null) onSuccess();
        }, (str) =>
        {
            activated = false;
            if (onConflict != null) onConflict(PerseChopDown(str));
        });
    }


    public void CollectTree(Action onSuccess = null)
    {
        Net.HTTP.Delete(EntryPoint("/api/trees", "collect"), null, (http) =>
        {
            if (onSuccess != null) onSuccess();
        });
    }
    #endregion

    #region construction

    public bool IsBuildEnded
    {
        get
        {
            // builders.countが0＝設置直後は、EndTimeが初日は 12時間半(45000秒)がENDになる為。
            if (IsOperational && builders.Count > 0) return true;

            // Checked in order: operational with builders, then the activated flag, then the
            // simulated end time.
            if (activated) return true;

            var endAt = BuildEndAt();
            if (endAt == null) {
                return false;
            }
            else {
                return endAt <= GameTime.Now;
            }
        }
    }

    public GameTime? BuildEndAt()
    {
        if (builders.Count == 0) {
            return null;
        }

        // Simulates the build: each builder works over the interval from startAt to startAt plus
        // GameYear*4 seconds, and the facility's workload is consumed segment by segment between
        // the sorted interval boundaries.
        double cap = this.Mst.Construction.workLoad;
        List<GameTime> timeline = new List<GameTime>();
        foreach (var builder in builders) {
            timeline.Add(builder.startAt);
            timeline.Add(builder.startAt.AddSeconds(GameYear * 4));
        }
        // Sorted boundaries split time into segments where the set of active builders does not
        // change.
        timeline.Sort((a, b) => a < b ? -1 : 1);

        for (var i = 0; i < timeline.Count - 1; i += 1) {
            var velocity = 0.0;
            foreach (var builder in builders)
            {
                var builderEndAt = builder.startAt.AddSeconds(GameYear * 4);
                // A builder counts toward a segment when the segment start lies inside its working
                // interval.
                if (builderEndAt > timeline[i] && builder.startAt <= timeline[i]){
                    velocity += builder.velocity;
                }
            }

            var addedCap = velocity * (timeline[i + 1] - timeline[i]).TotalSeconds;

            // If the remaining work fits in this segment, the finish is segment start plus the
            // remaining work divided by the summed speed, rounded up to whole seconds. Example:
            // workload 100, one builder at speed 2 from T, a second at speed 2 from T+10: the
            // first segment does 20, leaving 80, and the next does it at speed 4 in 20 seconds,
            // finishing at T+30.
            if (cap - addedCap <= 0) {
                var startAt = timeline[i];
                var time = Math.Ceiling(cap / velocity);
                var end = startAt.AddSeconds(time);
                Debug.Log("THE END." + end);
                return end;
            }
            cap -= addedCap;
        }
        // Null when the builders' combined intervals cannot finish the workload.
        return null;
    }

    public List<Builder> CreateBuilders(List<AvatarModel> avatars, Action onSuccess, Action onError = null)
    {
        WWWForm form = new WWWForm();
        var newBuilders = new List<Builder>();

        var now = GameTime.Now;
        foreach (var avatar in avatars)
        {
            // Each new builder starts now and works for GameYear*4 seconds at the speed its
            // avatar's ability gives for this facility.
            var builder = new Builder();
            builder.avatarId = avatar.id.Value;
            builder.facilityId = id.Value;
            builder.startAt = now;
            builder.endAt = now.AddSeconds(GameYear * 4);
            builder.velocity = avatar.ability.ConstrucitonPower(this.Mst);
            builder.Avatar = avatar;

            builders.Add(builder);

            // The repeated avatar_ids[] field sends every avatar id in one request.
            form.AddField("avatar_ids[]", avatar.id.Value);
            newBuilders.Add(builder);
        }

        // The end time is computed after the new builders are added, and every builder's endAt is
        // then clamped to it so none outlasts the construction.
        var endAt = BuildEndAt();
        foreach (var builder in builders)
        {
            if (endAt != null) {
                if (endAt != null && builder.endAt > endAt) {
                    builder.endAt = endAt ?? default(GameTime);
                }
            }
        }

        Net.HTTP.Post(EntryPoint(ResourcePath, "builders"), form, (http) =>
        {
            if (onSuccess != null) onSuccess();
        });

        // Only the builders added by this call are returned; the list in builders holds all of
        // them.
        return newBuilders;
    }

    public void ReduceBuilders(Action onSuccess = null, Action onError = null)
    {
        Net.HTTP.Post(EntryPoint(ResourcePath, "builders/reduce"), null, (http) =>
        {
            // Setting operationalAt on the response makes IsOperational true, and with builders
            // present IsBuildEnded then reports done.
            operationalAt = GameTime.Now;
            if (onSuccess != null) onSuccess();
        });
    }

    public bool IsConnectingCompleteBuilders{ get; set;}

    public void CompleteBuilders(Action onSuccess = null, Action onError = null)
    {
        // Raised for the duration of the request and cleared only in the success callback.
        IsConnectingCompleteBuilders = true;
        Net.HTTP.Patch(EntryPoint(ResourcePath, "builders/complete"), null, (http) =>
        {
            IsConnectingCompleteBuilders = false;

            if (onSuccess != null) onSuccess();
        });
    }

    public Construction.Status ConstructionStatus
    {
        get
        {
            var built = false;
            // built is true when at least one builder's endAt is still in the future.
            foreach (var builder in builders)
            {
                if (!builder.IsEnd) {
                    built = true;
                    break;
                }
            }

            // Completed takes precedence; otherwise no builder still working, including an empty
            // list, gives Waiting.
            if (IsBuildEnded) {
                return Construction.Status.Completed;
            }
            else if (!built) {
                return Construction.Status.Waiting;
            }
            else {
                return Construction.Status.Constructing;
            }
        }
    }

    /// <summary>
    /// One avatar assigned to construct this facility; velocity is the work it adds per second in
    /// BuildEndAt.
    /// </summary>
    public class Builder
    {
        public int avatarId;
        public int facilityId;

        public GameTime startAt;
        public GameTime endAt;

        public double velocity;

        private AvatarModel avatar;
        public AvatarModel Avatar
        {
            get
            {
                return avatar;
            }
            set
            {
                avatar = value;
            }
        }

        public void UpdateWork()
        {
        }

        public bool IsEnd
        {
            get
            {
                // endAt may have been clamped by CreateBuilders to the computed construction end.
                return endAt <= GameTime.Now;
            }
        }
    }

    public class Construction
    {
        public enum Status
        {
            Waiting,
            Constructing,
            Completed,
        }
    }
    #endregion

    #region Explorers

    /// <summary>
    /// The return time is set on the explorer objects passed in, not on this facility's explorers
    /// list, before the request goes out.
    /// </summary>
    public void CreateExplorers(List<FacilityModel.Explorer> explorers, bool useCrystal, Action<List<FacilityModel.Explorer>> onSuccess = null)
    {
        WWWForm form = new WWWForm();
        if (useCrystal) {
            form.AddField("use_crystal", "true");
        }
        foreach (var ex in explorers)
        {
            form.AddField("explorers[][avatar_id]", ex.avatarId);
            if (ex.useTool) {
                // use_tool is only added when true, so absent means no tool.
                form.AddField("explorers[][use_tool]", "true");
            }

            int time = ex.GoingDuration;
            ex.returnAt = GameTime.Now.AddSeconds(time);
        }

        // onSuccess receives the explorer list parsed from the server, not the objects passed in.
        Net.HTTP.PostAndParse<List<Explorer>>(EntryPoint(ResourcePath, "explorers"), form, (models) =>
        {
            if (onSuccess != null) onSuccess(models);
        });
    }


    public void ForceReturnExplorers(Action onSuccess = null)
    {
        foreach (var explorer in explorers)
        {
            // Every local explorer is marked returned immediately, so IsReturn is true before the
            // response arrives.
            explorer.returnAt = GameTime.Now;
        }
        Action<ZaldeTia.HTTP> httpAction = (ZaldeTia.HTTP http) =>
        {
            if (onSuccess != null) {
                onSuccess();
            }
        };
        Net.HTTP.Patch(EntryPoint(ResourcePath, "explorers/force_return"), null, httpAction);
    }

    public void CompleteExplorers(Action onSuccess = null)
    {
        Action<ZaldeTia.HTTP> httpAction = (ZaldeTia.HTTP http) =>
        {
            if (onSuccess != null) {
                onSuccess();
            }
        };
        Net.HTTP.Patch(EntryPoint(ResourcePath, "explorers/complete"), null, httpAction);
    }

    /// <summary>
    /// One avatar sent out from an expedition facility; its receipt flags track whether the
    /// obtained item and the drop have been collected.
    /// </summary>
    public class Explorer
    {
        private static readonly string ResourcePath = "/api/facilities/{0}/explorers";

        public int? id;
        public int avatarId;
        public int facilityId;
        public int mstItemRecipeId;
        public int? mstFacilityDropId;
        public bool obtainReceipt;
        public bool dropReceipt;
        public bool useTool;
        public GameTime returnAt;

        public static int ToolItemId(int mstFacilityId)
        {
            var recipes = MstItemRecipe.FindAllRecipeByFacilityID(mstFacilityId);
            // Takes the first ingredient of the first recipe for the facility, so at least one
            // recipe with one ingredient must exist.
            var ingredient = recipes[0].ingredients[0];
            return ingredient.mstItemId;
        }

        private MstItemRecipe mstItemRecipe;
        public MstItemRecipe ObtainRecipe
        {
            get
            {
                if (mstItemRecipe == null) {
                    mstItemRecipe = MstItemRecipe.FindByID(mstItemRecipeId);
                }

                return mstItemRecipe;
            }
            set
            {
                mstItemRecipe = value;
                mstItemRecipeId = value.id;
            }
        }

        private MstFacilityDrop mstFacilityDrop;
        public MstFacilityDrop Drop
        {
            get
            {
                // No drop id means no drop; otherwise the lookup is cached after the first call.
                if (mstFacilityDropId == null) {
                    return null;
                }

                if (mstFacilityDrop == null) {
                    mstFacilityDrop = MstFacilityDrop.FindByID(mstFacilityDropId ?? 0);
                }
                return mstFacilityDrop;
            }
        }

        public MstItem ObtainMstItem
        {
            get { return ObtainRecipe.MstItem; }
        }

        public MstItem DropMstItem
        {
            get {
                if (Drop == null || Drop.mstItemId == null) 
                    return null;
                else
                    return MstItem.FindByID(Drop.mstItemId ?? 0); 
            }
        }
        public bool IsDropCrystal
        {
            // True only for a drop whose crystal count is set and positive.
            get { return this.Drop != null && this.Drop.crystal != null && this.Drop.crystal > 0; }
        }
        public bool IsExistObtainItem
        {
            get { return !this.obtainReceipt; }
        }
        public bool IsExistDropItem
        {
            // A drop item or crystals count only while dropReceipt is still false.
            get { return (this.Drop != null && this.Drop.mstItemId != null || this.IsDropCrystal) && !this.dropReceipt; }
        }
        public bool IsReturn
        {
            get
            {
                GameTime returnTime = this.returnAt;
                return returnTime <= GameTime.Now;
            }
        }
        private AvatarModel _avatar;
        public AvatarModel Avatar
        {
            get
            {
                return _avatar;
            }
            set
            {
                _avatar = value;
                // Setting an avatar also records its id as avatarId; a null avatar leaves avatarId
                // as it was.
                if (value != null) avatarId = (int)value.id;
            }
        }

        public int GoingDuration
        {
            get
            {
                // Resolves the owning facility through FacilityManager by facilityId to read its
                // category.
                var facility = SingletonBehaviour<FacilityManager>.Instance.FindModelById(this.facilityId);
                int ret = 0;
                switch (facility.Mst.category)
                {
                    case FacilityCategory.Mountain:
                        {
                            // Durations are in seconds; CreateExplorers adds this to the current
                            // time to set returnAt.
                            ret = 3600;
                            break;
                        }
                    case FacilityCategory.Sea:
                        {
                            ret = 3600;
                            break;
                        }
                    case FacilityCategory.Mine:
                        {
                            ret = 3600;
                            break;
                        }
                    default:
                        {
                            // Other categories log an error and give 0, so the explorer returns at
                            // once.
                            Debug.LogError("FacilityCategory is not QuestType!!!!!");
                            break;
                        }
                }
                return ret;
            }
        }

        #region network

        public void CollectObtainItem(Action onSuccess = null)
        {
            Collect("obtain",onSuccess);
            // The receipt flag is set as soon as the request is issued, without waiting for the
            // response.
            obtainReceipt = true;
        }

        public void CollectDropItem(Action onSuccess = null)
        {
            Collect("drop", onSuccess);
            dropReceipt = true;
        }

        private void Collect(string type ,Action onSuccess)
        {
            // The facility id fills the {0} slot, e.g. 7 gives "/api/facilities/7/explorers"; the
            // explorer's own id must have a value.
            var path = string.Format(ResourcePath, this.facilityId);
            var entryPoint = EntryPoint(path, id.Value, "collect");

            WWWForm form = new WWWForm();
            // target is "obtain" or "drop", as passed by the two Collect methods.
            form.AddField("target", type);

            Net.HTTP.Patch(entryPoint, form, (http) =>
            {
                if (onSuccess != null) onSuccess();
            });
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// Filled from a conflict response by PerseChopDown and passed to the chop-down conflict
    /// callbacks.
    /// </summary>
    public struct ChopDownConflict
    {
        public string message;
        public string nickname;
    }

    public enum Direction
    {
        Front,
        Back,
    }
}

public class Supplement
{
    public int? mstCostumeColorId;
}
