/*
 * Builds the roulette prize list view once and installs it as this window's root UI.
 */
using UnityEngine;

public class RouletteListWindow : WindowUI
{
	private RouletteListView view;

	private void Start()
	{
		if (this.view == null)
		{
			this.view = SingletonBehaviour<UIManager>.Instance.GenerateUI<RouletteListView>("RouletteListView");
			base.SetRootUI(this.view);
		}
	}
}
