/*
 * List entry for one avatar that may be retired. It shows the name, an age text and a gender icon,
 * spawns a UIAvatar under uiAvatarPos set up with the avatar and its proposals, and reports taps
 * through onSelect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RetirableAvatarItem : MonoBehaviour {
	
	// -------------------- Field --------------------
	[SerializeField] UILabel nameLabel;
	[SerializeField] UILabel ageLabel;
	[SerializeField] GameObject maleIcon;
	[SerializeField] GameObject femaleIcon;
	[SerializeField] Prefab uiAvatarPrefab;
	[SerializeField] GameObject uiAvatarPos;
	AvatarModel avatar;
	public Action<AvatarModel> onSelect;
	UIAvatar uiAvatar;


	// -------------------- Initializer --------------------
	public void Initialize (AvatarModel model, List<ProposalModel> proposalModels) {
		avatar = model;
		nameLabel.text = avatar.name;
		ageLabel.text = Localization.Format ("Common.Avatar.AgeText", avatar.AgeToString ());
		// Any gender other than Male shows the female icon.
		if (avatar.gender == AvatarModel.Gender.Male) {
			maleIcon.SetActive (true);
			femaleIcon.SetActive (false);
		}
		else {
			maleIcon.SetActive (false);
			femaleIcon.SetActive (true);
		}

		// A new UIAvatar instance is created on every call to Initialize.
		var obj = Util.InstantiateTo (uiAvatarPos, uiAvatarPrefab);
		uiAvatar = obj.GetComponent<UIAvatar> ();
		uiAvatar.ReceiveSetting (avatar, proposalModels);
	}


	// -------------------- Event --------------------
	public void AvatarListItemsTap () {
		if (onSelect != null) {
			onSelect (avatar);
		}
	}
}
