/*
 * Full-screen tap blocker that takes the next free depth and render queue on Start. It can add a
 * loading icon one step above itself, and forwards taps to onTap.
 */
using System;
using UnityEngine;

public class ScreenLock : BaseUI
{
	public bool copyLodingIcon;

	public Action onTap;

	void Start()
	{
		BaseDepth = UIPanel.nextUnusedDepth;
		BaseRenderQueue = WindowUI.NextUnusedRenderQueue();

		if(copyLodingIcon)
		{
			LoadingIcon icon = SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(mainPanel.gameObject, BaseDepth + 1);
			icon.RenderQueue = this.BaseRenderQueue + 1;
		}
	}

	public void OnScreenTap()
	{
		if(onTap != null) onTap();
	}
}
