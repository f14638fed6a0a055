/// <summary>
/// The window of the friend list. Its only content is the FriendListView, built on the first frame.
/// </summary>
public class FriendListWindow : WindowUI
{
	private FriendListView listView;

	private void Start()
	{
		if (listView == null)
		{
			listView = SingletonBehaviour<UIManager>.Instance.GenerateUI<FriendListView>("FriendListView");
			SetRootUI(listView);
			listView.ReceiveSettings();
		}
	}
}
