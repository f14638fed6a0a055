/*
 * Keeps a record of which facilities have been seen activated, and removes records for facilities
 * that are no longer in the collection.
 */
using UnityEngine;
using System.Collections.Generic;

public class FacilityRecord : StorageRecord
{
	public const int VERSION = 1;

	public bool activated;
}

public class FacilityStorage : BaseStorage<FacilityStorage, FacilityRecord>
{
	public override int GetVersion() { return FacilityRecord.VERSION; }

	public static void Update(FacilityCollection facilities) {
		var ids = new List<int>();
		facilities.ForEach((FacilityModel fm) => { ids.Add(fm.id.Value); });
		Cleanup(ids.ToArray());
		
		foreach (var fm in facilities) {
			if (Exist(fm.id.Value))
				continue;

			// An inactive facility gets no record, so it is checked again on the next Update.
			if (!fm.activated) {
				continue;
			}

			var r = GetOrCreate(fm.id.Value);
			r.activated = true;
		}
	}
}
