using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The family list of My House: one row per member of the house, head first and then by birthday.
/// Choosing a row opens the member's detail on this window, where the arrows page through the same
/// list; leaving the detail returns here.
/// </summary>
public class AvatarListWindow : WindowUI
{
	[SerializeField]
	private Prefab avatarItemPrefab;

	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private UIScrollView scrollView;

	[SerializeField]
	private UILabel countLabel;

	private List<AvatarModel> avatars = new List<AvatarModel>();

	private List<ProposalModel> proposals = new List<ProposalModel>();

	private AvatarDetailView detailView;

	private void Start()
	{
		proposals = new List<ProposalModel>(SingletonBehaviour<GameController>.Instance.Proposals);
		UpdateView();
	}

	private void UpdateView()
	{
		avatars = new List<AvatarModel>(SingletonBehaviour<AvatarManager>.Instance.Workers);
		AvatarCollection.SortBirthday(avatars, true);
		AvatarCollection.HeadToFirst(avatars);

		FacilityModel house = SingletonBehaviour<GameController>.Instance.Facilities.MyHouse;
		countLabel.text = string.Format("{0}/{1}", avatars.Count, house.Capacity);

		Util.DeleteAllChildren(grid.transform);
		for (int i = 0; i < avatars.Count; i++)
		{
			AvatarModel avatar = avatars[i];
			GameObject itemObject = Util.InstantiateTo(grid.gameObject, avatarItemPrefab);
			itemObject.name = string.Format("item{0:000}", i);
			RetirableAvatarItem item = itemObject.GetComponent<RetirableAvatarItem>();
			item.Initialize(avatar, proposals.FindAll(p => p.toAvatarId == avatar.id || p.fromAvatarId == avatar.id));
			item.onSelect = OnSelect;
		}
		grid.Reposition();
		scrollView.ResetPosition();
	}

	private void OnSelect(AvatarModel avatar)
	{
		// Only one detail at a time.
		if (detailView != null)
		{
			return;
		}
		detailView = SingletonBehaviour<UIManager>.Instance.GenerateUI<AvatarDetailView>("AvatarDetailView");
		detailView.Initialize(avatar, avatars, proposals);
		detailView.refresh = RefreshProposals;
		detailView.onProposalConfricted = (List<ProposalModel> changed) =>
		{
			proposals = changed;
		};
		// The list is rebuilt on return, since the detail may have renamed, retired or married
		// someone.
		detailView.OnDisappeared = () =>
		{
			if (!AlreadyDestroyed())
			{
				UpdateView();
			}
		};
		AddChild(detailView);
		localNavigation.PushUI(detailView);
	}

	/// <summary>
	/// Reloads the proposals from the server and shows them on the detail, then calls onEnd.
	/// </summary>
	private void RefreshProposals(AvatarDetailView view, int avatarId, System.Action onEnd)
	{
		SingletonBehaviour<GameController>.Instance.Proposals.Reload((ProposalCollection collection) =>
		{
			proposals = new List<ProposalModel>(collection);
			if (view != null)
			{
				AvatarModel shown = avatars.Find(a => a.id == avatarId);
				if (shown != null)
				{
					view.Initialize(shown, avatars, proposals);
				}
			}
			if (onEnd != null)
			{
				onEnd();
			}
		});
	}
}
