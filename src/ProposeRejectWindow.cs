/*
 * A confirm dialog with a dropdown of selectable reject messages, whose chosen id is reported
 * through onReject. Start fills the list and raises the dropdown panel above the main panel.
 * Update then toggles closeLockObject while a popup list is open, and isOpenPopupList makes the
 * toggle happen only when that state changes.
 */
using System;
using UnityEngine;

public class ProposeRejectWindow : ConfirmDialog
{
	[SerializeField]
	private UIPopupList popupList;

	[SerializeField]
	private UIPanel popupListPanel;

	[SerializeField]
	private GameObject closeLockObject;

	private bool isOpenPopupList;

	public Action<int?> onReject;

	private void Start()
	{
		SetPulldownComment();
		popupListPanel.depth = MainPanel.depth + 1;
		closeLockObject.SetActive(value: false);
	}

	private void Update()
	{
		// isOpen is read through the type, so any open popup list, not only this one, locks
		// closing.
		if (UIPopupList.isOpen)
		{
			DisableToClose();
		}
		else
		{
			EnableToClose();
		}
	}

	private void SetPulldownComment()
	{
		// The first entry carries null data, so choosing it reports a null id.
		popupList.AddItem(Localization.Get("ProposeRejectWindow.PullDown.Message.None"), null);
		MstProposalRejectMessage[] array = Array.FindAll(Mst.Instance.mstProposalRejectMessage, (MstProposalRejectMessage m) => m.category == MstProposalRejectMessage.Category.Selectable);
		foreach (MstProposalRejectMessage mstProposalRejectMessage in array)
		{
			popupList.AddItem(mstProposalRejectMessage.message, mstProposalRejectMessage.id);
		}
	}

	private void DisableToClose()
	{
		if (!isOpenPopupList)
		{
			isOpenPopupList = true;
			closeLockObject.SetActive(value: true);
		}
	}

	private void EnableToClose()
	{
		if (isOpenPopupList)
		{
			isOpenPopupList = false;
			closeLockObject.SetActive(value: false);
		}
	}

	public override void OnOKButtonClicked()
	{
		// Close runs before onReject, and this override calls neither onOK nor onCancel.
		Close();
		if (onReject != null)
		{
			int? value = (int?)popupList.data;
			onReject(value);
		}
	}
}
