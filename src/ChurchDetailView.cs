using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The detail of a marriage candidate at the church. Opened from the search results it pages
/// through them and offers an arranged marriage through the list's own handlers; opened for a
/// candidate already approached it shows that one avatar only.
/// </summary>
public class ChurchDetailView : BaseUI
{
	[SerializeField]
	private UILabel nameLabel;

	[SerializeField]
	private UILabel ageLabel;

	[SerializeField]
	private UILabel userNameLabel;

	[SerializeField]
	private GameObject maleIcon;

	[SerializeField]
	private GameObject femaleIcon;

	[SerializeField]
	private GameObject iconMarried;

	[SerializeField]
	private GameObject countContents;

	[SerializeField]
	private UILabel currentLabel;

	[SerializeField]
	private UILabel sumLabel;

	[SerializeField]
	private GameObject leftButton;

	[SerializeField]
	private GameObject rightButton;

	[SerializeField]
	private UIButton proposeButton;

	[SerializeField]
	private Prefab uiAvatarPrefab;

	[SerializeField]
	private GameObject uiAvatarPos;

	[SerializeField]
	private Prefab uiAvatarSkillsPrefab;

	[SerializeField]
	private GameObject uiAvatarSkillsPos;

	[SerializeField]
	private Prefab uiAvatarAbilitiesPrefab;

	[SerializeField]
	private GameObject uiAvatarAbilitiesPos;

	[SerializeField]
	private float avatarScale = 1.5f;

	/// <summary>
	/// The list's confirmation: target, what to do on OK, and whether the window shows its own
	/// detail button.
	/// </summary>
	public Action<AvatarModel, Action<AvatarModel>, bool> openConfirmArrangeMarriage;

	/// <summary>
	/// The list's marriage request: target, what to do on success, and that it comes from here.
	/// </summary>
	public Action<AvatarModel, Action<ProposalModel>, bool> doArrangedMarriage;

	/// <summary>
	/// The list's success notice: the new proposal and what to do when it closes.
	/// </summary>
	public Action<ProposalModel, Action> noticeSuccess;

	/// <summary>
	/// Told once a request made here has succeeded and this view has been left.
	/// </summary>
	public Action onRequestSuccess;

	private List<AvatarModel> targets = new List<AvatarModel>();

	private AvatarModel avatar;

	private bool canPropose;

	/// <summary>
	/// One candidate already approached; only its detail is shown.
	/// </summary>
	public void Initialize(AvatarModel toAvatar)
	{
		avatar = toAvatar;
		targets = new List<AvatarModel>();
		targets.Add(toAvatar);
		canPropose = false;
		UpdateView();
	}

	/// <summary>
	/// The search results, starting at selectNum. An index outside the list starts at the first.
	/// </summary>
	public void Initialize(AvatarModel[] targetList, int selectNum)
	{
		targets = new List<AvatarModel>(targetList);
		avatar = (selectNum >= 0 && selectNum < targets.Count) ? targets[selectNum] : targets[0];
		canPropose = true;
		UpdateView();
	}

	private void UpdateView()
	{
		nameLabel.text = avatar.name;
		ageLabel.text = avatar.AgeToString();
		userNameLabel.text = avatar.user != null ? avatar.user.Nickname : string.Empty;
		maleIcon.SetActive(avatar.gender == AvatarModel.Gender.Male);
		femaleIcon.SetActive(avatar.gender != AvatarModel.Gender.Male);
		iconMarried.SetActive(avatar.IsMarried);

		bool paging = targets.Count > 1;
		countContents.SetActive(paging);
		leftButton.SetActive(paging);
		rightButton.SetActive(paging);
		currentLabel.text = (targets.IndexOf(avatar) + 1).ToString();
		sumLabel.text = "/ " + targets.Count + "人";

		proposeButton.gameObject.SetActive(canPropose);

		Util.DeleteAllChildren(uiAvatarPos.transform);
		GameObject avatarObject = Util.InstantiateTo(uiAvatarPos, uiAvatarPrefab);
		avatarObject.GetComponent<AvatarDetailPanel>().Initialize(avatarScale, avatar);

		// The candidate's skills are set against the user's own family.
		Util.DeleteAllChildren(uiAvatarSkillsPos.transform);
		GameObject skillsObject = Util.InstantiateTo(uiAvatarSkillsPos, uiAvatarSkillsPrefab);
		UIAvatarSkills skills = skillsObject.GetComponent<UIAvatarSkills>();
		skills.ReceiveSettings(SingletonBehaviour<AvatarManager>.Instance.Workers, avatar);
		skills.SetView(false, true);

		Util.DeleteAllChildren(uiAvatarAbilitiesPos.transform);
		GameObject abilitiesObject = Util.InstantiateTo(uiAvatarAbilitiesPos, uiAvatarAbilitiesPrefab);
		UIAvatarAbilities abilities = abilitiesObject.GetComponent<UIAvatarAbilities>();
		if (avatar.user != null && avatar.user.id.HasValue)
		{
			abilities.ReceiveSettings(avatar.user.id.Value, avatar, true);
		}
		else
		{
			abilities.ReceiveSettings(avatar, true);
		}
	}

	public void OnLeftButton()
	{
		if (targets.Count <= 1)
		{
			return;
		}
		int index = targets.IndexOf(avatar) - 1;
		if (index < 0)
		{
			index = targets.Count - 1;
		}
		avatar = targets[index];
		UpdateView();
	}

	public void OnRightButton()
	{
		if (targets.Count <= 1)
		{
			return;
		}
		int index = targets.IndexOf(avatar) + 1;
		if (index >= targets.Count)
		{
			index = 0;
		}
		avatar = targets[index];
		UpdateView();
	}

	public void OnBackButton()
	{
		if (navigation != null)
		{
			navigation.Back();
		}
	}

	/// <summary>
	/// Asks through the list's confirmation, without its detail button, then requests the marriage.
	/// On success the notice is shown; when it closes this view is left and the list is told.
	/// </summary>
	public void OnProposeButton()
	{
		if (!canPropose || openConfirmArrangeMarriage == null || doArrangedMarriage == null)
		{
			return;
		}
		AvatarModel target = avatar;
		openConfirmArrangeMarriage(target, (AvatarModel a) =>
		{
			doArrangedMarriage(target, (ProposalModel proposal) =>
			{
				Action leave = () =>
				{
					if (!AlreadyDestroyed() && navigation != null)
					{
						navigation.Back();
					}
					if (onRequestSuccess != null)
					{
						onRequestSuccess();
					}
				};
				if (noticeSuccess != null)
				{
					noticeSuccess(proposal, leave);
				}
				else
				{
					leave();
				}
			}, true);
		}, false);
	}
}
