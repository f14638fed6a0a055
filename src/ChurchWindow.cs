// 教会
public class ChurchWindow : WindowUI
{
	private ChurchView listView;

	void Start()
	{
		// Only the first Start builds the view; it becomes this window's root UI.
		if (this.listView == null)
		{
			this.listView = UIManager.Instance.GenerateUI<ChurchView>("ChurchView");

			SetRootUI(this.listView);
		}
	}
}
