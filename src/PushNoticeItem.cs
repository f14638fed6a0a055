/*
 * One notification row: Initialize sets the label and toggle, and each toggle change passes the
 * row's notice type and new value to onToggle if it is set.
 */
using System;
using UnityEngine;

public class PushNoticeItem : MonoBehaviour
{
	[SerializeField]
	UILabel label;

	[SerializeField]
	UIToggle toggle;

	PushNoticeView.Type type;

	public Action<PushNoticeView.Type, bool> onToggle;
	
	public void Initialize(PushNoticeView.Type type, string title, bool initCheck)
	{
		this.type = type;

		label.text = title;
		toggle.value = initCheck;
	}

	public void OnToggleChange()
	{
		if (onToggle != null)
		{
			onToggle(this.type, toggle.value);
		}
	}
}
