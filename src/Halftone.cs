/*
 * A BaseUI whose OnClick raises OnClicked only while the component is enabled; IsEnabled switches
 * it and its button sound together.
 */
using System;
using UnityEngine;

public class Halftone : BaseUI
{
	public Action OnClicked;

	public UIButtonSe buttonSe;

	public void OnClick()
	{
		if (base.enabled && OnClicked != null)
		{
			OnClicked();
		}
	}

	public bool IsEnabled
	{
		get
		{
			return base.enabled;
		}
		set
		{
			base.enabled = value;
			buttonSe.enabled = value;
		}
	}
}
