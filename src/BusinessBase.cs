/*
 * Base class for field objects tied to the business event. OnTap passes the event's start, end and
 * display-until times to CallOnSituation when the event exists; otherwise it calls
 * OnTapInNotExistEvent, which is empty here. InsertTutorial chains two supplemental tutorials,
 * Business then BusinessFriendSupport, and only after the second does it stop the train shining
 * and run the callback. IsTutorialDone requires both steps. An active-period tap, and a post-end
 * tap at home with the tutorial done, call ShowWindow, which subclasses override.
 */
using System;


/// <summary>
/// フィールドに設置されたオブジェクトからSMイベントを操作する基底クラス.
/// </summary>
public abstract class BusinessBase : EventFacilityBase
{
    public Action<bool> OnTapped;


    protected BusinessBase() { }


    public override void OnTap(bool isHome)
    {
        base.OnTap(isHome);

        if (EvtBusiness.Exist)
            OnTappedEvent(isHome);
        else
            OnTapInNotExistEvent(isHome);
    }
    

    /// <summary>
    /// Station assigns this method as the train's tap handler, so train taps reach the period
    /// dispatch without going through OnTap.
    /// </summary>
    protected void OnTappedEvent(bool isHome)
    {
        EvtBusiness bm = EvtBusiness.Current;
        CallOnSituation(isHome,
            bm.startAt,
            bm.endAt,
            bm.displayUntil);
    }


    /// <summary>
    /// 説明文チュートリアルを挿入する
    /// </summary>
    /// <param name="callback">実行コールバック</param>
    protected void InsertTutorial(Action callback)
    {
        SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(
            SupplementalTutorialModel.Categories.Business,
            () => {
                // The inner insertion happens only inside the outer callback, so the
                // friend-support step follows the Business step.
                SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(
                    SupplementalTutorialModel.Categories.BusinessFriendSupport,
                    () => {
                        // The train may be absent; when present, its shine is cleared before the
                        // callback runs.
                        var train = SingletonBehaviour<IngameTerritory>.Instance.GetTrain();
                        if (train != null)
                            train.Shine(false);
                        callback();
                    }, priority: true);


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
                SupplementalTutorialModel.Categories.Business
            ) &&
            user.IsDoneSupplementalTutorial(
                SupplementalTutorialModel.Categories.BusinessFriendSupport
            );
    }

    
    /// <summary>
    /// Empty by default; Station overrides it to show a message.
    /// </summary>
    protected virtual void OnTapInNotExistEvent(bool isHome)
    {

    }

    protected override void OnTapAfterStartAt(bool isHome)
    {
        ShowWindow();
    }

    protected override void OnTapInAfterEndAt(bool isHome)
    {
        if (isHome && IsTutorialDone())
            ShowWindow();
        else
            ShowEventEndFieldMessage(Localization.Get("Business.EventEnd"));
    }

    /// <summary>
    /// Empty by default, so a subclass that does not override it does nothing on these taps.
    /// </summary>
    protected virtual void ShowWindow()
    {
    }
}
