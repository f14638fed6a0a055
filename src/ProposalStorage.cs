/*
 * Tracks, per proposal id, whether its offer and its rejection were shown. Records for ids missing
 * from both the sent and received lists are pruned.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProposalRecord : StorageRecord
{
	public const int VERSION = 1;
	
	public bool showedOffer;
	public bool showedRejected;
}

public class ProposalStorage : BaseStorage<ProposalStorage, ProposalRecord>
{
	public override int GetVersion() { return ProposalRecord.VERSION; }
	
	public static void Update(ProposalCollection proposals) {
		var ids = new List<int>();
		proposals.Sent.    ForEach((ProposalModel pm) => { ids.Add(pm.id.Value); });
		proposals.Received.ForEach((ProposalModel pm) => { ids.Add(pm.id.Value); });
		Cleanup(ids.ToArray());

		foreach (var p in proposals) {
			if (Exist(p.id.Value))
				continue;
			
			var r = GetOrCreate(p.id.Value);
			// A proposal that is already past Pending when first seen is recorded as having shown
			// its offer.
			if (p.state != ProposalModel.State.Pending) {
				r.showedOffer = true;
			}
		}
	}
}
