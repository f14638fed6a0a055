/*
 * Presents one explorer's results at an exploration facility. Initialize stores the facility, the
 * explorer model and an optional callback, and spawns the product objects at once if the explorer
 * has already returned; OnCompleted grants skill points to the explorer's avatar and then spawns
 * them. Up to two products exist: an obtain product at a production point and a drop product at a
 * drop point. Tapping either leads to CollectObtainItem or CollectDropItem, which check the
 * network lock and inventory space, grant rewards, update the explorer model and destroy the
 * product.
 */
using System;
using UnityEngine;

public class ExplorationSlot
{
	protected FacilityModel.Explorer explorer;
	protected ExplorationFacility facility;

	//探す系
	protected FacilityProduct obtainProduct;
	/// <summary>
	/// Each product field stays null when its point was unavailable, and the matching Collect
	/// method then returns false.
	/// </summary>
	protected FacilityProduct dropProduct;

	/// <summary>
	/// Invoked after each successful collection of either product.
	/// </summary>
	System.Action	onCollectItem;


	public FacilityModel.Explorer Explorer
	{
		get 
		{
			return explorer;
		}
	}

	public void Initialize(ExplorationFacility facility, FacilityModel.Explorer explorerModel, Action onCollectItem = null)
	{
		this.facility = facility;
		this.explorer = explorerModel;
		this.onCollectItem = onCollectItem;

		if (explorer.IsReturn)
			InstantiateProducts();
	}

	public void OnCompleted()
	{
		if (Explorer.Avatar != null)
			GainedSkillPoint(Explorer.Avatar);

		InstantiateProducts();
	}

	private void InstantiateProducts()
	{
		// When no free point is available the product is simply not shown.
		if (explorer.IsExistObtainItem)
		{
			GameObject obtainObj = facility.GetEmptyProductionPoint();
			if (obtainObj != null)
			{
				FacilityProduct fp = InstantiateProduct(obtainObj);
				fp.Initialize(explorer.ObtainMstItem, facility.OrderInLayer, OnProductTapped);
				obtainProduct = fp;
			}
		}

		if (explorer.IsExistDropItem)
		{
			GameObject dropObj = facility.GetEmptyDropPoint();
			
			if (dropObj != null)
			{
				FacilityProduct fp = InstantiateProduct(dropObj);

				// A crystal drop initializes only once the asset callback supplies the icon
				// sprite, while dropProduct is assigned immediately.
				if (explorer.IsDropCrystal)
				{
					SingletonBehaviour<AssetManager>.Instance.Get<Sprite>("Icons/Item/Crystal_0000", 
						(sprite) => 
						{
							fp.Initialize(sprite, facility.OrderInLayer, OnDropTapped);
						}
					);
				}
				else
					fp.Initialize(explorer.DropMstItem, facility.OrderInLayer, OnDropTapped);

				dropProduct = fp;
			}
		}
	}

	private FacilityProduct InstantiateProduct(GameObject pos)
	{
		if (pos == null)
		{
			return null;
		}

		var prefab = SingletonBehaviour<SharedPrefab>.Instance.Find("FacilityProduct");
		GameObject obj = Util.InstantiateTo(pos, prefab);

		FacilityProduct	product    = obj.GetComponent<FacilityProduct>();
		return product;
	}

	private void OnProductTapped(FacilityProduct product)
	{
		CollectObtainItem();
	}

	private void OnDropTapped(FacilityProduct product)
	{
		CollectDropItem();
	}

