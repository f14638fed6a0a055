/*
 * Drives the in-game header: money, crystals, the level and rank gauges, popularity, avatar
 * counts, and either the own-territory or the visited-territory menu. Initialize has to run first;
 * it copies the player into cachedUser, which the Increase and Decrease methods then change and
 * animate instead of userModel. SyncUserStatusView picks the layout from IngameController.IsHome.
 * The class also spawns the shop and reap panels under anchor transforms, sends bookmark requests
 * for a visited player, watches the crystal sale campaigns with a polling coroutine, and disables
 * or restores buttons around tutorials.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/// <summary>
/// インゲームのUIルート
/// </summary>
public class IngameUIRoot : BaseUI {

	[SerializeField]
	private UILabel moneyLabel;

	[SerializeField]
	private Transform moneyIcon;

	[SerializeField]
	private UILabel diamondLabel;

	[SerializeField]
	private Transform diamondIcon;

    [SerializeField]
    private GameObject diamondSaleIcon;

	[SerializeField]
	private GameObject diamondBigSaleIcon;

	[SerializeField]
	private UILabel avatarLabel;

	[SerializeField]
	private SliderAnimation expPointSlider;

	[SerializeField]
	private UILabel expPointLabel;

	[SerializeField]
	private UILabel nextExpPointLabel;

    [SerializeField]
    private GameObject expNumberLabels;

    [SerializeField]
    private GameObject levelLock;

    [SerializeField]
    private GameObject rankPointNumberLabels;

    [SerializeField]
    private GameObject rankLock;

	[SerializeField]
	private UILabel levelLabel;

	[SerializeField]
	private SliderAnimation rankPointSlider;

	[SerializeField]
	private UILabel rankPointLabel;

	[SerializeField]
	private UILabel nextRankPointLabel;

	[SerializeField]
	private UISprite rankIcon;

    [SerializeField]
    private UISprite rankStarIcon;

    [SerializeField]
    private UISprite rankBgIcon;

	[SerializeField]
	private UILabel popularityLabel;

	[SerializeField]
	private UILabel friendPopularityLabel;

    [SerializeField]
    private UIButton shopButton;

    [SerializeField]
    private GameObject newIconInShopButton;

    [SerializeField]
    private UIButton homeButton;

    [SerializeField]
    private UIGrid rightButtonGrid;

    /// <summary>
    /// 受理されていない申請数バッジ
    /// </summary>
    [SerializeField]
    private GameObject receivedFriendRequestCountBadge;

    /// <summary>
    /// 受理されていない申請数ラベル
    /// </summary>
    [SerializeField]
    private UILabel receivedFriendRequestCountLabel;

	/// <summary>
	/// 家系図ボタン
	/// </summary>
	[SerializeField]
	private UIButton familyTreeButton;

	[SerializeField]
	private GameObject ownTerritoryMenu;

	[SerializeField]
	private GameObject friendTerritoryMenu;

	[SerializeField]
	private GameObject popularityObject;

	[SerializeField]
	private GameObject avatarObject;

	[SerializeField]
	private UILabel friendLevelLabel;

	[SerializeField]
	private UILabel friendNameLabel;

	[SerializeField]
	private UILabel relationLabel;

	[SerializeField]
	private UIToggle bookmarkToggle;

	[SerializeField]
	private Transform shopPosition;

	[SerializeField]
	private Transform facilityReapUIPosition;

    /// <summary>
    /// 設定ボタン
    /// </summary>
    [SerializeField]
    private GameObject settingButton;

    [SerializeField]
    private InviteEventBadgeController inviteEventBadge;

    [SerializeField]
    private AchievementButton achievementButton;

    /// <summary>
    /// 初心者ボタン
    /// </summary>
    [SerializeField]
    private BeginnerButton beginnerButton;

	/// <summary>
	/// Player model as passed to Initialize; this class reads it for popularity and the popularity
	/// window but never writes to it.
	/// </summary>
	private UserModel userModel;

	/// <summary>
	/// Owner of the visited territory; its user supplies every friend-layout label and all bookmark
	/// state, so it must be set before any of those run.
	/// </summary>
	private NeighborModel neighborModel;

	/// <summary>
	/// Holds the toggle value that the next real click should produce, which is the negation of the
	/// current value; onChange calls carrying any other value are ignored.
	/// </summary>
	private bool cachedBookmark;

	private Shop shop;

	/// <summary>
	/// A non-null value stops OnChargeButtonClicked from presenting a second charge window.
	/// </summary>
	private DiamondChargeWindow chargeWindow;

	/// <summary>
	/// Created in Initialize and parented under facilityReapUIPosition; it stays null if Initialize
	/// got a null userModel.
	/// </summary>
	private FacilityReapUI facilityReapUI;

	/// <summary>
	/// プレイヤー情報。userModel をコピーしたインスタンス。
	/// </summary>
	private UserModel cachedUser;

	public FacilityReapUI FacilityReapUI {
		get { return facilityReapUI; }
	}

	public Shop Shop {
		get { return shop; }
	}

	public Transform moneyIconTransform {
		get { return moneyIcon; }
	}

	public Transform crystalIconTransform {
		get { return diamondIcon; }
	}

	public Transform expSliderTransform {
		get { return expPointSlider.transform; }
	}

	public Transform rankSliderTransform {
		get { return rankPointSlider.transform; }
	}

	public Transform shopButtonTransform {
		get { return shopButton.gameObject.transform; }
	}

	public Transform homeButtonTransform {
		get { return homeButton.gameObject.transform; }
	}

	public Transform rankIconTransform {
		get { return achievementButton.gameObject.transform; }
	}

    /// <summary>
    /// Must run before the update methods, since they read cachedUser. With a null userModel
    /// nothing is stored or generated, but the achievement glow, sale icons and invite badge are
    /// still refreshed; the glow is off because the null check fails.
    /// </summary>
    public void Initialize(UserModel userModel, NeighborModel neighborModel)
    {
        if (userModel != null)
        {
            this.userModel = userModel;
            this.neighborModel = neighborModel;

            // 無駄なイベント登録を抑制するために自身と他人で別のインスタンスを使用する
            cachedUser = new UserModel(userModel);
            // Runs after the assignments above, because both layouts read cachedUser and the
            // friend layout reads neighborModel.
            SyncUserStatusView();

            // A new reap panel is generated on each Initialize, reparented under its anchor, and
            // closed straight away.
            facilityReapUI = SingletonBehaviour<UIManager>.Instance.GenerateUI<FacilityReapUI>("FacilityReapUI");
            Util.Reparent(facilityReapUIPosition.gameObject, facilityReapUI.gameObject);
            facilityReapUI.Close(false);

            // ショップ生成
            shop = SingletonBehaviour<UIManager>.Instance.GenerateUI<Shop>("Shop");
            Util.Reparent(shopPosition.gameObject, shop.gameObject);
            // The shop receives both the player model and this root; it is parented before its own
            // Initialize runs.
            shop.Initialize(userModel, this);
        }

        // Glows only at home, outside the tutorial, and when the player model reports an
        // achievement notice.
        achievementButton.ChangeEffect(
            IngameController.IsHome
            && !SingletonBehaviour<TutorialManager>.Instance.InTutorial
            && userModel != null && userModel.IsNoticeAchievement()
        );

        // Sets the sale icons now and starts the campaign-end watcher if the increase campaign is
        // running.
        UpdateCrystalSale();

        inviteEventBadge.UpdateView();
    }

    /// <summary>
    /// Rebuilds the whole header from cachedUser. The beginner button may deactivate itself, so the
    /// grid is repositioned afterwards to lay out only the remaining children.
    /// </summary>
    public void SyncUserStatusView() {
		if (IngameController.IsHome) {
			SetupForOwnTerritory();
		} else {
			SetupForFriendTerritory();
		}
        beginnerButton.Initialize();
        rightButtonGrid.Reposition();
	}

	/// <summary>
	/// Fills the gauges and labels for the player's own territory. Money and crystals are set as
	/// plain text in SetupCommon, while the Update calls start counter and gauge animations toward
	/// the same values.
	/// </summary>
	private void SetupForOwnTerritory() {
		ownTerritoryMenu.SetActive(true);
		friendTerritoryMenu.SetActive(false);

		homeButton.gameObject.SetActive(false);

        // Shows the progress value the gauge divides and the threshold it divides by.
        expPointLabel.text = cachedUser.IncrementalDifferenceExp().ToString();
        nextExpPointLabel.text = cachedUser.NextLevelExpPoint().ToString();
				
		rankPointLabel.text = cachedUser.IncrementalDifferenceRankPoint().ToString();
		nextRankPointLabel.text = cachedUser.NextRankPoint().ToString();
		
		// Gauge fraction is progress over the next threshold, clamped to 0..1. For example, 150
		// against 600 gives 0.25; a threshold of zero with positive progress divides to infinity,
		// which clamps to 1.
		float expPointSliderVal = Mathf.Clamp01((float)cachedUser.IncrementalDifferenceExp() / (float)cachedUser.NextLevelExpPoint());
		expPointSlider.SetValue(expPointSliderVal);
		
		float rankPointSliderVal = Mathf.Clamp01((float)cachedUser.IncrementalDifferenceRankPoint() / (float)cachedUser.NextRankPoint());				
		rankPointSlider.SetValue(rankPointSliderVal);
		
		UpdateLevelLabel();
		UpdateExpPointLabel();
		UpdateRankPointLabel();
		UpdateRankIcon();

        UpdateRankLock();
				
		UpdateAvatarLabel();
		
		// Popularity comes from userModel, not cachedUser, which is the same source
		// RefreshPopularity uses.
		popularityLabel.text = userModel.popularity.PopularityValue.ToString();

        settingButton.SetActive(true);

        SetupCommon();

		familyTreeButton.gameObject.SetActive(true);
	}

	/// <summary>
	/// Needs neighborModel with a user. Name, level, relation, popularity and rank sprites come
	/// from that user, while money and crystals still show the player's cachedUser values through
	/// SetupCommon.
	/// </summary>
	private void SetupForFriendTerritory() {
		UserModel friend = neighborModel.user;

		ownTerritoryMenu.SetActive(false);
		friendTerritoryMenu.SetActive(true);
		
		shopButton.gameObject.SetActive(false);
		homeButton.gameObject.SetActive(true);
		avatarObject.SetActive(false);
		popularityObject.SetActive(false);

		friendNameLabel.text = friend.Nickname;
		friendLevelLabel.text = friend.Level.ToString();

		UpdateRelationLabel();
		SetupBookmarkToggle();

		friendPopularityLabel.text = friend.popularity.PopularityValue.ToString();

		// Uses the same three sprite lookups as UpdateRankIcon, but keyed by the visited user's
		// rank.
		rankIcon.spriteName = MstRank.GetRankIconPath(friend.RankLevel);
        rankStarIcon.spriteName = MstRank.GetRankStarIconPath(friend.RankLevel);
        rankBgIcon.spriteName = MstRank.GetRankBgIconPath(friend.RankLevel);

        settingButton.SetActive(false);

        SetupCommon();

		familyTreeButton.gameObject.SetActive(false);
	}

    private void SetupCommon() {
        // Plain text with no counter animation, used by both layouts.
        moneyLabel.text = cachedUser.Money.ToString();
        diamondLabel.text = cachedUser.Crystal.ToString();
    }

	/// <summary>
	/// Sets the toggle from the relationship without triggering OnBookmarkButtonClicked: the
	/// handler is removed before the value is assigned and added back after.
	/// </summary>
	private void SetupBookmarkToggle() {
        //訪問先がウォッチャーモードなら非表示
        if (IngameController.IsWatcher) {
            bookmarkToggle.gameObject.SetActive(false);
            return;
        }

		// The limit depends on the viewing player's own rank category, used as an index into the
		// per-category table.
		MstRank bookmarkRank = SingletonBehaviour<GameController>.Instance.User.MstRank;
		int bookmarkLimit = FriendModel.BOOKMARK_LIMIT_BY_RANK_CATEGORY[bookmarkRank.Category];

		EventDelegate.Remove(bookmarkToggle.onChange, OnBookmarkButtonClicked);
		// Toggle value is the inverse of isBookmark, so true means not bookmarked.
		bookmarkToggle.value = !neighborModel.user.relationship.isBookmark;
		// When the list is full and this user is not yet bookmarked, the toggle component is
		// disabled and the UIButton on the same object is enabled instead; cachedBookmark keeps
		// its earlier value.
		if (neighborModel.user.relationship.bookmarkCount >= bookmarkLimit && !neighborModel.user.relationship.isBookmark) {

			bookmarkToggle.gameObject
				.GetComponent<UIButton>().enabled = true;
			bookmarkToggle.enabled = false;
		} else {
			// For example, a bookmarked user gives a toggle value of false, so cachedBookmark
			// becomes true, which is the value a click will produce.
			cachedBookmark = !bookmarkToggle.value;
		}
		EventDelegate.Add(bookmarkToggle.onChange, OnBookmarkButtonClicked);
	}

	/// <summary>
	/// Checks relations in priority order, so a real friend who is also bookmarked shows the
	/// real-friend text; the strings are literals.
	/// </summary>
	private void UpdateRelationLabel() {
		var relationship = neighborModel.user.relationship;
		if (relationship.isRealFriend) {
			relationLabel.text = "リア友";
		}
		else if (relationship.isGameFriend) {
			relationLabel.text = "ツグ友";
		}
		else if (relationship.isRelation) {
			relationLabel.text = "親戚";
		}
		else if (relationship.isBookmark) {
			relationLabel.text = "ブックマーク";
		}
		else {
			relationLabel.text = "他人";
		}
	}

	private void UpdateMoneyLabel() {
		// Starts the counter animation toward cachedUser.Money, so callers change the value before
		// calling this.
		LabelCounterAnimation counter = moneyLabel.GetComponent<LabelCounterAnimation>();
		counter.StartCounterAnimation(cachedUser.Money);
	}

	private void UpdateCrystalLabel() {
		// Same as the money counter, but targeting cachedUser.Crystal.
		LabelCounterAnimation counter = diamondLabel.GetComponent<LabelCounterAnimation>();
		counter.StartCounterAnimation(cachedUser.Crystal);
	}

    /// <summary>
    /// isLevelUp is forwarded to SetGageUp, since after a level-up the new fraction can be lower
    /// than the old one. The level lock is rechecked on every experience change.
    /// </summary>
    private void UpdateExpPointLabel(bool isLevelUp = false) {
		float sliderVal = Mathf.Clamp01((float)cachedUser.IncrementalDifferenceExp() / (float)cachedUser.NextLevelExpPoint());
		expPointSlider.SetGageUp(sliderVal, isLevelUp);
		LabelCounterAnimation counter = expPointLabel.GetComponent<LabelCounterAnimation>();
		counter.StartCounterAnimation(cachedUser.IncrementalDifferenceExp());

        nextExpPointLabel.text = cachedUser.NextLevelExpPoint().ToString();
        UpdateLevelLock();
    }

    private void UpdateLevelLock() {

        // Exactly one of the lock marker and the experience numbers is active after this runs.
        if (cachedUser.IsLevelRestricted) {
            //レベル制限が来たら
            levelLock.SetActive(true);
            expNumberLabels.SetActive(false);
        } else {
            expNumberLabels.SetActive(true);
            levelLock.SetActive(false);
        }
    }

    private void UpdateRankLock() {
        // At maximum rank, the lock replaces the rank point numbers; otherwise the numbers are
        // shown.
        if (cachedUser.IsRankMax) {
            rankLock.SetActive(true);
            rankPointNumberLabels.SetActive(false);
        } else {
            rankLock.SetActive(false);
            rankPointNumberLabels.SetActive(true);
        }
    }

	/// <summary>
	/// Same clamped fraction as experience, using rank points, with isRankUp forwarded to the
	/// gauge.
	/// </summary>
	private void UpdateRankPointLabel(bool isRankUp = false) {
		float sliderVal = Mathf.Clamp01((float)cachedUser.IncrementalDifferenceRankPoint() / (float)cachedUser.NextRankPoint());
		rankPointSlider.SetGageUp(sliderVal, isRankUp);
		LabelCounterAnimation counter = rankPointLabel.GetComponent<LabelCounterAnimation>();
		counter.StartCounterAnimation(cachedUser.IncrementalDifferenceRankPoint());
		
		nextRankPointLabel.text = cachedUser.NextRankPoint().ToString();
	}

	private void UpdateLevelLabel() {
        levelLabel.text = cachedUser.Level.ToString();
	}

	private void UpdateRankIcon() {
        rankIcon.spriteName = MstRank.GetRankIconPath(cachedUser.RankLevel);
        rankStarIcon.spriteName = MstRank.GetRankStarIconPath(cachedUser.RankLevel);
        rankBgIcon.spriteName = MstRank.GetRankBgIconPath(cachedUser.RankLevel);
	}

	/// <summary>
	/// Shows assigned workers over all workers; for example, 3 busy out of 5 gives "3/5". It is
	/// public so other code can refresh it.
	/// </summary>
	public void UpdateAvatarLabel() {
		List<AvatarModel> workers = SingletonBehaviour<AvatarManager>.Instance.Workers;
		List<AvatarModel> assignedAvatars = workers.FindAll(AssignedAvatar);
		avatarLabel.text = string.Format("{0}/{1}", assignedAvatars.Count, workers.Count);
	}

    /// <summary>
    /// An avatar counts as assigned when it is busy, or when its control sits in a school facility
    /// even if it is not busy. An avatar with no control counts only if busy.
    /// </summary>
    private bool AssignedAvatar(AvatarModel avatar) {
        if (avatar.IsBusy) return true;
        AvatarControl avatarControl = AvatarManager.Instance.FindControlByID(avatar.id.Value);
        if (avatarControl != null && avatarControl.Facility is SchoolFacility) {
            return true;
        }
        return false;
    }

	/// <summary>
	/// 経験値増加
	/// </summary>
	/// <param name="expPoint">Exp point.</param>
	public void IncreaseExpPoint(int expPoint) {
        // レベルアップの判定のために取得しておく
        int oldLevel = cachedUser.Level;

        // NOTE: userModelとcachedUserは別オブジェクト
		cachedUser.ExpPoint += expPoint;

        // Level is re-read after the addition, and a higher value counts as a level-up. Only then
        // is the gauge told about the level-up and the level label rewritten.
        if (cachedUser.Level > oldLevel) {
            UpdateExpPointLabel(true);
            UpdateLevelLabel();
        } else {
			UpdateExpPointLabel();
        }
	}

	/// <summary>
	/// 名声度増加
	/// </summary>
	/// <param name="rankPoint">Rank point.</param>
	public void IncreaseRankPoint(int rankPoint) {
        // ランクアップ判定のために取得しておく
        int oldRankLevel = cachedUser.RankLevel;

        // NOTE: userModelとcachedUserは別オブジェクト
		cachedUser.RankPoint += rankPoint;

        // Passed to the rank gauge so it animates as a rank-up.
        bool inProcessRankLevelUp = false;
        // On a rise, each facility whose IsCallChangeRankLevel is true gets one OnChangeRankLevel
        // call with both ends. For example, a jump from rank 3 to 5 gives one call with 3 and 5,
        // not two calls.
        if (cachedUser.RankLevel > oldRankLevel)
        {
            // ランクレベルがアップしたら、ランクアップに伴う処理を実行
            List<FacilityBase> facilities = SingletonBehaviour<FacilityManager>.Instance.FindAll<FacilityBase>((FacilityBase f) => {
                return f.IsCallChangeRankLevel();
            });
            foreach (FacilityBase facility in facilities)
            {
                // NOTE: 領地以外のインスタンスが存在した時に折檻するかも
                facility.OnChangeRankLevel(oldRankLevel, cachedUser.RankLevel);
            }

            inProcessRankLevelUp = true;
            // Rank sprites and the level lock are refreshed only when the rank rises.
            UpdateRankIcon();
            UpdateLevelLock();
        }

        // The rank lock and gauge update on every call, whether or not the rank rose.
        UpdateRankLock();
        UpdateRankPointLabel(inProcessRankLevelUp);
	}

	/// <summary>
	/// お金増加
	/// </summary>
	/// <param name="money">Money.</param>
	public void IncreaseMoney(int money) {
		// Negative amounts arrive through DecreaseMoney; no lower bound is applied here.
		cachedUser.Money += money;
		UpdateMoneyLabel();
	}

	/// <summary>
	/// ダイヤ増加
	/// </summary>
	/// <param name="crystal">Diamond.</param>
	public void IncreaseCrystal(int crystal) {
		cachedUser.Crystal += crystal;
		UpdateCrystalLabel();
	}

	/// <summary>
	/// お金減少
	/// </summary>
	/// <param name="money">Money.</param>
	public void DecreaseMoney(int money) {
		// Delegates with the negated amount; for example, DecreaseMoney(100) adds -100.
		IncreaseMoney(-money);
	}

	/// <summary>
	/// ダイヤ減少
	/// </summary>
	/// <param name="crystal">Diamond.</param>
	public void DecreaseCrystal(int crystal) {
		// Delegates to IncreaseCrystal with the negated amount.
		IncreaseCrystal(-crystal);
	}

	/// <summary>
	/// ショップボタン押下
	/// </summary>
	public void OnShopButton() {
        // The shop exists only after Initialize ran with a non-null userModel.
        shop.Open();
	}

    /// <summary>
    /// 設定ボタン押下
    /// </summary>
    public void OnSettingButtonClicked() {
        SingletonBehaviour<UIManager>.Instance.PresentUI<SettingWindow>("SettingWindow");
    }

    /// <summary>
    /// ツグ友一覧ボタン押下
    /// </summary>
    public void OnFriendButtonClicked() {
        // The friend list opens from the tutorial manager's callback rather than directly, so an
        // open-friend supplementary tutorial can be inserted ahead of it.
        SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.OpenFriend, () => {
            SingletonBehaviour<UIManager>.Instance.PresentUI<FriendListWindow>("FriendListWindow");
        }, true);
    }

    /// <summary>
    /// 家系図ボタン押下
    /// </summary>
	public void OnFamilyTreeButtonClicked() {
        SceneController.Current.MoveScene("FamilyTree");
	}

    /// <summary>
    /// 他人の領地での家系図ボタン押下
    /// </summary>
	public void OnOtherFamilyTreeButtonClicked() {
		// Moves scenes only when away from home.
		if (!IngameController.IsHome) {
			SceneController.Current.MoveScene("FamilyTree");
		}
	}

    /// <summary>
    /// 家ボタン押下
    /// </summary>
	public void OnHomeButtonClicked() {
		IngameController.Instance.BackToHome();
	}

    /// <summary>
    /// 他人の領地でブックマーク押下
    /// </summary>
	public void OnBookmarkButtonClicked() {

		// Ignores onChange calls whose value is not the one cachedBookmark expects, then flips the
		// expectation for the next click.
		if (bookmarkToggle.value != cachedBookmark) return;

		cachedBookmark = !bookmarkToggle.value;

		// The collider stays disabled while a request is in flight and is re-enabled in the
		// request callback, which blocks repeat clicks.
		Collider collier = bookmarkToggle.GetComponent<BoxCollider>();
		collier.enabled = false;
		UserRelationship relationship = neighborModel.user.relationship;
		bool isProcessed = false;
		// Value true means the user switched to not bookmarked, so an existing bookmark is
		// removed.
		if (bookmarkToggle.value) {
			if (relationship.isBookmark) {
				SingletonBehaviour<SoundManager>.Instance.PlaySound("se_common_decide2");
				isProcessed = true;
				FriendModel.RemoveBookmark(neighborModel.user.id.Value, () => {
					collier.enabled = true;
					relationship.isBookmark = false;
					relationship.bookmarkCount--;
					UpdateRelationLabel();
				});
			}
		} else {
			// Value false means add. This is allowed only below the rank-based limit and when no
			// bookmark exists, and the count changes locally in the callback.
			MstRank bookmarkRank = SingletonBehaviour<GameController>.Instance.User.MstRank;
			int bookmarkLimit = FriendModel.BOOKMARK_LIMIT_BY_RANK_CATEGORY[bookmarkRank.Category];
			if (relationship.bookmarkCount < bookmarkLimit && !relationship.isBookmark) {
				SingletonBehaviour<SoundManager>.Instance.PlaySound("se_common_decide2");
				isProcessed = true;
				FriendModel.CreateBookmark(neighborModel.user.id.Value, (FriendModel friend) => {
					collier.enabled = true;
					relationship.isBookmark = true;
					relationship.bookmarkCount++;
					UpdateRelationLabel();
				});
			}
		}
		// When no request was sent, for example when adding at the limit, clicks are re-enabled
		// right away.
		if (!isProcessed) {
			collier.enabled = true;
		}
	}

	public void OnBookmarkButtonMaxErrClick() {
		// Literal message with no cancel label, followed by the open sound.
		ConfirmDialog.Generate("ブックマークに空きがありません", "OK", null, "ConfirmDialog");
		SingletonBehaviour<SoundManager>.Instance.PlaySound("se_common_open");
	}

	/// <summary>
	/// ダイヤチャージボタンクリック時の処理
	/// </summary>
	public void OnChargeButtonClicked() {
		// Presents the charge window only when none is held yet.
		if (chargeWindow == null) {
			chargeWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<DiamondChargeWindow>("DiamondChargeWindow");
		}
	}

    /// <summary>
    /// The big-sale icon takes precedence and the two icons are never both shown by this class.
    /// Stopping by name matches the by-name start below, so repeated calls leave at most one
    /// watcher.
    /// </summary>
    public void UpdateCrystalSale() {
        // 既に動いているコルーチンを止める
        StopCoroutine ("CheckCampaignEnd");
        if (OprIncreaseCrystal.IsCrystalCampaign) {
            // OPRによる増量UIを最優先で表示
            diamondBigSaleIcon.SetActive (true);
            diamondSaleIcon.SetActive (false);
            StartCoroutine ("CheckCampaignEnd");
        } else {
            diamondSaleIcon.SetActive (OprDiscount.IsCrystalCampaign);
            diamondBigSaleIcon.SetActive (false);
        }
    }

	/// <summary>
	/// ビッグセールが終了したかをチェックして、状態更新を行う
	/// </summary>
	/// <returns>The campaign end.</returns>
	private IEnumerator CheckCampaignEnd() {
		// Polls once per second, so the icons can lag the end of the campaign by up to a second.
		while (OprIncreaseCrystal.IsCrystalCampaign) {
			yield return new WaitForSeconds(1.0f);
		}

		diamondBigSaleIcon.SetActive(false);
        diamondSaleIcon.SetActive(OprDiscount.IsCrystalCampaign);
	}

	/// <summary>
	/// 人気度表示
	/// </summary>
	public void OnPopularityUIClicked() {
		// Shows the player's own popularity at home and the visited user's popularity elsewhere,
		// which requires neighborModel when away.
		PopularityWindow window = SingletonBehaviour<UIManager>.Instance.PresentUI<PopularityWindow>("PopularityWindow");
		if (IngameController.IsHome) {
			window.Initialize(userModel);
		} else {
			window.Initialize(neighborModel.user);
		}
	}

    /// <summary>
    /// 投稿用ウィンドウを表示
    /// </summary>
    public void OnLobiButtonClicked()
    {
        ConfirmDialog confirm = ConfirmDialog.Generate(
            Localization.Get("IngameUIRoot.LobiButton.Dialog.Message"),
            Localization.Get("IngameUIRoot.LobiButton.Dialog.OK"),
            Localization.Get("IngameUIRoot.LobiButton.Dialog.Cancel"));
        // The URL opens only from the OK callback.
        confirm.onOK = (d) =>
        {
            Application.OpenURL(OfficialSite.LobiURL);
        };
    }

	public void OnEnterTutorial(TutorialEvent e) {
		// Disables every button under mainPanel, then re-enables only the shop button when the
		// tutorial allows shop use. Its indicator sits one depth above this UI so it draws on top.
		UIButton[] buttons = mainPanel.GetComponentsInChildren<UIButton>();
		foreach (UIButton button in buttons) {
			button.isEnabled = false;
		}

		if (e.tutorial.IsShopUseable) {
			shopButton.isEnabled = true;
			Indicator indicator = SingletonBehaviour<TutorialManager>.Instance.PushUIIndicator(shopButton.gameObject, Indicator.Direction.Down, new Vector3(0, 25f, 0));
			indicator.BaseDepth = this.BaseDepth + 1;
		}
	}

	public void OnExitTutorial(TutorialEvent e) {
        // Only the tutorial tagged FinishTutorial presents ChurchWindow and re-enables the
        // buttons; any other exit leaves them disabled.
        if (e.tutorial.eventTag != "FinishTutorial")
        {
            return;
        }

        SingletonBehaviour<UIManager>.Instance.PresentUI("ChurchWindow");

		UIButton[] buttons = mainPanel.GetComponentsInChildren<UIButton>();
		foreach (UIButton button in buttons) {
			button.isEnabled = true;
		}
	}

    public void RefreshPopularity()
    {
        // Does nothing before Initialize or when popularity is absent.
        if (userModel == null || userModel.popularity == null)
        {
            return;
        }

        popularityLabel.text = userModel.popularity.PopularityValue.ToString();
    }

    public void RefreshReceivedFriendRequestCount(int count)
    {
        // A count of zero or less hides the badge, and the label keeps its previous text.
        if (count > 0)
        {
            // 表示
            receivedFriendRequestCountBadge.SetActive(true);
            receivedFriendRequestCountLabel.text = count.ToString();
        }
        else
        {
            // 非表示
            receivedFriendRequestCountBadge.SetActive(false);
        }
    }

    public void SetActiveNewIcon(bool isActive) {
        newIconInShopButton.SetActive(isActive);
    }

    public void AchievementChangeEffect(bool shine) {
        achievementButton.ChangeEffect(shine);
    }
}
