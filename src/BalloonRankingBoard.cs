/*
 * Ranking board for the balloon event. During the active period, any tap opens the ranking window
 * after the tutorial step, whether at home or visiting. After the end time, the window opens only
 * at home with the tutorial done; otherwise the event-end message is shown.
 */
using UnityEngine;


/// <summary>
/// 飛行船イベントのランキングボード
/// </summary>
public class BalloonRankingBoard : BalloonBase
{
    BalloonRankingWindow window;


    public BalloonRankingBoard() { }


    /// <summary>
    /// FP開始時間内にタップされた
    /// </summary>
    /// <param name="isHome">ホームにいるか</param>
    protected override void OnTapAfterStartAt(bool isHome)
    {
        ShowRankingWindow();
    }


    /// <summary>
    /// FP終了時間内にタップされた
    /// </summary>
    /// <param name="isHome">ホームにいるか</param>
    protected override void OnTapInAfterEndAt(bool isHome)
    {
        // After the end time, visiting players get the end message even if their tutorial is done.
        if (isHome && IsTutorialDone())
            ShowRankingWindow();
        else
            ShowEventEndFieldMessage(Localization.Get("Balloon.EventEnd"));
    }


    /// <summary>
    /// 飛行船イベントのランキングウインドウを開く
    /// </summary>
    void ShowRankingWindow()
    {
        // While a window reference is held, no new tutorial step or window is started.
        if (window == null)
        {
            InsertTutorial(
                () => {
                    window = SingletonBehaviour<UIManager>.Instance.PresentUI<BalloonRankingWindow>("BalloonRankingWindow");
                    window.Initialize();
                }
            );
        }
    }
}
