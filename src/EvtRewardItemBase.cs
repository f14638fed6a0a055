/*
 * Base for event reward rows that fill one shared set of labels and sprites from one of four
 * reward kinds: an item, a decoration, coins or crystals. Each setter writes the name, info and
 * amount labels and picks the frame sprite. The picture is loaded asynchronously through
 * AssetManager into itemSprite. Costume items are the exception: they get an InventoryCostumeItem
 * that is built once under costumeItemPos.
 */
using UnityEngine;

public abstract class EvtRewardItemBase : MonoBehaviour
{
	private const string TypeCostumePattern = "CostumePattern";
	private const string coinName = "コイン";
	private const string crystalName = "クリスタル";

	private const string itemIconName = "PresentIcon_Item";
	private const string moneyIconName = "PresentIcon_Money";
	private const string crystalIconName = "PresentIcon_Diamond";
	private const string decorationconName = "PresentIcon_DecoObject";
	private const string patternName = "PresentIcon_Costume";

	[SerializeField] private UILabel nameLabel;
	[SerializeField] private UILabel infoLabel;
	[SerializeField] private UILabel amountLabel;
	[SerializeField] private UISprite iconSprite;
	[SerializeField] private UI2DSprite itemSprite;
	[SerializeField] private Prefab costumeIconPrefab;
	[SerializeField] GameObject costumeItemPos;

	InventoryCostumeItem costumeItem;

	/// <summary>
	/// The costume icon is instantiated only on the first call and reused afterwards. The given id
	/// is resolved through MstCostume.FindByPatternID to the player's CostumeItemModel, whose
	/// amount label is then hidden.
	/// </summary>
	protected void CreateCostumeItem(int costumePatternId)
	{
		if (costumeItem == null)
		{
			GameObject go = Util.InstantiateTo(costumeItemPos, costumeIconPrefab);
			costumeItem = go.GetComponent<InventoryCostumeItem>();
		}
		CostumeItemCollection itemCollection = new CostumeItemCollection(SingletonBehaviour<GameController>.Instance.CostumeInventory);
		MstCostume mstCostume = MstCostume.FindByPatternID(costumePatternId);
		CostumeItemModel model = itemCollection.FindByMstID(mstCostume.id);
		costumeItem.Initialize(model);
		costumeItem.EnabledAmountLabel = false;
		costumeItem.GenderIconDepth = 300;
	}

	protected void SetDecorationIcon(int mstDecorationFacilityId, int amount)
	{
		MstShop mstShop = MstShop.FindByFacilityID(mstDecorationFacilityId);
		nameLabel.text = mstShop.Name;
		SetItemSprite( mstShop.imagePath );
		iconSprite.spriteName = decorationconName;
		infoLabel.text = mstShop.description;
		amountLabel.text = amount.ToString();
	}

	protected void SetItemIcon(int mstItemId, int amount)
	{
		MstItem mstItem = MstItem.FindByID(mstItemId);
		nameLabel.text = mstItem.name;
		// An item whose type string contains CostumePattern is shown as a costume icon, with its
		// item id passed on as the pattern id. Its 2D sprite is hidden rather than loaded.
		bool isCostume = (mstItem.type.IndexOf(TypeCostumePattern) > -1);
		iconSprite.spriteName = isCostume ? patternName : itemIconName;
		infoLabel.text = mstItem.description;
		amountLabel.text = amount.ToString();

		if (isCostume) {
			CreateCostumeItem(mstItem.id);
			itemSprite.enabled = false;
			return;
		}
		SetItemSprite(mstItem.imagePath);
	}

	protected void SetMoneyIcon(int money)
	{
		nameLabel.text = coinName;
		SetItemSprite("Icons/Item/Coin_0000");
		iconSprite.spriteName = moneyIconName;
		infoLabel.text = string.Empty;
		amountLabel.text = money.ToString();
	}

	protected void SetCrystalIcon(int crystal)
	{
		nameLabel.text = crystalName;
		SetItemSprite("Icons/Item/Crystal_0000");
		iconSprite.spriteName = crystalIconName;
		infoLabel.text = string.Empty;
		amountLabel.text = crystal.ToString();
	}

	/// <summary>
	/// The sprite is assigned only inside the AssetManager callback, so itemSprite keeps its
	/// previous picture until loading completes.
	/// </summary>
	protected void SetItemSprite(string path)
	{
		SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(path,
			(sprite) =>
			{
				this.itemSprite.sprite2D = sprite;
			});
	}
}
