/*
 * Hosts the candidate list. Initialize stores the player's avatar and a copy of the candidate
 * array, and Start builds the list view from them as the root UI. Closing asks for confirmation,
 * then sends FriendPass with the player's avatar id, and the window closes only once that
 * succeeds. Closing is refused during the tutorial, while animating, before the list exists, or
 * once a proposal was answered. ReturnRelationshipString labels relationships for the list rows
 * and the detail view.
 */
using System.Collections.Generic;
using UnityEngine;

public class BringFriendWindow : WindowUI {
    BringFriendView listView;
    AvatarModel avatarModel;
    List<NpcAvatarModel> npcModels;
    [SerializeField]
    GameObject closeButton;

    /// <summary>
    /// Initialize must run before Start, because Start reads the stored models; the close button is
    /// hidden during the tutorial.
    /// </summary>
    private void Start() {
        if (listView == null) {
            if (SingletonBehaviour<TutorialManager>.Instance.InTutorial) {
                closeButton.SetActive(false);
            }

            listView = SingletonBehaviour<UIManager>.Instance.GenerateUI<BringFriendView>("BringFriendView");
            listView.Initialize(avatarModel, npcModels);
            SetRootUI(listView);
        }
    }

    public void Initialize(AvatarModel avatar, NpcAvatarModel[] models) {
        avatarModel = avatar;
        npcModels = new List<NpcAvatarModel>(models);
    }

    /// <summary>
    /// Back or escape goes through the same close checks and always reports the key as handled.
    /// </summary>
    public override bool Escape(bool animation) {
        OnCloseButtonClicked();
        return true;
    }

    public override void OnCloseButtonClicked() {
        if (SingletonBehaviour<TutorialManager>.Instance.InTutorial) {
            return;
        }
        if (IsAnimating) {
            return;
        }
        if (listView == null || listView.IsPropose) {
            return;
        }

        ConfirmDialog dialog = ConfirmDialog.Generate(
            Localization.Get("BringFriendWindow.CheckCloseDialog.Message"),
            Localization.Get("BringFriendWindow.CheckCloseDialog.Ok"),
            Localization.Get("BringFriendWindow.CheckCloseDialog.Cancel"));
        dialog.onOK = (ConfirmDialog d) => {
            //親友候補拒否に関する処理
            NpcAvatarModel.FriendPass(avatarModel.id.Value, () => {
                Debug.Log("passID: " + avatarModel.id);
                //ボタン押した際の基本処理
                base.OnCloseButtonClicked();
            }, null);
        };
    }

    /// <summary>
    /// Maps each relationship to its localized label; an unknown value is logged and gives an empty
    /// string.
    /// </summary>
    public static string ReturnRelationshipString(NpcAvatarModel.Relationship relation) {
        switch (relation) {
            case NpcAvatarModel.Relationship.dreamboat:
                return Localization.Get("BringFriendWindow.ReturnRelationshipString.Dreamboat");
            case NpcAvatarModel.Relationship.weirdo:
                return Localization.Get("BringFriendWindow.ReturnRelationshipString.Weirdo");
            case NpcAvatarModel.Relationship.attractive:
                return Localization.Get("BringFriendWindow.ReturnRelationshipString.Attractive");
            case NpcAvatarModel.Relationship.pleasing:
                return Localization.Get("BringFriendWindow.ReturnRelationshipString.Pleasing");
            case NpcAvatarModel.Relationship.unsavory:
                return Localization.Get("BringFriendWindow.ReturnRelationshipString.Unsavory");
            case NpcAvatarModel.Relationship.newComer:
                return Localization.Get("BringFriendWindow.ReturnRelationshipString.NewComer");
            default:
                Debug.Log("Err relation");
                return string.Empty;
        }
    }

}
