/*
 * Airship port on the field. At Start it registers its own InsertTutorialHook as the shared
 * tutorial hook. If the event is active, it then spawns the Balloon at its own position, routes
 * the balloon's taps to OnTap, sets its shine, and starts a coroutine that toggles the fever
 * objects every 10 seconds. If the event is only on display, it checks for unreceived rewards and
 * shows a deadline plate. Taps in the active period open the progress window, and at home that
 * window gets the takeoff callback. Later taps at home with the tutorial done open the rewards
 * window, and closing it re-checks rewards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BalloonPort : BalloonBase
{
    [SerializeField]
    Prefab balloonPrefab; // 飛行船のプレファブ
    [SerializeField]
    GameObject[] feverObjects; // フィーバー時専用GameObject


    /// <summary>
    /// Set only in the active-event branch of Start; it stays null otherwise.
    /// </summary>
    Balloon balloon;
    BalloonWindow window; // 飛行船イベントの進行ウインドウ
    /// <summary>
    /// Created at most once by CreateMessagePlate, and closed when no unreceived rewards remain.
    /// </summary>
    MessagePlate plate; // 〜まで報酬受取可能なプレート


    public BalloonPort() { }


    public override void Start()
    {
        base.Start();

        // チュートリアル挿入時のフックを登録する
        // チュートリアルの件で、たまたまBalloonBaseのメソッドだったので
        // BalloonBase経由で登録している
        BalloonBase.SetTutorialHook(InsertTutorialHook);

        // フィールドに設定を投入して準備
        if (!EvtBalloon.Exist)
            return;

        if (EvtBalloon.Current.IsActive)
        {
            // Started by name, so it can only be stopped with StopCoroutine using the same string.
            StartCoroutine("SetActiveFeverRoutine");

            balloon = SingletonBehaviour<IngameTerritory>
                .Instance.Instantiate<Balloon>(balloonPrefab);
            balloon.transform.position = this.transform.position;
            // The balloon's taps go through this port's OnTap, so they follow the same period
            // dispatch as taps on the port.
            balloon.OnTapped = OnTap;

            // チュートリアル中は光らせない
            // 光らせないなら、下記チュートリアル管理は不要かもしれないが...
            if (SingletonBehaviour<TutorialManager>.Instance.InTutorial)
                balloon.Shine(false);
            else
                balloon.Shine(! IsTutorialDone());
        }
        else if (EvtBalloon.Current.IsDisplay)
        {
            // Reached only when the event is displayed but no longer active.
            LoadRewardModel();
        }

    }


    protected override void OnTapAfterStartAt(bool isHome)
    {
        // 移動中ならタップを捌いてメッセージを表示する
        if (balloon.IsMoving)
        {
            var str = Localization.Get("Balloon.Moving");
            SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(str, GetCenterPoint());
            return;
        }

        if (window == null)
        {
            InsertTutorial(
                () => {
                    window = SingletonBehaviour<UIManager>.Instance.PresentUI<BalloonWindow>("BalloonWindow");

                    // At home the window gets FlightBalloon so it can launch the balloon; when
                    // visiting, it gets a PlayerModel built from the IngameController user and a
                    // null second argument.
                    if (isHome)
                        window.Initialize(FlightBalloon);
                    else
                    {
                        var user = IngameController.Instance.User;
                        window.Initialize(new PlayerModel(user), null);
                    }
                }
           );
        }
    }


    protected override void OnTapInAfterEndAt(bool isHome)
    {
        // After the end, the reward window opens without the tutorial step, and only at home once
        // the tutorial is done; every other case gets the end message.
        if (isHome && IsTutorialDone())
        {
            window = SingletonBehaviour<UIManager>.Instance.PresentUI<BalloonWindow>("BalloonWindow");
            window.InitializeRewards();
            // Closing the reward window calls LoadRewardModel again, so the plate is refreshed.
            window.OnDisappeared = OnCloseRewardWindow;
        }
        else
        {
            ShowEventEndFieldMessage(Localization.Get("Balloon.EventEnd"));
        }
    }


    /// <summary>
    /// チュートリアル挿入時に呼び出すメソッド。
    /// 飛行船の点滅を消す。
    /// </summary>
    public void InsertTutorialHook()
    {
        // balloon is null when the event was not active at Start.
        if (balloon != null)
            balloon.Shine(false);
    }


    /// <summary>
    /// 飛行船を離陸させる
    /// </summary>
    public void FlightBalloon()
    {
        // Passed to the home progress window as its flight callback.
        balloon.Takeoff();
    }


    /// <summary>
    /// 報酬受け取り可能数を調べてプレートを表示する
    /// </summary>
    void LoadRewardModel()
    {
        // The result arrives in a callback: if any reward is unreceived, a plate is created once;
        // otherwise an existing plate is closed.
        BalloonRewardModel.Index(
            (m) => {
                var state = m;
                var exist = EvtBalloon.Current.ExistNotRecievedReward(state);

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
    void CreateMessagePlate()
    {
        // This guard keeps a single plate per port.
        if (plate != null)
            return;

        if (this.gameObject == null)
        {
            return;
        }

        plate = SingletonBehaviour<UIManager>.Instance.GenerateUI<MessagePlate>("MessagePlate");
        // The date is formatted with the month/day pattern. With no arguments, string.Format
        // passes that text through unchanged, since it contains no braces.
        plate.Initialize(this.gameObject, ToolTipPosition(), string.Format(EvtBalloon.Current.displayUntil.ToString("M月d日まで")));
    }


    /// <summary>
    /// ウインドウ「キャラクターの移動報酬」が閉じられた
    /// </summary>
    void OnCloseRewardWindow()
    {
        Debug.Log("-----------------------------: RewardView Closed.");

        // The plate is rechecked only while the event is still displayed.
        if (EvtBalloon.Exist && EvtBalloon.Current.IsDisplay)
        {
            LoadRewardModel();
        }
    }


    void SetEnableFeverObjects(bool enabled)
    {
        // Each serialized entry is toggled in turn, so no entry can be null.
        for (int i = 0; i < feverObjects.Length; ++i)
        {
            feverObjects[i].SetActive(enabled);
        }
    }


    System.Collections.IEnumerator SetActiveFeverRoutine()
    {
        while (true)
        {
            // The fever state is polled rather than pushed, so a change can show up to 10 seconds
            // late; the loop ends only when the object is disabled or destroyed.
            var isFever = EvtBalloon.Current.IsFever;
            SetEnableFeverObjects(isFever);
            yield return new WaitForSeconds(10.0F);
        }
    }


    public override Vector3 ToolTipPosition()
    {
        Vector3 position = base.ToolTipPosition();
        // For example, a base position of (100, 50, 0) becomes (300, 20, 0).
        position.x += 200;
        position.y += -30;

        return position;
    }
}
