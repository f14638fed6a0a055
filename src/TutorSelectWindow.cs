/*
 * Window that on start creates the tutor list view once, sets it as the root UI and fills it.
 */
using UnityEngine;

public class TutorSelectWindow : WindowUI {
	
	private TutorSelectView listView;
	
	/// <summary>
	/// 起動
	/// </summary>
	private void Start()
	{
		if (this.listView == null)
		{
			this.listView = SingletonBehaviour<UIManager>.Instance.GenerateUI<TutorSelectView>("TutorSelectView");
			this.SetRootUI(this.listView);
			// Filled after SetRootUI, so the items are built inside the attached view.
			this.listView.InitializeView();
		}
	}
}
