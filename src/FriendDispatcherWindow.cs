using UnityEngine;

public class FriendDispatcherWindow : WindowUI
{
	FriendDispatcherView view;

    public void Initialize(System.Action onComplete = null)
    {
        // Created once. onComplete is assigned right after the load starts and is only read after
        // a selection completes.
        if (view == null)
        {
            view = SingletonBehaviour<UIManager>.Instance.GenerateUI<FriendDispatcherView>("FriendDispatcherView");
            view.Initialize();
            view.onComplete = onComplete;
            SetRootUI(view);
        }
    }
}
