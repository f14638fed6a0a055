/*
 * Detail page for one marriage candidate out of a list, with left and right paging that wraps
 * around. Initialize stores the list, the chosen candidate, the player's avatar and the index,
 * then draws the page. Resume redraws the page as well. UpdateView fills the labels, rank sprites,
 * position counter and new-comer panel, and rebuilds the skill and ability widgets. OnOfferButton
 * hands the current candidate and index to onProposal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ButlerBringFriendDetailView : BaseUI
{
    private List<FianceAvatarModel> npcAvatarModels;
    private FianceAvatarModel npcAvatar;
    /// <summary>
    /// Kept in step with paging and passed to onProposal; the position label is computed separately
    /// from the list.
    /// </summary>
    private int index;
    private AvatarModel myAvatarModel;

    [SerializeField]
    private Prefab uiAvatarAbilities;
    [SerializeField]
    private Prefab uiAvatarSkills;

    [SerializeField]
    private UIAvatarView avatarView;
    [SerializeField]
    private GameObject abilitiesPos;
    [SerializeField]
    private GameObject skillsPos;
    [SerializeField]
    private UILabel nameLabel;
    [SerializeField]
    private UILabel ageLabel;
    [SerializeField]
    private GameObject maleIcon;
    [SerializeField]
    private GameObject femaleIcon;
    [SerializeField]
    private UILabel sumLabel;
    [SerializeField]
    private UILabel currentLabel;
    [SerializeField]
    private UILabel affinityLabel;
    [SerializeField]
    private UISprite rankIcon;
    [SerializeField]
    private UISprite rankFont;
    [SerializeField]
    private UISprite rankStar;
    [SerializeField]
    private GameObject backGround;
    [SerializeField]
    private NewComerCampaignView campaignView;

    public Action<FianceAvatarModel, int> onProposal;

    public void Initialize(FianceAvatarModel model, List<FianceAvatarModel> avatars, AvatarModel myModel, int num)
    {
        this.npcAvatarModels = avatars;
        this.npcAvatar = model;
        this.myAvatarModel = myModel;
        this.index = num;
        UpdateView();
    }

    public override void Resume(bool animation)
    {
        base.Resume(animation);
        UpdateView();
    }

    private void UpdateView()
    {
        this.nameLabel.text = this.npcAvatar.name;
        this.ageLabel.text = this.npcAvatar.AgeToString();

        // Any gender other than Male shows the female icon.
        if (this.npcAvatar.gender == AvatarModel.Gender.Male)
        {
            this.maleIcon.SetActive(true);
            this.femaleIcon.SetActive(false);
        }
        else
        {
            this.maleIcon.SetActive(false);
            this.femaleIcon.SetActive(true);
        }

        this.affinityLabel.text = ButlerBringFriendWindow.ReturnRelationshipString(this.npcAvatar.relationship);

        this.rankIcon.spriteName = MstRank.GetRankBgIconPath(npcAvatar.rankLevel);
        this.rankFont.spriteName = MstRank.GetRankIconPath(npcAvatar.rankLevel);
        this.rankStar.spriteName = MstRank.GetRankStarIconPath(npcAvatar.rankLevel);
        // Example: 5 candidates give "/ 5人".
        this.sumLabel.text = "/ " + this.npcAvatarModels.Count.ToString() + "人";
        // The position is looked up by reference and shown 1-based; a candidate missing from the
        // list gives -1 and shows 0.
        var index = this.npcAvatarModels.IndexOf(npcAvatar);
        this.currentLabel.text = (index + 1).ToString();

        var isNewCommer = this.npcAvatar.IsNewComer;
        // New comers show the campaign panel in place of the plain background.
        this.campaignView.gameObject.SetActive(isNewCommer);
        this.backGround.SetActive(!isNewCommer);

        this.avatarView.Initialize(this.npcAvatar, false, null, false);

        // Old widgets are removed first, so repeated updates leave one skill widget and one
        // ability widget.
        Util.DeleteAllChildren(this.skillsPos.transform);
        var instObj = Util.InstantiateTo(this.skillsPos, this.uiAvatarSkills);
        var skills = instObj.GetComponent<UIAvatarSkills>();
        skills.ReceiveSettings(SingletonBehaviour<AvatarManager>.Instance.Workers, this.npcAvatar);
        skills.SetView(false, false);

        Util.DeleteAllChildren(this.abilitiesPos.transform);
        var instObj2 = Util.InstantiateTo(this.abilitiesPos, this.uiAvatarAbilities);
        UIAvatarAbilities abilities = instObj2.GetComponent<UIAvatarAbilities>();
        abilities.ReceiveSettings(this.npcAvatar, true, this.myAvatarModel);
    }

    public void OnBackButton()
    {
        if (this.navigation != null)
        {
            this.navigation.Back();
        }
    }

    public void OnLeftButton()
    {
        // With zero or one candidate, paging does nothing.
        if (this.npcAvatarModels.Count <= 1)
        {
            return;
        }

        var index = this.npcAvatarModels.IndexOf(npcAvatar);
        // Example: with 4 candidates, stepping left from position 0 gives -1, which wraps to 3.
        index--;
        if (index < 0)
        {
            index = this.npcAvatarModels.Count - 1;
        }

        this.npcAvatar = npcAvatarModels[index];
        this.index = index;

        UpdateView();
    }

    public void OnRightButton()
    {
        if (this.npcAvatarModels.Count <= 1)
        {
            return;
        }
        var index = this.npcAvatarModels.IndexOf(npcAvatar);
        // Example: with 4 candidates, stepping right from position 3 gives 4, which wraps to 0.
        index++;
        if (index >= this.npcAvatarModels.Count)
        {
            index = 0;
        }

        this.npcAvatar = npcAvatarModels[index];
        this.index = index;
        UpdateView();
    }

    public void OnOfferButton()
    {
        if (this.onProposal != null)
        {
            this.onProposal(this.npcAvatar, index);
        }
    }
}
