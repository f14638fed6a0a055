/*
 * Shows one candidate's full profile (name, age, gender, relationship, rank, place in the list,
 * skills and abilities) and lets the player step through the shared candidate list and make an
 * offer. Initialize stores the list, the shown candidate, the player's avatar and the candidate's
 * index, then renders. Resume renders again when the view comes back into focus. The arrow
 * handlers change the shown candidate and the index together and render again. The offer button
 * hands the current pair to onProposal, which the list view wires to its own proposal flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MiniJSON;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

public class BringFriendDetailView : BaseUI {
    List<NpcAvatarModel> npcAvatarModels;
    NpcAvatarModel npcAvatar;
    /// <summary>
    /// Position of npcAvatar in npcAvatarModels. The arrow handlers keep it in step with npcAvatar,
    /// and it is sent along with onProposal.
    /// </summary>
    int index;
    AvatarModel myAvatarModel;

    [SerializeField]
    Prefab uiAvatarAbilities;
    [SerializeField]
    Prefab uiAvatarSkills;
    [SerializeField]
    UIAvatarView avatarView;
    [SerializeField]
    GameObject abilitiesPos;
    [SerializeField]
    GameObject skillsPos;

    [SerializeField]
    UILabel nameLabel;
    [SerializeField]
    UILabel ageLabel;

    [SerializeField]
    GameObject maleIcon;
    [SerializeField]
    GameObject femaleIcon;

    [SerializeField]
    UILabel sumLabel;
    [SerializeField]
    UILabel currentLabel;

    [SerializeField]
    UILabel affinityLabel;

    [SerializeField]
    UISprite rankIcon;
    [SerializeField]
    UISprite rankFont;
    [SerializeField]
    UISprite rankStar;

    [SerializeField]
    GameObject backGround;

    [SerializeField]
    NewComerCampaignView campaignView;

    /// <summary>
    /// Receives the shown candidate and its index when the offer button is pressed; nothing happens
    /// if no handler is set.
    /// </summary>
    public Action<NpcAvatarModel, int> onProposal;

    [SerializeField]
    GameObject loadingIcon;

    public void Initialize(NpcAvatarModel model, List<NpcAvatarModel> avatars, AvatarModel myModel, int num) {
        npcAvatarModels = avatars;
        npcAvatar = model;
        myAvatarModel = myModel;
        index = num;
        UpdateView();
    }

    public override void Resume(bool animation) {
        base.Resume(animation);
        UpdateView();
    }

    private void UpdateView() {
        nameLabel.text = npcAvatar.name;
        ageLabel.text = npcAvatar.AgeToString();

        if (npcAvatar.gender == AvatarModel.Gender.Male) {
            maleIcon.SetActive(true);
            femaleIcon.SetActive(false);
        }
        else {
            maleIcon.SetActive(false);
            femaleIcon.SetActive(true);
        }

        affinityLabel.text = BringFriendWindow.ReturnRelationshipString(npcAvatar.relationship);

        //--------- ランク関連 ---------
        rankIcon.spriteName = MstRank.GetRankBgIconPath(npcAvatar.rankLevel);
        rankFont.spriteName = MstRank.GetRankIconPath(npcAvatar.rankLevel);
        rankStar.spriteName = MstRank.GetRankStarIconPath(npcAvatar.rankLevel);
        // For example, 12 candidates gives "/ 12人".
        sumLabel.text = "/ " + npcAvatarModels.Count.ToString() + "人";

        // IndexOf is zero-based, so the first candidate shows "1"; a candidate not in the list
        // would give -1 and show "0".
        int nowCount = npcAvatarModels.IndexOf(npcAvatar);
        currentLabel.text = (nowCount + 1).ToString();
        //-----------------------------

        bool isNewComer = npcAvatar.IsNewComer;
        // Newcomers get the campaign banner in place of the plain background, so exactly one of
        // the two is active.
        campaignView.gameObject.SetActive(isNewComer);
        backGround.SetActive(!isNewComer);

        //--------- スキルインスタンス生成 ---------
        avatarView.Initialize(npcAvatar);
        // Old subviews are removed before new ones are created, so repeated renders from the
        // arrows or Resume don't stack copies.
        Util.DeleteAllChildren(skillsPos.transform);
        GameObject skillsObj = Util.InstantiateTo(skillsPos, uiAvatarSkills);
        UIAvatarSkills skillsView = skillsObj.GetComponent<UIAvatarSkills>();
        skillsView.ReceiveSettings(SingletonBehaviour<AvatarManager>.Instance.Workers, npcAvatar);
        skillsView.SetView(false, false);

        //--------- アビリティインスタンス生成 ---------
        Util.DeleteAllChildren(abilitiesPos.transform);
        GameObject abilitiesObj = Util.InstantiateTo(abilitiesPos, uiAvatarAbilities);
        UIAvatarAbilities abilitiesView = abilitiesObj.GetComponent<UIAvatarAbilities>();
        abilitiesView.ReceiveSettings(npcAvatar, true, myAvatarModel);
    }

    public void OnBackButton() {
        if (navigation != null) {
            navigation.Back(true);
        }
    }

    public void OnLeftButton() {
        // With zero or one candidate there is nowhere to move, so the view is left unchanged.
        if (npcAvatarModels.Count <= 1) {
            return;
        }
        int left = npcAvatarModels.IndexOf(npcAvatar);

        left -= 1;
        // Wraps to the end: with 3 candidates, moving left from index 0 lands on index 2.
        if (left < 0) {
            left = npcAvatarModels.Count - 1;
        }
        npcAvatar = npcAvatarModels[left];
        index = left;

        UpdateView();
    }

    public void OnRightButton() {
        if (npcAvatarModels.Count <= 1) {
            return;
        }
        int right = npcAvatarModels.IndexOf(npcAvatar);

        right += 1;
        // Wraps to the start: with 3 candidates, moving right from index 2 lands on index 0.
        if (right >= npcAvatarModels.Count) {
            right = 0;
        }
        npcAvatar = npcAvatarModels[right];
        index = right;

        UpdateView();
    }

    public void OnOfferButton() {
        if (onProposal != null) {
            onProposal(npcAvatar, index);
        }
    }
}
