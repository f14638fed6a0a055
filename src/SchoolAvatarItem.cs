/*
 * Fills one avatar row from an AvatarModel: name, age, gender icon, a rendered avatar and a work
 * speed slider. A tap on the row reports the avatar through onSelect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SchoolAvatarItem : MonoBehaviour
{
	[SerializeField]
	private UILabel nameLabel;

	[SerializeField]
	private UILabel ageLabel;

	[SerializeField]
	private GameObject maleIcon;

	[SerializeField]
	private GameObject femaleIcon;

	[SerializeField]
	private Prefab uiAvatarPrefab;

	[SerializeField]
	private GameObject uiAvatarPos;

	[SerializeField]
	private UISlider workSpeedSlider;

	private AvatarModel avatar;

	public Action<AvatarModel> onSelect;

	private UIAvatar uiAvatar;

	public void Initialize(AvatarModel model, List<ProposalModel> proposalModels)
	{
		this.avatar = model;
		this.nameLabel.text = this.avatar.name;
		this.ageLabel.text = this.avatar.AgeToString() + "歳";
		// Any gender other than Male shows the female icon.
		if (this.avatar.gender == AvatarModel.Gender.Male)
		{
			this.maleIcon.SetActive(true);
			this.femaleIcon.SetActive(false);
		}
		else
		{
			this.maleIcon.SetActive(false);
			this.femaleIcon.SetActive(true);
		}
		// Each call instantiates a new avatar under uiAvatarPos, set up from the model and the
		// proposal list.
		GameObject gameObject = Util.InstantiateTo(this.uiAvatarPos, this.uiAvatarPrefab, true, false);
		this.uiAvatar = gameObject.GetComponent<UIAvatar>();
		this.uiAvatar.ReceiveSetting(this.avatar, proposalModels, false, null, false);
		// The slider takes WorkEfficiency directly as its value.
		this.workSpeedSlider.value = this.avatar.ability.WorkEfficiency;
	}

	public void AvatarListItemsTap()
	{
		// With no handler set, a tap does nothing.
		if (this.onSelect != null)
		{
			this.onSelect(this.avatar);
		}
	}
}
