using UnityEngine;

/// <summary>
/// A confirm dialog with an icon above the message. The icon is a sprite of the common atlas sized
/// by the given rect. The buttons keep the prefab's labels.
/// </summary>
public class CommonIconConfirmDialog : ConfirmDialog
{
	[SerializeField]
	private UISprite iconSprite;

	public static CommonIconConfirmDialog Generate(string spriteName, Rect iconRect, string message)
	{
		CommonIconConfirmDialog dialog = UIManager.Instance.PresentUI<CommonIconConfirmDialog>("CommonIconConfirmDialog");
		dialog.Initialize(spriteName, iconRect, message);
		return dialog;
	}

	private void Initialize(string spriteName, Rect iconRect, string message)
	{
		descriptionLabel.text = message;
		iconSprite.spriteName = spriteName;
		iconSprite.transform.localPosition = new Vector3(iconRect.x, iconRect.y, 0f);
		iconSprite.width = (int)iconRect.width;
		iconSprite.height = (int)iconRect.height;
	}
}
