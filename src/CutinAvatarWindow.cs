/*
 * Fills a cut-in window with up to two avatars. Initialize applies the cut-in type, then sets up
 * each slot's avatar view, name, age and gender icon through the shared AvatarSetUI helper. The
 * proposal-reject variant runs the same setup with the ProposeFail type, then shows or hides a
 * reject message looked up by its master id. When both slots are filled, the control field ends up
 * holding the second avatar's control, because each slot overwrites it.
 */
using UnityEngine;

public class CutinAvatarWindow : CutinWindowBase
{
	private const int FirstAssignNum = 0;
	private const int SecondAssignNum = 1;

	#region エディタで設定する

	[SerializeField]
	private UIAvatarView firstAvatarView;
	[SerializeField]
	private UILabel firstNameLabel;
	[SerializeField]
	private UILabel firstAgeLabel;
	[SerializeField]
	private GameObject firstMaleIcon;
	[SerializeField]
	private GameObject firstFemaleIcon;
	[SerializeField]
	private bool firstFrip;

	[SerializeField]
	private UIAvatarView secondAvatarView;
	[SerializeField]
	private UILabel secondNameLabel;
	[SerializeField]
	private UILabel secondAgeLabel;
	[SerializeField]
	private GameObject secondMaleIcon;
	[SerializeField]
	private GameObject secondFemaleIcon;
	[SerializeField]
	private bool secondFrip;
	[SerializeField]
	private GameObject rejectMessageObject;
	[SerializeField]
	private UILabel rejectMessageLabel;
	#endregion

	private NGUIAvatarControl control;

	public void Initialize(CutinType cutinType, AvatarModel first, AvatarModel second = null)
	{
		// Kept ahead of the two AvatarSetUI calls, which read the inherited type field when they
		// switch each avatar to its cut-in animation.
		ReceiveSettings(cutinType);

		AvatarSetUI(first, firstFrip, FirstAssignNum, firstAvatarView, firstNameLabel, firstAgeLabel, firstMaleIcon, firstFemaleIcon);
		// A null second model, the default, makes this call return at once, so the second slot's
		// widgets stay as the scene left them.
		AvatarSetUI(second, secondFrip, SecondAssignNum, secondAvatarView, secondNameLabel, secondAgeLabel, secondMaleIcon, secondFemaleIcon);
	}

	public void InitializeProposalReject(AvatarModel first, AvatarModel second, int? mstRejectMessageId)
	{
		Initialize(CutinType.ProposeFail, first, second);
		// A null id hides the message; any other id must match a MstProposalRejectMessage record,
		// whose message text is shown.
		if (mstRejectMessageId == null)
		{
			this.rejectMessageObject.SetActive(false);
		}
		else
		{
			this.rejectMessageObject.SetActive(true);
			MstProposalRejectMessage mstRejectMessage = MstProposalRejectMessage.FindByID((int) mstRejectMessageId);
			this.rejectMessageLabel.text = mstRejectMessage.message;
		}
	}
	/// <summary>
	/// AvatarView、アバター画像以外のセッティング
	/// </summary>
	private void AvatarSetUI(AvatarModel model, bool isFrip, int assignNumber, UIAvatarView avatarView, UILabel nameLabel, UILabel ageLabel, GameObject maleIcon, GameObject femaleIcon )
	{
		if (model == null)
		{
			return;
		}
		if (avatarView != null)
		{
			avatarView.Initialize(model, isFrip, null);
			control = avatarView.Control;
			control.SwitchedToCutinAnimation(type, assignNumber);
		}
		if (nameLabel != null)
		{
			nameLabel.text = model.name;
		}
		if (ageLabel != null )
		{
			ageLabel.text = model.AgeToString() + "歳";
		}
		// Any gender other than Male shows the female icon; each icon is toggled only if it is
		// assigned.
		if (model.gender == AvatarModel.Gender.Male)
		{
			if (maleIcon != null)
			{
				maleIcon.SetActive(true);
			}
			if (femaleIcon != null)
			{
				femaleIcon.SetActive(false);
			}
		}
		else
		{
			if (maleIcon != null)
			{
				maleIcon.SetActive(false);
			}
			if (femaleIcon != null)
			{
				femaleIcon.SetActive(true);
			}
		}

	}
}
