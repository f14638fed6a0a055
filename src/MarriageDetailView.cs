/*
 * Shows the sender of one incoming proposal (player name, avatar, skills, abilities and rank) and
 * pages through the proposal list. ReceiveSettings stores the proposal and the list and builds the
 * view; left/right wrap around and rebuild it. Accept and reject pass the proposal and a
 * continuation to outside callbacks, and either continuation navigates back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MarriageDetailView : BaseUI {
    // 選択中のアバター
    private ProposalModel proposal = null;

    // アバターを切り替えるのに使用する
    private List<ProposalModel> proposalModels;

    [SerializeField]
    private UILabel palyerNameLabel = null;
    [SerializeField]
    private UILabel avatarNameLabel = null;
    [SerializeField]
    private UILabel ageLabel = null;
    [SerializeField]
    private GameObject maleIcon = null;
    [SerializeField]
    private GameObject femaleIcon = null;

    [SerializeField]
    private GameObject OfferButtons = null;
    [SerializeField]
    private GameObject AgonyButtons = null;

    [SerializeField]
    private UILabel pageLabel;
    [SerializeField]
    private UILabel pageSumLabel;


    [Header("Prefab")]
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
    private UISprite rankIcon;
    [SerializeField]
    private UISprite rankFont;
    [SerializeField]
    private UISprite rankStar;

    [SerializeField, Range(0.0f, 5.0f)]
    private float avatarScale = 1.5f;

    // Callback
    public System.Action<ProposalModel, System.Action> onAccept;
    public System.Action<ProposalModel, System.Action> onReject;

#region Initialization.

    public void ReceiveSettings(ProposalModel model, List<ProposalModel> proposals) {
        proposal = model;
        proposalModels = proposals;

        SetProperties();
    }

    #endregion

    #region Update View.

    private void SetProperties() {
        // The skills panel is given the local workers list, not the sender's avatars.
        List<AvatarModel> avatars = SingletonBehaviour<AvatarManager>.Instance.Workers;

        // Player
        AvatarModel avatar = proposal.fromAvatar;
        // A sender with no user shows "-" here, uses -1 as the abilities id and rank level 0.
        palyerNameLabel.text = avatar.user == null ? "-" : avatar.user.Nickname;
        avatarNameLabel.text = avatar.name;
        ageLabel.text = avatar.AgeToString();

        if (avatar.gender == AvatarModel.Gender.Male) {
            maleIcon.SetActive(true);
            femaleIcon.SetActive(false);
        }
        else {
            maleIcon.SetActive(false);
            femaleIcon.SetActive(true);
        }

        // Buttons
        bool isHesitant = proposal.Hesitant ;
        // Hesitant proposals show the agony buttons; all others show the offer buttons.
        OfferButtons.SetActive(!isHesitant);
        AgonyButtons.SetActive(isHesitant);

        // For example, the 2nd of 4 proposals shows "2" and "/ 4人".
        pageSumLabel.text = "/ " + proposalModels.Count.ToString() + "人";
        int indexOf = proposalModels.IndexOf(proposal);
        pageLabel.text = (indexOf + 1).ToString();

        // Avatar
        Util.DeleteAllChildren(uiAvatarPos.transform);
        var avatarObj = Util.InstantiateTo(uiAvatarPos, uiAvatarPrefab);
        var uiAvatarDetailPanel = avatarObj.GetComponent<AvatarDetailPanel>();
        uiAvatarDetailPanel.Initialize(avatarScale, avatar);        

        // Skills
        Util.DeleteAllChildren(uiAvatarSkillsPos.transform);
        var uiSkillsObj = Util.InstantiateTo(uiAvatarSkillsPos, uiAvatarSkillsPrefab);
        var uiSkills = uiSkillsObj.GetComponent<UIAvatarSkills>();
        uiSkills.ReceiveSettings(avatars, avatar);
        uiSkills.SetView(false, true);

        // Abilities
        Util.DeleteAllChildren(uiAvatarAbilitiesPos.transform);
        var uiSkillObj = Util.InstantiateTo(uiAvatarAbilitiesPos, uiAvatarAbilitiesPrefab);
        var uiAbilities = uiSkillObj.GetComponent<UIAvatarAbilities>();
        uiAbilities.ReceiveSettings(avatar.user == null ? -1 : avatar.user.id.Value, avatar, true);

    
		rankIcon.spriteName = MstRank.GetRankBgIconPath (avatar.user == null ? 0 : avatar.user.MstRank.level);
		rankFont.spriteName = MstRank.GetRankIconPath (avatar.user == null ? 0 : avatar.user.MstRank.level);
		rankStar.spriteName = MstRank.GetRankStarIconPath (avatar.user == null ? 0 : avatar.user.MstRank.level);
	}

    #endregion

    #region Common

    public void OnBackButton() {
        if (navigation != null) { 
            navigation.Back(true);
        }       
    }

    #endregion

    #region Update

    /// <summary>
    /// Wraps from index 0 to the last entry; with zero or one proposal, nothing happens.
    /// </summary>
    public void OnLeftButton() {
        if (proposalModels.Count <= 1) {
            return;
        }

        int leftIndex = proposalModels.IndexOf(proposal);
        leftIndex--;
        if (leftIndex < 0) {
            leftIndex = proposalModels.Count - 1;
        }
        proposal = proposalModels[leftIndex];
        SetProperties();
    }

    /// <summary>
    /// Wraps from the last index back to 0; with zero or one proposal, nothing happens.
    /// </summary>
    public void OnRightButton() {
        if (proposalModels.Count <= 1) {
            return;
        }

        int rightIndex = proposalModels.IndexOf(proposal);
        rightIndex++;
        if (rightIndex >= proposalModels.Count) {
            rightIndex = 0;
        }
        proposal = proposalModels[rightIndex];

        SetProperties();
    }

    #endregion

    #region Button event.

    /// <summary>
    /// Nothing happens without a handler; AcceptHesitant is passed as the continuation.
    /// </summary>
    public void OnAcceptButton() {
        if(onAccept != null) {
            onAccept(proposal, AcceptHesitant);
        }
    }

    public void OnRejectButton() {
        if(onReject != null) {
            onReject(proposal, RejectSuccess);
        }        
    }


#endregion

#region Callback

    /// <summary>
    /// Both continuations only go back when navigation is present.
    /// </summary>
    private void AcceptHesitant() {
        if(navigation != null) {
            navigation.Back(true);
        }
    }

    private void RejectSuccess() {
        
        if (navigation != null) {
            navigation.Back(true);
        }
    }

    #endregion
}
