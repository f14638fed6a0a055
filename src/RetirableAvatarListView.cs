/*
 * Grid that lists the given avatars for retirement. Selecting one opens a SimpleDetailView pushed
 * onto the navigation, and its decide button opens a RetireConfirmWindow. OnRetire runs an
 * EventRetire for the chosen avatar. OnRetireHead closes the window first and runs an
 * EventRetireHead with the current proposals and the navigation. When either event finishes, the
 * navigation's base UI is closed. While the detail view or confirm window reference is set, new
 * selections are ignored.
 */
using System.Collections.Generic;
using UnityEngine;

public class RetirableAvatarListView : BaseUI {

	// -------------------- Field --------------------
	[SerializeField] GameObject avatarItemPrefab;
	[SerializeField] UIGrid grid;
	AvatarModel selectedAvatar;
	AvatarCollection avatars;
	SimpleDetailView simpleDetailView;
	RetireConfirmWindow retireConfirmWindow;


	// -------------------- Initializer --------------------
	public void Initialize (AvatarCollection avatars) {
		this.avatars = avatars;
		UpdateView ();
	}


	// -------------------- Helper --------------------
	void UpdateView () {
		// Old entries are cleared first so that a rebuild never duplicates items; repositionNow
		// then lays out the new children.
		Util.DeleteAllChildren (grid.transform);
		ProposalCollection proposals = GameController.Instance.Proposals;
		List<ProposalModel> receivedProposals = proposals.Received;
		foreach (var avatar in avatars) {
			GameObject obj = Util.InstantiateTo (grid.gameObject, avatarItemPrefab);
			RetirableAvatarItem Item = obj.GetComponent<RetirableAvatarItem> ();
			// Each item gets only the received proposals addressed to that avatar.
			List<ProposalModel> re1 = receivedProposals.FindAll (p => p.toAvatarId == avatar.id);
			Item.Initialize (avatar, re1);
			Item.onSelect = OnSelect;
		}
		grid.repositionNow = true;
	}
	void OnSelect (AvatarModel avatar) {
		if (simpleDetailView != null) {
			return;
		}
		// Copies of the avatar and proposal collections are handed to the detail view.
		var avatarCollection = new List<AvatarModel> (avatars);
		var proposalCollection = new List<ProposalModel> (GameController.Instance.Proposals);
		simpleDetailView = UIManager.Instance.GenerateUI<SimpleDetailView> ("SimpleDetailView");
		simpleDetailView.Initialize (avatar, avatarCollection, proposalCollection);
		simpleDetailView.SetButtonLabel (Localization.Get("RetirableAvatarListView.DetailButton"));
		simpleDetailView.onDecide = OnDecide;
		navigation.BaseUI.AddChild(simpleDetailView);
		navigation.PushUI (simpleDetailView);
	}
	void OnDecide (AvatarModel avatar) {
		if (retireConfirmWindow != null) {
			return;
		}
		// The selected avatar is kept for the retire callbacks that follow.
		selectedAvatar = avatar;
		retireConfirmWindow = UIManager.Instance.PresentUI<RetireConfirmWindow> ("RetireConfirmWindow");
		retireConfirmWindow.ReceiveSettings (selectedAvatar);
		retireConfirmWindow.onRetire = OnRetire;
		retireConfirmWindow.onRetireHead = OnRetireHead;
	}
	void OnRetire (RetireConfirmWindow window) {
		var e = EventManager.Instance.Generate<EventRetire> ();
		e.SetParameters (selectedAvatar);
		e.onEventFinish = () => {
			// The event may finish after this view is destroyed; Unity's overloaded null check on
			// this then skips the closing.
			if (this != null) {
				window.Close ();
				navigation.BaseUI.Close ();
			}
		};
		EventManager.Instance.StartEvent (null);
	}
	void OnRetireHead (RetireConfirmWindow window) {
		// Unlike OnRetire, the confirm window is closed before the event starts.
		window.Close ();
		SoundManager.Instance.PlaySound ("se_common_decide");
		var proposalCollection = new List<ProposalModel> (GameController.Instance.Proposals);
		var e = EventManager.Instance.Generate<EventRetireHead> ();
		e.SetParameters (selectedAvatar, proposalCollection, navigation);
		e.onEventFinish = () => {
			if (this != null) {
				navigation.BaseUI.Close ();
			}
		};
		EventManager.Instance.StartEvent (null);
	}
}
