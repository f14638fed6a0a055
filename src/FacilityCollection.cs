/*
 * Keeps the facilities in a list and an index from master facility id to the models of that id.
 * Add and Remove update both, so counts by master id can be read from the index. The per-category
 * accessors scan the list instead and return the first match or null.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 13. facility model
/// </summary>
public class FacilityCollection : List<FacilityModel> {
	/// <summary>
	/// Only the IEnumerable constructor, Add and Remove fill this index. The default constructor
	/// starts it empty, and List members such as AddRange or Clear leave it unchanged.
	/// </summary>
	private Dictionary<int,List<FacilityModel>> dictionary = new Dictionary<int, List<FacilityModel>>();

	public FacilityCollection() : base() {}

	// まず初期化で表を書かなくちゃいけない
	public FacilityCollection (IEnumerable<FacilityModel> models) : base(models) {
		CreateDictionary (models);
	}
	private void CreateDictionary(IEnumerable<FacilityModel> models) {
		dictionary.Clear ();
		foreach (FacilityModel model in models) {
			GetOrCreateFromDictionary (model.mstFacilityId).Add (model);
		}
	}

	// そしてあれば返して、
	private List<FacilityModel> GetOrCreateFromDictionary(int mstFacilityId) {
		// Queries go through this too, so asking about an unknown master id leaves an empty list
		// in the index.
		if (dictionary.ContainsKey (mstFacilityId)) {
			return dictionary [mstFacilityId];
		} else {
			var list = new List<FacilityModel>();
			dictionary.Add (mstFacilityId, list);
			return list;
		}
	}


	public void Add(FacilityModel model) {
		if (model == null) {
			return ;
		}
		// Removing first keeps one entry per id in both the list and the index.
		Remove (model);
		var list = GetOrCreateFromDictionary (model.mstFacilityId);
		list.Add (model);
		base.Add (model);
	}

	public void Remove(FacilityModel model) {
		if (model == null) {
			return ;
		}

		// Only the index list for this model's mstFacilityId is cleaned, so the incoming model
		// must carry the same master id as the stored one.
		if (model.id != null) {
			var list = GetOrCreateFromDictionary (model.mstFacilityId);
			list.RemoveAll (m => m.id == model.id);
			RemoveAll (m => 
				m.id == model.id
			);
		} else {
			GetOrCreateFromDictionary (model.mstFacilityId).Remove (model);
			base.Remove (model);
		}

	}

	/**************************************** accessor **********************************/

	public FacilityModel Silo {
		get { return Find (m=> m.Mst.category == FacilityCategory.Silo); }
	}

	public FacilityModel Barn {
		get { return Find (m=> m.Mst.category == FacilityCategory.Barn); }
	}

	public FacilityModel Church {
		get { return Find (m=> m.Mst.category == FacilityCategory.Church); }
	}

	public FacilityModel CostumeCabin {
		get { return Find (m=> m.Mst.category == FacilityCategory.CostumeCabin); }
	}

	public FacilityModel Kiosk {
		get { return Find (m=> m.Mst.category == FacilityCategory.Kiosk); }
	}

	public FacilityModel OrderBoard {
		get { return Find (m=> m.Mst.category == FacilityCategory.Board); }
	}

	public FacilityModel Workshop {
		get { return Find (m=> m.Mst.category == FacilityCategory.Workshop); }
	}

	public FacilityModel MyHouse {
		get { return Find (m=> m.Mst.category == FacilityCategory.House); }
	}

	public List<FacilityModel> ArrangedFacilities { 
		get { 
			// Every facility whose IsUnseted is false.
			return FindAll(m => !m.IsUnseted);
		}
	}

	/**************************************** functions **********************************/
	/// <summary> いまだ作っていない施設を探す。 </summary>
	public FacilityModel FindUnset(int mstFacilityId) {
		return Find (f => f.mstFacilityId == mstFacilityId && f.IsUnseted);
	}

	public int CountOfFacility(int mstFacilityID) {
		// Counts set and unset facilities alike.
		return GetOrCreateFromDictionary (mstFacilityID).Count;
	}

    public int CountOfUnsetFacility(int mstFacilityID) {
        return GetOrCreateFromDictionary(mstFacilityID).FindAll(m => m.IsUnseted).Count;
    }


	public int CountOfFacilitySlot(int mstFacilityID) {
		int count = 0;
        List<FacilityModel> list = GetOrCreateFromDictionary(mstFacilityID);

        // Facilities with null slots add nothing. For example, slot counts 2, null and 3 give 5.
        foreach (FacilityModel f in list) {
			if (f.slots == null) {
				continue;
			}
			count += f.slots.Count;
		}
		return count;
	}
}
