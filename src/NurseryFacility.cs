/*
 * Runs a nursery that keeps child avatars for a while, together with a maid NPC and an optional
 * hired tutor. Initialize restores saved state in order: maid, reports, tutor, then students. The
 * tutor goes before the students because VerifyModel keeps expired students only while a tutor is
 * present. Children carry a NurseryChild component whose return-home callback unlinks them and may
 * drop a report. Reports sit at production points and are collected by tapping. A RemainingCounter
 * timer sends the tutor away when it completes, releasing the children and placing any reports.
 * SwitchFacility moves all of this state from a previous NurseryFacility, and MoveStart/MoveEnd
 * hide and re-place the maid, tutor and reports.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 保育所施設
/// <para>マイハウスとだいたい役割が同じ個所があるため</para>
/// <para>こっちからも参照することもあるかもしれません。</para>
/// </summary>
public class NurseryFacility : RankUpFacilityBase
{
    private AvatarSelectWindow avatarSelectWindow;
    private AvatarControl npcMaidAvatar;
    /// <summary>
    /// Offset added to the facility's world position to place the maid; see MaidPos.
    /// </summary>
    private static readonly Vector3 MaidLocalPos = new Vector3(-200, -120, -100);
    /// <summary>
    /// Guards the maid and tutor windows so only one is presented while the field is set.
    /// </summary>
    private WindowUI window;

    //================================================================================
    // アクセサ
    //================================================================================
    [SerializeField] private ProductPosition productPosition;
    /// <summary>
    /// Report objects shown at production points. A report is added by PutReport without duplicates
    /// and removed by CollectReport.
    /// </summary>
    private List<NurseryReport> nurseryReports = new List<NurseryReport>();

    /// <summary>
    /// Set by CallTutor and cleared at the end of ReturnTutor; tutorControl, not this model,
    /// decides ExistTutor.
    /// </summary>
    private TutorModel tutorModel;
    private AvatarControl tutorControl;
    private RemainingCounter tutorCounter;

    /// <summary>
    /// Filled lazily by TutorMovingPath.
    /// </summary>
    private Vector2Path tutorMovingPath = new Vector2Path();

    //================================================================================
    // 初期化処理
    //================================================================================
    /// <summary>導入されたときに呼び出される処理です</summary>
    public override void Start()
    {
        base.Start();

        if(this.productPosition != null) {
            productPosition.ShowProduction(this.IsFront);
        }
    }

    /// <summary>満員か？</summary>
    public bool IsFull {
        get {
            var capacity = Model.Capacity;
            // Full once the linked avatar count reaches capacity. For example, with capacity 4 and
            // 4 avatars, IsFull is true.
            return (this.avatars.Count >= capacity);
        }
    }

    /// <summary>データーからのコンストラクタみたいなもの</summary>
    /// <param name="models"> モデルにコンストラクタを取得させて渡す</param>
    /// <param name="tutor">家庭教師のデータ</param>
    public void Initialize(NurseryFacilityStudentModel[] models, Tutor tutor)
    {
        CallMaidAvatar(true);

        if (tutor != null) {
            if (tutor.nurseryReports != null) {
                RestoreReports(tutor.nurseryReports);
            }
            if (tutor.tutor != null) {
                CallTutor(tutor.tutor, true);
            }
            // Runs after CallTutor, which always clears the free-tutor flag, so the saved flag
            // wins.
            TutorModel.CanCalledFreeTutor = tutor.freeFlg;
        }

        if (models != null) {
            RestoreStudents(models);
        }
    }

    /// <summary>前の施設から切り替えで移動してきたときに呼ばれます</summary>
    /// <param name="before">切り替え前の施設</param>
    public override void SwitchFacility(RankUpFacilityBase before)
    {
        // Transfers the maid, reports, tutor and timer references from the old nursery, and moves
        // each report object to an empty production point here.
        if (before is NurseryFacility) {
            var old = before as NurseryFacility;
            npcMaidAvatar = old.npcMaidAvatar;
            nurseryReports = old.nurseryReports;
            tutorModel = old.tutorModel;
            tutorControl = old.tutorControl;
            tutorCounter = old.tutorCounter;
            foreach (var report in old.nurseryReports) {
                Util.Reparent(productPosition.GetEmptyProductionPoint(), report.Product.gameObject);
            }
            foreach (var avatar in before.Avatars) {
                // Relinks with restore set, so the work history is not renewed. Each existing
                // NurseryChild is then bound to this facility with OnReturnHome.
                LinkAvatar(avatar.ModelData, true);
                var child = avatar.GetComponent<NurseryChild>();
                if (child != null) {
                    child.OnSwitchFacility(this, OnReturnHome);
                }
            }


            if (tutorControl != null) {
                // Re-places the tutor and maid here immediately. CallTutor also restarts the tutor
                // timer from the model's times.
                CallTutor(tutorModel, true);
            }

            if (npcMaidAvatar != null) {
                CallMaidAvatar(true);
            }
        }
    }

    /// <summary>リストア時の処理</summary>
    public override void Restore()
    {
    }

    //================================================================================
    // 復元処理
    //================================================================================
    /// <summary>生徒データのリストアを行います</summary>
    private void RestoreStudents(NurseryFacilityStudentModel[] studentModels)
    {
        foreach (var model in studentModels) {
            if (!VerifyModel(model)) { continue; }

            // セーブデータにあるアバターに一致するデータを抽出する
            var modelId = model.avatarId;
            // The save's avatar id is looked up among unworkable avatars first, then among all
            // avatars. Entries matching neither are skipped with a warning.
            var avatarModel = AvatarManager.Instance.FindModelByIDFromUnworkable(modelId);
            if (avatarModel == null) {
                avatarModel = AvatarManager.Instance.FindModelByID(modelId);
            }
            if (avatarModel == null) {
                Debug.LogWarning("avatar not found.");
                continue;
            }

            var avatarControl = LinkAvatar(avatarModel, true);
            // Attaches the NurseryChild behaviour using the saved student data.
            this.ApplyNurseryChild(avatarControl, model);
        }
    }

    /// <summary>復元時のアバターの位置を取ります</summary>
    public override Vector2 GetRestoreAvatarPosition(AvatarControl avatar)
    {
        var freeWalkArea = GetComponent<FreeWalkArea>();
        if (freeWalkArea != null) {
            // Passes the current avatars' objects to the walk area; the returned local point is
            // converted to world space.
            var avatars = this.Avatars.ConvertAll<GameObject>(a => a.gameObject);
            var randomPos = freeWalkArea.GetRandomTargetPos(avatars, this.transform);
            return this.transform.TransformPoint(randomPos);
        }
        return base.GetRestoreAvatarPosition(avatar);
    }

    /// <summary>データが不正な状態になってないか確認します</summary>
    /// <returns> bool 有効なデータだったらtrue </returns>
    /// <param name="model">モデル</param>
    private bool VerifyModel(NurseryFacilityStudentModel model)
    {
        if (model == null) {
            return false;
        }
        // Entries with no facility id are rejected.
        var isGotFacilityId = model.facilityId != null;
        if (!isGotFacilityId) {
            return false;
        }
        if (!this.ExistTutor) {
            // 家庭教師がいない場合は、時間切れなら復元しない
            bool isReturnedHome = GameTime.Parse(model.returnAt) < GameTime.Now;
            if (isReturnedHome) {
                return false;
            }
        }
        return true;
    }

    /// <summary>保育所からの預かり</summary>
    public override AvatarControl LinkAvatar(AvatarModel avatarModel, bool restore, float delaySeconds = 0)
    {
        // Replaces the base link entirely and returns null for a null model.
        if (avatarModel == null) {
            return null;
        }
        // アバターを生成してリンクします
        var avatar = this.GenerateAvatarControl(avatarModel, restore, delaySeconds);
        // The Contains check keeps the avatars list free of duplicates when the same control is
        // linked again.
        if (!this.avatars.Contains(avatar)) {
            this.avatars.Add(avatar);
        }
        if (avatar.Facility is AmusementDecoFacility) {
            // 装飾施設で活動中はデータ的な施設が保育所になるので
            // この時装飾施設から先にアンロードしておかないと残存します
            // (アバターにのみ必要な処理なので汚いかもしれません、)
            avatar.Facility.UnlinkAvatar(avatar, 0);
        }
        // Set after the decoration facility's unlink, because that unlink works through
        // avatar.Facility.
        avatar.Facility = this;
        // Work history is renewed only for new placements, not restores.
        if (!restore) {
            this.RenewalAvatarWorkHistory(avatarModel);
        }
        avatarModel.AssignFacility();
        return avatar;
    }

    /// <summary>アバターをアンリンクする</summary>
    public override void UnlinkAvatar(AvatarControl avatar, float delaySeconds = 0)
    {
        // The NurseryChild component is destroyed even for avatars not linked here; the rest of
        // the unlink applies only to linked avatars.
        var child = avatar.GetComponent<NurseryChild>();
        if (child != null) {
            MonoBehaviour.Destroy(child);
        }
        if (!this.avatars.Contains(avatar)) {
            return;
        }
        avatar.ModelData.UnassignFacility();
        avatar.Facility = null;
        avatar.ResetAnimator();
        this.LeaveAvatar(avatar, delaySeconds);
        this.avatars.Remove(avatar);
    }

    protected override void RenewalAvatarWorkHistory(AvatarModel avatarModel)
    {
        // Renews the history with null instead of the base behaviour.
        avatarModel.RenewalWorkHistory(null);
    }

    //================================================================================
    // 触った時のイベント
    //================================================================================
    /// <summary>タッチ時、家ならタッチ時の挙動を返します</summary>
    public override void OnTap(bool isHome)
    {
        if (isHome) {
            // Priority on a home tap: collect the first report, else show a capacity notice, else
            // open the selection menu. base.OnTap runs afterwards in every case, away from home
            // too.
            if (ExistsTutorReport) {
                this.nurseryReports[0].CollectReport();
            }
            else if (this.IsFull) {
                var msg = Localization.Format("NurseryFacility.Notice.CapacityFull");
                SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(msg, this.GetCenterPoint());
            }
            else {
                this.OpenAvatarMenu();
            }
        }

        base.OnTap(isHome);
    }

    public override void MoveStart()
    {
        base.MoveStart();
        // While the facility is moving, the maid, tutor and reports are hidden.
        if (npcMaidAvatar != null) {
            npcMaidAvatar.gameObject.SetActive(false);
        }
        if (this.ExistTutor) {
            tutorControl.gameObject.SetActive(false);
        }
        if (this.productPosition != null) {
            productPosition.HideProduction();
        }
    }

    public override void MoveEnd()
    {
        base.MoveEnd();
        if (npcMaidAvatar != null) {
            npcMaidAvatar.gameObject.SetActive(true);
            // After the move the maid and tutor are shown and placed again relative to the new
            // position. Each nursery child's state is reapplied, and avatars without NurseryChild
            // are skipped.
            CallMaidAvatar(true);
        }
        
        if (this.ExistTutor) {
            tutorControl.gameObject.SetActive(true);
            PutTutor();
        }

        if (this.productPosition != null) {
            productPosition.ShowProduction(this.IsFront);
        }

        // 保育中の子供のみ
        foreach (var avatar in this.avatars) {
            var child = avatar.GetComponent<NurseryChild>();
            if (child == null) { continue; }
            avatar.SetNurseryState(child.Model);
        }
    }

    /// <summary>
    /// アバターメニューを開く
    /// </summary>
    private void OpenAvatarMenu()
    {
        // アバター一覧（条件に引っかかるアバターのみ選択出来るようにしてShow）
        var models = new List<AvatarModel>(AvatarManager.Instance.Collection);
        // Excludes avatars already linked here, those with personality 0, adults and busy avatars.
        models.RemoveAll(m => avatars.Exists(a => a.Id == m.id) || m.ability.personality == 0 || m.IsAdult || m.IsBusy);

        if (models.Count == 0) {
            // 未所持の場合は何かしら保育所のコメントで表示するのベスト
            var msg = Localization.Get("NurseryFacility.Notice.NotExistAtMyHouse");
            SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(msg, this.GetCenterPoint());
            // With no candidate the tap sound is cleared and only the notice shows.
            this.facilityTapSE = string.Empty;
        }
        else if (avatarSelectWindow == null) {
            // Computed before the tutorial callback and captured by it. For example, capacity 5
            // with 2 avatars lets 3 be chosen.
            var canSelectCount = Model.Capacity - this.Avatars.Count;

            // 補足チュートリアルの後に選択画面を開く
            SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(
                SupplementalTutorialModel.Categories.ActivateNursery,
                () => {
                    // Sorting and presenting happen only after the ActivateNursery supplemental
                    // tutorial step.
                    models.Sort(new Comparison<AvatarModel>(this.ChildSortMethod));
                    avatarSelectWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarSelectWindow>("AvatarSelectWindow");
                    avatarSelectWindow.ReceiveSettings(MstData.name, DisplayNumType.None, models, MstData, canSelectCount);

                    avatarSelectWindow.SetMaxAvatar(Model.Capacity);

                    avatarSelectWindow.onDecide = OnAvatarSelectDialogDecide;
                },
                true);
        }
    }

    /// <summary>子供達のデータの並びを作ります。</summary>
    /// <returns> 並び用に作られたデータ </returns>
    /// <param name="lhs">アバターモデル</param>
    /// <param name="rhs">アバターモデル</param>
    private int ChildSortMethod(AvatarModel lhs, AvatarModel rhs)
    {
        // Orders by descending age: for lhs Age 3 and rhs Age 5 the delta is 2, the result is 1,
        // and the 5-year-old comes first.
        var deltaAge = rhs.Age - lhs.Age;
        if(0f < deltaAge) {
            return 1;
        } else if(deltaAge < 0f) {
            return -1;
        } else {
            return 0;
        }
    }

    /// <summary>アバター選択ダイアログで決定を押下した際の処理</summary>
    private void OnAvatarSelectDialogDecide(List<AvatarModel> list)
    {
        for (int i = 0; i < list.Count; ++i) {
            var model = list[i];
            // Each chosen child enters 2 seconds after the previous one: 0, 2, 4 seconds and so
            // on.
            this.PlayNursery(model, i * 2);
        }
    }

    /// <summary>対象を園に放り込む</summary>
    /// <param name="model">アバターモデル</param>
    /// <param name="delaySeconds">遅延時間</param>
    private void PlayNursery(AvatarModel model, float delaySeconds)
    {
        var student = new NurseryFacilityStudentModel();

        // The avatar is linked at once; NurseryChild is attached only when student.Play invokes
        // its callback.
        var avatarControl = LinkAvatar(model, false, delaySeconds);

        student.Play(model.id.Value,
            () => {
                this.ApplyNurseryChild(avatarControl, student);
            });
    }

    /// <summary>保育所から家に帰る時</summary>
    /// <param name="avatar">アバター</param>
    /// <param name="reportModel">レポートデータ</param>
    private void OnReturnHome(AvatarControl avatar, NurseryReportModel reportModel)
    {
        // Called from NurseryChild. If a report comes back, it is placed only after the avatar is
        // unlinked.
        UnlinkAvatar(avatar, 0);
        if (reportModel != null) {
            PutReport(reportModel);
        }
    }

    /// <summary>保育所の子供作業をさせます</summary>
    /// <param name="control">コントロール</param>
    /// <param name="studentModel">学生のデータmodel</param>
    private void ApplyNurseryChild(AvatarControl control, NurseryFacilityStudentModel studentModel)
    {
        // Adds a new component on each call, and wires its return-home callback to OnReturnHome.
        var nurseryChild = control.gameObject.AddComponent<NurseryChild>();
        nurseryChild.Initialize(control, studentModel, this);
        nurseryChild.onReturnHome = OnReturnHome;
    }

    //================================================================================
    // メイドちゃん関係
    //================================================================================
    public bool IsMaidTutorialDone {
        get {
            var user = SingletonBehaviour<GameController>.Instance.User;
            return user.IsDoneSupplementalTutorial(SupplementalTutorialModel.Categories.MaidAppeared);
        }
    }

    public Vector3 MaidPos {
        get {
            return this.gameObject.transform.position + NurseryFacility.MaidLocalPos;
        }
    }

    public void CallMaidAvatar(bool isPut)
    {
        // In a visited territory the maid is only placed, and only once the player's rank reaches
        // the threshold, with no tap handler. At home she appears only after the MaidAppeared
        // supplemental tutorial.
        if (!IngameController.IsHome) {
            var rank = IngameController.Instance.User.RankLevel;
            var showRank = SupplementalTutorialModel.SHOW_MAID_APPEARED_RANK;
            if (showRank <= rank) {
                npcMaidAvatar = SingletonBehaviour<NPCAvatarManager>.Instance.CallAvatar(NPCAvatar.Maid, this.MaidPos, true);
                npcMaidAvatar.SetDirection(true, npcMaidAvatar.IsLeft);
            }
        } else {
            if (this.IsMaidTutorialDone) {
                if (isPut) {
                    npcMaidAvatar = SingletonBehaviour<NPCAvatarManager>.Instance.CallAvatar(NPCAvatar.Maid, this.MaidPos, true);
                    // When put directly she gets no facility. When walking she keeps this one
                    // until she arrives, and the arrival callback then clears it and sets her
                    // direction.
                    npcMaidAvatar.Facility = null;
                } else {
                    npcMaidAvatar = SingletonBehaviour<NPCAvatarManager>.Instance.CallAvatar(NPCAvatar.Maid, this, false);
                    npcMaidAvatar.SetComStatus(ComStatus.MaidWalk);
                    npcMaidAvatar.onArrivedTargetFacility = (c)=>{
                        c.Facility = null;
                        c.SetDirection(true, c.IsLeft);
                    };
                }
                npcMaidAvatar.SetDirection(true, npcMaidAvatar.IsLeft);
                npcMaidAvatar.extraTapTrigger = this.OnMaidTap;
            }
        }
    }

    private void OnMaidTap(bool isHome, AvatarControl avatar)
    {
        if (window != null) {
            return;
        }
        // With a tutor present, the maid opens the tutor return window; otherwise she opens tutor
        // selection.
        if (this.ExistTutor) {
            this.OpenTutorReturnWindow();
        } else {
            window = SingletonBehaviour<UIManager>.Instance.PresentUI<WindowUI>("TutorSelectWindow");
        }
    }

    //================================================================================
    // 先生関係
    //================================================================================
    public bool ExistsTutorReport {
        get {
            return this.nurseryReports.Count > 0 ;
        }
    }

    /// <summary>先生がいるか</summary>
    public bool ExistTutor {
        get {
            return tutorControl != null;
        }
    }

    /// <summary>パスを取得します</summary>
    public Vector2Path TutorMovingPath {
        get {
            // Rebuilt whenever it does not hold exactly two points, from the territory junction to
            // the entrance.
            if (tutorMovingPath.path.Length != 2) {
                tutorMovingPath.path = new Vector2[] {
                    SingletonBehaviour<IngameTerritory>.Instance.Junction,
                    SingletonBehaviour<IngameTerritory>.Instance.TerritoryEntrance
                };
            }
            return tutorMovingPath;
        }
    }
    
    /// <summary>先生を保育所へ連れて歩く</summary>
    /// <param name="tutorModel">先生のマスター情報</param>
    /// <param name="immediate">この場に即表示するかどうか</param>
    public void CallTutor(TutorModel tutorModel, bool immediate = false)
    {
        this.tutorModel = tutorModel;
        // Calling a tutor uses up the free-tutor flag; Initialize restores the saved value
        // afterwards.
        TutorModel.CanCalledFreeTutor = false;
        if (immediate) {
            // Immediate placement puts the tutor at the facility. Otherwise the tutor walks in
            // from the territory entrance with the GoToTutor status.
            PutTutor();
        } else {
            tutorControl =
                SingletonBehaviour<NPCAvatarManager>.Instance.CallAvatar(
                    tutorModel.NPCAvatar,
                    ComStatus.GoToTutor,
                    SingletonBehaviour<IngameTerritory>.Instance.TerritoryEntrance,
                    this);
        }
        if (IngameController.IsHome) {
            // Tapping the tutor is wired only at home.
            tutorControl.extraTapTrigger = this.OnTutorTap;
        }

        // Any running timer is stopped first, so only one counter drives the tutor. The new
        // counter spans the model's createdAt to completeAt and calls ReturnTutor when it
        // completes.
        if (tutorCounter != null) {
            RemainingTimeExecuter.StopTimer(tutorCounter);
        }
        tutorCounter = new RemainingCounter();
        tutorCounter.Initialize(tutorModel.createdAt, tutorModel.completeAt);
        tutorCounter.OnCompleted = OnTutorComplete;
        RemainingTimeExecuter.StartTimer(tutorCounter);
    }

    private void PutTutor()
    {
        // Places the tutor NPC at this facility at once; also used by MoveEnd to re-place it.
        tutorControl = SingletonBehaviour<NPCAvatarManager>.Instance.CallAvatar(tutorModel.NPCAvatar, this, true);
    }

    private void OnTutorTap(bool isHome, AvatarControl avatar)
    {
        if (!this.ExistTutor) {
            return;
        }
        this.OpenTutorReturnWindow();
    }

    private void OpenTutorReturnWindow()
    {
        if (window != null) {
            return;
        }
        window = SingletonBehaviour<UIManager>.Instance.PresentUI<WindowUI>("TutorReturnWindow");

        (window as TutorReturnWindow).Initialize(
            Mst.Instance.mstTutor[(int)tutorModel.category],
            tutorCounter,
            ReturnTutor);
    }
	
    private void OnTutorComplete()
    {
        ReturnTutor();
    }

    private void ReturnTutor()
    {
        // Returns without action when no tutor is present, so the timer and a manual return can
        // both call it.
        if (tutorModel == null) {
            return;
        }

        RemainingTimeExecuter.StopTimer(tutorCounter);
        tutorCounter = null;

        // Copied to a local because tutorModel is cleared below while the Leave callback may run
        // later.
        var npcAvatar = tutorModel.NPCAvatar;
        tutorModel.Leave((reports) => {
            SingletonBehaviour<NPCAvatarManager>.Instance.ReturnAvatar(npcAvatar, ComStatus.LeaveTutor);
            tutorControl = null;

            //お守りしている学生たちを放してやる
            var avatars = this.Avatars.ToArray();
            foreach (var avatar in avatars) {
                var child = avatar.GetComponent<NurseryChild>();
                if (child == null) {
                    continue;
                }
                child.OnReturnTutor();
            }

            // Any reports returned by Leave are placed through PutReport, which skips reports
            // already shown.
            if (reports != null) {
                foreach (var report in reports) {
                    PutReport(report);
                }
            }
        });

        tutorModel = null;
    }


    private void RestoreReports(NurseryReportModel[] reportModels)
    {
        foreach (NurseryReportModel report in reportModels) {
            PutReport(report);
        }
    }

    private void PutReport(NurseryReportModel reportModel)
    {
        // Reports whose model equals one already shown are ignored. This stops repeated restores
        // from stacking duplicates.
        var res = nurseryReports.Exists(r => r.Model.Equals(reportModel));
        if (res) {
            return;
        }
        var ret = new NurseryReport();
        // Each report takes an empty production point, and collecting it through CollectReport
        // removes it from the list.
        var go = productPosition.GetEmptyProductionPoint();
        ret.Initialize(
            reportModel,
            go,
            OrderInLayer,
            CollectReport
        );
        nurseryReports.Add(ret);
    }

    private void CollectReport(NurseryReport report)
    {
        nurseryReports.Remove(report);
    }
}
