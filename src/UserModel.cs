/*
 * Client-side model of the player's account, parsed from /api/user into nested parts for status,
 * timers, relationships, popularity, roulette, invitations and settings. The Money, Crystal,
 * ExpPoint and RankPoint setters clamp their values. For experience and rank they also raise level
 * and rank using the MstLevel and MstRank tables, so code that adds points should go through them.
 * Show fetches a fresh user; Reload, Update, Aid, Receipt and FlushPoolingPoint call the user
 * endpoints and apply or pass on the results. Tutorial progress is a nullable enum that is stepped
 * forward locally.
 */
using System;
using UniRx;
using System.Collections.Generic;
using UnityEngine;

public class UserStatus
{
	public int mstRankId;
	public int rankLevel;
	public int rankPoint;
	public int level;
	public int expPoint;
	public int money;
	public int crystal;
	public int freeCrystal;
	public int paidCrystal;
	public int orderLimit;
}

public class UserTimer
{
	public GameTime lastAdoptedAt;
}

public class UserRelationship
{
	public bool isRealFriend;
	public bool isGameFriend;
	public bool isRelation;
	public bool isBookmark;
	public int bookmarkCount;
	public bool IsFriend {
		// A friendship of either kind counts.
		get { return isRealFriend || isGameFriend; }
	}
}

public class UserPopularity
{
	public int friendCount;
	public int bookmarkedCount;
	public int visitorCount;
	public int receivedGameFriendRequestCount;
	public int receivedRealFriendRequestCount;
	public int unreadLetterCount;
	public int PopularityValue
	{
		get
		{
			// For example, 3 friends, 2 bookmarks and 5 visitors give 10.
			return friendCount + bookmarkedCount + visitorCount;
		}
	}
	public int receivedFriendRequestCount {
		get {
			return receivedGameFriendRequestCount + receivedRealFriendRequestCount;
		}
	}
	public void DecrementGameFriendRequestCount()
	{
		// The count never drops below zero, so extra decrements are ignored.
		if(receivedGameFriendRequestCount > 0) {
			receivedGameFriendRequestCount -= 1;
		}
	}
	public void DecrementRealFriendRequestCount()
	{
		if(receivedRealFriendRequestCount > 0) {
			receivedRealFriendRequestCount -= 1;
		}
	}
}

public class UserRoulette {
	public int roulettePlayCount;
}

public class UserInvitation {
	public int invitationCount;
}

public class UserSettings {
	public int friendRankingsTotalCount;
	public GameTime forecastRankingFinishTime;
	public bool existNewRanking;
}

public class UserModel : BaseModel
{
	public string nickname;
	public string userCode;
	public UserStatus status;
	public UserTimer timer;
	public UserRelationship relationship;
	/// <summary>
	/// Only popularity starts non-null; the other nested parts stay null until parsing or a
	/// constructor fills them.
	/// </summary>
	public UserPopularity popularity = new UserPopularity();
	public UserTutorialStatus? tutorialState;
	public List<SupplementalTutorialModel> supplementalTutorials;
	public UserRoulette roulette;
	public UserInvitation invitation;
	public AchievementTrackerCollection achievementTrackers;
	public UserSettings settings;
	
