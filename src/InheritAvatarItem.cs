/*
 * Shows one candidate avatar for inheritance: name, age, gender icon, its relationship to the
 * current head and a freshly built avatar panel. Initialize must run before the detail or inherit
 * buttons are used, because both pass the stored avatar to the onDetail or onInherit callback.
 * While a callback is unset, its button does nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InheritAvatarItem : MonoBehaviour
{
    /// <summary>
    /// Scale handed to the avatar panel; it can be changed in the inspector.
    /// </summary>
    [SerializeField]
    float avatarScale = 1.4f;

    AvatarModel avatarModel;

    [SerializeField]
    Prefab uiAvatarPrefab;

    [SerializeField]
    GameObject uiAvatarPos;

    [SerializeField]
    UILabel avatarNameLabel;
    [SerializeField]
    UILabel ageLabel;

    [SerializeField]
    GameObject maleIcon;
    [SerializeField]
    GameObject femaleIcon;

    [SerializeField]
    GameObject relationObject;
    [SerializeField]
    UILabel detailRelationshipLabel;

    public System.Action<AvatarModel> onDetail;
    public System.Action<AvatarModel> onInherit;

    public void Initialize(AvatarModel avatar, AvatarModel head, List<ProposalModel> proposals)
    {
        avatarModel = avatar;
        avatarNameLabel.text = avatar.name;
        ageLabel.text = avatar.AgeToString() + "歳";
        if (avatar.gender == AvatarModel.Gender.Male)
        {
            maleIcon.SetActive(true);
            femaleIcon.SetActive(false);
        }
        else
        {
            maleIcon.SetActive(false);
            femaleIcon.SetActive(true);
        }

        SetDetailFamilyRelationship(head);

        // Old panels are removed first, so repeated Initialize calls leave a single avatar under
        // uiAvatarPos.
        Util.DeleteAllChildren(uiAvatarPos.transform);
        var go = Util.InstantiateTo(uiAvatarPos, uiAvatarPrefab);

        AvatarPanel panel = go.GetComponent<AvatarPanel>();
		// The proposals list is passed through unchanged to the panel.
		panel.Initialize(avatarScale, avatarModel, proposals);
    }

    public void OnDetailButton()
    {
        if (onDetail != null)
        {
            onDetail(avatarModel);
        }
    }

    public void OnInheritButton()
    {
        if (onInherit != null)
        {
            onInherit(avatarModel);
        }
    }

    void SetDetailFamilyRelationship(AvatarModel head)
    {
        // The relationship is computed from the head's side. Plain Brother and Sister use the
        // older-sibling texts, while the Younger values use the younger ones.
        switch(head.DetailRelationshipOf(avatarModel))
        {
            case AvatarModel.DetailRelationship.Son:
                detailRelationshipLabel.text = Localization.Get("FamilyListWindow.Relation.Children.Son");
                break;
            case AvatarModel.DetailRelationship.Daughter:
                detailRelationshipLabel.text = Localization.Get("FamilyListWindow.Relation.Children.Daughter");
                break;
            case AvatarModel.DetailRelationship.Husband:
                detailRelationshipLabel.text = Localization.Get("FamilyListWindow.Relation.Spouse.Husband");
                break;
            case AvatarModel.DetailRelationship.Wife:
                detailRelationshipLabel.text = Localization.Get("FamilyListWindow.Relation.Spouse.Wife");
                break;
            case AvatarModel.DetailRelationship.Brother:
                detailRelationshipLabel.text = Localization.Get("FamilyListWindow.Relation.Siblings.OlderBrother");
                break;
            case AvatarModel.DetailRelationship.YoungerBrother:
                detailRelationshipLabel.text = Localization.Get("FamilyListWindow.Relation.Siblings.YoungerBrother");
                break;
            case AvatarModel.DetailRelationship.Sister:
                detailRelationshipLabel.text = Localization.Get("FamilyListWindow.Relation.Siblings.OlderSister");
                break;
            case AvatarModel.DetailRelationship.YoungerSister:
                detailRelationshipLabel.text = Localization.Get("FamilyListWindow.Relation.Siblings.YoungerSister");
                break;
            default:
                //family以外は非表示
                relationObject.SetActive(false);
                break;
        }
    }

}
