/*
 * A confirm dialog listing costume icons and a point count. Initialize sets the labels directly
 * instead of going through UpdateView, so the cancel button is never hidden here. It then adds one
 * icon per model to the grid.
 */
using System.Collections.Generic;
using UnityEngine;

public class GiftCostumeDialog : ConfirmDialog
{
	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private UILabel pointLabel;

	[SerializeField]
	private GameObject costumeObj;

	public static GiftCostumeDialog GenerateDialog(string message, string okString, string cancelString, int pointNum, List<CostumeModel> models)
	{
		GiftCostumeDialog giftCostumeDialog = UIManager.Instance.PresentUI<GiftCostumeDialog>("GiftCostumeDialog");
		giftCostumeDialog.Initialize(message, okString, cancelString, pointNum, models);
		return giftCostumeDialog;
	}

	private void Initialize(string message, string okString, string cancelString, int pointNum, List<CostumeModel> models)
	{
		descriptionLabel.text = message;
		okButtonLabel.text = okString;
		cancelButtonLabel.text = cancelString;
		pointLabel.text = pointNum.ToString();
		foreach (CostumeModel model in models)
		{
			GameObject gameObject = Util.InstantiateTo(grid.gameObject, costumeObj);
			CostumeIconSprites component = gameObject.GetComponent<CostumeIconSprites>();
			component.Initialize(model);
		}
		// A single Reposition after all icons are added lays them out in one pass, and an empty
		// list leaves the grid empty.
		grid.Reposition();
	}

	/// <summary>
	/// Behaves exactly like the base handler: close, then onOK.
	/// </summary>
	public override void OnOKButtonClicked()
	{
		base.OnOKButtonClicked();
	}
}
