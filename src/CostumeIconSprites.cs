using UnityEngine;

/// <summary>
/// One costume shown by its thumbnail in its own colour, with the gender mark.
/// </summary>
public class CostumeIconSprites : MonoBehaviour
{
	[SerializeField]
	private UI2DSprite icon;

	[SerializeField]
	private UI2DSprite genderIcon;

	public void Initialize(CostumeModel model)
	{
		icon.sprite2D = null;
		genderIcon.sprite2D = null;
		LoadSprite(icon, model.ThumbnailPath(true));
		MstCostume mstCostume = model.MstCostume;
		if (mstCostume != null)
		{
			LoadSprite(genderIcon, CostumeModel.CostumeGenderIconPath(mstCostume.gender));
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
