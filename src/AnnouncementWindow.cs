/*
 * Window that on Start creates an unfiltered announcement view, once, and sets it as its root UI.
 */
using UnityEngine;

public class AnnouncementWindow : WindowUI {
    private AnnouncementView listView;

	private void Start () {
        if (listView == null) {
            listView = SingletonBehaviour<UIManager>.Instance.GenerateUI<AnnouncementView>("AnnouncementView");
            listView.Initialize();
            SetRootUI(listView);
        }
    }
}
