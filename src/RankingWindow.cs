/*
 * Window whose Initialize creates a RankingView once, sets it as root and passes it the global and
 * friend data; later calls do nothing.
 */
using UnityEngine;

public class RankingWindow : WindowUI {

	// -------------------- Field --------------------
	RankingView view;


	// -------------------- Initializer --------------------
	public void Initialize (RankingData global, RankingData friend) {
		if (view == null) {
			view = UIManager.Instance.GenerateUI<RankingView> ("RankingView");
			SetRootUI (view);
			view.Initialize (global, friend);
		}
	}
}
