/*
 * Base class for field objects tied to the balloon event. Start shows or hides the object
 * depending on whether an event exists and is displayed. OnTap passes the event's start, end and
 * display-until times to CallOnSituation from the base class. Subclasses override the per-period
 * tap handlers, use InsertTutorial to run their action after the BalloonTap supplemental tutorial
 * step, and use IsTutorialDone to check that step. A single static hook, set through
 * SetTutorialHook, is shared by every instance and runs just before each callback.
 */
using System;
using UnityEngine;

/// <summary>
/// フィールドに設置されたオブジェクトから飛行船イベントを操作する基底クラス.
/// </summary>
public abstract class BalloonBase : EventFacilityBase
{
    protected BalloonBase() { }


    /// <summary>
    /// Static, so the last SetTutorialHook call applies to every subclass; when it is null, no hook
    /// runs.
    /// </summary>
    static Action insertTutorialHook; // チュートリアル挿入時に呼び出すメソッドのフック


    /// <summary>
    /// チュートリアル挿入時のフックを登録する.
    /// </summary>
    /// <param name="hook">フック登録するメソッド</param>
    public static void SetTutorialHook(Action hook)
    {
        insertTutorialHook = hook;
    }


    public override void Start()
    {
        base.Start();
        // Runs after base.Start, so a field with no displayed balloon event hides this object.
        Activate();
    }


    /// <summary>
    /// イベントが進行中か告示期間中であれば自身をアクティブ化する.
    /// そうでなければ自身を非アクティブ状態にする。
    /// </summary>
    /// <returns>進行中か告示期間中か</returns>
    protected bool Activate()
    {
        // Exist is checked first, so Current is only read when an event exists.
        if (EvtBalloon.Exist && EvtBalloon.Current.IsDisplay)
            this.gameObject.SetActive(true);
        else
            this.gameObject.SetActive(false);

        // activeSelf reports only this object's own flag, so the result matches the branch just
        // taken even if a parent is inactive.
        return this.gameObject.activeSelf;
    }


    public override void OnTap(bool isHome)
    {
        base.OnTap(isHome);

        // イベントがNonの場合は、Tap--にならない
        if (!EvtBalloon.Exist)
            return;

        EvtBalloon balloon = EvtBalloon.Current;

        CallOnSituation(isHome,
            balloon.startAt,
            balloon.endAt,
            balloon.displayUntil);
    }


    protected override void OnTapInAfterDisplayUntil(bool isHome)
    {
        ShowEventEndFieldMessage(Localization.Get("Balloon.EventEnd"));
    }


    /// <summary>
    /// 説明文チュートリアルを挿入する
    /// </summary>
    /// <param name="callback">実行コールバック</param>
    protected void InsertTutorial(Action callback)
    {
        SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(
            SupplementalTutorialModel.Categories.BalloonTap,
            () => {
                // The hook runs before callback, so the shine is cleared by the registered hook
                // before any window opens.
                if (insertTutorialHook != null)
                    insertTutorialHook();
                callback();
            }, priority: true);
    }


    /// <summary>
    /// 説明文チュートリアルを完了済みか
    /// </summary>
    /// <returns>完了済みならtrue</returns>
    protected bool IsTutorialDone()
    {
        var user = SingletonBehaviour<GameController>.Instance.User;
        return
            user.IsDoneSupplementalTutorial(
                SupplementalTutorialModel.Categories.BalloonTap
            );
    }
}
