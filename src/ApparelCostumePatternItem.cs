/*
 * Shows one costume pattern as a tile in a grid. On first use it creates a costume icon under
 * itemPos, fills it from the inventory entry for the costume, and grays it when the workers lack
 * the recipe skill. Taps play a sound and report the costume, while press and release report the
 * recipe and then null.
 */
using UnityEngine;

public class ApparelCostumePatternItem : MonoBehaviour {

	[SerializeField]
	Prefab costumeItemPrefab;

	[SerializeField]
	GameObject itemPos;

	#region model
	InventoryCostumeItem inventoryCostumeItem;
	MstCostume mstCostume;
	MstItemRecipe recipe;
	#endregion

	public System.Action<MstCostume> OnTaped;
	public System.Action<MstItemRecipe> OnPressed;

	[SerializeField]
	string tapSE = "se_common_decide2";

	/// <summary>
	/// Needs itemPos and costumeItemPrefab to be set, because InstantiateItem creates the icon
	/// before the inventory entry is applied to it.
	/// </summary>
	public void Initialize (MstCostume mst,FacilityBase facility)
	{
		mstCostume = mst;
		recipe = MstItemRecipe.FindByMstCostumeID(mstCostume.id);

		CostumeItemCollection costumes = new CostumeItemCollection(GameController.Instance.CostumeInventory);
		CostumeItemModel cim = costumes.FindByMstID(mstCostume.id);

		InstantiateItem();
		inventoryCostumeItem.Initialize(cim);
		inventoryCostumeItem.EnabledAmountLabel = false;

		var enabled = recipe.isSkillOk(AvatarManager.Instance.Workers);
		if(!enabled){
			inventoryCostumeItem.SetColor(Color.gray);
		}
	}
	/// <summary>
	/// 色だけ違うプリンセス
	/// </summary>
	/// <param name="enabled">Enabled.</param>
	public void InitializePrincess (bool enabled)
	{
		InstantiateItem();
		inventoryCostumeItem.InitializePrincess();

		SetEnable(enabled);
	}

	void SetEnable (bool enabled)
	{
		if(enabled){
			inventoryCostumeItem.GenderIconColor = Color.white;
		}else{
			inventoryCostumeItem.GenderIconColor = Color.gray;
		}
		// Turning the collider off stops touches from reaching this tile, so a disabled princess
		// tile cannot be tapped.
		collider.enabled = enabled;
	}

	public void OnTap ()
	{
		//SE
		SoundManager.Instance.PlaySound(tapSE);

		if(OnTaped != null) OnTaped(mstCostume);
	}
	void OnPress (bool isPressed)
	{
		if(isPressed){
			if(OnPressed != null) OnPressed(recipe);
		}else{
			// Sending null on release lets the listener close whatever it opened on press.
			if(OnPressed != null) OnPressed(null);
		}
	}

	InventoryCostumeItem InstantiateItem ()
	{
		// The icon is created only once, so calling an initializer again reuses the same child.
		if(inventoryCostumeItem == null){
			var obj = Util.InstantiateTo(itemPos,costumeItemPrefab);
			inventoryCostumeItem = obj.GetComponent<InventoryCostumeItem>();
		}

		return inventoryCostumeItem;
	}
}
