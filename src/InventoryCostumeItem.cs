using UnityEngine;

/// <summary>
/// A costume icon of the inventories: the thumbnail in one colour, the gender mark and the amount.
/// The special-order ("princess") entry shows its own icon without gender or amount.
/// </summary>
public class InventoryCostumeItem : MonoBehaviour
{
	[SerializeField]
	private UI2DSprite icon;

	[SerializeField]
	private UI2DSprite genderIcon;

	[SerializeField]
	private UILabel amountLabel;

	private CostumeItemModel costumeItem;

	public CostumeItemModel CostumeItem
	{
		get
		{
			return costumeItem;
		}
	}

	public bool EnabledAmountLabel
	{
		get
		{
			return amountLabel.gameObject.activeSelf;
		}
		set
		{
			amountLabel.gameObject.SetActive(value);
		}
	}

	public Color IconColor
	{
		get
		{
			return icon.color;
		}
		set
		{
			icon.color = value;
		}
	}

	public Color GenderIconColor
	{
		get
		{
			return genderIcon.color;
		}
		set
		{
			genderIcon.color = value;
		}
	}

	public int IconDepth
	{
		get
		{
			return icon.depth;
		}
		set
		{
			icon.depth = value;
		}
	}

	public int GenderIconDepth
	{
		get
		{
			return genderIcon.depth;
		}
		set
		{
			genderIcon.depth = value;
		}
	}

	/// <summary>
	/// With a colour id the icon and amount are those of that colour; without, the first colour and
	/// the amount over all colours.
	/// </summary>
	public void Initialize(CostumeItemModel costume, int? mstCostumeColorId = null)
	{
		costumeItem = costume;
		// Cleared first so a reused icon does not show the previous costume while the new one loads.
		icon.sprite2D = null;
		genderIcon.sprite2D = null;
		genderIcon.gameObject.SetActive(true);

		LoadSprite(icon, CostumeModel.ThumbnailPath(costume.MstCostumeId, mstCostumeColorId.GetValueOrDefault()));
		MstCostume mstCostume = costume.MstCostume;
		if (mstCostume != null)
		{
			LoadSprite(genderIcon, CostumeModel.CostumeGenderIconPath(mstCostume.gender));
		}

		int amount = mstCostumeColorId.HasValue ? costume.Amount(mstCostumeColorId.Value) : costume.SumAmount;
		SetAmountLabelText(amount);
	}

	/// <summary>
	/// The special-order entry, which stands for every costume of the pattern.
	/// </summary>
	public void InitializePrincess()
	{
		costumeItem = null;
		icon.sprite2D = null;
		genderIcon.sprite2D = null;
		LoadSprite(genderIcon, CostumeModel.GetPrincessIconPath());
		EnabledAmountLabel = false;
	}

	public void SetAmountLabelText(int amount)
	{
		SetAmountLabelText(amount.ToString());
	}

	public void SetAmountLabelText(string text)
	{
		amountLabel.text = text;
	}

	public void SetColor(Color color)
	{
		icon.color = color;
		genderIcon.color = color;
		amountLabel.color = color;
	}

	private void LoadSprite(UI2DSprite target, string path)
	{
		SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(path, (sprite) =>
		{
			// The load may finish after the icon is gone; Unity's null check catches that.
			if (this != null && sprite != null)
			{
				target.sprite2D = sprite;
			}
		});
	}
}
