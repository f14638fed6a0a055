/*
 * Notice board for the balloon event. During the active period, a tap at home opens the help
 * window after the tutorial step, and taps away from home are ignored; later taps show the
 * event-end message.
 */
using UnityEngine;


/// <summary>
/// 飛行船イベントの告知板
/// </summary>
public class BalloonHelpBoard : BalloonBase
{
    BalloonHelpWindow window; // 飛行船イベントのヘルプウインドウ


    public BalloonHelpBoard() { }


    /// <summary>
    /// FP開始時間内にタップされた
    /// </summary>
    /// <param name="isHome">ホームにいるか</param>
    protected override void OnTapAfterStartAt(bool isHome)
    {
        if (!isHome)
            return;

        // While a window reference is held, the tutorial and window are skipped.
        if (window == null)
        {
            InsertTutorial(
                () => {
                    window = SingletonBehaviour<UIManager>.Instance.PresentUI<BalloonHelpWindow>("BalloonHelpWindow");
                    window.Initialize();
                }
            );
        }
    }


    /// <summary>
    /// FP終了時間内にタップされた
    /// </summary>
    /// <param name="isHome">ホームにいるか</param>
    protected override void OnTapInAfterEndAt(bool isHome)
    {
        // Uses the same event-end text as the display-until case in the base class.
        ShowEventEndFieldMessage(Localization.Get("Balloon.EventEnd"));
    }

}
