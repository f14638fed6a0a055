/*
 * Builds one row of the candidate list. Initialize fills in the name, age, gender icon, rank name,
 * relationship text and avatar from an NPC model. The row's two buttons report back through
 * callbacks that carry the row's index. The buttons are also exposed, so the parent list can
 * disable them after a proposal.
 */
using System;
using UnityEngine;
using MiniJSON;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

public class BringFriendItem : MonoBehaviour {
    NpcAvatarModel avatarModel;
    int index;

    [SerializeField]
    UIAvatarView avatarView;

    [SerializeField]
    UILabel avatarNameLabel;
    [SerializeField]
    UILabel ageLabel;

    [SerializeField]
    GameObject maleIcon;
    [SerializeField]
    GameObject femaleIcon;

    [SerializeField]
    UILabel familyRankLabel;

    [SerializeField]
    UILabel congenialityLabel;

    [SerializeField]
    UIButton proposalButton;

    [SerializeField]
    UIButton detailButton;

    [SerializeField]
    NewComerCampaignView campaignView;

    [SerializeField]
    GameObject backGround;

    public Action<NpcAvatarModel, int> onProposal;
    /// <summary>
    /// Gets only the row index; the parent uses it to look the candidate up in its own list.
    /// </summary>
    public Action<int> onDetailButton;

    public UIButton ProposalButton { get { return proposalButton; } }
    public UIButton DetailButton { get { return detailButton; } }
    

    public void Initialize(NpcAvatarModel model, int num) {
        avatarModel = model;
        index = num;

        avatarNameLabel.text = avatarModel.name;
        // The age text gets the 歳 suffix here.
        ageLabel.text = avatarModel.AgeToString() + "歳";

        if (avatarModel.gender == AvatarModel.Gender.Male) {
            maleIcon.SetActive(true);
            femaleIcon.SetActive(false);
        }
        else {
            maleIcon.SetActive(false);
            femaleIcon.SetActive(true);
        }

        familyRankLabel.text = MstRank.GetRankName(avatarModel.rankLevel);

        congenialityLabel.text = BringFriendWindow.ReturnRelationshipString(avatarModel.relationship);

        bool isNewComer = model.IsNewComer;
        // Newcomers show the campaign banner in place of the normal background.
        campaignView.gameObject.SetActive(isNewComer);
        backGround.SetActive(!isNewComer);

        avatarView.Initialize(avatarModel);
    }

    public void OnProposalButton() {
        // Does nothing if no handler is set.
        if (onProposal != null) {
            onProposal(avatarModel, index);
        }
    }

    public void OnDetailButton() {
        if (onDetailButton != null) {
            onDetailButton(index);
        }
    }
}
