/*
 * Station object for the business event. On Awake, if the event exists, it spawns the train at the
 * configured grid point and sends train taps to the period dispatch. It also sets the train's
 * shine, resumes the return timer for a dispatched model, and in the display-only period checks
 * for unreceived rewards. Taps choose between messages, trophy collection and the business,
 * situation or rewards views, based on the BusinessModel state and the train state. While
 * dispatched, a RemainingCounter fires OnComebackTime at the end time, and at home a polling
 * coroutine asks whether the team has returned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 調査班派遣のオブジェクトクラス.
/// </summary>
public class Station : BusinessBase
{
    [SerializeField]
    PrefabUV trainPrefabUV; // 電車オブジェクト

    /// <summary>
    /// Created in Initialize only when the event exists; later handlers use it directly.
    /// </summary>
    Train train;
    /// <summary>
    /// Shared by the business, situation and rewards views; while it is non-null, taps are ignored.
    /// </summary>
    BusinessWindow window; // 調査班ウインドウ
    /// <summary>
    /// Replaced on each SetRemainingTimer call, after the old timer has been stopped.
    /// </summary>
    RemainingCounter remainingCounter; // 調査班無人計測用RemainingCounter
    /// <summary>
    /// Started only at home and stopped by OnComebackTime.
    /// </summary>
    Coroutine polling; // ポーリングするコルーチン
    MessagePlate plate; // 〜まで報酬受取可能なプレート

    public override void Awake()
    {
        base.Awake();
        // Runs in Awake, so the train exists before Start and before any tap.
        Initialize();
    }

    void Initialize()
    {
        if (!EvtBusiness.Exist)
            return;

        BusinessModel businessModel = IngameController.Instance.BusinessModel;

        train = SingletonBehaviour<IngameTerritory>.Instance.Instantiate<Train>(trainPrefabUV.prefab);
        // trainPrefabUV.uv is converted into a field XY position for the train.
        train.transform.position = TerritorySettings.transformToXY(trainPrefabUV.uv);
        train.Initialize(businessModel);
        // Train taps call OnTappedEvent directly, bypassing OnTap.
        train.OnTapped = OnTappedEvent;

        // チュートリアル中は光らせない
        // 光らせないなら、下記チュートリアル管理は不要かもしれないが...
        if (SingletonBehaviour<TutorialManager>.Instance.InTutorial)
            train.Shine(false);
        else
            train.Shine(!IsTutorialDone() && EvtBusiness.Current.IsActive);

        // A saved dispatch resumes its timer from the model's end time; a null end time becomes
        // the default GameTime.
        if (businessModel.state == BusinessModel.State.Dispatched)
            SetRemainingTimer(businessModel.endAt.GetValueOrDefault());


        // Rewards are checked only when the event is displayed but no longer active.
        if (! EvtBusiness.Current.IsActive && EvtBusiness.Current.IsDisplay)
        {
            LoadRewardModel();
        }
    }


    protected override void OnTapAfterStartAt(bool isHome)
    {
        // ウインドウ表示中にタップを無視する
        if (window != null)
            return;

        // 電車が訪問者を待っている場合はメッセージ表示してタップを捌く
        if (NoticeTrainMessage())
            return;

        BusinessModel businessModel = IngameController.Instance.BusinessModel;

        // カルテの写しが配属されていない訪問先では『表示しない』
        if (!isHome && !businessModel.IsDispatching)
        {
            // When visiting a field with nothing dispatched, only a message is shown, and it still
            // comes after the tutorial step.
            InsertTutorial(
                () => {
                    SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(
                        Localization.Get("Station.InNeighborField.NothingDispatchingMessage"), GetCenterPoint());
                });
        }
        // カルテの写しが終了したことが『ホーム』に反映されていない時は
        // 終了したカルテの写しのトロフィー報酬獲得を促す
        else if (isHome && businessModel.state == BusinessModel.State.Completed)
        {
            // At home, a Completed model goes straight to trophy collection without the tutorial
            // step.
            CollectTrophy();
        }
        // その他
        else
        {
            InsertTutorial(
                () => {
                    train.Shine(false);

                    // Dispatched opens the situation view. Otherwise the business window opens
                    // when the train idles or no start count remains, so a RemainStartCount of 0
                    // opens it even if the train is not idling; any other case shows the waiting
                    // message.
                    if (businessModel.state == BusinessModel.State.Dispatched)
                        OpenSituationWindow();
                    else if (train.IsIdling || businessModel.RemainStartCount == 0)
                        OpenBusinessWindow();
                    else
                        ShowWaitingTrainMessage();
                }
        );
        }
    }


    protected override void OnTapInAfterEndAt(bool isHome)
    {
        if (isHome && IsTutorialDone())
        {
            // After the end, an open window or a pending train message also takes the tap.
            if (window != null)
                return;

            // 電車が訪問者を待っている場合はメッセージ表示してタップを捌く
            if (NoticeTrainMessage())
                return;

            // カルテの写しを実施したことがホームに反映されていない場合
            BusinessModel businessModel = IngameController.Instance.BusinessModel;

            // その他の状況
            if (businessModel.state == BusinessModel.State.Completed)
            {
                // ホームにいてCompletedならトロフィー報酬画面に直接飛ばす(バグ対応)
                CollectTrophy();
                return;
            }
            else if (businessModel.state == BusinessModel.State.Dispatched)
            {
                OpenSituationWindow();
                // The close handler is set after the view opens, so closing it refreshes the
                // reward plate.
                window.OnDisappeared = OnCloseRewardWindow;
            }
            else
            {
                // ウインドウ表示
                train.UnlinkAllAvatars();

                // All avatars are unlinked from the train before the rewards view opens.
                OpenRewardsWindow();
                window.OnDisappeared = OnCloseRewardWindow;
            }
        }
        else
        {
            ShowEventEndFieldMessage(Localization.Get("Business.EventEnd"));
        }
    }


    protected override void OnTapInAfterDisplayUntil(bool isHome)
    {
        ShowEventEndFieldMessage(Localization.Get("Business.EventEnd"));
    }


    /// <summary>
    /// SMイベント無し時のタップ
    /// </summary>
    /// <param name="isHome">ホームにいるか</param>
    protected override void OnTapInNotExistEvent(bool isHome)
    {
        // With no event at all, a separate message key is used instead of the end text.
        ShowEventEndFieldMessage(Localization.Get("Station.OverDisplayUntil.FieldMessage"));
    }


    private void OpenBusinessWindow()
    {
        if (window != null)
            return;

        if (window == null)
            window = SingletonBehaviour<UIManager>.Instance.PresentUI<BusinessWindow>("BusinessWindow");

        // onStart restarts the timer from the model's new end time, then sends the train off.
        window.onStart = () => {
            SetRemainingTimer(IngameController.Instance.BusinessModel.endAt.GetValueOrDefault());
            train.LeaveStation();
        };

        // onRecall forces the unmanned train back.
        window.onRecall = () => {
            train.ForceReturnUnmannedTrain();
        };

        window.Initialize();
    }


    void OpenSituationWindow()
    {
        if (window != null)
            return;

        if (window == null)
            window = SingletonBehaviour<UIManager>.Instance.PresentUI<BusinessWindow>("BusinessWindow");

        // Shortening the work time restarts the timer with the new end time.
        window.InitializeSituation(IngameController.Instance.User,
            (GameTime businessEndAt) => { OnShortenWorkingTime(businessEndAt); });
    }


    void OpenRewardsWindow()
    {
        if (window != null)
            return;

        if (window == null)
            window = SingletonBehaviour<UIManager>.Instance.PresentUI<BusinessWindow>("BusinessWindow");

        window.InitializeRewards();
    }


    bool NoticeTrainMessage()
    {
        // Returns true when a message was shown, so the caller stops handling the tap; IsComing is
        // checked before IsWaitStaring.
        bool result = false;

        if (train.IsComing)
        {
            ShowWaitingTrainMessage();
            result = true;
        }
        else if (train.IsWaitStaring)
        {
            SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage("キャラクターの到着を待っています", GetCenterPoint());
            result = true;
        }

        return result;
    }


    void ShowWaitingTrainMessage()
    {
        SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage("汽車の到着を待っています", GetCenterPoint());
    }


    void SetRemainingTimer(GameTime triggerTime)
    {
        // The previous counter is stopped first, so only one return timer runs.
        if (remainingCounter != null)
        {
            RemainingTimeExecuter.StopTimer(remainingCounter);
        }

        remainingCounter = new RemainingCounter();
        remainingCounter.Initialize(GameTime.Now, triggerTime);
        remainingCounter.OnCompleted = OnComebackTime;

        RemainingTimeExecuter.StartTimer(remainingCounter);

        // Polling runs only at home, and any earlier polling coroutine is stopped so only one
        // runs.
        if (IngameController.IsHome)
        {
            if (polling != null)
                StopCoroutine(polling);

            polling = StartCoroutine(Polling());
        }
    }


    void OnComebackTime()
    {
        // Called from the counter or from a poll reply: the train returns, any open window closes,
        // polling ends and the timer stops.
        train.ComeBack();

        if (window != null)
            window.Close();

        if (polling != null)
            StopCoroutine(polling);

        polling = null;

        RemainingTimeExecuter.StopTimer(remainingCounter);
    }


    void OnShortenWorkingTime(GameTime businessEndAt)
    {
        SetRemainingTimer(businessEndAt);
    }


    IEnumerator Polling()
    {
        BusinessModel model = IngameController.Instance.BusinessModel;

        // Without a model, no polling happens.
        if (model == null)
            yield break;

        bool isloop = true;

        while (isloop)
        {
            // Waits the event's polling interval in seconds before each check; for example, an
            // interval of 30 waits 30 seconds.
            yield return new WaitForSeconds((float)EvtBusiness.Current.setting.pollingInterval);

            // 調査の終了監視とアイコン点滅処理
            // 潜伏-遠隔時の処理の後に戻ってきた場合はイベント取得済み
            model = IngameController.Instance.BusinessModel;
            // The model is re-read each loop, and the loop ends once it is no longer Dispatched.
            if (model.state != BusinessModel.State.Dispatched)
                break;

            BusinessModel.Polling((bool isReturn) =>
            {
                if (isReturn)
                {
                    OnComebackTime();
                }
            },
            (string message) =>
            {
                // An error reply clears isloop, so the loop stops at its next condition check.
                isloop = false;
            });

            continue;
        }
    }

    /// <summary>
    /// 最も早く変え以下の中から該当するものを獲得する
    /// </summary>
    void CollectTrophy()
    {
        // Takes the first trophy in the list that has not yet been received.
        MvpTrophy trophy = train.MvpTrophies.Find((MvpTrophy mt) => {
            return mt.Model.received == false;
        });

        if (trophy != null)
            trophy.OnCollect(trophy.Product);
        else
        {
            // 報酬が存在しない場合はFinishedを促す
            BusinessModel bModel = IngameController.Instance.BusinessModel;
            // With no trophy left, the model is marked Finished locally.
            bModel.state = BusinessModel.State.Finished;
        }
    }




    /// <summary>
    /// 報酬受け取り可能数を調べてプレートを表示する
    /// </summary>
    void LoadRewardModel()
    {
        // The result arrives in a callback: unreceived rewards create the plate once; otherwise an
        // existing plate is closed.
        BusinessRewardModel.Index(
            (m) => {
                var state = m;
                var exist = EvtBusiness.Current.ExistNotRecievedReward(state);

                if (exist)
                    CreateMessagePlate();
                else if (plate != null)
                    plate.Close();
            }
        );
    }


    /// <summary>
    /// 「◯月△日まで」プレートを表示する
    /// </summary>
    private void CreateMessagePlate()
    {
        if (plate != null)
            return;

        if (this.gameObject == null)
        {
            return;
        }

        plate = SingletonBehaviour<UIManager>.Instance.GenerateUI<MessagePlate>("MessagePlate");
        // The plate uses a zero offset, unlike BalloonPort, which uses its shifted tooltip
        // position.
        plate.Initialize(this.gameObject, Vector3.zero, string.Format(EvtBusiness.Current.displayUntil.ToString("M月d日まで")));
    }


    /// <summary>
    /// ウインドウ「協力者評価」が閉じられた
    /// </summary>
    void OnCloseRewardWindow()
    {
        Debug.Log("-----------------------------: RewardView Closed.");

        // The plate is refreshed only while the event is still displayed.
        if (EvtBusiness.Exist && EvtBusiness.Current.IsDisplay)
        {
            LoadRewardModel();
        }
    }
}
