/*
 * Name entry window that pre-fills the field from an avatar's name and hands the window and
 * current text to onOK.
 */
using System;
using UnityEngine;

public class NameInputWindow : WindowUI
{
	[SerializeField]
	private UIInput nameInput;
	
	public Action<NameInputWindow, string> onOK;
	
	public void ReceiveSettings(AvatarModel avatar)
	{
		nameInput.value = avatar.name;
	}

	public void OnOKButton()
	{
		if(onOK != null)
		{
			onOK(this, nameInput.value);
		}
	}
}
