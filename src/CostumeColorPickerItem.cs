using System;
using UnityEngine;

/// <summary>
/// One colour of a costume: the thumbnail in that colour and the amount owned. A selectable item
/// reports a tap through onSelect and shows the cursor when chosen.
/// </summary>
public class CostumeColorPickerItem : MonoBehaviour
{
	[SerializeField]
	private UI2DSprite icon;

	[SerializeField]
	private UI2DSprite genderIcon;

	[SerializeField]
	private UILabel amountLabel;

	[SerializeField]
	private GameObject selectCursor;

	[SerializeField]
	private Color emptyColor = Color.gray;

	private int mstCostumeColorId;

	private bool selectable;

	public Action<CostumeColorPickerItem> onSelect;

	public int MstCostumeColorId
	{
		get
		{
			return mstCostumeColorId;
		}
	}

	/// <summary>
	/// A colour that is not owned is drawn grey. A colour that is not selectable ignores taps.
	/// </summary>
	public void Initialize(MstCostume mstCostume, int mstCostumeColorId, int amount, bool selectable)
	{
		this.mstCostumeColorId = mstCostumeColorId;
		this.selectable = selectable;

		icon.sprite2D = null;
		LoadSprite(icon, CostumeModel.ThumbnailPath(mstCostume.id, mstCostumeColorId));
		LoadSprite(genderIcon, CostumeModel.CostumeGenderIconPath(mstCostume.gender));
		amountLabel.text = amount.ToString();
		icon.color = amount > 0 ? Color.white : emptyColor;
		Select(false);
	}

	public void Select(bool isSelected)
	{
		selectCursor.SetActive(isSelected);
	}

	public void OnTap()
	{
		if (!selectable)
		{
			return;
		}
		Select(true);
		if (onSelect != null)
		{
			onSelect(this);
		}
	}

	private void LoadSprite(UI2DSprite target, string path)
	{
		SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(path, (sprite) =>
		{
			if (this != null && sprite != null)
			{
				target.sprite2D = sprite;
			}
		});
	}
}
