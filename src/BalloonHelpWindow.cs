/// <summary>
/// Window that builds a single BalloonHelpView on its first Initialize and makes it the root; later
/// calls do nothing.
/// </summary>
public class BalloonHelpWindow : WindowUI
{
	private BalloonHelpView view;

	public void Initialize()
	{
		if (view == null)
		{
			view = SingletonBehaviour<UIManager>.Instance.GenerateUI<BalloonHelpView>("BalloonHelpView");
			view.Initialize();
			SetRootUI(view);
		}
	}
}
