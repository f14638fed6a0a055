/// <summary>
/// Window that builds a single BalloonRankingView on its first Initialize and makes it the root;
/// later calls do nothing.
/// </summary>
public class BalloonRankingWindow : WindowUI
{
	private BalloonRankingView view;

	public void Initialize()
	{
		if (view == null)
		{
			view = SingletonBehaviour<UIManager>.Instance.GenerateUI<BalloonRankingView>("BalloonRankingView");
			view.Initialize();
			SetRootUI(view);
		}
	}
}
