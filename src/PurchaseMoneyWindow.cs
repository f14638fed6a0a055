/*
 * Shows a title, a message, a required crystal count and a missing money amount. The OK and cancel
 * buttons both close the window and invoke onCancel if it is set; OK then also shows a fixed
 * message dialog.
 */
using System;
using UnityEngine;

public class PurchaseMoneyWindow : WindowUI
{
	[SerializeField]
	UILabel titleLabel;

	[SerializeField]
	UILabel diamondLabel;

	[SerializeField]
	UILabel moenyLabel;

	[SerializeField]
	UILabel descriptionLabel;

	[SerializeField]
	Prefab diamondChargeDialogPrefab;

	int shortMoney;
	int needCrystal;

	public Action onOK;
	public Action onCancel;

	public void Initialize(string title, string message, int needCrystal, int shortMoney)
	{
		this.needCrystal = needCrystal;
		this.shortMoney = shortMoney;

		UpdateView(title, message);
	}

	void UpdateView(string title, string message)
	{
		this.titleLabel.text = title;
		this.descriptionLabel.text = message;

		diamondLabel.text = needCrystal.ToString();
		moenyLabel.text = shortMoney.ToString();
	}

	public void OnOKButtonClicked()
	{
		// Runs the cancel path first, so the window is closed and onCancel fires before the dialog
		// appears.
		OnCancelButtonClicked();

		ConfirmDialog.Generate("この機能は未実装です", "OK", null, null, false);
	}

	public void OnCancelButtonClicked()
	{
		Close();

		if (onCancel != null)
		{
			onCancel();
		}
	}
}
