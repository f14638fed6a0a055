/*
 * Shows one person's card in the tree. Setup stores the record and relation and fills the position
 * label, names and gender icon right away. The avatar head loads lazily on the first OnRender,
 * through a cached promise, so AvatarModel.Show is requested once per card. The model is kept only
 * after the icon view reports success, and until then OnScopeTapped does nothing. The detail view
 * reads the position text and player name back from this card.
 */
using UnityEngine;
using rallaren;
using Promises;
using System.Collections.Generic;
using System;

/// <summary>
/// Serializable pair and dictionary types, so Unity can serialize the relation-to-colour map held
/// by each card.
/// </summary>
[Serializable]
class FamilyTreeRelationEnumAndColor : KeyAndValue<FamilyTreeRelationEnum, UnityEngine.Color> { }

[Serializable]
class FamilyTreeRelationEnumToColorDictionary : UnityDictionary<FamilyTreeRelationEnum, UnityEngine.Color, FamilyTreeRelationEnumAndColor> { }

public class FamilyRecord : MonoBehaviour {
  [SerializeField] UILabel positionLabel;
  [SerializeField] FamilyTreeRelationEnumToColorDictionary familyTreeRelationEnumToColor;
  [SerializeField] UISprite maleIcon;
  [SerializeField] UISprite femaleIcon;
  [SerializeField] UILabel avatarNameLabel;
  [SerializeField] UILabel playerNameLabel;
  [SerializeField] AvatarIconView iconView;
  [SerializeField] UIDragCamera dragCamera;

  FamilyRecordData data;
  FamilyTreeRelationEnum relation;
  Promise<AvatarModel> _promiseAvatarModel;
  AvatarModel avatarModel;
  bool isLoad;

  public void Setup(FamilyRecordData data, FamilyTreeRelationEnum relation) {
    this.data = data;
    this.relation = relation;
    // Points this card's drag handler at the UIDraggableCamera found on UICamera.mainCamera.
    dragCamera.draggableCamera = UICamera.mainCamera.GetComponent<UIDraggableCamera>();

    UpdatePositionLabel();
    UpdatePlayerName();
    UpdateAvatarName();
    UpdateGenderIcon();
  }

  Promise<AvatarModel> PromiseAvatarModel() {
    // Later calls get the same promise, so the request and its outcome are shared; a rejected load
    // stays rejected.
    if (_promiseAvatarModel != null) {
      return _promiseAvatarModel;
    }
    var result = new Deferred<AvatarModel>();
    AvatarModel.Show(data.avatarId, (AvatarModel model) => {
      result.Resolve(model);
    }, () => {
      result.Reject();
    });
    _promiseAvatarModel = result;
    return result;
  }

  public string PlayerNameLabelText {
    get {
      return data.playerName;
    }
  }

  private void UpdatePositionLabel() {
    positionLabel.text = GeneratePositionLabelText();
    positionLabel.color = familyTreeRelationEnumToColor.GetValue(relation);
  }

  public string GeneratePositionLabelText() {
    switch (relation) {
      case FamilyTreeRelationEnum.Head:
        // Generation 1 reads as 初代当主; any other n reads as n代当主, e.g. 3 gives 3代当主.
        return data.headGeneration == 1 ? "初代" + "当主" : data.headGeneration + "代当主";

      case FamilyTreeRelationEnum.Spouse:
        return "配偶者";

      case FamilyTreeRelationEnum.Other:
        return "非当主";

      default:
        // Any relation other than these three throws, so every card must be set up as Head, Spouse
        // or Other.
        throw new System.Exception();
    }
  }

  private void UpdateGenderIcon() {
    maleIcon.gameObject.SetActive(data.male);
    femaleIcon.gameObject.SetActive(!data.male);
  }

  private void UpdateAvatarName() {
    avatarNameLabel.text = data.avatarName;
  }

  private void UpdatePlayerName() {
    playerNameLabel.text = data.playerName + "家";
  }

  private void ShowAvatarHead() {
    PromiseAvatarModel().Done((AvatarModel model) => {
      iconView.Model = model;
      // avatarModel is set only once the icon view succeeds, which gates OnScopeTapped.
      iconView.onSuccess = () => {
        this.avatarModel = model;
      };
    });
  }

  private static AvatarManager GetAvatarManager() {
    return SingletonBehaviour<AvatarManager>.Instance;
  }

  public void OnScopeTapped() {
    if (this.avatarModel == null) {
      return;
    }
    var window = UIManager.Instance.PresentUI<FamilyTreeAvatarDetailWindow>("FamilyTreeAvatarDetailWindow");
    var view = window.GetComponentsInChildren<FamilyTreeAvatarDetailView>(true).First();
    view.ReceiveSettings(avatarModel, new List<AvatarModel>() { avatarModel }, this);
    window.Open();
    view.Open();
  }

  void OnRender() {
    // isLoad limits the head load to the first render; OnRender is the message UINoticeOnRender
    // sends through SendMessage.
    if (!isLoad) {
      ShowAvatarHead();
      isLoad = true;
    }
  }
}
