/*
 * Error window for a required upgrade. It sets its own OK label text, and its update button opens
 * the store page.
 */
using UnityEngine;

public class UpgradeWindow : ErrorWindow
{
	[SerializeField]
	private UILabel okButtonLabel;

	public override void SetError(string error, string detail)
	{
		base.SetError(error, detail);

		okButtonLabel.text = Localization.Get("UpgradeRequiredWindow.OK");
	}

	public void OnUpdateButton()
	{
		Application.OpenURL(OfficialSite.StoreURL);
	}
}
