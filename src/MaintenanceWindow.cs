/*
 * Maintenance error window that also shows the detail text. It picks the OK label depending on
 * whether the Title scene is loaded, and its web button opens the official news page.
 */
using UnityEngine;

public class MaintenanceWindow : ErrorWindow
{
	[SerializeField]
	UILabel detailLabel;

	[SerializeField]
	private UILabel okButtonLabel;

	public override void SetError(string error, string detail)
	{
		base.SetError(error, detail);
		// ストアとは文章を変更する
		detailLabel.text = detail;
		// Refits the label's collider to the new text.
		NGUITools.UpdateWidgetCollider(detailLabel.gameObject);

		if(Application.loadedLevelName == "Title")
		{
			this.okButtonLabel.text = Localization.Get("MaintenanceWindow.OK");
		}
		else
		{
			this.okButtonLabel.text = Localization.Get("MaintenanceWindow.Title");
		}
	}
	
	public void OnWebButton()
	{
		Application.OpenURL(OfficialSite.WhatsNewURL);
	}

}
