using UnityEngine;

public class FriendDispatcherWindow : WindowUI
{
	FriendDispatcherView view;

    public void Initialize(System.Action onComplete = null)
    {
        // Created once. onComplete, the latest caller's, is assigned right after the load starts and
        // is only read after a selection completes.
        if (view == null)
        {
            view = SingletonBehaviour<UIManager>.Instance.GenerateUI<FriendDispatcherView>("FriendDispatcherView");
            view.Initialize();
            SetRootUI(view);
        }
        view.onComplete = onComplete;
    }
}
