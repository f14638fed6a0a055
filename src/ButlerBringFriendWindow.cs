/*
 * Hosts the window where the player's avatar is matched with NPC candidates. Initialize stores the
 * player's avatar and a copy of the candidate array, and Start then creates the list view once,
 * passing it those models and the marriage callback. Closing asks the player to confirm, then
 * reports a pass through FianceAvatarModel.FriendPass, and only after that does the base close
 * run. While the tutorial is active, closing is disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ButlerBringFriendWindow : WindowUI
{
	#region Facility
	private ButlerBringFriendView listView;
	private AvatarModel avatarModel; // 自貴族
	private List<FianceAvatarModel> npcModels; // NPC貴族
	#endregion
	[SerializeField]
	private GameObject closeButton;
	public Action OnExecuteMarry; // 結婚実行

	/// <summary>
	/// 開始処理
	/// </summary>
	private void Start()
	{
		// The null check means the view is created only once. Initialize must already have run, or
		// the view receives null models.
		if (listView==null)
		{
			if (SingletonBehaviour <TutorialManager>.Instance.InTutorial)
			{
                closeButton.SetActive(false);
			}
			listView = SingletonBehaviour <UIManager>.Instance.GenerateUI <ButlerBringFriendView> ("ButlerBringFriendView");
			listView.Initialize(avatarModel, npcModels);
			// The delegate value is copied here, so assigning OnExecuteMarry after Start never
			// reaches the list view.
			listView.OnExecuteMarry = OnExecuteMarry;
			SetRootUI(listView);
		}
	}
	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="avatar">自分のアバター</param>
	/// <param name="models">NPC</param>
	public void Initialize(AvatarModel avatar, FianceAvatarModel[] models)
	{
		avatarModel = avatar;
		// Copies the array into a new list; a null array throws ArgumentNullException.
		npcModels = new List <FianceAvatarModel>(models);
	}

	/// <summary>
	/// エスケープ
	/// </summary>
	public override bool Escape(bool animation)
	{
		// Returns true even when OnCloseButtonClicked returned without closing.
		OnCloseButtonClicked();
		return true;
	}

	/// <summary>
	/// 閉じる
	/// </summary>
	public override void OnCloseButtonClicked()
	{
		if (SingletonBehaviour <TutorialManager>.Instance.InTutorial)
		{
			return;
		}
		if (IsAnimating)
		{
			return;
		}
        // No closing while the view does not exist yet or a proposal is in progress.
        if (listView == null || listView.IsPropose)
		{
			return;
		}
		ConfirmDialog confirm = ConfirmDialog.Generate(Localization.Get("ButlerBringFriend.ConfirmMessage.Pass"), Localization.Get("Common.Dialog.YesButtonText"), Localization.Get("Common.Dialog.NoButtonText"));
		confirm.onOK = d =>
		{
            //ヤメ報告＋変更
			var targetId = avatarModel.id.Value;
			FianceAvatarModel.FriendPass(targetId, () =>
			{
				// The window closes only once FriendPass calls back; answering No leaves it open.
				base.OnCloseButtonClicked();
			});
		};
	}

	/// <summary>
	/// 関係性を文で取得
	/// </summary>
	/// <param name="relation">関係</param>
	public static string ReturnRelationshipString(NpcAvatarModel.Relationship relation)
	{
		switch (relation)
		{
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
			// Any value outside these six cases logs and falls through to an empty string.
			default:
				Debug.Log("Err relation");
				break;
		}
		return string.Empty;	
	}
}