	/// <summary>
	/// Copies id, nickname, tutorialState and the status, timer and relationship fields into new
	/// objects, so changing the copy does not touch the source's parts. A source part that is null
	/// leaves a fresh default. Popularity starts new, and the other fields are left unset.
	/// </summary>
	public UserModel(UserModel user) {
		status = new UserStatus();
		timer = new UserTimer();
		relationship = new UserRelationship();
		id = user.id;
		nickname = user.nickname;
		tutorialState = user.tutorialState;
		if(user.status != null) {
			status.crystal = user.status.crystal;
			status.freeCrystal = user.status.freeCrystal;
			status.paidCrystal = user.status.paidCrystal;
			status.expPoint = user.status.expPoint;
			status.level = user.status.level;
			status.money = user.status.money;
			status.mstRankId = user.status.mstRankId;
			status.orderLimit = user.status.orderLimit;
			status.rankLevel = user.status.rankLevel;
			status.rankPoint = user.status.rankPoint;
		}
		if(user.timer != null) {
			timer.lastAdoptedAt = user.timer.lastAdoptedAt;
		}
		if(user.relationship != null) {
			relationship.bookmarkCount = user.relationship.bookmarkCount;
			relationship.isBookmark = user.relationship.isBookmark;
			relationship.isGameFriend = user.relationship.isGameFriend;
			relationship.isRelation = user.relationship.isRelation;
			relationship.isRealFriend = user.relationship.isRealFriend;
		}
	}
	
	/// <summary>
	/// Builds a minimal user from a player, with only id, nickname, level and rank id set and the
	/// tutorial marked done. Timer and relationship stay null, and player.status must not be null.
	/// </summary>
	public UserModel(PlayerModel player) {
		id = player.id;
		nickname = player.nickname;
		tutorialState = UserTutorialStatus.Done;
		status = new UserStatus() {
			level = player.status.level,
			mstRankId = player.status.mstRankId,
		};
	}
	
	public UserModel() {
	}
	
	private static readonly string ResourcePath = "/api/user";
	
	/// <summary>
	/// Upper bounds used by the Money, Crystal, ExpPoint and RankPoint setters.
	/// </summary>
	public static readonly int MoneyMax = 999999999;
	public static readonly int CrystalMax = 999999999;
	public static readonly int ExpPointMax = 2080591079;
	public static readonly int RankPointMax = 999999999;
	
	public string Nickname {
		get {
			// The getter appends the localized User.NickName suffix; the setter stores the raw
			// name without it.
			return nickname + Localization.Get("User.NickName");
		}
		set {
			nickname = value;
		}
	}
	
	public int RankLevel {
		get {
			return status.rankLevel;
		}
	}
	
	public MstRank MstRank {
		get {
			return MstRank.FindByID(status.mstRankId);
		}
	}
	
	public int Level {
		get {
			return status.level;
		}
	}
	
	public int Money {
		get {
			return status.money;
		}
		set {
			// Out-of-range values are clamped: -50 stores 0, and anything above MoneyMax stores
			// MoneyMax.
			status.money = Mathf.Clamp(value, 0, UserModel.MoneyMax);
		}
	}
	public int Crystal {
		get {
			return status.crystal;
		}
		set {
			status.crystal = Mathf.Clamp(value, 0, CrystalMax);
		}
	}
	
	public bool IsEnoughMoney(int money) {
		return money <= Money;
	}
	public bool IsEnoughCrystal(int crystal) {
		return crystal <= Crystal;
	}
	
	public int ExpPoint {
		get {
			return status.expPoint;
		}
		set {
			// Exp is capped at the cumulative exp for the rank's level limit, and also at
			// ExpPointMax. Level then climbs one step at a time while exp reaches the next level's
			// cumulative threshold. For example, with thresholds 100 and 250, setting 260 at level
			// 1 ends at level 3. Lowering exp never lowers the level.
			var max = MstLevel.GetLevelUpSumExpPoint(MstRank.userLevelLimit);
			status.expPoint = Mathf.Clamp(value, 0, Mathf.Min(max, ExpPointMax));
			while(status.expPoint >= MstLevel.GetLevelUpSumExpPoint(Level+1)) {
				status.level++;
			}
		}
	}
	
	public bool IsLevelRestricted
	{
		get
		{
			// True once the level has reached the current rank's level limit.
			return this.Level >= this.MstRank.userLevelLimit;
		}
	}
	
