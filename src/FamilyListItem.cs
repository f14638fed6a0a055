/*
 * Shows one family member as a list row: relationship, name, age, gender icon, avatar portrait
 * and, for avatars from another family, a button naming the owning player. If Start runs before
 * Initialize, the row starts hidden with a loading icon and a disabled button. Initialize then
 * removes the icon, enables the button and fills every widget through UpdateView. Taps go to the
 * onTap callback with the row and its avatar. The owner button opens an OwnerInfoWindow once that
 * player's data has loaded.
 */
using UnityEngine;

public class FamilyListItem : MonoBehaviour {
	[SerializeField]
	private GameObject contents;
	[SerializeField]
	private UIButton button;
	[SerializeField]
	private UILabel relationshipLabel;
	[SerializeField]
	private UILabel avatarNameLabel;
	[SerializeField]
	private UILabel avatarAgeLabel;
	[SerializeField]
	private GameObject avatarMaleIcon;
	[SerializeField]
	private GameObject avatarFemaleIcon;
	[SerializeField]
	private UIAvatarView avatarView;
	[SerializeField]
	private UISprite selectedSprite;
	[SerializeField]
	private NGUIAvatarIcon avatarIcon;
	[SerializeField]
	private GameObject ownerButtonObject;
	[SerializeField]
	private UILabel ownerButtonLabel;
	[SerializeField]
	private GameObject obIcon;

	/// <summary>
	/// Set by the owning list and called with this row and its avatar; while null, taps do nothing.
	/// </summary>
	public System.Action<FamilyListItem, AvatarModel> onTap;

	private AvatarModel avatar;
	/// <summary>
	/// Only used to decide whether a sibling is older or younger than this avatar.
	/// </summary>
	private AvatarModel baseAvatar;
	private AvatarModel.Relationship relation;
	private LoadingIcon loading;

	/// <summary>
	/// When the list calls Initialize right after instantiating the row, avatar is already set here
	/// and no placeholder appears. Only rows whose avatar arrives later get the loading icon.
	/// </summary>
	private void Start() {
		if (avatar == null) {
			contents.SetActive(false);
			button.isEnabled = false;
			loading = SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo( gameObject, 100 );
			loading.Adjust();
		}
	}

	public void Initialize(AvatarModel avatar, AvatarModel.Relationship relation, AvatarModel baseAvatar) {
		this.avatar = avatar;
		this.relation = relation;
		this.baseAvatar = baseAvatar;

		// Loading is set only when Start ran first; destroying it swaps the placeholder for the
		// real contents.
		if (loading != null) {
			Destroy(loading.gameObject);
		}
		contents.SetActive(true);
		button.isEnabled = true;
		UpdateView();
	}

	private void UpdateView() {
		SetRelationshipLabel();
		avatarNameLabel.text = avatar.name;
		avatarAgeLabel.text = avatar.AgeToString() + Localization.Format("AvatarSelectWindow.Age", avatar.Age);
		SetGenderIcon( avatar.gender );
		SetUIAvatar(avatar);
		SetOwnerButtonView();

		avatarIcon.SetNGUIAvatar(avatarView.Control);
	}

	private void SetRelationshipLabel() {
		string relationshipString = string.Empty;
		
		// Relationship values without a case leave the label empty.
		switch (this.relation) {
		case AvatarModel.Relationship.Myself:
			relationshipString = Localization.Get("FamilyListWindow.Relation.Myself");
			break;
		case AvatarModel.Relationship.Father:
			relationshipString = Localization.Get("FamilyListWindow.Relation.Father");
			break;
		case AvatarModel.Relationship.Mother:
			relationshipString = Localization.Get("FamilyListWindow.Relation.Mother");
			break;
		case AvatarModel.Relationship.Spouse:
			if (avatar.gender == AvatarModel.Gender.Male) {
				relationshipString = Localization.Get("FamilyListWindow.Relation.Spouse.Husband");
			} else {
				relationshipString = Localization.Get("FamilyListWindow.Relation.Spouse.Wife");
			}
			break;
		case AvatarModel.Relationship.Children:
			if (avatar.gender == AvatarModel.Gender.Male) {
				relationshipString = Localization.Get("FamilyListWindow.Relation.Children.Son");
			} else {
				relationshipString = Localization.Get("FamilyListWindow.Relation.Children.Daughter");
			}
			break;
		case AvatarModel.Relationship.Siblings:
			if (avatar.gender == AvatarModel.Gender.Male) {
				// Only a strictly older sibling gets the older wording: a sibling aged 22 next to
				// a base avatar of 20 is an older brother, while equal ages fall to the younger
				// wording.
				if (baseAvatar.Age < avatar.Age) {
					relationshipString = Localization.Get("FamilyListWindow.Relation.Siblings.OlderBrother");
				} else {
					relationshipString = Localization.Get("FamilyListWindow.Relation.Siblings.YoungerBrother");
				}
			} else {
				if (baseAvatar.Age < avatar.Age) {
					relationshipString = Localization.Get("FamilyListWindow.Relation.Siblings.OlderSister");
				} else {
					relationshipString = Localization.Get("FamilyListWindow.Relation.Siblings.YoungerSister");
				}
			}
			break;
		}

		relationshipLabel.text = relationshipString;
	}

	private void SetUIAvatar( AvatarModel model ) {
		avatarView.Initialize(model);
		if (avatar.retired) {
			obIcon.SetActive(true);
		}
	}

	private void SetGenderIcon( AvatarModel.Gender gender ) {
		if (gender == AvatarModel.Gender.Male) {
			avatarMaleIcon.SetActive(true);
			avatarFemaleIcon.SetActive(false);
		} else {
			avatarMaleIcon.SetActive(false);
			avatarFemaleIcon.SetActive(true);
		}
	}

	public void OnTap() {
		if (onTap != null) {
			onTap(this, avatar);
		}
	}
	
	public bool Selected {
		get {
			return selectedSprite.gameObject.activeSelf;
		}
		set {
			selectedSprite.gameObject.SetActive(value);
		}
	}

	private void SetOwnerButtonView() {
		// The button shows only for foreign avatars that carry a familyId; every other avatar
		// hides it and skips the player lookup.
		if (avatar.origin != AvatarModel.Origin.Foreign || avatar.familyId == null) {
			ownerButtonObject.SetActive(false);
			return;
		}

		ownerButtonObject.SetActive(true);
		PlayerModel.Show(avatar.familyId.Value,
			delegate(PlayerModel owner) {
				// The reply arrives later; if the row was destroyed meanwhile, Unity's null
				// comparison is true and the callback stops.
				if (this == null) { return; }

				ownerButtonLabel.text = owner.Nickname;
				// Clearing first keeps exactly one click handler even if the view is refreshed
				// again.
				ownerButtonObject.GetComponent<UIButton>().onClick.Clear();
				ownerButtonObject.GetComponent<UIButton>().onClick.Add(new EventDelegate(OwnerButtonClickEvent(owner)));
			});
	}

	private EventDelegate.Callback OwnerButtonClickEvent( PlayerModel owner ) {
		// The closure keeps the loaded owner, so each click opens the window for that player
		// without a new lookup.
		return delegate() {
			var window = SingletonBehaviour<UIManager>.Instance.PresentUI<OwnerInfoWindow>("OwnerInfoWindow");
			window.Initialize(owner);
		};
	}
}
