/*
 * Shows a read-only profile of one avatar from a list, with paging arrows and a decide button that
 * hands the current avatar to onDecide. Initialize stores the avatar, the list and the proposals,
 * hides the arrows for lists of one or fewer, and draws everything through SetProperties. The
 * arrow handlers call SetProperties again after moving the index. Unlike the territory view it has
 * no proposal actions; the proposals are only passed on to the appearance panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class SimpleDetailView : BaseUI
{
    private AvatarModel avatar;

    [SerializeField]
    private UILabel avatarNameLabel;
    [SerializeField]
    private UILabel ageLabel;
    [SerializeField]
    private GameObject maleIcon;
    [SerializeField]
    private GameObject femaleIcon;
    [SerializeField]
    private GameObject iconMarried;
    [SerializeField]
    private UIButton leftButton;
    [SerializeField]
    private UIButton rightButton;
    [SerializeField]
    private UILabel pageLabel;
    [SerializeField]    
    private UILabel pageSumLabel;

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
	private List<AvatarModel> avatars = new List<AvatarModel>();
	private List<ProposalModel> proposals = new List<ProposalModel>();
    [SerializeField]
    private float avatarScale = 1.5f;

	[SerializeField]
    private UILabel buttonLabel;
    public Action<AvatarModel> onDecide;

    public void Initialize (AvatarModel model, List<AvatarModel> avatarModels, List<ProposalModel> proposalModels) {
        avatar = model;
        avatars = avatarModels;
        proposals = proposalModels;

        SetButton ();

        SetProperties ();
    }

    public void SetButtonLabel (string label) {
        buttonLabel.text = label;
    }

    // くりっくボタンを隠す
    private void SetButton () {
        // The arrows are only hidden here and never shown again, and this runs only from
        // Initialize.
        if(avatars.Count<=1) {
            leftButton.gameObject.SetActive(false);
            rightButton.gameObject.SetActive(false);
        }
    }

    private void SetProperties () {

        avatarNameLabel.text = avatar.name;
        ageLabel.text = avatar.AgeToString ();
        if (avatar.gender == AvatarModel.Gender.Male) {
            maleIcon.SetActive (true);
            femaleIcon.SetActive (false);
        } else {
            maleIcon.SetActive (false);
            femaleIcon.SetActive (true);
        }
        iconMarried.SetActive(avatar.IsMarried);

        pageSumLabel.text = "/ "+avatars.Count.ToString()+ "人";
        int avatarIndex = avatars.IndexOf (avatar);
        // IndexOf is zero-based, so the second of 4 avatars reads 2 / 4.
        pageLabel.text = (avatarIndex+1).ToString ();



        // UIAvatarModel
        // 外見
        Util.DeleteAllChildren (uiAvatarPos.transform);
        GameObject uiAvatarPanel = Util.InstantiateTo (uiAvatarPos, uiAvatarPrefab);
        var avatarDetailPanel = uiAvatarPanel.GetComponent<AvatarDetailPanel> ();
        avatarDetailPanel.Initialize(avatarScale:avatarScale, model:avatar, proposalModels:proposals);


        // SkillsList
        Util.DeleteAllChildren (uiAvatarSkillsPos.transform);
        GameObject uiAvatarSkillsPanel = Util.InstantiateTo (uiAvatarSkillsPos, uiAvatarSkillsPrefab);
        var skills = uiAvatarSkillsPanel.GetComponent<UIAvatarSkills> ();
		// Skills are set up against the current workers from AvatarManager rather than against the
		// paging list.
		skills.ReceiveSettings (SingletonBehaviour<AvatarManager>.Instance.Workers, avatar);
		skills.SetView (false, false);

        // AbilityList
        Util.DeleteAllChildren (uiAvatarAbilitiesPos.transform);
        GameObject uiAvatarAbilitiesPanel = Util.InstantiateTo (uiAvatarAbilitiesPos, uiAvatarAbilitiesPrefab);
        var Abilities = uiAvatarAbilitiesPanel.GetComponent<UIAvatarAbilities> ();
        Abilities.ReceiveSettings (avatar, true);
    }

    public void OnBackButton () {
        if (navigation != null) {
            navigation.Back ();
        }
    }
	/// <summary>
	/// Wraps around: with 3 avatars, left from index 0 moves to index 2, and right from index 2
	/// moves back to 0.
	/// </summary>
	public void OnLeftButton() {
		if(avatars.Count<=1) {
			return;
		}
		int index = avatars.IndexOf(avatar);
		index--;//1人ならindex0-1=-1
		if(index<0) {//-1だからなるよね
			index = avatars.Count-1;
		}
		avatar = avatars[index];
        SetProperties();
    }

	public void OnRightButton() {
		if(avatars.Count<=1) {
			return;
		}
        int index = avatars.IndexOf(avatar);
		index++;
		if(index>=avatars.Count) {
			index = 0;
		}
		avatar = avatars[index];
        SetProperties();
    }

	/// <summary>
	/// Does nothing when no listener is attached.
	/// </summary>
	public void OnDecideButton() {
		if(onDecide != null) {
			onDecide(avatar);
		}
	}
}
