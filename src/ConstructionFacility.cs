/*
 * Runs a facility that must be built by worker avatars before it can be activated. It tracks the
 * builders that are still working in workingBuilders and the avatars linked to the site in
 * avatarModels. A RemainingTimeExecuter timer (counter) calls Progress and Completed back into the
 * class. Players assign avatars through the avatar select window or the constructing view. As
 * builders finish, their avatars are unlinked and the timer is rebuilt for those still working.
 * CompleteBuild swaps in the finished object, and a later tap calls Activate, which hands the
 * facility to FacilityManager and clears Model.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// 建設施設の処理など。
/// </summary>
public class ConstructionFacility : FacilityBase
{
    #region Constants

    /// <summary>
    /// 到着時に発生するランクポイント.
    /// </summary>
    private const int activateRankPoint = 10;

    #endregion


    #region Serialize Fields

    /// <summary>
    /// 建設完了前のゲームオブジェクト.
    /// </summary>
    [SerializeField]
    private GameObject constructionObj;

    /// <summary>
    /// 建設完了後のゲームオブジェクト.
    /// </summary>
    [SerializeField]
    private GameObject completeObj;

    /// <summary>
    /// 商品格納部分のスプライトレンダラのリスト.
    /// </summary>
    [SerializeField]
    private List<SpriteRenderer> productSprites = new List<SpriteRenderer>();

    /// <summary>
    /// 完成したときに再生されるアニメーター.
    /// </summary>
    [SerializeField]
    private Animator completeAnimator;

    /// <summary>
    /// 追加ボタンをタップしたときのSE.
    /// </summary>
    [SerializeField]
    private string addButtonTapSe = "se_common_open";

    /// <summary>
    /// 建設中の当たり判定.
    /// </summary>
    [SerializeField]
    private Collider2D constractionCollider;

    /// <summary>
    /// 建設完了後の当たり判定.
    /// </summary>
    [SerializeField]
    private Collider2D completeCollider;

    #endregion

    #region Member Fields

    /// <summary>
    /// 工事中ビュー.
    /// </summary>
    private ConstructingView view;

    /// <summary>
    /// 工事の残り時間カウンター.
    /// </summary>
    private RemainingCounter counter;

    /// <summary>
    /// アバター選択ウィンドウ.
    /// </summary>
    private AvatarSelectWindow avatarSelectWindow;

    /// <summary>
    /// 建設施設に割り当たっているアバターの最大数(1)
    /// </summary>
    private int maxWorkerNum = 1;

    /// <summary>
    /// 工事に携わるアバターデータ.
    /// </summary>
    private List<AvatarModel> avatarModels = new List<AvatarModel>();

    /// <summary>
    /// 作業中のビルダー
    /// </summary>
    private List<FacilityModel.Builder> workingBuilders = new List<FacilityModel.Builder>();

    /// <summary>
    /// アバター毎の入り口タイルの割り当て.
    /// </summary>
    /// <remarks>
    /// 割り当てをセーブしないこと
    /// </remarks>
    private Dictionary<AvatarControl, GridUV> assignEntranceTile = new Dictionary<AvatarControl, GridUV>();

    /// <summary>
    /// アバター毎の入り口経路の割り当て.
    /// </summary>
    /// <remarks>
    /// 割り当てをセーブしないこと
    /// </remarks>
    private Dictionary<AvatarControl, Vector2Path> assignEntrancePath = new Dictionary<AvatarControl, Vector2Path>();

    #endregion


    #region Properties

    /// <summary>
    /// The title fills the facility's name into the localized AvatarSelectWindow title format.
    /// </summary>
    public string AvatarSelectWindowTitleText
    {
        get { return Localization.Format("ConstructionFacility.AvatarSelectWindow.Title", MstData.name); }
    }

    #endregion


    #region Game State

    /// <summary>
    /// Rebuilds in-memory state from the saved model: it re-collects unfinished builders, relinks
    /// their avatars and restarts the timer, or jumps straight to the completed look.
    /// </summary>
    public override void Restore()
    {
        foreach (var b in Model.builders)
        {
            if (!b.IsEnd)
                workingBuilders.Add(b);
        }

        // The worker cap is the smaller footprint side; for example sizeU 3 and sizeV 2 allow 2
        // builders.
        int sizeU = Model.Mst.sizeU;
        int sizeV = Model.Mst.sizeV;
        maxWorkerNum = ((sizeU < sizeV) ? sizeU : sizeV);

        UserModel user = IngameController.Instance.User;
        // A zero workload with requirements met counts as an instant build, so it is shown
        // completed exactly like a build whose work has ended.
        if ((Model.Mst.Construction.workLoad == 0 && Model.IsBuildRequirementsMet(user)) || Model.IsBuildEnded)
        {
            // 建設終了: 設置状態を完了にしておく.
            CompleteBuild();
        }
        else
        {
            // 作業中の場合は、作業者のアバターを取得.
            foreach (var builder in workingBuilders)
            {
                // A builder whose avatar id is no longer among the workers is handed
                // GetHandoffButler's avatar, so every restored builder still gets an avatar to
                // link.
                AvatarModel model = SingletonBehaviour<AvatarManager>.Instance.Workers.Find((m) => m.id == builder.avatarId);
                if (model == null)
                    model = GetHandoffButler();

                builder.Avatar = model;
                avatarModels.Add(model);

                // アバターを連携する
                LinkAvatar(model, true);
            }

            // Restarts the countdown for the relinked builders; it does nothing when no builder is
            // still working.
            StartBuild();
        }
    }

    #endregion


    #region Tap Action

    /// <summary>
    /// Taps away from home go straight to the base handling. At home the tap either reports a lock,
    /// opens a menu or view for the current construction status, or activates the finished
    /// facility.
    /// </summary>
    public override void OnTap(bool isHome)
    {
        if (isHome == false)
        {
            base.OnTap(isHome);
            return;
        }

        // Taps are ignored while the model reports completed builders still connecting.
        if (Model.IsConnectingCompleteBuilders)
            return;

        bool isActivate = false;

        UserModel user = IngameController.Instance.User;

        // 土木カテゴリの場合は、先行投資以外では工事できない.
        var c = Model.Mst.category;
        var isWorkshop = c == FacilityCategory.Workshop;
        var isMine = c == FacilityCategory.Mine;
        var isSea = c == FacilityCategory.Sea;
        var isMountain = c == FacilityCategory.Mountain;

        // Workshop, Mine, Sea and Mountain sites show the model's locked message until build
        // requirements are met.
        if (isWorkshop || isMine || isSea || isMountain)
        {
            if (!Model.IsBuildRequirementsMet(user))
            {
                SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(Model.LockedMessage, GetCenterPoint(), 2);

                // The tap sound is blanked only for this base call and restored right after, so
                // the base tap behaviour runs silently here and later taps keep their sound.
                string _facilityTapSE = facilityTapSE;
                facilityTapSE = string.Empty;
                base.OnTap(isHome);
                facilityTapSE = _facilityTapSE;

                return;
            }
        }

        // This is the same instant-build test as in Restore; such a site activates on its first
        // tap without any workers.
        if (Model.Mst.Construction.workLoad == 0 && Model.IsBuildRequirementsMet(user))
        {
            // 即時クリエの工事待機中.
            isActivate = true;
        }
        else
        {
            // Waiting opens worker selection, Constructing opens the progress view, and Completed
            // activates; any other status only reaches base.OnTap below.
            switch (Model.ConstructionStatus)
            {
                case FacilityModel.Construction.Status.Waiting:
                    // アバターメニューの表示.
                    OpenAvatarMenu();
                    break;

                case FacilityModel.Construction.Status.Constructing:
                    // 工事中ビューの表示.
                    OpenConstructingView();
                    break;

                case FacilityModel.Construction.Status.Completed:
                    // 設置完了.
                    isActivate = true;
                    break;
            }
        }

        // Activation replaces the base tap handling rather than running alongside it.
        if (isActivate)
            Activate();
        else
            base.OnTap(isHome);
    }

    #endregion

    #region Open UI Method

    /// <summary>
    /// Shows a notice and stops if no avatar can construct and is available, or if the worker cap
    /// is already filled. It also stops if a select window reference is still held.
    /// </summary>
    private void OpenAvatarMenu()
    {
        // 建築できるアバターの一覧.
        List<AvatarModel> avatarList = SingletonBehaviour<AvatarManager>.Instance.Workers.FindAll((a) => a.CanConstruct && a.IsAvailable);

        if (avatarList.Count == 0)
        {
            // 利用可能なアバターがいません
            SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(Localization.Get("DoseNotHaveAnyWorkableAvatar"), GetCenterPoint(), 2);
            return;
        }

        int workerNum = avatarModels.Count;
        // With the usual cap of 1, a single linked avatar is enough to block adding more.
        if (workerNum >= maxWorkerNum)
        {
            // 人数が足りないためボタンをタッチしても反応しない
            string lackMessage = Localization.Get("ConstructingView.AddButtonTapMessaage");
            SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(lackMessage, GetCenterPoint(), 2);

            return;
        }

        if (avatarSelectWindow != null)
            return;

        SetAvatarSelectWindow(avatarList);
    }

    /// <summary>
    /// The add button is disabled when no avatar is usable or the cap is reached, but the view
    /// still opens so progress and the time-chop option remain visible.
    /// </summary>
    private void OpenConstructingView()
    {
        // 建築できるアバターの一覧.
        List<AvatarModel> avatarList = SingletonBehaviour<AvatarManager>.Instance.Workers.FindAll((a) => a.CanConstruct && a.IsAvailable);

        // アバターが足りない場合は、ボタンをタッチしても反応しない.
        bool isDisableButton = avatarList.Count == 0 || avatarModels.Count >= maxWorkerNum;

        view = SingletonBehaviour<UIManager>.Instance.PresentUI<ConstructingView>("ConstructingView");
        // ChopTime is passed in so the view's speed-up button can finish the build through this
        // class.
        view.Initialize(Model, counter, this.transform, isDisableButton, ChopTime);
        view.onAddButtonTap = OnAddButtopnTap;
    }

    /// <summary>
    /// Unlike OpenAvatarMenu, this handler opens the window without checking the avatar count or
    /// the cap again.
    /// </summary>
    private void OnAddButtopnTap()
    {
        // 建築できるアバターの一覧.
        List<AvatarModel> avatarList = SingletonBehaviour<AvatarManager>.Instance.Workers.FindAll((a) => a.CanConstruct && a.IsAvailable);

        SetAvatarSelectWindow(avatarList);
    }

    /// <summary>
    /// Sorts the candidates by construction power for this facility, highest first, and opens the
    /// window with the number of slots still free.
    /// </summary>
    private void SetAvatarSelectWindow(List<AvatarModel> avatarList)
    {
        // The add sound plays only when at least one worker is already assigned and the sound name
        // is not empty.
        int workerCount = avatarModels.Count;

        // ほかのアバターを選択できるなら、SEならし
        if (addButtonTapSe != string.Empty && workerCount > 0)
            SingletonBehaviour<SoundManager>.Instance.PlaySound(addButtonTapSe);

        // 建設力が高い順.
        avatarList.Sort((a, b) => b.ability.ConstrucitonPower(Model.Mst).CompareTo(a.ability.ConstrucitonPower(Model.Mst)));

        avatarSelectWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarSelectWindow>("AvatarSelectWindow");
        // The last argument is the number of free slots; with maxWorkerNum 2 and one worker
        // linked, one more avatar can be picked.
        avatarSelectWindow.ReceiveSettings(
            AvatarSelectWindowTitleText,
            DisplayNumType.None,
            avatarList,
            null,
            maxWorkerNum - workerCount);

        // Each candidate's preview animation comes from its construction power, as set out in
        // CreateAnimationDictionary.
        avatarSelectWindow.SetAnimationDictinary(CreateAnimationDictionary(avatarList));
        avatarSelectWindow.SetMaxAvatar(maxWorkerNum);
        avatarSelectWindow.onDecide = OnAddAvatarDecide;
    }

    #endregion


    /// <summary>
    /// 設置完了.
    /// </summary>
    private void Activate()
    {
        // During a tutorial, activation is allowed only at the step tagged ActivateBakery.
        if (
            SingletonBehaviour<TutorialManager>.Instance.InTutorial &&
            SingletonBehaviour<TutorialManager>.Instance.CurrentTutorial.eventTag != "ActivateBakery"
            )
            return;

        // A timer that exists but has not finished blocks activation; instant builds have no timer
        // and pass.
        if (counter != null && counter.IsCompleted() == false)
            return;

        // Both colliders are turned off, unlike CompleteBuild, which enables the completed
        // collider.
        constractionCollider.enabled = false;
        completeCollider.enabled = false;

        Model.Activate();

        Vector3 popPoint = SingletonBehaviour<IconLauncher>.Instance.WorldToUIPoint(this.transform);
        IngameController.Instance.IncreaseRankPoint(activateRankPoint, popPoint, IconLauncher.IconType.Homing);
        // Rank points pop from this facility's screen position before the facility is handed to
        // FacilityManager.
        SingletonBehaviour<FacilityManager>.Instance.ChangeFacility(this);

        // 工房の場合は、初回の交易入港開始
        if (Model.Mst.category == FacilityCategory.Workshop)
            IngameController.Instance.PlayTradeShipArrivingFirst();

        // Model is cleared only after the workshop category check above, which still reads it.
        this.Model = null;

        // チュートリアル用処理.
        SingletonBehaviour<TutorialManager>.Instance.CompleteOneStep();

        // 建設完了エフェクト＆サウンド
        completeAnimator.SetTrigger("Open");
    }

    /// <summary>
    /// Mountain, Sea and Mine use the exploration wording; every other category, Workshop included,
    /// gets the plain built message.
    /// </summary>
    public string GetCompletionMessage()
    {
        switch (MstData.category)
        {
            case FacilityCategory.Mountain:
            case FacilityCategory.Sea:
            case FacilityCategory.Mine:
                return Localization.Format("SimpleMessage.FacilityBuilded.Exploration", MstData.name);
            default:
                return Localization.Format("SimpleMessage.FacilityBuilded", MstData.name);
        }
    }

    #region Internal Method

    /// <summary>
    /// 演出終了時にオブジェクトを破棄する.
    /// </summary>
    private void OnUnwrapEnd()
    {
        // Called when the unwrap effect ends, this removes the whole facility object.
        Destroy(this.gameObject);
    }

    private void ShowCompleteMessage()
    {
        // The message is skipped unless the model says the build has ended, and the model records
        // that it was shown.
        if (!Model.IsBuildEnded)
            return;

        string message = GetCompletionMessage();

        SingletonBehaviour<SimpleMessageNoticer>.Instance.Add(message);

        Model.ShowedBuildComplete = true;
    }
    #endregion


    #region Received Message

    /// <summary>
    /// 工事速度アップによる時短ボタンのタップ.
    /// </summary>
    private void ChopTime(int needCrystal, Action<int, Vector3> applyMethod)
    {
        // ReduceBuilders is given a callback that charges the crystals through applyMethod, when
        // one is set, and then shows the completion message.
        Model.ReduceBuilders(() =>
        {
            if (applyMethod != null)
                applyMethod(needCrystal, Vector3.zero);

            ShowCompleteMessage();
        });

        // The completed look is applied at once, not left to the model callback or the timer.
        CompleteBuild();

        EndWorkingAnimation();

        // Clearing OnCompleted keeps the timer from later running Completed on a build that is
        // already finished.
        counter.OnCompleted = null;
    }

    private void Completed()
    {
        // Timer completion. If the facility is moving, the visual follow-up waits for MoveEnd,
        // which runs the same test.
        Model.CompleteBuilders(() =>
        {
            ShowCompleteMessage();
        });

        if (!IsMoving())
        {
            // A non-null BuildEndAt means the whole build is done; null means only some builders
            // finished, so FinishWork releases them.
            if (Model.BuildEndAt() != null)
            {
                CompleteBuild();
            }
            else
            {
                FinishWork();
            }
        }

        if (workingBuilders.Count == 0)
            EndWorkingAnimation();
    }

    /// <summary>
    /// 建築が終了した処理.
    /// </summary>
    private void FinishWork()
    {
        // Releases every builder sharing the first working builder's end time, then restarts the
        // timer for the rest.
        if (workingBuilders.Count == 0)
            return;

        // 建設終了補タイミング
        var endAt = workingBuilders[0].endAt;

        // 終了した建設士のアバターを連携解除.
        for (int i = 0; i < workingBuilders.Count; i++)
        {
            FacilityModel.Builder builder = workingBuilders[i];
            // Builders are matched by equal endAt, so several workers who finish together leave in
            // one pass.
            if (builder.endAt.Equals(endAt))
            {
                // A builder whose avatar control is not linked is only logged and skipped; it is
                // still removed from workingBuilders below.
                AvatarControl avatar = avatars.Find(a => a.Id == builder.Avatar.id.Value);
                if (avatar == null)
                {
                    Debug.LogWarning("Not Found AvatarControl! Please Check FacilityBuilders And Avatars.");
                    continue;
                }

                // Each released avatar leaves 2 seconds after the one before it, by list index: 0
                // s, 2 s, 4 s.
                UnlinkAvatar(avatar, i * 2.0f);
                avatarModels.Remove(avatar.ModelData);
            }
        }

        // 終了した建設士を一時停止リストから削除.
        workingBuilders.RemoveAll(b => b.endAt.Equals(endAt));

        // StartBuild returns at once if no builder remains.
        StartBuild();
    }

    /// <summary>
    /// 建設完了の共通処理.
    /// </summary>
    private void CompleteBuild()
    {
        // Shows the finished object and collider, closes any open construction UI, and releases
        // every linked avatar.
        constructionObj.SetActive(false);
        completeObj.SetActive(true);

        constractionCollider.enabled = false;
        completeCollider.enabled = true;

        // 工事中ビューが開いていたら、閉じる.
        if (view != null)
        {
            view.Close(false);
            view = null;
        }

        // アバター選択ウィンドウが開かれていたら閉じる.
        if (avatarSelectWindow != null)
        {
            avatarSelectWindow.Close();
            avatarSelectWindow = null;
        }

        // 施設内にアバターがいる場合はアバターの位置を施設の一番上に.
        foreach (AvatarControl avatar in avatars)
        {
            // アバターがこの施設タイルとしてテリトリーで認識されているか確認
            GridUV avatarTileUV = TerritorySettings.transformToGridPoint(avatar.Position);
            // Only avatars whose tile belongs to this facility's territory are moved, and each
            // goes to the centre of its assigned entrance tile.
            TerritoryAttribute avatarTerritory = SingletonBehaviour<IngameTerritory>.Instance.GetAttribute(avatarTileUV);
            if (avatarTerritory.Facility == this)
            {
                // この施設タイルとしてテリトリーで認識されているアバターの座標を設定し直す
                Vector3 pos = TerritorySettings.tileCenter(GetEntranceTile(avatar));
                avatar.Position = pos;
            }
        }

        // 配置されているアバターがいたら、連携解除する
        // ※完成時に配置アニメーションを行うようにする.
        int c = 0;
        // The loop runs over a copy, so it does not depend on Avatars staying unchanged while
        // avatars are unlinked; delays are staggered by 2 seconds.
        foreach (AvatarControl avatar in Avatars.ToArray())
        {
            UnlinkAvatar(avatar, c * 2.0f);
            c++;
        }

        // Both lists are emptied, so a later StartBuild call returns without starting a timer.
        avatarModels.Clear();
        workingBuilders.Clear();
    }

    /// <summary>
    /// リアルタイム更新処理.
    /// </summary>
    private void Progress()
    {
        // Called by the timer on each progress tick when OnProgress is set.
        CheckFinishingWorkAvatar();
    }

    /// <summary>
    /// （リアルタイム更新）作業が終了したアバターのチェック.
    /// </summary>
    private void CheckFinishingWorkAvatar()
    {
        // Unlinks every builder that now reports IsEnd. If any ended, it informs the model (unless
        // the build has ended) and rebuilds the timer.
        if (workingBuilders.Count == 0)
            return;

        bool cancel = false;
        //建築士別に計算
        for (int i = 0; i < workingBuilders.Count; i++)
        {
            FacilityModel.Builder builder = workingBuilders[i];
            // A builder whose avatar control is missing still sets cancel, so the timer restart
            // below happens anyway.
            if (builder.IsEnd)
            {
                cancel = true;
                AvatarControl avatar = avatars.Find(a => a.Id == builder.Avatar.id.Value);
                if (avatar == null)
                {
                    Debug.LogWarning("Not Found AvatarControl! Please Check FacilityBuilders And Avatars.");
                    continue;
                }

                UnlinkAvatar(avatar, i * 2.0f);
                avatarModels.Remove(avatar.ModelData);
            }
        }

        // 終了した建設士を一時停止リストから削除.
        workingBuilders.RemoveAll(b => b.IsEnd);

        if (cancel)
        {
            if (!Model.IsBuildEnded)
                Model.CompleteBuilders();

            StartBuild();
        }
    }

    #endregion

    #region StartBuild

    public void StartBuild()
    {
        // Without working builders no timer is created and the working animation is not started.
        if (workingBuilders.Count == 0)
            return;

        // Any earlier timer is stopped first so that only one counter drives this facility.
        if (counter != null)
            RemainingTimeExecuter.StopTimer(counter);

        // A fresh counter is made from all of the model's builders and the facility's construction
        // data each time.
        counter = new ConstructionCounter(Model.builders, MstData.Construction);

        // The start time is taken from the first working builder only.
        GameTime startAt = workingBuilders[0].startAt;
        var endAt = Model.BuildEndAt();
        if (endAt == null)
        {
            // 即時完了始動のみのやつは即時完了時間を特例的に無限大にしておく
            endAt = startAt.AddSeconds(BaseModel.GameYear * 4);

            // リアルタイム反応しなくする
            // Progress()の中でワーカーの捌け処理を行うが、始動時点ではすでにワーカー分すでに完了しているので捌くワーカーがなく、IsEndの戻り値がfalseとなる
            // IsEndの戻り値がfalseだと施設外にビル(FacilityBase.cs側で)が飛んでいくので止める
            counter.OnProgress = null;
        }
        else
        {
            counter.OnProgress = Progress;
        }
        // Completion is always wired up, even when progress callbacks are off.
        counter.OnCompleted = Completed;
        counter.Initialize(startAt, (GameTime)endAt);

        RemainingTimeExecuter.StartTimer(counter);

        // StartBuild is called again whenever builders change, so the animation is started again
        // each time.
        StartWorkingAnimation();
    }

    #endregion

    /// <summary>
    /// アバターの追加確定.
    /// 既存のアバターのアニメーションは停止し、
    /// 再度設置後、全員が作業できるよう再始動する.
    /// </summary>
    public void OnAddAvatarDecide(List<AvatarModel> selectAvatars)
    {
        {
            // すでに工事完了しているのに追加を行おうとすると発生.
            // 他のところで出ているのかは未チェック
            if (Model.IsBuildEnded)
            {
                // Adding workers to a finished build shows a confirmation dialog and changes
                // nothing.
                ConfirmDialog.Generate("既に完了しています。", "OK", null, null);
                return;
            }
        }

        // FacilityModelで建設のビルダーを設定してもらいましょう
        List<FacilityModel.Builder> newBuilderList = Model.CreateBuilders(selectAvatars, null);

        // 接続するアバターは「未作業で施設の中にいる」になることを「施設の外にいる」に修正する.
        for (int i = 0; i < newBuilderList.Count; i++)
        {
            // Every picked avatar is linked with a 2-second stagger, but only builders not already
            // ended join workingBuilders.
            var newBuilder = newBuilderList[i];
            AvatarModel model = newBuilder.Avatar;

            avatarModels.Add(model);
            LinkAvatar(model, false, i * 2.0f);

            if (newBuilder.IsEnd == false)
                workingBuilders.Add(newBuilder);
        }

        // Restarts the timer so the new builders count from now on.
        StartBuild();

        SingletonBehaviour<TutorialManager>.Instance.CompleteOneStep();
    }

    /// <summary>
    /// アニメーション辞書を生成.
    /// </summary>
    /// <returns>辞書.</returns>
    public Dictionary<AvatarModel, AnimationStatus> CreateAnimationDictionary(List<AvatarModel> models)
    {
        // Power is cut to an int before the test: 150 or more gives Skillful, 100 to 149 gives
        // Idle, and lower gives Unskillful, so 149.9 becomes 149 and shows Idle.
        Dictionary<AvatarModel, AnimationStatus> dictionary = new Dictionary<AvatarModel, AnimationStatus>();
        foreach (AvatarModel model in models)
        {
            int civilEngine = (int)model.ability.ConstrucitonPower(Model.Mst);
            if (civilEngine >= 150)
            {
                dictionary.Add(model, AnimationStatus.Skillful);
                continue;
            }

            if (civilEngine >= 100)
            {
                dictionary.Add(model, AnimationStatus.Idle);
                continue;
            }

            // Because Add is used, each model may appear only once in the list.
            dictionary.Add(model, AnimationStatus.Unskillful);
        }
        return dictionary;
    }

    public override AvatarControl LinkAvatar(AvatarModel avatarModel, bool restore, float delaySeconds = 0.0f)
    {
        // Links through the base class, then applies the Construct animation and refreshes every
        // linked avatar's construction assignment.
        AvatarControl avatarControl = base.LinkAvatar(avatarModel, restore, delaySeconds);

        // 建築アニメーションのオーバーライド.
        avatarControl.OverrideAnimation(SingletonBehaviour<AvatarManager>.Instance.FindAvatarAnimation("Construct"));

        // アバターの割り当てを変更した変更の可能性があるため、更新
        foreach (AvatarControl avatar in avatars)
        {
            avatar.AssignedConstruction();
        }

        // 入り口割り当てチェック
        AreaEntrance entrance = GetComponent<AreaEntrance>();
        if (entrance != null)
        {
            // Index 0 gets no entry because GetEntranceTile and GetEntranceLocalPath already use
            // the first tile and path by default.
            var idx = avatars.IndexOf(avatarControl);
            if (idx > 0)
            {
                // タイル
                if (idx < entrance.LocalTiles.Length)
                {
                    // Indexes past the end of the tile or path arrays get no entry and fall back
                    // to the first one.
                    assignEntranceTile.Add(avatarControl, entrance.LocalTiles[idx]);
                }
                // 経路
                if (idx < entrance.LocalPathes.Length)
                {
                    assignEntrancePath.Add(avatarControl, entrance.LocalPathes[idx]);
                }
            }
        }

        return avatarControl;
    }

    protected override void RenewalAvatarWorkHistory(AvatarModel avatarModel)
    {
        avatarModel.RenewalWorkHistory(null);
    }

    #region Entrance

    /// <summary>
    /// 入口タイルを取得する
    /// </summary>
    /// <param name="avatar">アバター</param>
    public override GridUV GetEntranceTile(AvatarControl avatar)
    {
        // Without an AreaEntrance component or with no tiles set, the facility's own grid point is
        // returned.
        AreaEntrance entrance = GetComponent<AreaEntrance>();
        if (entrance == null)
        {
            // 入口が設定されていない場合は施設の原点扱い
            return GetGridPoint();
        }

        if (entrance.LocalTiles.Length <= 0)
        {
            // 入口が設定されていない場合は施設の原点扱い
            return GetGridPoint();
        }

        // The avatar's assigned tile overrides the first tile, and the local tile is offset from
        // the facility's grid point.
        GridUV localUV = entrance.LocalTiles[0];

        if (assignEntranceTile.ContainsKey(avatar))
        {
            localUV = assignEntranceTile[avatar];
        }

        return GetGridPoint() + GetLocalUV(localUV);
    }

    /// <summary>
    /// 出入口の経路を取得する
    /// </summary>
    public override Vector2Path GetEntranceLocalPath(AvatarControl avatar)
    {
        // Returns null when there is no entrance or no path; otherwise the assigned path or the
        // first one, left in local form.
        AreaEntrance entrance = GetComponent<AreaEntrance>();
        if (entrance == null)
        {
            // 入口が設定されていない場合は施設の原点扱い
            return null;
        }

        if (entrance.LocalPathes.Length <= 0)
        {
            // 入口が設定されていない場合は施設の原点扱い
            return null;
        }

        Vector2Path localPath = entrance.LocalPathes[0];

        if (assignEntrancePath.ContainsKey(avatar))
        {
            localPath = assignEntrancePath[avatar];
        }

        return localPath;
    }
    #endregion

    public override void MoveEnd()
    {
        base.MoveEnd();

        // Repeats the completion follow-up that Completed skipped while the facility was moving.
        if (counter != null && counter.IsCompleted())
        {
            if (Model.BuildEndAt() != null)
            {
                CompleteBuild();
            }
            else
            {
                FinishWork();
            }
        }
    }

    protected override void SetOrderInLayer(int order, bool force)
    {
        base.SetOrderInLayer(order, force);

        // When the order is not forced, product sprites are put back on the FacilityProduct layer
        // at order 0 after the base sorting.
        if (!force)
        {
            // 建設完了後オブジェクト.
            foreach (SpriteRenderer sprite in productSprites)
            {
                sprite.sortingLayerName = "FacilityProduct";
                sprite.sortingOrder = 0;
            }
        }
    }

    public int GetVertexPropertyCount()
    {
        // A missing PathWithDirection component counts as zero vertices.
        PathWithDirection pwd = GetComponent<PathWithDirection>();
        if (pwd == null)
		{
			return 0;
		}
        return pwd.Count;
    }

    public VertexProperty GetVertexProperty(int index)
    {
        PathWithDirection pwd = GetComponent<PathWithDirection>();
        // For a Back-facing facility, Left and Right are swapped; any other horizon value is left
        // as is.
        VertexProperty prop = pwd.GetProperty(index);

        // 経路を方向に合わせて回転させる
        if (Direction == FacilityModel.Direction.Back)
        {
            // 表側は正向きなら、背面は逆向き
            if (prop.horizon == VertexProperty.Horizon.Left)
                prop.horizon = VertexProperty.Horizon.Right;
            else if (prop.horizon == VertexProperty.Horizon.Right)
                prop.horizon = VertexProperty.Horizon.Left;
        }

        return prop;
    }
}
