/*
 * Splits proposals into sent and received lists, replaces entries by id, and can refetch them
 * through ProposalModel.Proposals. IsReady stays false while a reload is pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class ProposalCollection : IEnumerable<ProposalModel>
{
	bool ready = false;
	List<ProposalModel> sent = new List<ProposalModel>();
	List<ProposalModel> received = new List<ProposalModel>();

	public ProposalCollection(IEnumerable<ProposalModel> models)
	{
		Separate(models);
		ready = true;
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	public List<ProposalModel> Sent { get { return sent; } }
	public List<ProposalModel> Received { get { return received; } }
	public bool IsReady { get { return ready; } }

	void Separate(IEnumerable<ProposalModel> models)
	{
		sent = new List<ProposalModel>();
		received = new List<ProposalModel>();
		if (models != null)
			foreach (ProposalModel model in models)
				Add(model);
	}

	public IEnumerator<ProposalModel> GetEnumerator()
	{
		// Yields from a copy, so RemoveIds can call Remove during the loop without breaking
		// enumeration.
		List<ProposalModel> all = new List<ProposalModel>();
		all.AddRange(this.sent);
		all.AddRange(this.received);
		foreach (ProposalModel model in all) yield return model;
	}

	public void Reload(Action<ProposalCollection> onDownloaded = null)
	{
		ready = false;
		ProposalModel.Proposals(
			models =>
			{
				Separate(models);
				ready = true;
				if (onDownloaded != null) onDownloaded.Invoke(this);
			},
			null
		);
	}

	void Add(ProposalModel model)
	{
		// Removing first means a proposal with a known id replaces an older entry instead of
		// duplicating it. One that is both sent and received goes into both lists.
		Remove(model);
		if (model.IsSent) sent.Add(model);
		if (model.IsReceived) received.Add(model);
	}

	public void Remove(ProposalModel model)
	{
		// With an id, every entry with that id is removed; without one, only the first entry equal
		// to it in each list is removed.
		if (model.id.HasValue)
		{
			sent.RemoveAll(m => m.id == model.id);
			received.RemoveAll(m => m.id == model.id);
		}
		else
		{
			sent.Remove(model);
			received.Remove(model);
		}
	}

	public void RemoveIds(Predicate<ProposalModel> pred)
	{
		foreach (ProposalModel proposal in this)
		{
			if (pred != null && pred.Invoke(proposal)) this.Remove(proposal);
		}
	}

	public bool Proposing(AvatarModel avatar)
	{
		if (avatar == null) return false;
		if (!avatar.id.HasValue) return false;
		// True if any sent proposal's fromAvatarId matches the avatar's id.
		return sent.Exists(p => p.fromAvatarId == avatar.id.Value);
	}

	public bool IsMyAvatarHesitant()
	{
		return received.Exists(p => p.Hesitant);
	}
}
