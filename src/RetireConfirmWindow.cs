/*
 * Confirms retiring an avatar by showing its profile and, for each of seven skill types, the
 * family skill level before and after that avatar leaves. ReceiveSettings stores the avatar and
 * builds both sections. OK hands the window to onRetireHead for a family head or to onRetire
 * otherwise, and the owner carries out the retirement.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class RetireConfirmWindow : WindowUI 
{
    [SerializeField] private UILabel     nameLabel;
    [SerializeField] private UILabel     ageLabel;
    [SerializeField] private GameObject  maleIcon;
    [SerializeField] private GameObject  femaleIcon;
    [SerializeField] private GameObject  iconFamilyHead;
    [SerializeField] private UIAvatarView avatarView;
    
    [SerializeField] private Prefab      skillItemPrefab;
    [SerializeField] private UIGrid      skillGrid;

    AvatarModel avatarModel;

    public Action<RetireConfirmWindow>    onRetire;
    public Action<RetireConfirmWindow>   onRetireHead;

    public void ReceiveSettings(AvatarModel avatar)
    {
        avatarModel = avatar;
        UpdateView();
    }

    private void UpdateView()
    {
        TopContentsSet();
        SkillContentsSet();
    }

    private void TopContentsSet()
    {
        nameLabel.text = avatarModel.name;
        ageLabel.text  = avatarModel.AgeToString() + "歳";
        if (avatarModel.gender == AvatarModel.Gender.Male)
        {
            maleIcon.SetActive(true);
            femaleIcon.SetActive(false);
        }
        else
        {
            maleIcon.SetActive(false);
            femaleIcon.SetActive(true);
        }
        iconFamilyHead.SetActive(avatarModel.IsHead);
        avatarView.Initialize(avatarModel, true, AnimationStatus.Idle);
    }
     
    private void SkillContentsSet()
    {
        // Works on a copy so removing the avatar leaves the manager's worker list unchanged.
        // Levels are computed once with the avatar and once without it, matching by id.
        var avatarList        = new List<AvatarModel>(SingletonBehaviour <AvatarManager>.Instance.Workers);
        var beforeSkills      = new FamilySkillCalculator(avatarList);

        avatarList.RemoveAll(m => m.id == avatarModel.id);
        var afterSkills       = new FamilySkillCalculator(avatarList);

        // Skill types 1 to 7, with the same index reading both calculators. The zero-padded
        // prefix, such as 0003_, gives the rows names that sort in skill-type order.
        for (var i = 1; i <= 7; i++)
        {
            var     obj     = Util.InstantiateTo(skillGrid.gameObject, skillItemPrefab);
            obj.name        = i.ToString("D4") + "_" + obj.name;
            RetireSkillItem item    = obj.GetComponent<RetireSkillItem>();
            item.ReceiveSettings((Skill.Type)i, beforeSkills[i], afterSkills[i]);
        }
        skillGrid.repositionNow = true;
    }

    public void OnOKButton()
    {
        if (avatarModel.IsHead)
        {
            if (onRetireHead != null)
            {
                onRetireHead(this);
            }
        }
        else
        {
            // Buttons are locked only on the ordinary path; the head path leaves them usable.
            LockButtons();
            if (onRetire != null)
            {
                onRetire(this);
            }
        }
    }

    public void OnCancelButton()
    {
        Close();
    }
}
