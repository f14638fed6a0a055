using UnityEngine;

/// <summary>
/// A confirm dialog with a second, highlighted attention line under the message.
/// </summary>
public class AttentionConfirmDialog : ConfirmDialog
{
	[SerializeField]
	private UILabel attentionLabel;

	/// <summary>
	/// A null prefabName opens the "AttentionConfirmDialog" prefab. A null cancelString leaves a
	/// single OK button.
	/// </summary>
	public static AttentionConfirmDialog AttentionGenerate(string message, string attentionMessage, string okString, string cancelString = null, string prefabName = null)
	{
		AttentionConfirmDialog dialog = UIManager.Instance.PresentUI<AttentionConfirmDialog>(prefabName ?? "AttentionConfirmDialog");
		dialog.UpdateView(message, okString, cancelString);
		dialog.attentionLabel.text = attentionMessage;
		return dialog;
	}
}
