/*
 * Inventory cell for a costume item. Initialize clears both icons, stores the item and loads its
 * thumbnail. With isUseGender set, it also loads a gender icon based on the thumbnail path.
 * Callers set the amount text and the tint separately.
 */
using UnityEngine;

public class InventoryCostume : MonoBehaviour
{
	[SerializeField] private UI2DSprite icon;
	[SerializeField] private UILabel amountLabel;
	[SerializeField] private UI2DSprite genderIcon;
	
	private CostumeItemModel costume;
	private bool isUseGender;
	
    public CostumeItemModel Costume
    {
        get
        {
			return costume;
        }
    }

	public void Initialize(CostumeItemModel costume, bool isUseGender = false)
    {
		// Both sprites are cleared first, so a reused cell shows no old image while loading.
		icon.sprite2D = null;
		genderIcon.sprite2D = null;
		
		this.costume = costume;
		this.isUseGender = isUseGender;
		UpdateView();
    }

	public void SetColor(Color color)
	{
		icon.color = color;
		amountLabel.color = color;
	}

	private void UpdateView()
	{
		string thumbnailPath = CostumeModel.ThumbnailPath(costume.MstCostumeId, 0);
		LoadIcon(thumbnailPath);
	}
	
    public void SetAmountLabelText(string labelText)
    {
        amountLabel.text = labelText;
    }

	public void LoadIcon(string iconPath)
	{
		SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(iconPath, (sprite) =>
		{
			// The load callback may run after this component is destroyed, and the Unity null
			// check skips it then. A missing sprite or icon only logs a warning.
			if (this != null)
			{
				if(sprite != null && icon != null)
				{
					icon.sprite2D = sprite;
				}
				else
				{
					Debug.LogWarning("missing path: " + iconPath);
				}
			}
		});
		
		// 性別アイコン抽出
		if(isUseGender)
		{
			AvatarModel.Gender? gender = CostumeModel.GenderExtractionJudgment(iconPath);
			// When no gender can be taken from the path, the gender icon stays cleared.
			if(!gender.HasValue)
			{
				return;
			}
			
			SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(CostumeModel.CostumeGenderIconPath(gender.Value), (sprite) =>
			{
				genderIcon.sprite2D = sprite;
			});
		}
	}
}
