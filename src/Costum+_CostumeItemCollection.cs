/*
 * Tracks owned costumes in two shapes. CostumeCollection holds one CostumeModel per physical
 * costume. CostumeItemCollection groups unworn costumes by master costume id, with amounts per
 * colour. Both check capacity against the facilities' CostumeCabin, so Initialize must be called
 * before CanObtain.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 18. costume model
/// </summary>
public class CostumeCollection : List<CostumeModel> {
	private FacilityCollection facilities;

	public CostumeCollection() : base() {}

	public CostumeCollection (IEnumerable<CostumeModel> models) : base(models) {
	}

	/**************************************** initialize **********************************/

	public void Initialize(FacilityCollection faclities) {
		this.facilities = faclities;
	}

	/**************************************** operation **********************************/
	public void Add(int mstCostumeID, int mstColorID, int amount = 1) {
		// Adds one separate id-less model per unit, so amount 3 adds three entries.
		for (int i = 0 ; i < amount ; i++) {
			var model = new CostumeModel() {
				mstCostumeId = mstCostumeID,
				mstCostumeColorId = mstColorID,
			};
			Add (model);
		}
	}

	public bool CanObtain(int amount = 1) {
		// Counts every entry, worn ones included. For example, 8 costumes plus amount 2 against a
		// capacity of 10 is allowed.
		return this.Count + amount <= this.facilities.CostumeCabin.Capacity;
	}

	/// <summary>
	/// required: mstID, colorID, amount
	/// modeの中見いらない。
	/// </summary>
	public void Remove(int mstId, int colorId, int amount) {
		for (int i = 0 ; i < amount ; i++) {
			// Removes up to amount matching costumes. Once none match, Find returns null and
			// Remove removes nothing.
			Remove (Find(c =>
				c.mstCostumeId == mstId
				&& c.mstCostumeColorId == colorId
			));
		}
	}

	public int Amount(int mstCostumeID, int mstColorID) {
		// Includes costumes currently worn by an avatar.
		return this.FindAll(c => c.mstCostumeId == mstCostumeID && c.mstCostumeColorId == mstColorID).Count;
	}
}

public class CostumeItemCollection : List<CostumeItemModel> {
	private FacilityCollection facilities;

	public CostumeItemCollection() : base() {}

	/// <summary>
	/// 引数には居る。アバターから派生しているので、お手軽に取れる。
	/// 所有持っている衣装
	/// </summary>
	public CostumeItemCollection(CostumeCollection costumes) {
		// Keyed by master costume id. IncreaseAmount is called once per unworn costume with that
		// costume's colour.
		var dic = new Dictionary<int,CostumeItemModel>(); // mstcostumeid 
		foreach (CostumeModel model in costumes) {
			// A costume with an avatarId is being worn and is left out of the item counts.
			if(model.avatarId != null) {
				// 着ている
				continue;
			}
			var mstCostumeId = model.mstCostumeId;
			if(!dic.ContainsKey(mstCostumeId)) {
				dic.Add (mstCostumeId, new CostumeItemModel(mstCostumeId));
			}
			dic[mstCostumeId].IncreaseAmount(model.mstCostumeColorId, 1);
		}
		foreach (CostumeItemModel mode in dic.Values) {
			this.Add (mode);
		}
	}

	public void Initialize(FacilityCollection facilities) {
		this.facilities = facilities;
	}

	public bool CanObtain(int amount) {
		// Compares total amounts across all items and colours, not the number of entries.
		return this.SumAmount + amount <= this.facilities.CostumeCabin.Capacity;
	}

	// id はMasterDataから
	public CostumeItemModel FindByMstID(int mstCostumeId) {
		// A lookup for an unknown id appends an empty item and returns it, so this never returns
		// null.
		CostumeItemModel model = Find (i => i.MstCostumeId == mstCostumeId);
		if (model == null) {
			model = new CostumeItemModel(mstCostumeId);
			this.Add (model);
		}
		return model;
	}

	public int SumAmount {
		get {
			int ret = 0;
			foreach (CostumeItemModel model in this) {
				ret += model.SumAmount;
			}
			return ret;
		}
	}

	/**************************************** functions **********************************/

	public void  ObtainItem (int mstCostumeId, int mstColorId, int amount) {
		CostumeItemModel model = FindByMstID (mstCostumeId);
		model.IncreaseAmount (mstColorId, amount);
	}

	public void UseItem (int mstCostumeId, int mstColorId, int amount) {
		CostumeItemModel model = FindByMstID (mstCostumeId);
		// When the amount is too small, an error is logged and nothing changes.
		if (model == null || !model.IsEnough (mstColorId, amount)) {
			UnityEngine.Debug.LogError ("item is not enough !");
			return;
		}
		model.DecreaseAmount (mstColorId, amount);
	}
}
