/*
 * Base confirm dialog with a message, an OK button and an optional cancel button, which the other
 * dialogs here extend. Generate presents the named prefab, or the default one, and fills its
 * labels through the overridable UpdateView. Each button handler closes the window first and then
 * calls the matching callback with the dialog, if one is set.
 */
using System;
using UnityEngine;

public class ConfirmDialog : WindowUI
{
	public Action<ConfirmDialog> onOK;

	public Action<ConfirmDialog> onCancel;

	[SerializeField]
	protected UILabel descriptionLabel;

	[SerializeField]
	protected GameObject okButton;

	[SerializeField]
	protected GameObject cancelButton;

	[SerializeField]
	protected UILabel okButtonLabel;

	[SerializeField]
	protected UILabel cancelButtonLabel;

	public UILabel DescriptionLabel => descriptionLabel;

	public GameObject OkButton => okButton;

	public static ConfirmDialog Generate(string message, string okString, string cancelString = null, string prefabName = null, bool isMultiColorText = false)
	{
		ConfirmDialog confirmDialog;
		if (prefabName != null)
		{
			confirmDialog = UIManager.Instance.PresentUI<ConfirmDialog>(prefabName);
		}
		else
		{
			confirmDialog = UIManager.Instance.PresentUI<ConfirmDialog>("ConfirmDialog");
		}
		confirmDialog.UpdateView(message, okString, cancelString, isMultiColorText);
		return confirmDialog;
	}

	protected virtual void UpdateView(string message, string okString, string cancelString = null, bool isMultiColorText = false)
	{
		if (isMultiColorText)
		{
			descriptionLabel.color = Color.white;
		}
		if ((bool)descriptionLabel)
		{
			descriptionLabel.text = message;
		}
		// A null okString keeps the prefab's own label text, but a null cancelString hides the
		// cancel button entirely.
		if (okString != null)
		{
			okButtonLabel.text = okString;
		}
		if (cancelString != null)
		{
			cancelButtonLabel.text = cancelString;
		}
		else
		{
			cancelButton.gameObject.SetActive(value: false);
		}
	}

	public virtual void OnOKButtonClicked()
	{
		// Close runs before onOK, so the handler runs after closing has already started.
		Close();
		if (onOK != null)
		{
			onOK(this);
		}
	}

	public virtual void OnCancelButtonClicked()
	{
		Close();
		if (onCancel != null)
		{
			onCancel(this);
		}
	}
}