	public bool IsRankMax
	{
		get
		{
			// Not max while a higher rank exists. At the top rank it becomes max only when points
			// reach that rank's rangeMax.
			MstRank nextRank = MstRank.FindByRankLevel(this.RankLevel + 1);
			if (nextRank != null)
			{
				return false;
			}
			MstRank currentRank = MstRank.FindByRankLevel(this.RankLevel);
			return (currentRank.rangeMax <= this.RankPoint);
		}
	}
	
	public int RankPoint {
		get {
			return status.rankPoint;
		}
		set {
			// After clamping, rank level rises while points reach the next rank's threshold, and
			// mstRankId is updated at each step. Take ranks 1 [0,99] and 2 [100,299] with no rank
			// 3: setting 150 at rank 1 moves to rank 2. The loop then stops, because the next
			// threshold becomes 300.
			status.rankPoint = Mathf.Clamp(value, 0, RankPointMax);
			// 次のランクに達したか
			while(status.rankPoint >= this.NextRankSumPoint()
			      && this.IsRankMax == false
			   ) {
				status.rankLevel++;
				status.mstRankId = MstRank.FindByRankLevel(status.rankLevel).id;
			}
		}
	}

	
	//次の獲得経験値と現在のレベルの獲得経験値の差
	public int IncrementalDifferenceExp()
	{
		// Exp gained within the current level; for example, 180 total with a level start of 100
		// gives 80.
		return this.ExpPoint - MstLevel.GetLevelUpSumExpPoint(this.Level);
	}
	
	// 次のレベルに必要な経験値
	public int RequisiteNextLvExp()
	{
		// Exp still needed to reach the next level's cumulative threshold.
		return (MstLevel.GetLevelUpSumExpPoint(this.Level + 1) - this.ExpPoint);
	}
	
	public int NextLevelExpPoint()
	{
		// Uses GetLevelUpExpPoint for the next level, not the cumulative sum used by the methods
		// above.
		return MstLevel.GetLevelUpExpPoint(this.Level + 1);
	}
	
	//次のランクと現在のランクの達成ポイントの差
	public int IncrementalDifferenceRankPoint()
	{
		MstRank mstRank = MstRank.FindByRankLevel(this.RankLevel);
		// Points gained within the current rank, counted from its rangeMin.
		return this.RankPoint - mstRank.rangeMin;
	}
	
	//次のランクで必要な累積和
	public int NextRankPoint()
	{
		MstRank mstRank = MstRank.FindByRankLevel(this.RankLevel);
		// Points spanned by the current rank; with ranks [0,99] and [100,299], rank 1 gives 100 -
		// 0 = 100.
		return this.NextRankSumPoint() - mstRank.rangeMin;
	}
	
	//次のランクの累積和
	public int NextRankSumPoint()
	{
		MstRank mstRank = MstRank.FindByRankLevel(this.RankLevel + 1);
		// At the top rank there is no next rank, so the threshold becomes one past the current
		// rangeMax.
		if (mstRank == null)
		{
			mstRank = MstRank.FindByRankLevel(this.RankLevel);
			return mstRank.rangeMax + 1;
		}
		return mstRank.rangeMin;
	}
	
	public void Reload(Action onSuccess = null, Action onError = null)
	{
		// Only nickname, status and tutorialState are refreshed. status is replaced with the
		// fetched object, so references to the old status object stop seeing updates.
		Show((user) => {
			nickname = user.nickname;
			status = user.status;
			tutorialState = user.tutorialState;
			if(onSuccess != null) onSuccess();
		}, () => {
			if(onError != null) onError();
		});
	}
	
	public bool InTutorial
	{
		get
		{
			// True for any state other than Done, including null.
			return this.tutorialState != UserTutorialStatus.Done || this.tutorialState == null;
		}
	}
	
