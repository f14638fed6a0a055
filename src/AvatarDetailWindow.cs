/*
 * Window that wraps an AvatarDetailView, creating it on first access to View and making it the
 * root UI.
 */
using UnityEngine;

public class AvatarDetailWindow : WindowUI
{
    private AvatarDetailView listView = null;

    public AvatarDetailView View {
        get {
            if (listView == null) {
                listView = SingletonBehaviour<UIManager>.Instance.GenerateUI<AvatarDetailView>("AvatarDetailView");
                SetRootUI(listView);
            }

            return listView;
        }
    }
}
