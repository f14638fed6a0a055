/*
 * Popup for a won roulette prize that plays a get sound, loads the prize image asynchronously and
 * closes on click.
 */
using UnityEngine;

public class RouletteResultView : BaseUI
{
	[SerializeField]
	private UI2DSprite icon;

	public void Start()
	{
		SingletonBehaviour<SoundManager>.Instance.PlaySoundImmediate("se_etc_roulette_get", 1f, 1f);
		base.BaseDepth = UIPanel.nextUnusedDepth;
	}

	public void Initialize(MstShop mstShop)
	{
		SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(mstShop.imagePath, delegate(Sprite s)
		{
			this.icon.sprite2D = s;
		});
	}

	public void OnClick()
	{
		// Clicks made while the popup animates are ignored.
		if (base.IsAnimating)
		{
			return;
		}
		SingletonBehaviour<SoundManager>.Instance.PlaySound("se_common_decide2", 0);
		base.Close();
	}
}
