/*
 * Runs the mailbox: a home tap opens a single MailboxWindow and loads letters from the server into
 * it, and the unread marker is refreshed at start and whenever the window reports a letter read.
 * The marker shows only when the user has unread letters and no tutorial is running.
 */
using System;
using System.Linq;
using UnityEngine;

public class MailboxFacility : FacilityBase
{
    private MailboxWindow window;

    /// <summary>
    /// アラートアイコン（本来なら看板）
    /// </summary>
    [SerializeField]
    private GameObject unreadEffectObject;

    [SerializeField]
    private GameObject unreadEffectAnimationObject;

    public override void Start()
    {
        base.Start();
        UpdateView();
    }

    public override void OnTap(bool isHome)
    {
        base.OnTap(isHome);
        if (!isHome)
        {
            return;
        }

        if (window == null)
        {
            window = SingletonBehaviour<UIManager>.Instance.PresentUI<MailboxWindow>("MailboxWindow");
            // Letters arrive asynchronously; the window may already be closed by then, so it is
            // checked again before use.
            LetterModel.Index((models) => {
                if (window != null)
                {
                    window.Initialize(models);
                }
            });
            // Reading a letter in the window refreshes the unread marker here.
            window.OnReadListener = UpdateView;
        }
    }

    /// <summary>
    /// 郵便受け云々
    /// </summary>
    public void UpdateView()
    {
        int unreadLetterCount = IngameController.Instance.User.popularity.unreadLetterCount;
        bool existUnread = unreadLetterCount > 0;
        // During a tutorial the marker stays off even with unread letters.
        bool activeUnreadEffectObject = SingletonBehaviour<TutorialManager>.Instance.InTutorial ? false : existUnread;

        unreadEffectObject.SetActive(activeUnreadEffectObject);
        Animator anim = unreadEffectAnimationObject.GetComponent<Animator>();
        // The animator gets the same flag as the marker object, so both stay in step.
        anim.SetBool("existUnread", activeUnreadEffectObject);
    }
}
