/*
 * Runs a tabbed friend screen: friends with sent and received requests, game friends,
 * acquaintances, bookmarks, a block list and a matching page. ReceiveSettings must run first,
 * because it fills the per-tab page dictionaries that every later step reads. After that,
 * OpenProccess picks the opening tab and calls RefreshView. RefreshView clears the grid, shows a
 * spinner and starts a server fetch in LoadModels. The fetch callback caches the list and, if that
 * tab is still current, calls UpdateView to build rows, a pager or an empty-state row. Tab toggles
 * go through ChangeTabType, which reuses a cached list when it is non-empty. Row actions call the
 * server and then redraw through RefreshView.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// @class FriendListView
// @brief フレンド画面
public class FriendListView : BaseUI
{
    // descriptionsの名前のy軸
    private const float contentsY = 90.0f;

    // descriptionsの名前のy軸(フレンド関係画面の時に使う、ボタンと被らなくする為)
    private const float contentsYWithButton = 30.0f;

    // descriptionsの名前のy軸(Sentで使う)
    private const float contentsYWithSearchItem = -140.0f;

    // 初期化したかどうか
    private bool initialized = false;

    // フレンド画面にとぶボタン
    [SerializeField]
    private UIToggle friendToggle = null;

    // 仲間画面にとぶボタン
    [SerializeField]
    private UIToggle tugutomoToggle = null;

    // 知り合い画面にとぶボタン
    [SerializeField]
    private UIToggle relativeToggle = null;

    // ブックマーク画面にとぶボタン
    [SerializeField]
    private UIToggle bookmarkToggle = null;

    // ブロックリスト画面にとぶボタン
    [SerializeField]
    private UIToggle blockListToggle = null;

    // その他画面にとぶボタン
    [SerializeField]
    private UIToggle otherToggle = null;

    // UIScrollView
    [SerializeField]
    private UIScrollView scrollView = null;

    // ScrollBar
    [SerializeField]
    private GameObject scrollBar = null;

    // コンテンツをいれるGrid
    [SerializeField]
    private UIGrid scrollContentsGrid = null;

    // FriendAvatarItemのPrefab
    [SerializeField]
    private Prefab friendAvatarItemPrefab = null;

    // FriendInventoryItemのPrefab
    [SerializeField]
    private Prefab friendInventoryItemPrefab = null;

    // FriendOtherItemのPrefab
    [SerializeField]
    private Prefab friendOtherItemPrefab = null;

    // FriendSearchItemのPrefab
    [SerializeField]
    private Prefab friendSearchItemPrefab = null;

    // OnDemandLoadingIcon
    [SerializeField]
    private GameObject loadingIcon = null;

    // FriendTab
    [SerializeField]
    private FriendTab friendTab = null;

    // PagerのPrefab
    [SerializeField]
    private Prefab pagerPrefab = null;

    // FriendSearchItemを配置する場所
    [SerializeField]
    private GameObject friendSearchItemPos = null;

    // Pagerを配置する場所
    [SerializeField]
    private GameObject pagerItemPos = null;

    // 承認待ちバッジ(通常の友達)
    [SerializeField]
    private GameObject friendRequestCountBadge = null;

    // 承認待ち数ラベル(通常の友達)
    [SerializeField]
    private UILabel friendRequestCountLabel = null;

    // 承認待ちバッジ(仲間)
    [SerializeField]
    private GameObject tugutomoRequestCountBadge = null;

    // 承認待ち数ラベル(仲間)
    [SerializeField]
    private UILabel tugutomoRequestCountLabel = null;

    // 今のタブの種類
    private FriendListTabType currentTabType;

    // モデル
    private List<PlayerModel>   relativeModels  = new List<PlayerModel>();
    /// <summary>
    /// These lists cache the last fetched page for each tab. ChangeTabType treats an empty list as
    /// not loaded and fetches again. Clearing one of them, as the delete, offer and accept
    /// callbacks do, forces a reload the next time that tab opens.
    /// </summary>
    private List<FriendModel>   realModels      = new List<FriendModel>();
    /// <summary>
    /// Cleared by OnAccept when a game-category request is accepted, so the Tugutomo tab refetches.
    /// </summary>
    private List<FriendModel>   tugutomoModels  = new List<FriendModel>();
    /// <summary>
    /// Holds the whole bookmark set, because the bookmark fetch takes no page number.
    /// </summary>
    private List<FriendModel>   bookmarkModels  = new List<FriendModel>();
    private List<FriendModel>   blockListModels = new List<FriendModel>();
    /// <summary>
    /// Rows of the FriendSent sub-tab; each row shows the request's toUser.
    /// </summary>
    private List<FriendRequestModel> realSentRequestModels = new List<FriendRequestModel>();
    /// <summary>
    /// Rows of the FriendReceived sub-tab; each row shows the request's fromUser. Emptied by
    /// OnOffer when an offer turns straight into a friendship.
    /// </summary>
    private List<FriendRequestModel> realReceivedRequestModels = new List<FriendRequestModel>();

    // ●●Tab内のページ番号
    private Dictionary<FriendListTabType, int> tabPages = new Dictionary<FriendListTabType, int>();

    // ●●Tab内の合計ページ数
    private Dictionary<FriendListTabType, int> tabTotalPages = new Dictionary<FriendListTabType, int>();

    // @brief 値を受け取ってから初期化
    public void ReceiveSettings()
    {
        // 値の初期化
        initialized = false;

        // ページ数を初期化
        foreach (FriendListTabType type in Enum.GetValues(typeof(FriendListTabType)))
        {
            // Every tab starts at page 1 of 1. Dictionary.Add throws on an existing key, so this
            // loop can run only once per instance.
            tabPages.Add(type, 1);
            tabTotalPages.Add(type, 1);
        }

        // 友達Tabを初期化
        friendTab.Initialize();
        // Sub-tab changes inside friendTab (Friend, Sent, Received) call ChangeTabType directly,
        // without going through the toggle handlers.
        friendTab.OnTabChanged = ChangeTabType;
        
        // 初期化
        OpenProccess();
    }

    // @brief 開くときの処理
    void OpenProccess()
    {
        // 開いたときのタブ
        FriendListTabType openType = FriendListTabType.Friend;

        // 他人の家にいる場合
        if (!IngameController.IsHome)
        {
            // 相手のユーザーモデル
            UserModel otherUserModel = IngameController.Instance.User;

            // 相手がフレンドの場合
            if (otherUserModel.relationship.isRealFriend)
            {
                // The relationship flags are checked in this order, so a user who is both a real
                // friend and a bookmark opens on Friend. At home, or when no flag is set, openType
                // keeps Friend.
                openType = FriendListTabType.Friend;
            }

            // 相手が仲間の場合
            else if (otherUserModel.relationship.isGameFriend)
            {
                openType = FriendListTabType.Tugutomo;
            }

            // 相手が知り合いの場合
            else if (otherUserModel.relationship.isRelation)
            {
                openType = FriendListTabType.Relative;
            }

            // 相手がブックマークの場合
            else if(otherUserModel.relationship.isBookmark)
            {
                openType = FriendListTabType.Bookmark;
            }
        }

        // 開くタブ
        switch (openType)
        {
            // Selecting the toggle only updates the tab row. Other and Block both select
            // otherToggle, so Block has no toggle of its own here.
            case FriendListTabType.Tugutomo: tugutomoToggle.value = true; break;
            case FriendListTabType.Relative: relativeToggle.value = true; break;
            case FriendListTabType.Bookmark: bookmarkToggle.value = true; break;
            case FriendListTabType.Other:    otherToggle.value    = true; break;
            case FriendListTabType.Block:    otherToggle.value    = true; break;
            default:                         friendToggle.value   = true; break;
        }

        // 初期化完了
        initialized = true;

        // 表示を更新
        currentTabType = openType;
        // currentTabType is set before the fetch starts because the LoadModels callback draws only
        // when currentTabType still equals the fetched tab. initialized was set just above, so
        // that callback's UpdateView is not skipped.
        RefreshView(openType);
    }

    // @brief モデル読み込み
    private void LoadModels(FriendListTabType friendListTab)
    {
        // タブでとのモデルとmodelで取得の処理を分ける
        switch (friendListTab)
        {
            // Each case empties its cached list first and then requests the page stored in
            // tabPages for that tab. Until the reply arrives, ChangeTabType sees the list as empty
            // and would fetch again.
            case FriendListTabType.Friend:
                // フレンドのモデルをクリア
                realModels.Clear();

                // 全体フレンド取得
                FriendModel.RealUsers(tabPages[friendListTab], (FriendModel[] models, int totalPage) =>
                {
                    // ページがある状態でUnloadしている可能性があるので確認
                    if(AlreadyDestroyed())
                    {
                        // Returns before any field is written or UpdateView is called once
                        // AlreadyDestroyed reports the view gone.
                        return;
                    }

                    // 合計ページ数を更新
                    tabTotalPages[friendListTab] = totalPage;

                    // 結果を格納
                    realModels = new List<FriendModel>(models);

                    // Viewを更新
                    // A late reply for a tab left meanwhile only fills its list.
                    if (currentTabType == friendListTab) UpdateView(friendListTab);
                });
                break;

            // FriendSent and FriendReceived share the Friend toggle; friendTab decides which of
            // the three is requested.
            case FriendListTabType.FriendSent:
                // 送信済みモデルをクリア
                realSentRequestModels.Clear();

                // 全体フレンド依頼送信済み取得
                FriendRequestModel.Sent(tabPages[friendListTab], (FriendRequestModel[] models, int totalPage) =>
                {
                    // ページがある状態でUnloadしている可能性があるので確認
                    if (AlreadyDestroyed())
                    {
                        return;
                    }

                    // 合計ページ数を更新
                    tabTotalPages[friendListTab] = totalPage;

                    // 結果を格納
                    realSentRequestModels = new List<FriendRequestModel>(models);

                    // Viewを更新
                    if (currentTabType == friendListTab) UpdateView(friendListTab);
                });
                break;

            case FriendListTabType.FriendReceived:
                // 受信済みモデルをクリア
                realReceivedRequestModels.Clear();

                // 全体フレンド依頼受信済み取得
                FriendRequestModel.Received(tabPages[friendListTab], (FriendRequestModel[] models, int totalPage) =>
                {
                    // ページがある状態でUnloadしている可能性があるので確認
                    if (AlreadyDestroyed())
                    {
                        return;
                    }

                    // 合計ページ数を更新
                    tabTotalPages[friendListTab] = totalPage;

                    // 結果を格納
                    realReceivedRequestModels = new List<FriendRequestModel>(models);

                    // Viewを更新
                    if (currentTabType == friendListTab) UpdateView(friendListTab);
                });
                break;
            // Game friends go into tugutomoModels; the reply's totalPage drives this tab's pager.
            case FriendListTabType.Tugutomo:
                // 仲間のモデルをクリア
                tugutomoModels.Clear();

                // 全体仲間取得
                FriendModel.GameUsers(tabPages[friendListTab], (FriendModel[] models, int totalPage) =>
                {
                    // ページがある状態でUnloadしている可能性があるので確認
                    if (AlreadyDestroyed())
                    {
                        return;
                    }

                    // 合計ページ数を更新
                    tabTotalPages[friendListTab] = totalPage;

                    // 結果を格納
                    tugutomoModels = new List<FriendModel>(models);

                    // Viewを更新
                    if (currentTabType == friendListTab) UpdateView(friendListTab);
                });

                break;

            // This fetch yields PlayerModel items rather than FriendModel. That is why
            // RelativeContentsSet builds rows with the request overload, using each player's
            // friendRequest.
            case FriendListTabType.Relative:
                // 知合いのモデルをクリア
                relativeModels.Clear();

                // 知合い取得
                FriendModel.RelationUsers(tabPages[friendListTab], (PlayerModel[] models, int totalPage) => 
                {
                    // ページがある状態でUnloadしている可能性があるので確認
                    if (AlreadyDestroyed())
                    {
                        return;
                    }

                    // 合計ページ数を更新
                    tabTotalPages[friendListTab] = totalPage;

                    // 結果を格納
                    relativeModels = new List<PlayerModel>(models);

                    // Viewを更新
                    if (currentTabType == friendListTab) UpdateView(friendListTab);
                });
                break;

            // The bookmark fetch takes no page and returns no total. tabTotalPages and tabPages
            // for Bookmark therefore stay at 1, and BookmarkContentsSet builds no pager.
            case FriendListTabType.Bookmark:
                // ブックマークのモデルをクリア
                bookmarkModels.Clear();

                // ブックマーク
                FriendModel.BookmarkUsers((FriendModel[] models) =>
                {
                    // ページがある状態でUnloadしている可能性があるので確認
                    if (AlreadyDestroyed())
                    {
                        return;
                    }

                    // 結果を格納
                    bookmarkModels = new List<FriendModel>(models);

                    // Viewを更新
                    if (currentTabType == friendListTab) UpdateView(friendListTab);
                });
                break;

            // The block list comes from ProposalBlockUserModel but is stored as FriendModel rows,
            // each keyed by its toUser.
            case FriendListTabType.Block:
                // ブロックリストのモデルをクリア
                blockListModels.Clear();

                // ブロックリスト取得
                ProposalBlockUserModel.Index(tabPages[friendListTab], (FriendModel[] models, int totalPage) =>
                {
                    // ページがある状態でUnloadしている可能性があるので確認
                    if (AlreadyDestroyed())
                    {
                        return;
                    }

                    // 合計ページ数を更新
                    tabTotalPages[friendListTab] = totalPage;

                    // 結果を格納
                    blockListModels = new List<FriendModel>(models);

                    // Viewを更新
                    if (currentTabType == friendListTab) UpdateView(friendListTab);
                });
                // Other has no case here. Its data is requested inside OtherContentsSet, so
                // RefreshView for Other only clears the view and shows the spinner.
                break;
        }
    }

    // @brief タブチェンジ
    // @param friendListTab タブの種類
    // @sa ReceiveSettings
    private void ChangeTabType(FriendListTabType friendListTab)
    {
        // タブが変わっていれば
        if(currentTabType != friendListTab)
        {
            // async is true when the target tab's cache is empty, which means a fetch is needed
            // before anything can be drawn.
            bool async = false; // before values existence

            // タブが異なる場合は、値を取得して表示を更新する
            switch (friendListTab)
            {
                case FriendListTabType.Friend:
                    async = (realModels.Count <= 0);
                    break;
                case FriendListTabType.FriendSent:
                    async = (realSentRequestModels.Count <= 0);
                    break;
                case FriendListTabType.FriendReceived:
                    async = (realReceivedRequestModels.Count <= 0);
                    break;
                case FriendListTabType.Tugutomo:
                    async =(tugutomoModels.Count <= 0);
                    break;
                case FriendListTabType.Relative:
                    async =(relativeModels.Count <= 0);
                    break;
                case FriendListTabType.Bookmark:
                    async =(bookmarkModels.Count <= 0);
                    break;
                // Other is never fetched from here; UpdateView reaches OtherContentsSet, which
                // makes its own request.
                case FriendListTabType.Other:
                    async =(false);
                    break;
                case FriendListTabType.Block:
                    async = (blockListModels.Count <= 0);
                    break;
            }
            // Example: switching to Tugutomo with 0 cached models calls RefreshView, which clears,
            // shows the spinner and fetches. Switching back to Friend with 10 cached models calls
            // UpdateView, which redraws from memory without a request. A tab whose server result
            // is truly empty refetches on every visit.
            if(async)
            {
                RefreshView(friendListTab);
            }
            else
            {
                UpdateView(friendListTab);
            }
        }
        // Assigned after the fetch is started. The LoadModels callback compares this field with
        // its own tab, so it must hold the new tab when the reply arrives.
        currentTabType = friendListTab;
    }

    // @brief タブが変わったが、値を取得してないときに更新する場合
    private void RefreshView(FriendListTabType friendListTab)
    {
        // 要素を削除
        DeleteContents();

        // ロード画面を表示
        SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingIcon, 100);

        // モデル読み込み
        LoadModels(friendListTab);

        // バッジを表示する
        RefreshCountBadgeView();
    }

    // @brief 現在のタブに合わせてViewを更新
    // *RefreshViewとの違いは値を取得しているか
    // @sa ChangeTabType
    private void UpdateView(FriendListTabType type)
    {
        // 今のタブを更新
        currentTabType = type;

        // 初期化していなければ、処理を行わない
        if(!initialized)
        {
            // Before OpenProccess finishes, only currentTabType is recorded and nothing is built.
            return;
        }

        // ロード画面を表示していればそれを一旦削除
        Util.DeleteAllChildren(loadingIcon.transform);

        // 要素を削除
        DeleteContents();

        // その他以外は、Gridの位置を前のバージョンに戻す
        SetContentsGridPosition(contentsY);

        // 一応有効化しておく
        scrollView.enabled = true;
        // OtherContentsSet disables the scroll view and hides the bar, so both are restored here
        // before any tab is drawn. The Other branch then turns them off again.
        scrollBar.SetActive(true);

        // Friend, FriendSent and FriendReceived all go to the default branch. FriendContentsSet
        // tells them apart by currentTabType, which was set at the top of this method.
        switch (type)
        {
            case FriendListTabType.Tugutomo:
                TugutomoContentsSet();
                break;
            case FriendListTabType.Relative:
                RelativeContentsSet();
                break;
            case FriendListTabType.Bookmark:
                BookmarkContentsSet();
                break;
            case FriendListTabType.Other:
                OtherContentsSet();
                break;
            case FriendListTabType.Block:
                BlockContentsSet();
                break;

            default:
                FriendContentsSet();
                break;
        }
    }

    // Pager呼び出し
    private void SetupPager(int contentsCount)
    {
        // Pagerを生成
        GameObject pagerGameObj = pagerItemPos.InstantiateTo(pagerPrefab);
        PagerItem pager = pagerGameObj.GetComponent<PagerItem>();
        // The page and total come from the dictionaries filled in ReceiveSettings, later updated
        // by the LoadModels callbacks for the tab currently shown.
        pager.Initialize(tabPages[currentTabType], tabTotalPages[currentTabType]);
        // Next and previous share one handler. The pager reports the target page, which is stored
        // for the current tab and fetched through RefreshView. DeleteContents inside RefreshView
        // removes this pager.
        Action<int> act = (page) =>
        {
            tabPages[currentTabType] = page;
            RefreshView(currentTabType);
        };
        pager.onNextPage = act;
        pager.onPrevPage = act;

        // 場所を調整
        Vector3 pos = pagerGameObj.transform.localPosition;
        // The pager is placed just below the last row. Example: grid y 30, cellHeight 120 and 5
        // rows give 30 - 600 + 90 = -480. The added term is always contentsY (90), whatever y the
        // grid was moved to.
        pos.y = scrollContentsGrid.transform.localPosition.y - scrollContentsGrid.cellHeight * contentsCount + contentsY;
        pagerGameObj.transform.localPosition = pos;
    }

    // @brief Itemを生成
    //
    // 引数の型が違うのでわかれています。
    // (FriendRequestModelはFriendRequestModelを扱い、その他はFriendModelを扱う)
    // 意味付けのため、コメントにしておきます。
    private FriendAvatarItem GenerateAvatarItem(PlayerModel player, FriendRequestModel request, int num)
    {
        // Request-backed rows use this overload: sent and received requests, and acquaintances
        // through each player's friendRequest.
        GameObject gameObj = scrollContentsGrid.gameObject.InstantiateTo(friendAvatarItemPrefab);
        // The D4 prefix turns index 7 into "0007_" plus the prefab name, so text order of names
        // matches row order up to 9999 rows.
        gameObj.name = num.ToString("D4") + "_" + gameObj.name;
        FriendAvatarItem item = gameObj.GetComponent<FriendAvatarItem>();
        item.ReceiveFriendRequestSettings(player, request, IngameController.IsHome);
        return item;
    }

    /// <summary>
    /// FriendModel-backed rows use this overload: Friend, Tugutomo, Bookmark and Block. Only
    /// BlockContentsSet passes isBlock true.
    /// </summary>
    private FriendAvatarItem GenerateAvatarItem(PlayerModel player, FriendModel friend, int num, bool isBlock = false)
    {
        GameObject gameObj = scrollContentsGrid.gameObject.InstantiateTo(friendAvatarItemPrefab);
        gameObj.name = num.ToString("D4") + "_" + gameObj.name;
        FriendAvatarItem item = gameObj.GetComponent<FriendAvatarItem>();
        item.ReceiveFriendSettings(player, friend, IngameController.IsHome, isBlock);
        return item;
    }

    /// <summary>
    /// Used for the empty-list message and for blank bookmark slots. The message row keeps the
    /// default num 0 and is named "0000_".
    /// </summary>
    private FriendInventoryItem GenerateInventoryItem(string text, int num = 0)
    {
        GameObject gameObj = scrollContentsGrid.gameObject.InstantiateTo(friendInventoryItemPrefab);
        gameObj.name = num.ToString("D4") + "_" + gameObj.name;
        FriendInventoryItem item = gameObj.GetComponent<FriendInventoryItem>();
        item.ReceiveSettings(text);
        return item;
    }

    /// <summary>
    /// Builds a bookmark slot row from a RankCategory; BookmarkContentsSet passes the category
    /// after the one whose limit matches the slot index.
    /// </summary>
    private FriendInventoryItem GenerateInventoryItem(RankCategory category, int num = 0)
    {
        GameObject gameObj = scrollContentsGrid.gameObject.InstantiateTo(friendInventoryItemPrefab);
        gameObj.name = num.ToString("D4") + "_" + gameObj.name;
        FriendInventoryItem item = gameObj.GetComponent<FriendInventoryItem>();
        item.ReceiveSettings(category);
        return item;
    }

    // フレンドのContentsを設置
    private void FriendContentsSet()
    {
        // The sub-tab row for Friend, Sent and Received is shown only in this builder; every other
        // tab builder hides it.
        friendTab.gameObject.SetActive(true);

        // 存在するか
        bool isExist = false;

        // 個数
        int listCount = 0;

        switch (currentTabType)
        {
            // The grid y of 30 replaces the 90 set by UpdateView.
            case FriendListTabType.Friend:
                // Gridの位置を下げる
                SetContentsGridPosition(contentsYWithButton);
                // フレンドを詰める
                listCount = realModels.Count;
                for (int i = 0; i < listCount; i++)
                {
                    FriendAvatarItem avatarItem = GenerateAvatarItem(realModels[i].toUser, realModels[i], i);
                    avatarItem.onGotoOther = OnGotoOther;
                    avatarItem.onDelete = OnDelete;
                }
                isExist = IsDataExists(listCount);
                break;

            // The search item is built at its own anchor, and DeleteContents clears it on the next
            // redraw. The grid moves down to -140 to sit below it.
            case FriendListTabType.FriendSent:

                // Gridの位置を下げる
                SetContentsGridPosition(contentsYWithSearchItem);

                // フレンドをを詰める
                listCount = realSentRequestModels.Count;

                // フレンド申請検索の項目をつくる
                GameObject gameObject = friendSearchItemPos.InstantiateTo(friendSearchItemPrefab);
                FriendSearchItem friendSearchItem = gameObject.GetComponent<FriendSearchItem>();

                // フレンドリストを渡す
                friendSearchItem.FriendList = realModels;

                // 送信済みのフレンド申請をしていたら、その人がここから出すした時にメッセージを表示
                friendSearchItem.OnFriendRequestListener = OnOffer;

                for (int i = 0; i < listCount; i++)
                {
                    // Sent rows show the receiver (toUser); the cancel and cancel-block handlers
                    // are attached to them.
                    FriendAvatarItem avatarItem = GenerateAvatarItem(realSentRequestModels[i].toUser, realSentRequestModels[i], i);
                    avatarItem.onCancel = OnCancel;
                    avatarItem.onCancelBlock = OnCancelBlock;
                }
                isExist = IsDataExists(listCount);
                break;

            case FriendListTabType.FriendReceived:

                //  Gridの位置を下げる
                SetContentsGridPosition(contentsYWithButton);

                // フレンドをを詰める
                listCount = realReceivedRequestModels.Count;
                for (int i = 0; i < listCount; i++)
                {
                    // Received rows show the sender (fromUser) and get only the accept handler.
                    FriendAvatarItem avatarItem = GenerateAvatarItem(realReceivedRequestModels[i].fromUser, realReceivedRequestModels[i], i);
                    avatarItem.onAccept = OnAccept;
                }
                isExist = IsDataExists(listCount);
                break;
        }

        // データがない場合
        if (!isExist)
        {
            // 文章項目を生成
            string text = Localization.Format("FriendList.NotExistFriend");
            // The message row is built in place of items, and no pager is created.
            GenerateInventoryItem(text);
        }
        // Pagerを置く
        else
        {
            // A pager appears whenever IsDataExists holds, even for an empty later page, so the
            // user can move back.
            SetupPager(listCount);
        }

        // Reposition lays out the new children at once. repositionNow asks the grid for another
        // pass on its next update, and ResetPosition returns the scroll view to its start.
        scrollContentsGrid.Reposition();
        scrollContentsGrid.repositionNow = true;
        scrollView.ResetPosition();
    }

    // 仲間のContentsを設置
    private void TugutomoContentsSet()
    {
        // 個数
        int listCount = tugutomoModels.Count;
        // Hides the Friend sub-tab row, which this tab does not use.
        friendTab.gameObject.SetActive(false);

        // フレンドを呼ぶ
        if (IsDataExists(listCount))
        {
            for (int i = 0; i < listCount; i++)
            {
                // Each game-friend row shows toUser and can visit that home or delete the
                // friendship.
                FriendAvatarItem avatarItem = GenerateAvatarItem(tugutomoModels[i].toUser, tugutomoModels[i], i);
                avatarItem.onGotoOther = OnGotoOther;
                avatarItem.onDelete = OnDelete;
            }

            // Pagerまで出す
            SetupPager(listCount);
        }
        // データがない場合
        else
        {
            // 文章項目を生成
            string text = Localization.Format("FriendList.NotExistTugutomo");
            GenerateInventoryItem(text);
        }

        scrollContentsGrid.Reposition();
        scrollContentsGrid.repositionNow = true;
        scrollView.ResetPosition();
    }

    // 知り合いのコンテンツを設置
    private void RelativeContentsSet()
    {
        // 個数
        int listCount = relativeModels.Count;
        friendTab.gameObject.SetActive(false);

        // 知り合いの出力
        if (IsDataExists(listCount))
        {
            for (int i = 0; i < listCount; i++)
            {
                // Each acquaintance row gets the visit, offer, accept and cancel handlers at once,
                // backed by the player's own friendRequest.
                PlayerModel playerModel = relativeModels[i];
                FriendAvatarItem avatarItem = GenerateAvatarItem(playerModel, playerModel.friendRequest, i);
                avatarItem.onGotoOther = OnGotoOther;
                avatarItem.onOffer = OnOffer;
                avatarItem.onAccept = OnAccept;
                avatarItem.onCancel = OnCancel;
            }

            // Pagerまで出す
            SetupPager(listCount);
        }
        // データがない場合
        else
        {
            // 文章項目を生成
            string text = Localization.Format("FriendList.NotExistRelative");
            GenerateInventoryItem(text);
        }

        scrollContentsGrid.Reposition();
        scrollContentsGrid.repositionNow = true;
        scrollView.ResetPosition();
    }

    // ブックマーク画面のContentsを設置
    private void BookmarkContentsSet()
    {
        // Bookmarks get no pager and no empty message. The rank's limit and the global maximum
        // decide how many slots are drawn.
        friendTab.gameObject.SetActive(false);

        // 許可人数を取得
        MstRank rank = SingletonBehaviour<GameController>.Instance.User.MstRank;

        // フレンドを詰める
        for (int i = 0; i < bookmarkModels.Count; i++)
        {
            // Filled bookmarks come first, at indices 0 to Count - 1.
            FriendAvatarItem avatarItem = GenerateAvatarItem(bookmarkModels[i].toUser, bookmarkModels[i], i);
            avatarItem.onGotoOther = OnGotoOther;
            avatarItem.onDelete = OnDelete;
        }

        // 今生成している個数から、最大個数になるまでに
        // 実装できる個数を実装
        for (int i = bookmarkModels.Count ; i < (FriendModel.BOOKMARK_LIMIT_BY_RANK_CATEGORY[rank.Category]); i++)
        {
            // Blank slots fill up to the current rank's limit. Example: a limit of 5 with 3
            // bookmarks gives blank slots at indices 3 and 4. If Count already reaches the limit,
            // nothing is added.
            GenerateInventoryItem(string.Empty, i);
        }

        // 最大個数になるまで、アイテムのスロットを確定させる
        for (int i = FriendModel.BOOKMARK_LIMIT_BY_RANK_CATEGORY[rank.Category] ; i < FriendModel.BookmarkCountMax; i++)
        {
            // どのパラメータと等しいか
            foreach (KeyValuePair<RankCategory, int> keyAndValue in FriendModel.BOOKMARK_LIMIT_BY_RANK_CATEGORY)
            {
                // 最大値パラメータに等しいか
                if (keyAndValue.Value == i)
                {
                    // From the rank's limit up to BookmarkCountMax, an index gets a row only if
                    // some category's limit equals it. That row shows the next category (Key + 1),
                    // so one marker appears per limit boundary and other indices produce nothing.
                    GenerateInventoryItem(keyAndValue.Key + 1, i);
                    break;
                }
            }
        }

        scrollContentsGrid.Reposition();
        scrollContentsGrid.repositionNow = true;
        scrollView.ResetPosition();
    }

    // その他画面のContentsを設置
    private void OtherContentsSet()
    {
        friendTab.gameObject.SetActive(false);
        // The matching page is a single fixed item, so the bar is hidden. UpdateView shows it
        // again for the other tabs.
        scrollBar.SetActive(false);

        // 呼び出し
        GameObject gameObject = scrollContentsGrid.gameObject.InstantiateTo(friendOtherItemPrefab);
        // The item is created empty right away; it is filled and gets its handlers only when the
        // matching reply arrives.
        FriendOtherItem item = gameObject.GetComponent<FriendOtherItem>();

        // リセットしない→スクロールしたままになる
        scrollView.ResetPosition();

        // The scroll view is moved to the origin and disabled, so the single item cannot be
        // dragged. UpdateView re-enables it on the next tab.
        scrollView.transform.localPosition = Vector3.zero;
        scrollView.enabled = false;

        // Matching is requested for the user held by IngameController, which OpenProccess treats
        // as the host's user when away from home.
        UserModel selectedUserModel = IngameController.Instance.User;

        // 項目を生成
        NeighborMatchingModel.Matching(selectedUserModel, (NeighborMatchingModel model) =>
        {
            // ページがある状態でUnloadしている可能性があるので確認
            if (AlreadyDestroyed())
            {
                // 終了
                return;
            }

            // If the view was destroyed first, this never runs and the item keeps no handlers.
            item.ReceiveSettings(model);
            item.onRecover = OnRecover;
            item.onGotoOther = OnGotoOther;
        });
    }

    // ブロックリスト画面のContentsを設置
    private void BlockContentsSet()
    {
        Debug.Log("FriendListView#BlockContentsSet");
        // 個数
        int listCount = blockListModels.Count;
        friendTab.gameObject.SetActive(false);

        // ブロックリストの出力
        if (IsDataExists(listCount))
        {
            for (int i = 0; i < listCount; i++)
            {
                // Block rows are built with isBlock true and get only the unblock handler.
                FriendAvatarItem avatarItem = GenerateAvatarItem(blockListModels[i].toUser, blockListModels[i], i, true);
                avatarItem.onCancelBlock = OnCancelBlock;
            }

            // Pagerまで出す
            SetupPager(listCount);
        }
        // データがない場合
        else
        {
            // 文章項目を生成
            string text = Localization.Format("FriendList.NotExistBlock");
            GenerateInventoryItem(text);
        }

        scrollContentsGrid.Reposition();
        scrollContentsGrid.repositionNow = true;
        scrollView.ResetPosition();
    }

    // friendButtonを押した時のアクション
    public void OnFriendButton()
    {
        // In a toggle group, the toggle switching off also calls its handler with value false;
        // returning leaves the work to the one switching on. The Friend toggle opens whichever
        // sub-tab friendTab currently has selected.
        if (UIToggle.current.value == false)
        {
            return;
        }

        // タブチェンジ呼び出し
        ChangeTabType(this.friendTab.CurrentFriendTabType);
    }

    // tugutomoButtonを押した時のアクション
    public void OnTugutomoButton()
    {
        if (UIToggle.current.value == false)
        {
            return;
        }

        // タブチェンジ呼び出し
        ChangeTabType(FriendListTabType.Tugutomo);
    }

    // relativeButtonを押した時のアクション
    public void OnRelativeButton()
    {
        if (UIToggle.current.value == false)
        {
            return;
        }

        // タブチェンジ呼び出し
        ChangeTabType(FriendListTabType.Relative);
    }

    // boolkmarkButtonを押した時のアクション
    public void OnBookmarkButton()
    {
        if (UIToggle.current.value == false)
        {
            return;
        }

        // タブチェンジ呼び出し
        ChangeTabType(FriendListTabType.Bookmark);
    }

    // otherButtonを押した時のアクション
    public void OnOtherButton()
    {
        if (UIToggle.current.value == false)
        {
            return;
        }

        // タブチェンジ呼び出し
        ChangeTabType(FriendListTabType.Other);
    }

    // BlockListButtonを押した時のアクション
    public void OnBlockListButton()
    {
        if (UIToggle.current.value == false)
        {
            return;
        }

        // タブチェンジ呼び出し
        ChangeTabType(FriendListTabType.Block);
    }

    #region callback
    // @brief 家に移動
    private void OnGotoOther(int playerId)
    {
        // 家具情報
        FacilityModel house = SingletonBehaviour<GameController>.Instance.Facilities.MyHouse;

        // アバター
        List<AvatarModel> avatars = SingletonBehaviour<GameController>.Instance.Avatars.FindAll(a => a.Workable == true);

        // アバターの数
        int avatarNum = avatars.Count;

        // 自分の家具情報が最大人数と同じであるか
        bool isAvatarNumMax = (house.Capacity <= avatarNum);

        // 仕事しているアバターの数が最大数と同じだったら
        if(isAvatarNumMax)
        {
            // 最大数のメッセージ
            ButlerMessage(() => 
            {
                // アバターとそこに移動する家の人のIDを渡してfriend移動
                SingletonBehaviour<AvatarManager>.Instance.SelectAvatarForOtherTerritory((AvatarModel avatar) =>
                {
                    // Example: house capacity 4 with 4 workable avatars makes isAvatarNumMax true.
                    // The butler message plays first, and avatar selection opens only after it
                    // disappears. With 3 workable avatars, selection opens at once.
                    GotoOther(avatar, playerId);
                });
            });
        }

        // 仕事できる人間がいたら移動できる
        else
        {
            // アバターとそこに移動する家の人のIDを渡してfriend移動
            SingletonBehaviour<AvatarManager>.Instance.SelectAvatarForOtherTerritory((AvatarModel avatar) =>
            {
                // Same selection path without the message; the chosen avatar and the target player
                // id go to GotoOther.
                GotoOther(avatar, playerId);
            });
        }
        
    }

    // @brief 執事のメッセージ再生
    // @param onDisappeared 消えた時のコールバック
    private void ButlerMessage(Action onDisappeared)
    {
        // The popup text is fixed to the house-capacity message, whatever the caller.
        ButlerMessagePopup msg = SingletonBehaviour<UIManager>.Instance.PresentUI<ButlerMessagePopup>("ButlerMessagePopup");
        msg.Initialize(Localization.Get("ButlerMessagePopup.MyHouseInventoryMax"), null);
        msg.OnDisappeared = () => 
        {
            // The callback is optional, and a null one is skipped when the popup disappears.
            if(onDisappeared != null)
            {
                onDisappeared();
            }
        }; 
    }

    // @brief お出かけじかんの開始
    // @param toPlayerId 訪問先のプレイヤーID
    private void GotoOther(AvatarModel avatar, int toPlayerId)
    {
        // 訪問したことを配信
        IngameController.Instance.Achieve(MstAchievement.Category.VisitNeighbor, 1);

        // UIを閉じる
        navigation.BaseUI.Close();

        // The achievement is recorded and this UI closed before the visit starts; the visit uses
        // Visitor permission.
        IngameController.Instance.VisitFriend(avatar, toPlayerId, NeighborModel.Permission.Visitor);
    }

    // @brief 削除
    // @param player プレイヤー
    // @param friend 友達
    private void OnDelete(PlayerModel player, FriendModel friend)
    {
        // 削除
        FriendModel.Delete(friend.id.Value, () =>
        {
            // 仲間の削除であれば、理想の住人の記録を受け取り不可にする
            if (friend.category == FriendCategory.Game)
            {
                // メモリ上の数合わせ
                UserModel user = SingletonBehaviour<GameController>.Instance.User;
                // Deleting a game friend lowers the local friendCount to match the server and
                // clears the acquaintance cache so Relative refetches. Both happen even if the
                // view was already destroyed.
                user.popularity.friendCount --;

                // 知合いリストを初期化
                relativeModels.Clear();
            }

            // アクティブかどうか
            if(!AlreadyDestroyed())
            {
                // 再描画
                RefreshView(currentTabType);
            }
        });
    }

    // @brief フレンドリクエスト送信
    // @param player フレンドにしたいプレイヤー
    // @param category フレンドの種類
    private void OnOffer(PlayerModel player, FriendCategory category)
    {
        // フレンドにしたいプレイヤーをIDで送信
        FriendRequestModel.Create(player.id.Value, (int)category, (BestHTTP.HTTPResponse res) =>
        {
            // 申請を送信できた場合
            if(!AlreadyDestroyed())
            {
                // 再描画
                RefreshView(currentTabType);
            }
                
        }, 
        (BestHTTP.HTTPResponse res) =>
        {
            // すでに申請済みで取り消されていた場合
            if(!AlreadyDestroyed())
            {
                // Viewを更新
                UpdateView(currentTabType);

                // 表示する文字
                string text = Localization.Format("FriendList.AlreadyOffered");

                // OKボタンの表示名
                string okBtnText = Localization.Format("FriendList.Ok");

                // OKボタンを押した時の挙動が空ポップを表示
                ConfirmDialog.Generate(text, okBtnText, null);
            }
        }, 
        (BestHTTP.HTTPResponse res) =>
        {
            // 今後フレンドで成立した場合
            if (!AlreadyDestroyed())
            {
                // フレンドリスト初期化
                realModels.Clear();

                // 受信済みリスト初期化
                realReceivedRequestModels.Clear();

                // 再描画
                RefreshView(currentTabType);

                // 表示する文字
                string text = string.Empty;

                // カテゴリー内容
                if (category == 0 || category == FriendCategory.Facebook)
                {
                    // The first callback redraws; the second redraws from cache and warns that an
                    // offer already exists. The third means a friendship formed: it empties the
                    // Friend and Received caches so they refetch, then redraws. Category 0 or
                    // Facebook gets the real-friend message.
                    text = Localization.Format("FriendList.BecomeRealFriend");
                }
                else
                {
                    // Every other category, including Game, gets the game-friend message.
                    text = Localization.Format("FriendList.BecomeTugutome");
                }

                // OKボタンの表示名
                string okBtnText = Localization.Format("FriendList.Ok");

                // OKボタンを押した時の挙動が空ポップを表示
                ConfirmDialog.Generate(text, okBtnText, null);

            }
        });
    }

    // @brief フレンドリクエスト承諾
    // @param player フレンドリクエストを送ってきたプレイヤー
    // @param request フレンドリクエストリストの送信者にもう一人が登録されているか
    private void OnAccept(PlayerModel player, FriendRequestModel request)
    {
        // リクエスト承諾のAPI使用
        FriendRequestModel.Accept(request.id.Value, (FriendModel friend) =>
        {
            // Nothing is cleared or counted after destruction. Otherwise the cache for the
            // accepted category is emptied and its received-request count lowered, so the badges
            // redrawn by RefreshView match.
            if (!AlreadyDestroyed())
            {
                // フレンド申請が本物フレンドだったら
                if (request.category == 0 || request.category == FriendCategory.Facebook)
                {
                    // 本物フレンドリストを初期化
                    realModels.Clear();

                    // フレンド申請を受けていることを取り消す
                    SingletonBehaviour<GameController>.Instance.User.popularity.DecrementRealFriendRequestCount();
                }
                // フレンド申請が仲良しフレンドだったら
                else if(request.category == FriendCategory.Game)
                {
                    // 仲良しフレンドリストを初期化
                    tugutomoModels.Clear();

                    // フレンド申請を受けていることを取り消す
                    UserModel user = SingletonBehaviour<GameController>.Instance.User;
                    // A game-friend accept also raises friendCount, mirroring the decrement in
                    // OnDelete.
                    user.popularity.DecrementGameFriendRequestCount();
                    user.popularity.friendCount++;
                }
                // 再描画
                RefreshView(currentTabType);
                
            }
        },
        () =>
        {
            // 表示文章
            string text = Localization.Get("FriendList.Accept.Error");

            // ボタンに表示されるOK
            string okBtnText = Localization.Get("FriendList.Ok");

            // ボタンを押したときのアクション
            ConfirmDialog dialog = ConfirmDialog.Generate(text, okBtnText, null, null);
            // Closing the error dialog with OK reloads the current tab from the server.
            dialog.onOK = (ConfirmDialog pDialog) =>
            {
                RefreshView(currentTabType);
            };
        });
    }

    // @brief フレンド申請して取り消し
    // @param player 取り消しをしたユーザー
    // @param request 送ってきたフレンドリクエスト
    private void OnCancel(PlayerModel player, FriendRequestModel request)
    {
        // フレンド申請取り消しを呼ぶ
        FriendRequestModel.Cancel(request.id.Value, () =>
        {
            // 再描画
            if (!AlreadyDestroyed())
            {
               // The request is withdrawn on the server, and the current tab reloads if the view
               // still exists.
               RefreshView(currentTabType);
            }
        },
        () =>
        {
            // 表示文章
            string text = Localization.Get("FriendList.Cancel.Error");

            // ボタンに表示されるOK
            string okBtnText = Localization.Get("FriendList.Ok");

            // ボタンを押したときのアクション
            ConfirmDialog dialog = ConfirmDialog.Generate(text, okBtnText, null, null);
            // As in OnAccept's failure path, OK on the error dialog reloads the current tab.
            dialog.onOK = (ConfirmDialog pDialog) =>
            {
                RefreshView(currentTabType);
            };
        });
    }

    // @brief ブロックを取り消し
    // @param player 取り消したユーザー
    // @param friend 送ったブロックリスト送信者
    private void OnCancelBlock(PlayerModel player, FriendModel friend)
    {
        // 表示文章
        string text = Localization.Format("FriendList.ConfirmCancelBlock", friend.toUser.nickname);

        // OKボタンの表示名
        string okBtnText = Localization.Get("FriendList.ConfirmCancelBlockOK");

        // キャンセルボタンの表示名
        string canselBtnText = Localization.Get("FriendList.ConfirmCancelBlockCancel");

        // ボタンを押したときのアクション
        ConfirmDialog dialog = ColorMessageConfirmDialog.Generate(text, okBtnText, canselBtnText);
        // UnBlock is requested only after the user confirms; the cancel button sends nothing. The
        // row's toUserId identifies the user to unblock.
        dialog.onOK = (ConfirmDialog pDialog) =>
        {
            // ブロックリスト
            ProposalBlockUserModel.UnBlock(friend.toUserId, () =>
            {
                // The reload runs only while the view still exists.
                if(!AlreadyDestroyed())
                {
                   RefreshView(currentTabType);
                }
            });
        };
    }

    // @brief データが存在するか
    private bool IsDataExists(int listCount)
    {
        // Example: 0 rows on page 3 of 3 still counts as data, so a pager is drawn instead of the
        // empty message. 0 rows on page 1 of 1 counts as empty.
        return listCount > 0 ||
            tabTotalPages[currentTabType] > 1 ||
            tabPages[currentTabType] > 1;
    }

    // 意思の回復を受け取り
    private void OnRecover(int needCrystal)
    {
        // ウィンドウ内の表示文字
        string text = Localization.Format("FriendList.ConfirmRecover");

        // 決定ボタン
        string touchBtn = Localization.Format("FriendList.Ok");

        // キャンセルボタン
        string cancelbtn = Localization.Format("FriendList.Cancel");

        // クリスタルが足りないときに不足しているウィンドウ
        string overWindow = Localization.Format("FriendList.LackVisitPoint");

        // ウィンドウを出す
        UseDiamondWindow useWindow = UseDiamondWindow.Generate(text, needCrystal, touchBtn, cancelbtn, overWindow);
        // The window passes its apply method only when crystals are used. That method is handed on
        // and runs after the server confirms the recovery.
        useWindow.onUseCrystal = (Action<int, Vector3> applyMethod) => 
        {
            // 決定ボタンを押した後の処理
            OnRecoverConfirmOK(needCrystal, applyMethod);
        };
    }

    // 決定ボタンを押した時の処理
    private void OnRecoverConfirmOK(int needCrystal, Action<int, Vector3> applyMethod)
    {
        // 意志回復のお知らせ発信
        NeighborModel.Recover(() =>
        {
            // On success the apply method runs with the crystal count and a zero position.
            // UpdateView(Other) then rebuilds the matching item and requests fresh matching data.
            if(!AlreadyDestroyed())
            {
                // Actionが存在していれば実行
                if(applyMethod != null)
                {
                    // 引数のあった場所にエントリェクトを出す
                    applyMethod(needCrystal, Vector3.zero);
                }

                // ここでサーバが動いていないと更新できない
                UpdateView(FriendListTabType.Other);
            }
        }, null);

    }

    // @brief フレンド申請未返信数の表示を更新
    private void RefreshCountBadgeView()
    {
        // ポピュラリティ情報
        UserPopularity popularity = SingletonBehaviour<GameController>.Instance.User.popularity;
        
        // フレンド申請 (通常) の表示
        if (popularity.receivedGameFriendRequestCount > 0)
        {
            // The game-friend count drives the Tugutomo badge, and the label shows the raw number.
            // After both badges, the in-game UI gets the combined receivedFriendRequestCount.
            tugutomoRequestCountBadge.SetActive(true);
            tugutomoRequestCountLabel.text = popularity.receivedGameFriendRequestCount.ToString();
        }
        else
        {
            tugutomoRequestCountBadge.SetActive(false);
        }

        // フレンド申請 (リアル) の表示
        if (popularity.receivedRealFriendRequestCount > 0)
        {
            // The real-friend count drives the Friend toggle's badge; a count of 0 hides it.
            friendRequestCountBadge.SetActive(true);
            friendRequestCountLabel.text = popularity.receivedRealFriendRequestCount.ToString();
        }
        else
        {
            friendRequestCountBadge.SetActive(false);
        }

        // インゲームUIの申請数表示を更新
        IngameController.Instance.IngameUIRoot.RefreshReceivedFriendRequestCount(popularity.receivedFriendRequestCount);
    }

    // グリッドのy座標を設定
    private void SetContentsGridPosition( float posY )
    {
        // Only y changes, so the grid keeps its x and z.
        Vector3 pos = scrollContentsGrid.transform.localPosition;
        pos.y = posY;
        scrollContentsGrid.transform.localPosition = pos;
    }

    // @brief 表示していたコンテンツを削除
    private void DeleteContents()
    {
        // The grid rows, the search item and the pager are cleared together, so no anchor keeps
        // objects from the previous tab. Both RefreshView and UpdateView call this before
        // building.
        Util.DeleteAllChildren(scrollContentsGrid.transform);
        Util.DeleteAllChildren(friendSearchItemPos.transform);
        Util.DeleteAllChildren(pagerItemPos.transform);
    }

    #endregion
}
