using UnityEngine;

/// <summary>
/// A confirm dialog spoken by the butler. The labels and buttons are the base dialog's, so a null
/// cancel text leaves a single OK button.
/// </summary>
public class ButlerConfirmDialog : ConfirmDialog
{
	[SerializeField]
	private GameObject NGUIAvatar;

	public static ButlerConfirmDialog GenerateDialog(string message, string okString, string cancelString = null)
	{
		ButlerConfirmDialog dialog = UIManager.Instance.PresentUI<ButlerConfirmDialog>("ButlerConfirmDialog");
		dialog.Initialize(message, okString, cancelString);
		return dialog;
	}

	private void Initialize(string message, string okString, string cancelString)
	{
		UpdateView(message, okString, cancelString);
		AvatarManager.Instance.AcquireNGUIAvatar(AvatarModel.Dummy.Butler, NGUIAvatar, 0, false, false);
	}
}
