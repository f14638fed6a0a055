/*
 * Client model of a player's business dispatch, exchanged with the server as BusinessModel objects
 * under /api/businesses and kept in sync through callbacks. Static loaders fetch or create a
 * model, then pad friendBusinessRequests with empty slots so the own and friend lists together
 * fill maxRequestCount display positions. Computed properties merge both request lists through
 * UniteRequests to derive assigned avatars, rewards and the latest end time. The state field moves
 * from Ready through Dispatched and Completed as Start, Complete and the activate calls succeed,
 * and RemainStartCount combines that state with the creation date to count starts left.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class BusinessModel : BaseModel
{
    public struct Point
    {
        public int avgMoney;
        public int avgRankPoint;
        public int avgExpPoint;
        public int avgBusinessPoint;
    }

    public enum State
    {
        Ready = 0,
        Dispatched = 1,
        Completed = 2,
        Finished = 3
    }

    public int userId;
    public State state;
    public int startCount;
    public GameTime? startAt;
    public GameTime? endAt;
    public GameTime createdAt;
    public Point avgReward;
    public int maxObCount;
    public List<BusinessRequestModel> businessRequests = new List<BusinessRequestModel>();
    public List<BusinessRequestModel> friendBusinessRequests = new List<BusinessRequestModel>();
    public List<BusinessRequestHelperModel> myHelpers = new List<BusinessRequestHelperModel>();
    public List<int> manneriAvatarIds = new List<int>();
    int selectingRequestDisplayNumber;

    public static readonly int maxRequestCount = 10;
    static readonly string ApiPath = "/api/businesses";

    public int SelectingRequestDisplayNumber {
        get {
            return selectingRequestDisplayNumber;
        }
        set {
            selectingRequestDisplayNumber = value;
        }
    }

    public GameTime LastRequestEndAt {
        get {
            // The seed is taken from the first own request, so at least one own request must
            // exist; that request's endAt falls back to the GameTime default when null, and the
            // loop then rechecks every request from both lists.
            var lastEndAt = businessRequests[0].endAt.GetValueOrDefault();
            foreach (var request in UniteRequests) {
                if (request.endAt != null
                    && lastEndAt < request.endAt.GetValueOrDefault())
                {
                    lastEndAt = request.endAt.GetValueOrDefault();
                }
            }
            return lastEndAt;
        }
    }

    public Point Rewards {
        get {
            // Point is a struct, so this is a copy and avgReward itself is not scaled. For
            // example, avgMoney 100 with 3 assigned avatars gives 300.
            var rewards = avgReward;
            var count = AssignedAvatars.Count;
            rewards.avgBusinessPoint = rewards.avgBusinessPoint * count;
            rewards.avgMoney = rewards.avgMoney * count;
            rewards.avgExpPoint = rewards.avgExpPoint * count;
            rewards.avgRankPoint = rewards.avgRankPoint * count;
            return rewards;
        }
    }

    // OB を登録できる人数
    public int CurrentMaxCount {
        get {
            return maxObCount - AssignedOBAvatars.Count;
        }
    }

    public int RemainStartCount {
        get {
            var maxStartCount = EvtBusiness.Current.dailyBusinessStartCount;
            // The clamp keeps the count between zero and the daily limit. For example, a limit of
            // 3 and startCount 1 gives 2, and Ready adds one to make 3.
            var remainCount = Mathf.Clamp(maxStartCount - startCount, 0, maxStartCount);

            if (state == State.Ready) {
                remainCount += 1;
            }

            if (IsNew()) {
                return remainCount;
            }
            // Once the day after creation has begun, the count is recomputed from the full daily
            // limit, minus one if this business started today.
            if (IsResetedRemainStartCount) {
                remainCount = maxStartCount;
                if (startAt != null
                    && GameTimeHelper.BeginningOfDay() <= startAt.Value)
                {
                    remainCount -= 1;
                }
            }

            Debug.Log("Business RemainStartCount: " + remainCount);
            return remainCount;
        }
    }

    public GameTime ResetedAt {
        get {
            // Midnight at the start of the calendar day after createdAt, using the offset of
            // GameTime.BaseTime.
            return new GameTime(
                new DateTimeOffset(createdAt.AddDays(1).Date, GameTime.BaseTime.Offset)
            );
        }
    }

    bool IsResetedRemainStartCount {
        get {
            var resetedAt = ResetedAt;
            return resetedAt <= GameTime.Now;
        }
    }

    public List<BusinessRequestModel> UniteRequests {
        get {
            // A new list is built on each call, own requests first and then friend requests, so
            // changes to the result do not touch the model's lists.
            var requests = new List<BusinessRequestModel>(businessRequests);
            requests.AddRange(friendBusinessRequests);
            return requests;
        }
    }

    public List<AvatarModel> AssignedAvatars {
        get {
            var avatars = new List<AvatarModel>();
            // Empty slots are skipped, and an avatar used in two requests appears twice.
            foreach (var request in UniteRequests) {
                if (request.Avatar != null) {
                    avatars.Add(request.Avatar);
                }
            }
            return avatars;
        }
    }

    public List<AvatarModel> AssignedOBAvatars {
        get {
            var avatars = new List<AvatarModel>();
            foreach (var request in UniteRequests) {
                if (request.Avatar != null && request.obFlg) {
                    avatars.Add(request.Avatar);
                }
            }
            return avatars;
        }
    }
    public List<BusinessRequestModel> EndedFriendRequest {
        get {
            var requests = new List<BusinessRequestModel>();
            foreach (var request in friendBusinessRequests) {
                if (request.IsCompleted) {
                    requests.Add(request);
                }
            }
            return requests;
        }
    }

    public bool IsDispatching {
        get {
            // True only while the server-side run is still in progress; a Dispatched business
            // whose endAt has passed is not dispatching.
            return state == State.Dispatched && endAt != null && GameTime.Now < endAt.Value;
        }
    }

    public bool IsDispatchable {
        get {
            if (state != State.Ready) {
                return false;
            }
            // Only own requests are checked, so empty friend slots do not block dispatch; an empty
            // own list also passes.
            return businessRequests.TrueForAll(r => r.Avatar != null );
        }
    }

    public void ResetBusinessRequest(BusinessRequestModel requestModel) {
        // A matching own request is replaced at the same index, which keeps its position; any
        // other request is treated as a friend request.
        var existsRequest = businessRequests.Find(request => request.id == requestModel.id);
        if (existsRequest != null) {
            var index = businessRequests.FindIndex(request => request.id == existsRequest.id);
            businessRequests.RemoveAt(index);
            businessRequests.Insert(index, requestModel);
        } else {
            RemoveAllExistsFriendBusinessRequests(requestModel);
            friendBusinessRequests.Add(requestModel);
            SortByDisplayNumberFriendRequests();
        }
    }
    public void RemoveAllExistsFriendBusinessRequests(BusinessRequestModel requestModel) {
        // When no entry shares the id, the entry holding the same display number is dropped
        // instead, such as a placeholder from AddEmptyFriendRequests, so the new request takes
        // over its slot.
        var removedCount = friendBusinessRequests.RemoveAll(request => request.id == requestModel.id);
        if (removedCount <= 0) {
            friendBusinessRequests.RemoveAll(request => request.displayNumber == requestModel.displayNumber);
        }
    }
    public void ResetMyHelper(BusinessRequestModel request, BusinessRequestHelperModel helperModel) {
        // Keeps at most one helper per friend request by dropping any earlier helper for the same
        // request id before adding.
        myHelpers.RemoveAll(h => h.friendBusinessRequestId == request.id);
        myHelpers.Add(helperModel);
    }

    public void AddEmptyFriendRequests() {
        // For example, 3 own requests give display numbers 0 to 6 for friend slots; existing slots
        // are kept, and nothing is added once own requests reach the limit.
        var addCount = maxRequestCount - businessRequests.Count;
        for (var i = 0; i < addCount; i ++) {
            FindOrCreateFriendBusinessRequest(i);
        }
        SortByDisplayNumberFriendRequests();
    }
    public void SortByDisplayNumberFriendRequests() {
        friendBusinessRequests.Sort((a, b) => a.displayNumber - b.displayNumber);
    }
    public BusinessRequestModel FindOrCreateFriendBusinessRequest(int index) {
        var request = friendBusinessRequests.Find((r) => r.displayNumber == index);
        if (request == null) {
            request = new BusinessRequestModel();
            request.displayNumber = index;
            friendBusinessRequests.Add(request);
        }
        return request;
    }

    public static void LoadOrCreate(int userId, bool isHome, Action<BusinessModel> onSuccess, Action<string> onConflict = null) {
        Index(userId, (model) => {
            // A new business is created only on the home screen while the event is active, and
            // only when there is no model or there are starts left and the model is new or
            // finished. Otherwise the loaded model, which may be null, is padded and returned.
            if (isHome && EvtBusiness.Current.IsActive && (model == null || (model.RemainStartCount > 0 && (model.IsNew() || model.state == State.Finished)))) {
                Create((newModel) => {
                    newModel.AddEmptyFriendRequests();
                    onSuccess(newModel);
                }, onConflict);
            } else {
                if (model != null) {
                    model.AddEmptyFriendRequests();
                }
                onSuccess(model);
            }
        }, onConflict);
    }
    public static void Load(int userId, Action<BusinessModel> onSuccess, Action<string> onConflict = null) {
        Index(userId, (businessModel) => {
            // Unlike LoadOrCreate, this does not check for null before padding the model.
            businessModel.AddEmptyFriendRequests();
            onSuccess(businessModel);
        }, onConflict);
    }

    public static void Index(int userId, Action<BusinessModel> onSuccess, Action<string> onConflict = null) {
        var formData = new WWWForm();
        formData.AddField("user_id", userId);
        // Failures reach the caller only when onConflict was supplied.
        Net.HTTP.GetAndParse<BusinessModel>(ApiPath, formData, (b) => {
            onSuccess(b);
        }, (str) => {
            if (onConflict != null) {
                onConflict(str);
            }
        });
    }

    public static void Create(Action<BusinessModel> onSuccess, Action<string> onConflict = null) {
        Net.HTTP.PostAndParse<BusinessModel>(ApiPath, null, (b) => {
            onSuccess(b);
        }, (str) => {
            if (onConflict != null) {
                onConflict(str);
            }
        });
    }

    public static void FriendDispatchers(int businessId, Action<BusinessModel> onSuccess, Action<string> onConflict) {
        var formData = new WWWForm();
        formData.AddField("business_id", businessId);
        Net.HTTP.GetAndParse<BusinessModel>(ApiPath + "/friend_requests", formData, (b) => {
            b.AddEmptyFriendRequests();
            onSuccess(b);
        }, (str) => {
            if (onConflict != null) {
                onConflict(str);
            }
        });
    }

    public static void Polling(Action<bool> onSuccess, Action<string> onConflict) {
        Net.HTTP.GetAndParse<Dictionary<string, GameTime>>(ApiPath + "/polling", null, (d) => {
            if (d != null) {
                // Reports whether the server's endAt has passed. A null response calls neither
                // callback.
                onSuccess(d["endAt"] < GameTime.Now);
            }
        }, (str) => {
            onConflict(str);
        });
    }

    public void Start(Action<BusinessModel> onSuccess, Action<string> onConflict) {
        Net.HTTP.PatchAndParse<BusinessModel>(string.Format("{0}/{1}/start", ApiPath, id), null, (model) => {
            // The local state changes only after the server succeeds, and the callback receives
            // the parsed response rather than this instance.
            state = State.Dispatched;
            onSuccess(model);
        }, (str) => {
            onConflict(str);
        });
    }

    public void Complete(Action<List<BusinessRequestHelperModel>> onSuccess) {
        // The state is set before the request is sent, and no failure callback is passed. Callers
        // get only the helpers list from the response.
        state = State.Completed;
        Net.HTTP.PatchAndParse<BusinessModel>(string.Format("{0}/{1}/complete", ApiPath, id), null, (b) => {
            onSuccess(b.myHelpers);
        });
    }

    public void ActivateWithMoney(Action onSuccess, Action<string> onConflict) {
        Net.HTTP.Post(string.Format("{0}/create_with_money", ApiPath), null, (http) => {
            // Only the local state is reset on success; the response body is not parsed.
            state = State.Ready;
            onSuccess();
        }, (message) => {
            onConflict(message);
        });
    }

    public void ActivateWithCrystal(Action onSuccess, Action<string> onConflict) {
        Net.HTTP.Post(string.Format("{0}/create_with_crystal", ApiPath), null, (http) => {
            state = State.Ready;
            onSuccess();
        }, (message) => {
            onConflict(message);
        });
    }
}