	public bool CollectObtainItem()
	{
		// Guards run in order: network lock, missing explorer or product, no obtain item, missing
		// recipe, then inventory space. Each failing guard returns false before anything changes.
		if (facility.NetworkLock)
		{
			return false;
		}

		if (explorer == null || obtainProduct == null)
		{
			return false;
		}

		if (!explorer.IsExistObtainItem)
		{
			return false;
		}

		FacilityProduct fp = obtainProduct;

		MstItemRecipe mstRecipe = explorer.ObtainRecipe;
		if (mstRecipe == null)
		{
			Debug.Log("MstItemRecipe not found");
			return false;
		}

		var mstItem = explorer.ObtainMstItem;
		if (!CheckInventory(mstItem, mstRecipe.producedAmount))
		{
			return false;
		}

		//実績
		IngameController.Instance.Achieve(MstAchievement.Category.CollectRecipe, 1,facility.MstData.id);

		// The explorer model is updated first; exp and producedAmount items then fly from the
		// product's UI position before the product is destroyed.
		explorer.CollectObtainItem();

		var pos = SingletonBehaviour<IconLauncher>.Instance.WorldToUIPoint( fp.transform);
		IngameController.Instance.IncreaseExp(mstRecipe.gainedExpPoint, pos, IconLauncher.IconType.Homing);
		IngameController.Instance.ObtainItemWithHomingIcon( mstItem, mstRecipe.producedAmount, pos );
		UnityEngine.Object.Destroy(obtainProduct.gameObject);

		if (onCollectItem != null)
			onCollectItem();

		return true;
	}

	public bool CollectDropItem()
	{
		if (facility.NetworkLock)
		{
			return false;
		}

		if (explorer == null || dropProduct == null)
		{
			return false;
		}

		if (!explorer.IsExistDropItem)
		{
			return false;
		}

		FacilityProduct fp = dropProduct;
		var pos = SingletonBehaviour<IconLauncher>.Instance.WorldToUIPoint(fp.transform);
		if (explorer.IsDropCrystal)
		{
			// Crystal drops skip the inventory check and add the drop's crystal count, or 0 when
			// it has no value, straight to the user; item drops give exactly one item and need
			// room for it.
			int getAmount = explorer.Drop.crystal.GetValueOrDefault();
			SingletonBehaviour<IconLauncher>.Instance.CreateHomingCrystalIcon(pos, getAmount);
			IngameController.Instance.User.Crystal += getAmount;
		}
		else 
		{
			var mstItem = explorer.DropMstItem;
			var getAmount = 1;
			if (!CheckInventory(mstItem, getAmount))
			{
				return false;
			}
			IngameController.Instance.ObtainItemWithHomingIcon(mstItem, getAmount, pos);
		}

		explorer.CollectDropItem();
		UnityEngine.Object.Destroy(dropProduct.gameObject);

		if (onCollectItem != null)
			onCollectItem();

		return true;
	}

	/// <summary>
	/// When there is no room, the notice names the barn for InBarn items and the silo for every
	/// other storage type.
	/// </summary>
	private bool CheckInventory(MstItem mstItem, int amount)
	{
		if (!SingletonBehaviour<GameController>.Instance.Items.CanObtain(mstItem.id, amount))
		{
			string notice = (mstItem.stored == ItemStoreType.InBarn) ? Localization.Get("FieldMessage.BarnInventoryMax") : Localization.Get("FieldMessage.SiloInventoryMax");
			SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(notice, facility.transform.position, 2);
			return false;
		}

		return true;
	}

	/// <summary>
	/// Points come from the recipe's base skill points and the avatar's intelligence; if adding
	/// them raises the skill, a skill-up message is queued and the skill record updated.
	/// </summary>
	public void GainedSkillPoint(AvatarModel avatar)
	{
		MstItemRecipe recipe = Explorer.ObtainRecipe;

		var point = Skill.GainedSkillPoint(recipe.gainedSkillPoint, avatar.ability.intelligence);

		var skillType = recipe.skillType.Value;
		var skillLv = avatar.skill.SkillPointAddition(skillType, point);
		if(skillLv)
		{
			var noticeMessage = Localization.Format("SimpleMessage.SkillUp", avatar.name, Skill.GetName(skillType));
			SingletonBehaviour<SimpleMessageNoticer>.Instance.Add(noticeMessage, avatar);
			avatar.UpdateSkillRecord();
		}
		Debug.Log("SkillPoint(Explorer):" + point);
	}
}
