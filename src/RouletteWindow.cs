/*
 * Hosts the roulette view as root UI and keeps the window's buttons locked from the start of a
 * play until the prize is received.
 */
using System;
using UnityEngine;

public class RouletteWindow : WindowUI
{
	private RouletteView view;

	private void Start()
	{
		if (this.view == null)
		{
			this.view = SingletonBehaviour<UIManager>.Instance.GenerateUI<RouletteView>("RouletteView");
			this.view.OnPlay = new Action(this.OnRoulettePlay);
			this.view.OnRecievePrize = new Action(this.OnRecievePrize);
			base.SetRootUI(this.view);
		}
	}

	private void OnRoulettePlay()
	{
		base.LockButtons();
	}

	private void OnRecievePrize()
	{
		base.UnlockButtons();
	}
}
