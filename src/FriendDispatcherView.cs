/*
 * Lists friends' business requests that the player can join. Initialize loads the list and falls
 * back to a shuffle when it is empty. Shuffle failures clear the list and show the server message.
 * Picking a row fetches that business and opens a BusinessWindow. When the window finishes, it
 * calls onComplete and closes the surrounding window. If the fetch fails, a dialog is shown, and
 * its OK button reloads the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class FriendDispatcherView : BaseUI
{
    [SerializeField]
    Prefab itemPrefab;

    [SerializeField]
    UIGrid grid;

    [SerializeField]
    UIScrollView scrollView;

    [SerializeField]
    GameObject loadingIconPos;

    [SerializeField]
    UILabel nothingDispatcherLabel;

    List<BusinessFriendDispatcherModel> dispatcherList = new List<BusinessFriendDispatcherModel>();

    /// <summary>
    /// Set once a business window opens; while it is set, further selections are ignored.
    /// </summary>
    BusinessWindow dispatcherWindow;

    public System.Action onComplete;

    public void Initialize()
    {
        nothingDispatcherLabel.gameObject.SetActive(false);
        SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingIconPos, 100);
        BusinessFriendDispatcherModel.Index(delegate (List<BusinessFriendDispatcherModel> dispatchers)
        {
            if (AlreadyDestroyed())
            {
                return;
            }

            Util.DeleteAllChildren(loadingIconPos.transform);

            // An empty list triggers a shuffle right away instead of an empty screen.
            if (dispatchers.Count <= 0)
            {
                OnShuffle();
            }
            else
            {
                Util.DeleteAllChildren(loadingIconPos.transform);
                dispatcherList = dispatchers;
                UpdateView();
            }
        });
    }

    public void OnShuffle()
    {
        nothingDispatcherLabel.gameObject.SetActive(false);
        SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingIconPos, 100);
        // Input is blocked with a transparent lock until either callback unlocks it.
        SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Transparent);
        BusinessFriendDispatcherModel.Shuffle(delegate (List<BusinessFriendDispatcherModel> dispatchers)
        {
            // Unlocks before the destroyed check so the lock is released even if the view is gone.
            SingletonBehaviour<UIManager>.Instance.Unlock();
            if (!AlreadyDestroyed())
            {
                SetupDispatcherModelList(dispatchers);
            }
        }, delegate (string message)
        {
            SingletonBehaviour<UIManager>.Instance.Unlock();
            if (!AlreadyDestroyed())
            {
                // On failure the list is emptied and the server message replaces the empty-list
                // text.
                Util.DeleteAllChildren(loadingIconPos.transform);
                Util.DeleteAllChildren(grid.transform);
                nothingDispatcherLabel.gameObject.SetActive(true);
                nothingDispatcherLabel.text = message;
            }

        });
    }

    private void SetupDispatcherModelList(List<BusinessFriendDispatcherModel> dispatchers)
    {
        Util.DeleteAllChildren(loadingIconPos.transform);
        dispatcherList = dispatchers;
        UpdateView();
    }

    private void UpdateView()
    {
        Util.DeleteAllChildren(grid.transform);
        // The empty-list label shows only when there are no rows.
        nothingDispatcherLabel.gameObject.SetActive(dispatcherList.Count <= 0);
        for (int i = 0; i < dispatcherList.Count; i++)
        {
            GameObject item = Util.InstantiateTo(grid.gameObject, itemPrefab);
            FriendDispatcherListItem listItem = item.GetComponent<FriendDispatcherListItem>();
            listItem.Initialize(dispatcherList[i]);
            listItem.onSelectRequest = SelectRequest;
        }
        grid.Reposition();
        scrollView.ResetPosition();
    }

    private void SelectRequest(BusinessFriendDispatcherModel dispatcherModel)
    {
        if (dispatcherWindow != null)
        {
            return;
        }

        // The user model is built from the row's player before the request, for use in the window
        // callback.
        UserModel user = new UserModel(dispatcherModel.player);
        SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Transparent);
        BusinessModel.FriendDispatchers(dispatcherModel.businessRequest.businessId, delegate (BusinessModel m)
        {
            SingletonBehaviour<UIManager>.Instance.Unlock();
            if (AlreadyDestroyed())
            {
                return;
            }

            dispatcherWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<BusinessWindow>("BusinessWindow");
            // The completion callback runs onComplete before closing, so the caller is notified
            // first.
            dispatcherWindow.InitializeFriendDispatcher(user, m, delegate ()
            {
                if (onComplete != null)
                {
                    onComplete();
                }

                if (navigation != null && navigation.BaseUI != null)
                {
                    navigation.BaseUI.Close();
                }

            });

        }, delegate (string message)
        {
            SingletonBehaviour<UIManager>.Instance.Unlock();
            ButlerConfirmDialog butlerConfirmDialog = ButlerConfirmDialog.GenerateDialog(message, "OK", null);
            butlerConfirmDialog.onOK = delegate (ConfirmDialog c)
            {
                // Pressing OK reloads the list with a normal lock, then rebuilds the rows.
                SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
                BusinessFriendDispatcherModel.Index(delegate (List<BusinessFriendDispatcherModel> dispatchers)
                {
                    SingletonBehaviour<UIManager>.Instance.Unlock();
                    Util.DeleteAllChildren(loadingIconPos.transform);
                    dispatcherList = dispatchers;
                    UpdateView();
                });
            };
        });
    }
}
