/*
 * Runs the marriage-partner listing screen: it shows the player's own avatar in a header, searches
 * for candidate avatars, and turns each candidate into a row that can propose or open a detail
 * view. Every search uses the same pair of calls: StartSearch clears the grid, locks the two
 * header buttons and shows a loading icon, and the request's callback then reaches EndSearch,
 * which stores the results, unlocks and rebuilds the rows. Searches come from Suggest at
 * Initialize, from ChurchSearchWindow with edited conditions, and from the paged clarified listing
 * toggled by OnClarifiedButton. The confirm, request and notice steps are handed to
 * ChurchDetailView as delegates, so both screens act for the same own avatar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 結婚斡旋画面。だだ広い厨二病クラス。
/// </summary>
public class ChurchListView : BaseUI
{
    [SerializeField]
    private UIGrid contentsGrid = null;

    [SerializeField]
    private UIAvatarView avatarView = null;

    [SerializeField]
    private UILabel ownNameLabel = null;

    [SerializeField]
    private UILabel ownAgeLabel = null;

    [SerializeField]
    private GameObject ownMaleIcon = null;

    [SerializeField]
    private GameObject ownFemaleIcon = null;

    [SerializeField]
    private GameObject ownFamilyHeadIcon = null;

    [SerializeField]
    private GameObject ownKonkatuIcon = null;

    [SerializeField]
    private UILabel ageLabel = null;

    [SerializeField]
    private UILabel rankLabel = null;

    [SerializeField]
    private UILabel skill1Label = null;

    [SerializeField]
    private UILabel skill2Label = null;

    [SerializeField]
    private UILabel skill3Label = null;

    [SerializeField]
    private GameObject marriageActivityCheckIcon = null;

    [SerializeField]
    private GameObject avatarClarifyCheckIcon = null;

    [SerializeField]
    private GameObject loadingIcon = null;

    [SerializeField]
    private UIScrollView scrollView = null;

    [SerializeField]
    Prefab searchResultPrefab = null;

    [SerializeField]
    private GameObject searchNotFoundPrefab = null;

    [SerializeField]
    private UIButton searchButton;

    [SerializeField]
    private UIButton clarifiedButton;

    [SerializeField]
    private Prefab pagerPrefab = null;

    /// <summary>
    /// The player's own avatar, set by Initialize; it fills the header and is the proposing side of
    /// every marriage request made from this screen or its detail view.
    /// </summary>
    private AvatarModel avatarModel;

    /// <summary>
    /// Current search results. Each row is given this same list instance plus its own index, so
    /// removing a rejected avatar and calling UpdateView keeps rows and list in step; EndSearch
    /// swaps in a new list for every result set.
    /// </summary>
    private List<AvatarModel> avatarModels = new List<AvatarModel>();

    /// <summary>
    /// Last search conditions. StartSearch stores a copy rather than the caller's object, so edits
    /// made later in the search window do not change what AvatarSearch resends or what the header
    /// shows.
    /// </summary>
    private ChurchSearchParameter prevSearchParameter = new ChurchSearchParameter();

    /// <summary>
    /// 1-based page for the clarified listing. The pager sets it before re-running the search, and
    /// it falls back to 1 whenever the response reports a single page.
    /// </summary>
    private int currentClarifiedPage = 1;

    /// <summary>
    /// Holds the open detail view; while it is non-null, OnDetailButton returns early instead of
    /// stacking a second detail view.
    /// </summary>
    private ChurchDetailView churchDetailView;

    /// <summary>
    /// Listener told about a newly created proposal, together with the own avatar, when the success
    /// notice closes; it may be left null.
    /// </summary>
    public Action<AvatarModel, ProposalModel> changePending;

    /// <summary>
    /// 開くときはリストを全部消す
    /// </summary>
    public override void Open(bool animation)
    {
        base.Open(animation);
        // Clearing on open keeps rows from an earlier visit from showing before the next search
        // result arrives.
        Util.DeleteAllChildren(contentsGrid.transform);
    }

    /// <summary>
    /// Must run after the view exists: it fills the header and then starts a suggestion search for
    /// the opposite gender within the player's rank category. Age fields are not set here, so on a
    /// fresh parameter ageMin and ageMax are 0 and the header's age label reads "-----", because no
    /// table range is 0 to 0.
    /// </summary>
    public void Initialize(AvatarModel m)
    {
        searchNotFoundPrefab.SetActive(false);

        avatarModel = m;
        avatarView.Initialize(avatarModel, true, AnimationStatus.Idle, false);

        ownNameLabel.text = avatarModel.name;

        ownAgeLabel.text = avatarModel.AgeToString() + "歳";
        // Any gender other than Male shows the female icon.
        if (avatarModel.gender == global::AvatarModel.Gender.Male)
        {
            ownMaleIcon.SetActive(true);
            ownFemaleIcon.SetActive(false);
        }
        else
        {
            ownMaleIcon.SetActive(false);
            ownFemaleIcon.SetActive(true);
        }

        ownFamilyHeadIcon.SetActive(avatarModel.IsHead);
        ownKonkatuIcon.SetActive(avatarModel.MarriageActivity);
        prevSearchParameter.gender = (avatarModel.gender == global::AvatarModel.Gender.Male) ?
            global::AvatarModel.Gender.Female : global::AvatarModel.Gender.Male;
        prevSearchParameter.rankCategory = IngameController.Instance.User.MstRank.Category;
        prevSearchParameter.marriageActivity = false;

        // StartSearch runs before the request so the grid is emptied, the buttons are locked and
        // the loading icon is up before any callback can arrive; passing the parameter also copies
        // it and refreshes the header labels.
        StartSearch(prevSearchParameter);
        AvatarModel.Suggest(avatarModel.id.Value, prevSearchParameter.gender, EndSearch);
    }

    public void OnBackButton()
    {
        Back();
    }

    private void Back()
    {
        // With no navigation stack there is nothing to pop, and the call does nothing.
        if (navigation != null)
        {
            navigation.Back();
        }
    }

    private void Lock()
    {
        // Both header buttons stay disabled between StartSearch and EndSearch so a second search
        // cannot start while one is pending.
        SearchButtonLock();
        ClarifiedButtonLock();
    }

    private void Unlock()
    {
        SearchButtonUnLock();
        ClarifiedButtonUnLock();
    }

    /// <summary>
    /// 「みんなを見る」ボタンのロック
    /// </summary>
    private void ClarifiedButtonLock()
    {
        clarifiedButton.isEnabled = false;
    }

    /// <summary>
    /// 「みんなを見る」ボタンのロック解除
    /// </summary>
    private void ClarifiedButtonUnLock()
    {
        /* ダイアログ等で、先に別のウィンドウに遷移して戻ってきたとき、
         * すでに画面が消えているので、nullチェックしないと落ちることがある。
         * 一手遅い。 */
        if (clarifiedButton != null)
        {
            clarifiedButton.isEnabled = true;
        }
    }

    /// <summary>
    /// 「検索する」ボタンのロック
    /// </summary>
    private void SearchButtonLock()
    {
        searchButton.isEnabled = false;
    }

    /// <summary>
    /// 「検索する」ボタンのロック解除
    /// </summary>
    private void SearchButtonUnLock()
    {
        /* ダイアログ等で、先に別のウィンドウに遷移して戻ってきたとき、
         * すでに画面が消えているので、nullチェックしないと落ちることがある。
         * 一手遅い。 */
        if (searchButton != null)
        {
            searchButton.isEnabled = true;
        }
    }

    /// <summary>
    /// 検索条件画面へ
    /// </summary>
    public void OnSearchButton()
    {
        // The window receives the current conditions, and its search callbacks are wired back
        // here, so its search clears this list and its results land in EndSearch.
        ChurchSearchWindow churchSearchWindow = SingletonBehaviour<UIManager>.Instance
            .PresentUI<ChurchSearchWindow>("ChurchSearchWindow");

        churchSearchWindow.View.Initialize(prevSearchParameter);
        churchSearchWindow.View.onStartSearch = StartSearch;
        churchSearchWindow.View.onEndSearch = EndSearch;
    }

    /// <summary>
    /// 検索スタート
    /// </summary>
    /// <param name="parameter"></param>
    private void StartSearch(ChurchSearchParameter parameter = null)
    {
        // A null parameter comes from the clarified and condition re-searches; the stored
        // conditions and the header then stay as they are.
        if (parameter != null)
        {
            prevSearchParameter = new ChurchSearchParameter(parameter);
            // 見出し部分の更新
            SetParameter(parameter);
        }

        //一覧消しとく
        Util.DeleteAllChildren(contentsGrid.transform);

        Lock();
        // The loading icon is copied under loadingIcon, and _UpdateView removes it by deleting
        // loadingIcon's children once the rows are laid out.
        SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingIcon);
    }

    /// <summary>
    /// 検索結果を保持
    /// </summary>
    /// <param name="models"></param>
    private void EndSearch(AvatarModel[] models)
    {
        // The search response can arrive after this screen has been destroyed; touching its
        // widgets then is skipped.
        if (AlreadyDestroyed())
        {
            return;
        }
        avatarModels.Clear();
        avatarModels = new List<AvatarModel>(models);

        Unlock();
        UpdateView();
    }

    /// <summary>
    /// 検索結果をリストへ反映
    /// </summary>
    private void UpdateView()
    {
        // Rebuilding runs as a coroutine because the scroll reset and the button lock list are
        // applied one frame after the rows are created.
        StartCoroutine(_UpdateView());
    }

    /// <summary>
    /// 検索結果をリストへ反映
    /// </summary>
    /// <returns></returns>
    private IEnumerator _UpdateView()
    {
        //見るボタンをすぐに押した時などにダブることの防止
        Util.DeleteAllChildren(contentsGrid.transform);
        // Collects the new rows so SetLockButtons can register their buttons after the frame wait.
        List<ChurchSearchResult> results = new List<ChurchSearchResult>();

        if (avatarModels.Count > 0)
        {
            searchNotFoundPrefab.SetActive(false);

            for (int i = 0; i < avatarModels.Count; i++)
            {
                GameObject obj = Util.InstantiateTo(contentsGrid.gameObject, searchResultPrefab);
                var result = obj.GetComponent<ChurchSearchResult>();
                // The zero-padded prefix gives row names in list order, for example index 12
                // becomes "0012_" followed by the prefab's name.
                result.name = i.ToString("D4") + "_" + result.name;
                result.Initialize(avatarModels, i);
                result.onArrangedMarriage = ConfirmArrangedMarriage;
                result.onDetailButton = OnDetailButton;
                results.Add(result);
            }
        }
        else
        {
            // An empty result shows the not-found object; the grid is still repositioned and the
            // loading icon still removed below.
            searchNotFoundPrefab.SetActive(true);
        }

        contentsGrid.repositionNow = true;
        // Waits one frame so the requested grid reposition can take effect before the scroll view
        // is reset.
        yield return null;
        SetLockButtons(results);
        scrollView.ResetPosition();
        Util.DeleteAllChildren(loadingIcon.transform);
    }

    private void SetLockButtons(List<ChurchSearchResult> searchResultList)
    {
        // Rebuilds the inherited lock list from scratch: the two header buttons plus two buttons
        // per row, so ten rows give 22 entries.
        lockButtons.Clear();
        lockButtons.Add(searchButton);
        lockButtons.Add(clarifiedButton);

        foreach (var result in searchResultList)
        {
            lockButtons.Add(result.ArrangedMarriageButton);
            lockButtons.Add(result.DetailButton);
        }
    }

    /// <summary>
    /// 紹介条件を反映
    /// </summary>
    /// <param name="parameter"></param>
    private void SetParameter(ChurchSearchParameter parameter)
    {
        // Copies the header labels from the parameter's text properties, such as "20〜24" for ages
        // 20 to 24.
        ageLabel.text = parameter.AgeText;
        rankLabel.text = parameter.RankCategoryText;
        skill1Label.text = parameter.Skill1Text;
        skill2Label.text = parameter.Skill2Text;
        skill3Label.text = parameter.Skill3Text;
        marriageActivityCheckIcon.SetActive(parameter.marriageActivity);
    }

    /// <summary>
    /// 結婚できるかどうか確認し、できるならダイアログ出す
    /// </summary>
    /// <param name="target"></param>
    private void ConfirmArrangedMarriage(AvatarModel target)
    {
        // Row handler: the confirm window opens with its detail button shown, and OK sends the
        // request with RequestSuccess as the success step and fromDetailView false. The lambda
        // ignores the avatar it receives and uses the captured target.
        OpenConfirmArrangeMarriage(target, a =>
        {
            DoArrangedMarriage(target, RequestSuccess, false);
        });
    }

    /// <summary>
    /// プロポーズウィンドウを開く
    /// </summary>
    /// <param name="target">Target.</param>
    /// <param name="onOK">On ok.</param>
    /// <param name="detail">If set to <c>true</c> detail.</param>
    private void OpenConfirmArrangeMarriage(AvatarModel target, Action<AvatarModel> onOK, bool detail = true)
    {
        // A target that cannot marry gets an information dialog instead of the proposal window:
        // the under-age message when UnderGainFamiliesAgeMin is true, otherwise the over-age
        // message.
        if (target.CanMarry)
        {
            ProposeApproachWindow proposeWindow = SingletonBehaviour<UIManager>.Instance
                .PresentUI<ProposeApproachWindow>("ChurchProposeWindow");
            //ここで申込画面の初期化を行う
            proposeWindow.Initialize(avatarModel, target);
            proposeWindow.SetView(Localization.Get("ProposeApproachWindow.Arrange.Message"),
                Localization.Format("ProposeApproachWindow.Arrange.SubMessage", target.name),
                Localization.Get("ProposeApproachWindow.Arrange.OK"),
                Localization.Get("ProposeApproachWindow.Arrange.Cancel"));
            proposeWindow.onOK = onOK;
            proposeWindow.onDetail = () =>
            {
                // Looks up the target by id in the current list and opens the detail view at that
                // position over an array copy of the list.
                int index = avatarModels.FindIndex(m => m.id == target.id);
                OnDetailButton(avatarModels.ToArray(), index);
            };
            // Passing detail as false hides the window's detail button.
            proposeWindow.DetailButtonSetActive(detail);
        }
        else
        {
            string message;
            if (target.UnderGainFamiliesAgeMin)
            {
                message = Localization.Get("ConfirmArrangedMarriage.UnderAge.Message");
            }
            else
            {
                message = Localization.Get("ConfirmArrangedMarriage.OverAge.Message");
            }
            ConfirmDialog.Generate(message
                ,Localization.Get("ConfirmArrangedMarriage.OK")
                ,null
                ,null
                ,false);
        }
    }

    /// <summary>
    /// 結婚できるかどうか確認し、結婚する
    /// </summary>
    /// <param name="target"></param>
    private void DoArrangedMarriage(AvatarModel target, Action<ProposalModel> onSuccess, bool fromDetailView)
    {
        // If the own avatar is unwilling, no request is sent, and closing the dialog closes
        // navigation's base UI.
        if (avatarModel.CanMarry == false)
        {
            //結婚したくなかったら不成立
            string comment = avatarModel.name + "は、結婚したくないようです";
            ConfirmDialog dialog = ConfirmDialog.Generate(comment,
                "OK",
                null, null, false);
            dialog.OnDisappeared = () =>
            {
                navigation.BaseUI.Close();
            };
            return;
        }

        MstRank myRank = SingletonBehaviour<GameController>.Instance.User.MstRank;
        MstRank targetRank = target.user.MstRank;
        //好感度によってサーバー側で結婚成立するかどうか決まるが，
        //クライアント側で確定で拒否する場合は成立リクエストを送らず，
        //拒否画面を表示したい
        if (ProposalModel.AffinityPoint(avatarModel, target, myRank, targetRank) >= 0)
        {
            // The UI lock is held across the request and released either in the success callback
            // or when the error window closes.
            SingletonBehaviour<UIManager>.Instance.Lock();
            ProposalModel.Create(avatarModel.id.Value, target.id.Value, ProposalModel.Approach.Arranged, p =>
            {
                IngameController.Instance.Achieve(MstAchievement.Category.ArrangeMarriage);
                SingletonBehaviour<UIManager>.Instance.Unlock();
                if (onSuccess != null)
                {
                    onSuccess(p);
                }
            }, err => {
                // The split error is read through both the AvatarComment and WindowComment keys,
                // so both must be present.
                Dictionary<string, string> message = ProposalModel.ErrorMassageSplit(err);
                AvatarCommentWindow dialog = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarCommentWindow>("AvatarCommentWindow");
                dialog.Initialize(avatarModel,
                                  message["AvatarComment"],
                                  message["WindowComment"],
                                  AnimationStatus.Hate);
                dialog.onClose = () => {
                    SingletonBehaviour<UIManager>.Instance.Unlock();
                };
            });
        }
        else
        {
            //拒否
            string avatarComment = "イヤ....\n他の人がいい!";
            string windowComment = "どうやら相手が好みではないようです";
            AvatarCommentWindow dialog = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarCommentWindow>("ChurchAvatarRejectWindow");
            dialog.Initialize(avatarModel,
                                avatarComment,
                                windowComment,
                               AnimationStatus.Hate);
            // The avatar is removed from the shared list on close. When the proposal came from the
            // detail view, Back pops that view before the list is rebuilt without the target, and
            // the tutorial step is inserted last.
            dialog.onClose = () =>
            {
                // 成立しなければ一覧では消す
                avatarModels.Remove(target);
                if (fromDetailView)
                {
                    Back();
                }
                UpdateView();

                SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.AvatarRebel);
            };
        }
    }

    /// <summary>
    /// 結婚成立して申し込み画面に飛ぶ時の処理
    /// </summary>
    /// <param name="proposal"></param>
    private void RequestSuccess(ProposalModel proposal)
    {
        // Used by the list path: after the success notice closes, this screen is popped as well.
        NoticeSuccess(proposal, () =>
        {
            Back();
        });
    }

    /// <summary>
    /// 申込画面にとぶ
    /// </summary>
    /// <param name="proposal"></param>
    /// <param name="onClose"></param>
    private void NoticeSuccess(ProposalModel proposal, Action onClose)
    {
        // Shared with the detail view. When the notice closes, changePending fires first and then
        // the caller's onClose, so listeners see the proposal before any screen is popped.
        ProposeRequestSuccessWindow noticeSuccess = SingletonBehaviour<UIManager>.Instance
            .PresentUI<ProposeRequestSuccessWindow>("ChurchRequestSuccessWindow");
        noticeSuccess.Initialize(avatarModel, proposal.toAvatar);
        noticeSuccess.onClose = () =>
        {
            if (changePending != null)
            {
                changePending(avatarModel, proposal);
            }

            if (onClose != null) {
                onClose();
            }
        };
    }

    /// <summary>
    /// The detail view receives this view's confirm, marriage and notice methods, so its proposals
    /// use the same own avatar and update this list. It is added as a child of navigation's base UI
    /// and pushed onto the stack.
    /// </summary>
    private void OnDetailButton(AvatarModel[] targetList, int selectNum)
    {
        // 格ごとに詳細ボタンがあるので（一時的処置）
        if(churchDetailView != null)
        {
            return;
        }
        churchDetailView = SingletonBehaviour<UIManager>.Instance.GenerateUI<ChurchDetailView>("ChurchDetailView");
        churchDetailView.Initialize(targetList, selectNum);
        churchDetailView.openConfirmArrangeMarriage = OpenConfirmArrangeMarriage;
        churchDetailView.doArrangedMarriage = DoArrangedMarriage;
        churchDetailView.noticeSuccess = NoticeSuccess;
        churchDetailView.onRequestSuccess = OnRequestSuccessFromDetailView;
        navigation.BaseUI.AddChild(churchDetailView);
        navigation.PushUI(churchDetailView);
    }

    /// <summary>
    /// 詳細画面から申し込められた場合、前の画面も閉じる
    /// </summary>
    private void OnRequestSuccessFromDetailView()
    {
        // While this screen is still animating, the Back is deferred to OnAppeared, replacing any
        // handler assigned there before; either way it is skipped if the screen was destroyed or
        // has no navigation.
        if (IsAnimating)
        {
            OnAppeared = () =>
            {
                if (!AlreadyDestroyed())
                {
                    if (navigation != null)
                    {
                        navigation.Back();
                    }
                }
            };
        }
        else
        {
            if (!AlreadyDestroyed())
            {
                if (navigation != null)
                {
                    navigation.Back();
                }
            }
        }
    }

    /// <summary>
    /// 検索と真なる異性を見る検索の切り替えボタン
    /// </summary>
    public void OnClarifiedButton()
    {
        // The check icon's new state selects the mode: shown means the clarified listing, hidden
        // means a re-run of the stored conditions.
        avatarClarifyCheckIcon.SetActive(!avatarClarifyCheckIcon.activeSelf);

        if (avatarClarifyCheckIcon.activeSelf)
        {
            AvatarClarifiedSingles();
        }
        else
        {
            AvatarSearch();
        }
    }

    /// <summary>
    /// 真なる異性を探す
    /// </summary>
    private void AvatarClarifiedSingles()
    {
        // Called with no argument so the header keeps the condition labels. The pager is added
        // after EndSearch has already rebuilt the rows, so it lands after them and is not deleted.
        // Re-locking the search button undoes EndSearch's unlock, keeping condition search
        // disabled in this mode.
        StartSearch();
        AvatarModel.ClarifiedSingles(currentClarifiedPage, avatarModel, (pagerModel) =>
        {
            if (!AlreadyDestroyed())
            {
                EndSearch(pagerModel.avatars);
                if (pagerModel.page.total > 1)
                {
                    SetupPager(pagerModel);
                }
                else
                {
                    currentClarifiedPage = 1;
                }
                SearchButtonLock();
            }
        });
    }

    /// <summary>
    /// 検索条件での検索
    /// </summary>
    private void AvatarSearch()
    {
        // Resends the stored conditions, including the stored marriageActivity, and leaves both
        // header buttons unlocked after EndSearch.
        StartSearch();
        AvatarModel.Search(
            prevSearchParameter.ageMin,
            prevSearchParameter.ageMax,
            prevSearchParameter.gender,
            prevSearchParameter.rankCategory,
            prevSearchParameter.skill1Type,
            prevSearchParameter.skill1Level,
            prevSearchParameter.skill2Type,
            prevSearchParameter.skill2Level,
            prevSearchParameter.skill3Type,
            prevSearchParameter.skill3Level,
            prevSearchParameter.marriageActivity,
            models =>
            {
                EndSearch(models);
            }
        );
    }

    private void SetupPager(PagerAvatarModel pagerModel)
    {
        // Both directions share one handler that receives the target page; re-running the
        // clarified search clears the grid, pager included, and builds a new pager if more than
        // one page remains.
        GameObject obj = Util.InstantiateTo(contentsGrid.gameObject, pagerPrefab);
        PagerItem pager = obj.GetComponent<PagerItem>();
        pager.Initialize(currentClarifiedPage, pagerModel.page.total);

        Action<int> changePage = (page) =>
        {
            currentClarifiedPage = page;
            AvatarClarifiedSingles();
        };

        pager.onNextPage = changePage;
        pager.onPrevPage = changePage;

        contentsGrid.repositionNow = true;
    }
}
