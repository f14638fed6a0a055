/*
 * Holds items and tracks their amounts. Lookups by master id create an IsUngained placeholder when
 * no item matches. Storage limits come from the Barn or Silo of the facilities passed to
 * Initialize, which must run before CanObtain.
 */
using System.Collections.Generic;

/// <summary>
/// 19.  model
/// </summary>
public class ItemCollection : List<ItemModel> {
	private FacilityCollection facilities;

	public ItemCollection() : base() {}

	public ItemCollection (IEnumerable<ItemModel> models) : base(models) {

	}
	public void Add(ItemModel model) {
		if (model == null) {
			return ;
		}
		// Removal is by equality, so the same instance is not stored twice. A different instance
		// with the same mstItemId is kept as a second entry.
		Remove (model);
		base.Add (model);
	}

	public void Remove(ItemModel model) {
		if (model == null) {
			return ;
		}
		base.Remove (model);
	}

	public void Initialize(FacilityCollection facilities) {
		this.facilities = facilities;
	}

	/// <summary>
	/// 引数のアイテムを返す。持ってなかったら、IsUngained=trueで返す。
	/// </summary>
	/// <returns>The Item.</returns>
	/// <param name="mstItemID">Mst item I.</param>
	public ItemModel FindByMstID(int mstItemID) {
		ItemModel model =  Find (i => i.mstItemId == mstItemID);
		if(model == null) {
			model = new ItemModel() {
				mstItemId = mstItemID,
				IsUngained = true
			};
			// The placeholder stays in the list afterwards, so FindByMstID never returns null.
			this.Add(model);
		}
		return model;
	}

	/// <summary>
	/// アイテム追加時の上限チェック
	/// </summary>
	public bool CanObtain(int mstItemID, int amount) {
		ItemModel model = this.FindByMstID (mstItemID);

		int cap = 0;
		int currentAmount = 0;
		// Items stored in the barn are checked against the barn. Every other store type is checked
		// against the silo. For example, barn capacity 50 with 45 held allows 5 more but not 6.
		if (model.MstItem.stored == ItemStoreType.InBarn) {
			cap = this.facilities.Barn.Capacity;
			currentAmount = this.BarnCount ();
		} else {
			cap = this.facilities.Silo.Capacity;
			currentAmount = this.SiloCount ();
		}
		return currentAmount + amount <= cap;
	}


	// idは、これ使用時には、masterdataからする
	public void ObtainItem(int mstItemID, int amount) {
		ItemModel model = this.FindByMstID (mstItemID);
		model.IncreaseAmount (amount);
	}

	public void UseItem(int mstItemID, int amount) {
		ItemModel model = this.FindByMstID (mstItemID);
		if (model == null || !model.IsEnough (amount)) {
			UnityEngine.Debug.LogError ("item is not enough !");
			return;
		}
		model.DecreaseAmount (amount);
	}

	/**************************************** accessor **********************************/
	public int SiloCount() {
		int num = 0;
		foreach (ItemModel model in SiloItems()) {
			num += model.amount;
		}
		return num;
	}
	public int BarnCount() {
		int num = 0;
		foreach (ItemModel model in this.BarnItems()) {
			num += model.amount;
		}
		return num;
	}

	public int WorkshopCount() {
		// Counts item entries, not their amounts, unlike SiloCount and BarnCount.
		int num = this.WorkshopItems ().Count;
		return num;
	}

	public List<ItemModel> Items() {
		// Returns this collection itself, so changes through the result change it.
		return this;
	}

	public List<ItemModel> SiloItems() {
		return FindAll (i => i.MstItem.stored == ItemStoreType.InSilo);
	}
	
	public List<ItemModel> BarnItems() {
		return FindAll (i => i.MstItem.stored == ItemStoreType.InBarn);
	}
	
	public List<ItemModel> WorkshopItems() {
		return FindAll (i => i.MstItem.stored == ItemStoreType.InCostumeCabin || i.MstItem.stored == ItemStoreType.InEvtCostumeCabin);
	}
}
