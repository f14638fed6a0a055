/*
 * Window that, on its first Start, builds an AnnouncementView filtered to events and makes it the
 * root.
 */
using UnityEngine;


public class EventBoardWindow : WindowUI
{
AnnouncementView view;

    void Start()
    {
        if (view == null)
        {
            this.view = SingletonBehaviour<UIManager>.Instance.GenerateUI<AnnouncementView>("AnnouncementView");
            this.view.Initialize(AnnouncementView.DisplayFilter.Event, true);
            this.SetRootUI(view);
        }
    }
}
