/*
 * Opens avatar details from a tree card. It initializes the shared detail view with one avatar and
 * no proposals, copies the card's position and player-house labels, and hides the clarify,
 * power-up and description parts.
 */
using UnityEngine;

public class FamilyTreeAvatarDetailView : AvatarDetailView {
  [SerializeField] UILabel positionLabel;
  [SerializeField] UILabel playerNameLabel;

  public void ReceiveSettings(AvatarModel model, System.Collections.Generic.List<AvatarModel> avatars, FamilyRecord record) {
    // A retired avatar is marked clarified before Initialize reads the model.
    if (model.retired) {
      model.clarified = true;
    }
    this.Initialize(model, avatars, new System.Collections.Generic.List<ProposalModel>());
    UpdateFamilyTreeSpecificView(record);
  }

  private void UpdateFamilyTreeSpecificView(FamilyRecord record) {
    positionLabel.text = record.GeneratePositionLabelText();
    playerNameLabel.text = record.PlayerNameLabelText + "家";
  }

  protected override void UpdateView() {
    base.UpdateView();
    uiAbilities.HideClarifyButton();
    uiAbilities.HideUsePowerUpBotton();
    uiSkills.HideAvatarDescription();
    uiSkills.HideFamilyDescription();
  }
}
