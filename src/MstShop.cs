/*
 * Defines one shop entry from the master data and static lookups that filter the
 * Mst.Instance.mstShop array. Each entry holds an ordered configs array of tiers.
 * CurrentShopConfig walks the tiers by the amount the player already owns, and Price, Crystal and
 * IsCrystalOnly read the chosen tier. AllowedAmount walks the tiers by user level, and CanPurchase
 * compares against it. The startAt and endAt window decides availability, and the linked facility
 * record is looked up once and cached.
 */
using UnityEngine;
using System;

[Serializable]
public class MstShop
{
	public int id;
	
	public int purchasableId;
	
	public string purchasableType;
	
	public ShopCategory category;
	
	public int displayOrder;
	
	public int? iconDisplayLevel;
	
	public bool isGift;
	
	public string description;

	public string imagePath;

	public GameTime? startAt;
	
	public GameTime? endAt;
	
	public MstShopConfig[] configs;
	
	
	private MstFacility mstFacility;
	
	
	public static MstShop FindByID(int id)
	{
		return Array.Find(Mst.Instance.mstShop, item => item.id == id);
	}

	
	public static MstShop[] FindAllByCategory(ShopCategory category)
	{
		return Array.FindAll(Mst.Instance.mstShop, item => item.category == category);
	}


	public static MstShop[] FindAllAvailableByCategory(ShopCategory category)
	{
		return Array.FindAll(
			Mst.Instance.mstShop,
			item => ( item.category == category && item.IsAvailable() )
		);
	}

	
	public static MstShop FindByFacilityID(int facilityId)
	{
		// Matches on purchasableId alone, whatever the category or purchasableType.
		return Array.Find(Mst.Instance.mstShop, item => item.purchasableId == facilityId);
	}

	
	public static MstShop[] FindAllByRequiredLevel(int requiredLevel)
	{
		return Array.FindAll(Mst.Instance.mstShop, item => Array.Exists(item.configs, config => config.requiredLevel == requiredLevel));
	}


	public static MstShop[] FindAllWIthoutDecoration()
	{
		return Array.FindAll(Mst.Instance.mstShop, item => item.category != ShopCategory.Decoration);
	}


	/// <summary>
	/// Walks configs in array order and stops at the first tier whose allowedAmount is above
	/// havingAmount. If no tier stops it, the last tier is returned. For example, with
	/// allowedAmount values 1, 3, 5 and havingAmount 3, the result is the third tier, and with
	/// havingAmount 9 it is also the third tier. The result is null only when configs is empty.
	/// </summary>
	public MstShopConfig CurrentShopConfig(int havingAmount)
	{
		MstShopConfig shopConfig = null;
		foreach (var config in configs) {
			shopConfig = config;
			
			if (havingAmount < config.allowedAmount) {
				break;
			}
		}
		return shopConfig;
	}


	/// <summary>
	/// A failed lookup leaves the cache null, so the lookup runs again on the next access.
	/// </summary>
	public MstFacility MstFacility
	{
		get {
			if (mstFacility == null) {
				mstFacility = MstFacility.FindByID(purchasableId);
			}
			return mstFacility;
		}
	}

	
	public bool IsLimitedByTime()
	{
		return startAt != null || endAt != null;
	}


	/// <summary>
	/// A missing bound leaves that side open. The start is inclusive and the end is exclusive, so
	/// current == endAt already counts as unavailable.
	/// </summary>
	public bool IsAvailable()
	{
		if (!IsLimitedByTime()) {
			return true;
		}

		var current = GameTime.Now;
		if (startAt == null || startAt <= current) {
			return endAt != null ? current < endAt : true;
		} else {
			return false;
		}
	}

	
	/// <summary>
	/// Returns 0 both when no tier exists and when the tier has no money price.
	/// </summary>
	public int Price(int havingAmount)
	{
		var config = CurrentShopConfig(havingAmount);
		if (config == null) {
			return 0;
		}
		if (config.money == null) {
			return 0;
		}
		return (int)config.money;
	}


	public int Crystal(int havingAmount)
	{
		var config = CurrentShopConfig(havingAmount);
		if (config == null) {
			return 0;
		}
		if (config.crystal == null) {
			return 0;
		}
		return (int)config.crystal;
	}


	/// <summary>
	/// Keeps the last tier whose requiredLevel the user has reached and stops at the first tier it
	/// has not reached. For example, with requiredLevel values 1, 5, 10 and userLevel 7, the result
	/// is the second tier's allowedAmount. It returns 0 when the user is below the first tier.
	/// </summary>
	public int AllowedAmount(int userLevel)
	{
		MstShopConfig shopConfig = null;
		foreach (var config in configs) {
			if (userLevel < config.requiredLevel) {
				break;
			}
			shopConfig = config;
		}
		if (shopConfig == null) {
			return 0;
		}
		return shopConfig.allowedAmount;
	}


	public bool CanPurchase(int userLevel, int currentAmount)
	{
		return currentAmount < AllowedAmount(userLevel);
	}


	/// <summary>
	/// Reads the tier without a null check, so configs must not be empty here.
	/// </summary>
	public bool IsCrystalOnly(int havingAmount)
	{
		var config = CurrentShopConfig(havingAmount);

		return config.money == null && config.crystal != null;
	}


	public string Name
	{
		get {
			// Animal entries take their name from the facility's slotConfig rather than from the
			// facility itself.
			if (category == ShopCategory.Animal) {
				return MstFacility.slotConfig.name;
			} else {
				return MstFacility.name;
			}
		}
	}
}
