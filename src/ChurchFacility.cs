/*
 * Handles taps on the church. At home it shows the locked message when the user's rank level is
 * too low, and a fixed message when no worker can marry and no proposals have been sent. During
 * the tutorial it advances one tutorial step; otherwise it opens the church window. On start it
 * registers two callbacks with AvatarEventChecker that show or hide the retry and reject icons.
 */
using UnityEngine;

public class ChurchFacility : FacilityBase
{
    [SerializeField]
    private GameObject retryIcon;

    [SerializeField]
    private GameObject rejectIcon;

    public override void Start()
    {
        base.Start();
        // Assigning replaces any callback already set on the checker, so the church that started
        // last receives these notices.
        SingletonBehaviour<AvatarEventChecker>.Instance.noticeRetry = OnActiveRetryIcon;
        SingletonBehaviour<AvatarEventChecker>.Instance.noticeReject = OnActiveRejectIcon;
    }

    public override void OnTap(bool isHome)
    {
        base.OnTap(isHome);
        if (!isHome) { return; }

        // A too-low rank level is checked before the marriage conditions and ends the tap by
        // itself.
        if (!this.Model.IsRequiredRankLevelMet(IngameController.Instance.User))
        {
            // 評判レベル不足
            SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(
                this.Model.LockedMessage,
                this.GetCenterPoint(),
                2,
                SeType.Normal
            );

            return;
        }
        else
        {
            // The tap is blocked only when no worker can marry and the sent proposal list is also
            // empty; either one is enough to continue.
            if (SingletonBehaviour<AvatarManager>.Instance.Workers.Find(m => m.CanMarry) == null)
            {
                var sent = SingletonBehaviour<GameController>.Instance.Proposals.Sent;
                if (sent.Count == 0)
                {
                    // 待機人がいない
                    SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(
                        "お見合いできる人がいません",
                        this.GetCenterPoint(),
                        2,
                        SeType.Normal
                    );

                    return;
                }
            }
        }

        // During the tutorial the tap only advances a step and the window is not opened.
        if (SingletonBehaviour<TutorialManager>.Instance.InTutorial)
        {
            SingletonBehaviour<TutorialManager>.Instance.CompleteOneStep();
            return;
        }

        SingletonBehaviour<UIManager>.Instance.PresentUI("ChurchWindow");
    }

    private void OnActiveRetryIcon(bool isActive)
    {

        retryIcon.SetActive(isActive);
    }

    private void OnActiveRejectIcon(bool isActive)
    {
        rejectIcon.SetActive(isActive);
    }
}