	//(@one_tutorialから)1チュートリアル分進めます
	public void TutorialCompleteOne()
	{
		if(!InTutorial) {
			return;
		}
		
		UserTutorialStatus? nextState = null;
		
		// Enum values are sorted ascending, and the first one above the current state becomes the
		// new state; a null state counts as the enum's zero value. For example, with values 0, 10
		// and 20 and state 10, the state becomes 20. When no value is higher, the state becomes
		// null.
		var sortedKeyList = new List<UserTutorialStatus>(((UserTutorialStatus[])System.Enum.GetValues(typeof(UserTutorialStatus))));
		sortedKeyList.Sort((UserTutorialStatus p, UserTutorialStatus q) => p.CompareTo(q));
		foreach(UserTutorialStatus tutorial in sortedKeyList) {
			if(tutorial > tutorialState.GetValueOrDefault()) {
				nextState = tutorial;
				break;
			}
		}
		
		this.tutorialState = nextState;
	}

	public bool IsDoneSupplementalTutorial(SupplementalTutorialModel.Categories c)
	{
		// Done means supplementalTutorials has an entry of that category.
		return supplementalTutorials.Exists (s => s.Category == c);
	}
	
	public void UpdateLevelRecord()
	{
		// Writes the current level into the local record for this user's id, so id must have a
		// value.
		var storage = BaseStorage<UserStorage, UserRecord>.GetOrCreate(this.id.Value);
		storage.userLevel = Level;
	}

	public override string EntryPoint ()
	{
		return ResourcePath;
	}
	
	public static void Show(Action<UserModel> onSuccess, Action onError = null) {
		Action<UserModel> _onSuccess = (UserModel model) => {
			onSuccess(model);
		};
		// Runs onError when one is given and returns true to Net.HTTP.
		Net.HTTP.GetAndParse<UserModel>(ResourcePath, null, _onSuccess, null, (http) => {
			if (onError != null) onError();
			return true;
		});
	}
	
	public void Update(string nickname, Action onSuccess, Action<string> onFailed) {
		WWWForm form = new WWWForm();
		form.AddField("nickname", nickname);
		Net.HTTP.Patch(ResourcePath, form, (http)=>{
			// The local nickname changes only after the server accepts the update.
			this.nickname = nickname;
			onSuccess();
		}, (msg)=>{
			onFailed(msg);
		});
}
	
	/// <summary>
	/// あと少しでレベルUP！の時間短縮
	/// </summary>
	public void Aid(Action<ItemModel[]> onSuccess) {
		Net.HTTP.PatchAndParse<ItemModel[]>(ResourcePath + "/aid", null, (ItemModel[] models) => {
			onSuccess(models);
		});
	}

	public void Receipt(Action<int> onSuccess) {
		Action<Dictionary<string, int>> _onSuccess = (Dictionary<string, int> json) => {
			// Passes on the "amount" entry of the parsed JSON object.
			onSuccess(json["amount"]);
		};
		Net.HTTP.GetAndParse<Dictionary<string, int>>(ResourcePath + "/receipt", null, _onSuccess);
	}
	
	public bool IsNoticeAchievement()
	{
		var exist = supplementalTutorials.Exists(s => s.Category == SupplementalTutorialModel.Categories.Achievement);
		// True when the achievement supplemental tutorial has not been done yet, or when a tracker
		// reports an achieved entry.
		return !exist || achievementTrackers.ExistsAchieved();
	}

	/// <summary>
	/// プーリングリクエスト（サーバからポイント取得）
	/// </summary>
	public void FlushPoolingPoint(bool apply, Action<PoolingPoint> onSuccess)
	{
		Action<Dictionary<string, int>> _onSuccess = (json) => {
			PoolingPoint res;
			res.exp = json["poolingExpPoint"];
			res.rank = json["poolingRankPoint"];	
			// With apply set, the points go through the ExpPoint and RankPoint setters. Clamping,
			// level-ups and rank-ups therefore happen before onSuccess runs.
			if (apply) {
				ExpPoint += res.exp;
				RankPoint += res.rank;
			}
			onSuccess(res);
		};
		Net.HTTP.PostAndParse<Dictionary<string, int>>(ResourcePath + "/flush_pooling_point", null, _onSuccess);
	}
}
