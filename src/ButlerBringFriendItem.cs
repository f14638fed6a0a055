/*
 * One row of the candidate list. Initialize fills the name, age, gender icons, rank, relationship
 * text and avatar from the model and remembers the row's index. The two button handlers forward
 * either the model and index, or only the index, to callbacks the owning list sets, and do nothing
 * when no callback is set.
 */
using System;
using UnityEngine;

public class ButlerBringFriendItem : MonoBehaviour
{
    private FianceAvatarModel avatarModel;
    /// <summary>
    /// Position of this row in the owner's list, passed back through both callbacks.
    /// </summary>
    private int index;

    [SerializeField]
    private UIAvatarView avatarView;
    [SerializeField]
    private UILabel avatarNameLabel;
    [SerializeField]
    private UILabel ageLabel;
    [SerializeField]
    private GameObject maleIcon;
    [SerializeField]
    private GameObject femaleIcon;
    [SerializeField]
    private UILabel familyRankLabel;
    [SerializeField]
    private UILabel congenialityLabel;
    [SerializeField]
    private NewComerCampaignView campaignView;
    [SerializeField]
    private GameObject backGround;
    [SerializeField]
    private UIButton proposalButton;
    [SerializeField]
    private UIButton detailButton;

    public Action<FianceAvatarModel, int> onProposal;
    public Action<int> onDetailButton;

    /// <summary>
    /// Exposed so the owning list can collect these buttons and disable them all at once.
    /// </summary>
    public UIButton ProposalButton
    {
        get { return proposalButton; }
    }

    public UIButton DetailButton
    {
        get { return detailButton; }
    }

    public void Initialize(FianceAvatarModel model, int num)
    {
        this.avatarModel = model;
        this.index = num;
        this.avatarNameLabel.text = this.avatarModel.name;
        // Age is formatted through a localization key rather than concatenated.
        this.ageLabel.text = Localization.Format("Common.Avatar.AgeText", avatarModel.Age);

        // Any gender other than Male shows the female icon.
        if (this.avatarModel.gender == AvatarModel.Gender.Male)
        {
            this.maleIcon.SetActive(true);
            this.femaleIcon.SetActive(false);
        }
        else
        {
            this.maleIcon.SetActive(false);
            this.femaleIcon.SetActive(true);
        }

        this.familyRankLabel.text = MstRank.GetRankName(avatarModel.rankLevel);
        this.congenialityLabel.text = ButlerBringFriendWindow.ReturnRelationshipString(this.avatarModel.relationship);

        // New comers show the campaign panel in place of the plain background.
        var isNewCommer = model.IsNewComer;
        this.campaignView.gameObject.SetActive(isNewCommer);
        this.backGround.SetActive(!isNewCommer);

        this.avatarView.Initialize(avatarModel, false, null, false);
    }

    public void OnProposalButton()
    {
        if (this.onProposal != null)
        {
            this.onProposal(avatarModel, index);
        }
    }

    public void OnDetailButton()
    {
        if (this.onDetailButton != null)
        {
            this.onDetailButton(index);
        }
    }
}
