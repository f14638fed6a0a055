using System;
using UnityEngine;

/// <summary>
/// A message from the butler with an optional supplement line. It only informs: OK, the close
/// button or a tap on the halftone closes it, and OnDisappeared reports the close.
/// </summary>
public class ButlerMessagePopup : WindowUI
{
	[SerializeField]
	private GameObject NGUIAvatar;

	[SerializeField]
	private UILabel messageLabel;

	[SerializeField]
	private UILabel supplementLabel;

	/// <summary>
	/// onDisappeared runs once the popup has fully closed.
	/// </summary>
	public static ButlerMessagePopup Generate(string message, Action onDisappeared = null, string supplement = null)
	{
		ButlerMessagePopup popup = UIManager.Instance.PresentUI<ButlerMessagePopup>("ButlerMessagePopup");
		popup.Initialize(message, supplement);
		popup.OnDisappeared = onDisappeared;
		return popup;
	}

	/// <summary>
	/// A null or empty supplement hides its label.
	/// </summary>
	public void Initialize(string message, string supplement = null)
	{
		messageLabel.text = message;
		bool hasSupplement = !string.IsNullOrEmpty(supplement);
		supplementLabel.gameObject.SetActive(hasSupplement);
		if (hasSupplement)
		{
			supplementLabel.text = supplement;
		}
		AvatarManager.Instance.AcquireNGUIAvatar(AvatarModel.Dummy.Butler, NGUIAvatar, 0, false, false);
	}

	public void OnOKButtonClicked()
	{
		Close();
	}
}
