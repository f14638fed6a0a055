/*
 * Shows a player's profile: rank, nickname, thumbnail and time since last access. It shows a
 * return-home button for the current user or a visit button for anyone else. Initialize must run
 * before Start, which builds the view from the stored owner.
 */
using UnityEngine;

public class OwnerInfoView : MonoBehaviour {
	[SerializeField]
	private UILabel familyRankLabel;
	[SerializeField]
	private UILabel userNameLabel;
	[SerializeField]
	private UILabel lastAccessedAtLabel;
	[SerializeField]
	private UIAvatarView avatarView;
	[SerializeField]
	private GameObject otherVisitButton;
	[SerializeField]
	private GameObject returnHomeButton;

	public System.Action<int> onVisitToButtonClick;

	private PlayerModel owner;

	public void Initialize(PlayerModel owner) {
		this.owner = owner;
	}

	private void Start() {
		SetupView();
	}

	private void SetupView() {
		if (owner.id == SingletonBehaviour<GameController>.Instance.User.id) {
			returnHomeButton.SetActive(true);
		} else {
			otherVisitButton.SetActive(true);
		}

		avatarView.Initialize(owner.thumbnail);

		if (owner.MstRank != null) {
			familyRankLabel.text = owner.MstRank.name;
		}
		userNameLabel.text = owner.Nickname;
		// The elapsed seconds since the owner's last access (for example 3600 after an hour) are
		// turned into approximate text.
		lastAccessedAtLabel.text = GameTimeHelper.GetAboutTimeText((int)(GameTime.Now.ToUnixTimeSeconds() - owner.lastAccessedAt.ToUnixTimeSeconds()));
	}

	public void OnVisitToButtonClick() {
		if (onVisitToButtonClick != null) {
			onVisitToButtonClick((int)owner.id);
		}
	}
}
