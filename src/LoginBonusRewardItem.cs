/*
 * Draws one reward slot. It picks an icon source by reward category, loads the sprite
 * asynchronously through AssetManager, stores a name from localization or master data in itemName,
 * and writes the amount label. An optional disabled twin (disableItem, disableItemIcon,
 * disableAmountlabel) mirrors the enabled slot, and SetItemActive chooses which of the two is
 * visible. Items whose type contains "CostumePattern" get InventoryCostumeItem icons instead of a
 * sprite. These are kept in patternIconList, with the enabled icon at index 0 and the disabled one
 * at index 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoginBonusRewardItem : MonoBehaviour
{
  /// <summary>
  /// Matched as a substring of MstItem.type.
  /// </summary>
  private const string TypeCostumePattern = "CostumePattern";
  private const string AssetCoinPath = "Icons/Item/Coin_0000";
  private const string AssetCrystalPath = "Icons/Item/Crystal_0000";
  /// <summary>
  /// Draw depths given to every pattern icon's main and gender icons.
  /// </summary>
  private const int IconDepth = 630;
  private const int GenderIconDepth = 620;
  /// <summary>
  /// Positions in patternIconList: SetPatternSprite adds the enabled icon first and then, if
  /// present, the disabled one.
  /// </summary>
  private const int EnablePatternIconIndex = 0;
  private const int DisablePatternIconIndex = 1;

  [SerializeField]
  private GameObject enableItem;
  [SerializeField]
  private GameObject disableItem;
  [SerializeField]
  private UI2DSprite itemIcon;
  [SerializeField]
  private UILabel amountlabel;
  [SerializeField]
  private UI2DSprite disableItemIcon;
  [SerializeField]
  private UILabel disableAmountlabel;
  [SerializeField]
  private Prefab patternIconPrefab;

  private string itemName;
  private List<InventoryCostumeItem> patternIconList = new List<InventoryCostumeItem>();

  /// <summary>
  /// Set synchronously by Initialize, even though the sprite may arrive later; it is null before
  /// Initialize.
  /// </summary>
  public string ItemName
  {
    get
    {
      return itemName;
    }
  }

  public void Initialize(LoginBonusRewardBase rwd, bool isActive = true)
  {
    Initialize(rwd.rewardCategory, rwd.rewardId, rwd.rewardSubId, rwd.amount, isActive);
  }

  /// <summary>
  /// For Item, Facility and Costume, rewardId.Value throws if the id is null; Money and Crystal
  /// ignore the ids. An unknown category only logs, but the amount and active state are still
  /// applied.
  /// </summary>
  private void Initialize(LoginBonusRewardCategory category, int? rewardId, int? rewardSubId, int amount, bool isActive)
  {
    switch (category)
    {
      case LoginBonusRewardCategory.Money:
        SetMoneyIcon();
        break;
      case LoginBonusRewardCategory.Crystal:
        SetCrystalIcon();
        break;
      case LoginBonusRewardCategory.Item:
        SetItemIcon(rewardId.Value);
        break;
      case LoginBonusRewardCategory.Facility:
        SetDecorationIcon(rewardId.Value);
        break;
      case LoginBonusRewardCategory.Costume:
        // The costume is looked up by id to get its pattern id, and rewardSubId is passed on as
        // the color id for the thumbnail.
        var mstCostume = MstCostume.FindByID(rewardId.Value);
        SetCostumeItem(mstCostume.costumePatternId, rewardSubId.Value);
        break;
      default:
        Debug.Log("Category not found.");
        break;
    }

    SetItemActive(isActive);

    amountlabel.text = amount.ToString();
    if (disableAmountlabel != null)
      disableAmountlabel.text = amount.ToString();
  }

  /// <summary>
  /// Shows either the enabled or the disabled variant, including the pattern icons when they exist;
  /// the disabled objects are optional.
  /// </summary>
  public void SetItemActive(bool isActive)
  {
    if (patternIconList.Count > 0)
    {
      patternIconList[EnablePatternIconIndex].gameObject.SetActive(isActive);
      if (patternIconList.Count > 1)
        patternIconList[DisablePatternIconIndex].gameObject.SetActive(!isActive);
    }

    enableItem.SetActive(isActive);
    if (disableItem != null)
      disableItem.SetActive(!isActive);
  }

  private void SetMoneyIcon()
  {
    SetItemSprite(AssetCoinPath);
    itemName = Localization.Get("LoginBonusRewardItem.ItemName.Coin");
  }

  private void SetCrystalIcon()
  {
    SetItemSprite(AssetCrystalPath);
    itemName = Localization.Get("LoginBonusRewardItem.ItemName.Crystal");
  }

  private void SetItemIcon(int mstItemId)
  {
    var mstItem = MstItem.FindByID(mstItemId);
    // IndexOf greater than -1 means the type string contains the pattern marker.
    var isCostume = mstItem.type.IndexOf(TypeCostumePattern) > -1;

    if (isCostume)
      SetPatternSprite(mstItem.id);
    else
      SetItemSprite(mstItem.imagePath);

    itemName = mstItem.name;
  }

  private void SetDecorationIcon(int mstDecorationFacilityId)
  {
    var mstShop = MstShop.FindByFacilityID(mstDecorationFacilityId);
    SetItemSprite(mstShop.imagePath);
    itemName = mstShop.Name;
  }

  private void SetCostumeItem(int costumePatternId, int costumeColorId)
  {
    var mstCostume = MstCostume.FindByPatternID(costumePatternId);
    var path = CostumeModel.ThumbnailPath(mstCostume.id, costumeColorId);
    SetItemSprite(path);
    itemName = mstCostume.name;
  }

  /// <summary>
  /// The callback may run after Initialize returns, so the icon can fill in a frame or more later;
  /// the disabled icon gets the same sprite.
  /// </summary>
  private void SetItemSprite(string path)
  {
    SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(path,
      (sprite) =>
      {
        itemIcon.sprite2D = sprite;
        if (disableItemIcon != null)
          disableItemIcon.sprite2D = sprite;
      });
  }

  private void SetPatternSprite(int costumePatternId)
  {
    // The sprite and amount label are cleared because the instantiated pattern icon draws its own
    // content.
    itemIcon.sprite2D = null;
    amountlabel.gameObject.SetActive(false);
    var mstCostume = MstCostume.FindByPatternID(costumePatternId);

    var itemList = new List<GameObject>();
    // Created as a child of the icon object and tinted with that icon's color.
    var enableObj = Util.InstantiateTo(itemIcon.gameObject, patternIconPrefab);
    var enablePatternIcon = enableObj.GetComponent<InventoryCostumeItem>();
    enablePatternIcon.IconColor = itemIcon.color;
    enablePatternIcon.GenderIconColor = itemIcon.color;
    itemList.Add(enableObj);

    if (disableItemIcon != null)
    {
      disableItemIcon.sprite2D = null;
      disableAmountlabel.gameObject.SetActive(false);
      var disableObj = Util.InstantiateTo(disableItemIcon.gameObject, patternIconPrefab);
      var disablePatternIcon = disableObj.GetComponent<InventoryCostumeItem>();
      disablePatternIcon.IconColor = disableItemIcon.color;
      disablePatternIcon.GenderIconColor = disableItemIcon.color;
      itemList.Add(disableObj);
    }

    // Each instance gets the same costume model, fixed depths 630 and 620, and a hidden amount
    // label, then is recorded for SetItemActive.
    foreach (var item in itemList)
    {
      var patternIcon = item.GetComponent<InventoryCostumeItem>();
      patternIcon.Initialize(new CostumeItemModel(mstCostume.id));
      patternIcon.IconDepth = IconDepth;
      patternIcon.GenderIconDepth = GenderIconDepth;
      patternIcon.EnabledAmountLabel = false;
      patternIconList.Add(patternIcon);
    }
  }
}
