/*
 * Builds the butler's menu of three buttons and runs the flow behind each one. The bring-friend
 * flow filters marriageable workers against existing proposals and lets the player pick one. It
 * then confirms the crystal cost and either confirms a proposal that has been accepted or fetches
 * NPC candidates and presents ButlerBringFriendWindow. The birth flow lists available couples,
 * fetches the next child's price, confirms it and sends the couple to pray. UIManager Lock and
 * Unlock bracket each asynchronous request, and the navigation's base UI is closed when a flow
 * finishes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;

public class ButlerMenuView : BaseUI
{
	#region constants

	/// <summary>
	/// Button order. BatlerMenuMax is the count (3) that Initialize loops over, and each value's
	/// name forms part of a localization key.
	/// </summary>
	private enum BatlerMenu 
	{
		ButlerBringFriend = 0,
		ConceptionPray,
		SupplementalTutorialAgain,
        BatlerMenuMax,
	}

	const int ButlerBringFriendNeedCrystal = 180;

	#endregion
	[SerializeField]
	private UIScrollView scrollView;
	[SerializeField]
	private UIGrid grid;
	[SerializeField]
	private Prefab menuButton;
	[SerializeField]
	private UILabel titleLabel;

	// チュートリアル再生用View
	private SupplementalTutorialAgainView supplementalTutorialAgainView;
    #region windows
	private AvatarSelectWindow avatarSelectWindow; // アバター選択用window
	private ButlerUseCrystalWindow butlerCrystalWindow; // クリスタル確認用window
    private ButlerBringFriendWindow butlerBringFriendWindow;
	private MarriedCoupleSelectWindow coupleSelectWindow; // カップル選択用window
	UILabel butlerSpeechLebel;
	#endregion

	/// <summary>
	/// 初期化処理
	/// </summary>
	public void Initialize(UILabel speechLebel)
	{
		if (Evt.Instance.IsCollaboration && EvtCollaboration.Current != null)
		{
			titleLabel.text = EvtCollaboration.Current.characterName;
		}
		else
		{
			titleLabel.text = Localization.Get ("ButlerMenu.Title.Default");
		}

		// Example: i = 1 builds the key ButlerMenuView.MenuButtonTitle.ConceptionPray, wires
		// OnConceptionPrayButton and names the object item001.
		for (int i = 0; i < (int)BatlerMenu.BatlerMenuMax; ++i)
		{
			GameObject buttonGe = Util.InstantiateTo(grid.gameObject, menuButton);
			ButlerMenuButton button = buttonGe.GetComponent<ButlerMenuButton>();
			string text = Localization.Get(string.Format("ButlerMenuView.MenuButtonTitle.{0}", (BatlerMenu)i));

			switch (i)
			{
				case (int)BatlerMenu.ButlerBringFriend:
					button.OnButtonClicked = OnButlerBringFriendButton;
					button.Initialize(true, text);
					break;
				case (int) BatlerMenu.ConceptionPray:
					button.OnButtonClicked = OnConceptionPrayButton;
					button.Initialize(true, text);
					break;
				case (int) BatlerMenu.SupplementalTutorialAgain:
					button.OnButtonClicked = OnSupplementalTutorialAgainButton;
					// Only the tutorial replay button hides the crystal ribbon.
					button.Initialize(false, text);
					break;
			}
			buttonGe.name = string.Format("item{0:000}", (int)i);
		}
		// Lay out the buttons first, then reset the scroll view so the list starts at its top.
		grid.Reposition();
		scrollView.contentPivot = UIWidget.Pivot.Top;
		scrollView.ResetPosition();
		// Kept so the tutorial replay view can change the butler's speech text.
		butlerSpeechLebel = speechLebel;
	}


	#region button event

	/// <summary>
	/// 執事にボタン
	/// </summary>
	private void OnButlerBringFriendButton()
	{
		// チュートリアル設定
        SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask
			(SupplementalTutorialModel.Categories.FianceSelected,
				() => {
					// The avatar menu opens from this callback, which is handed to the tutorial
					// manager together with the FianceSelected category.
					OpenAvatarMenu();
				}, true);
	}

	/// <summary>
	/// 子を産んでもらうボタン
	/// </summary>
	private void OnConceptionPrayButton()
	{
		// チュートリアル設定
        SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.ForceBirthAvatar,
			() => {
				OpenAvatarMenuCaseBornBaby();
			}, true);
	}
		
	/// <summary>
	/// チュートリアル再生用ボタン
	/// </summary>
	private void OnSupplementalTutorialAgainButton()
	{
		// 初出表示を作成しているか
		if (supplementalTutorialAgainView != null)
		{
			// Only one replay view is created while this field is set.
			return;
		}

		supplementalTutorialAgainView = SingletonBehaviour<UIManager>.Instance.GenerateUI<SupplementalTutorialAgainView>("SupplementalTutorialAgainView");
		// The view is attached under the navigation's base UI and pushed, so navigation.Back in
		// that view returns here.
		navigation.BaseUI.AddChild(supplementalTutorialAgainView);
		navigation.PushUI(supplementalTutorialAgainView, true);
		supplementalTutorialAgainView.Initialize(butlerSpeechLebel);
	}

	#endregion

	#region generate window

    /// <summary>
    /// 自分のメイドを選択するウインドウを開く（執事『おともだち呼び』用）
    /// </summary>
    private void OpenAvatarMenu()
    {
		// A full house is rejected before any candidate filtering.
		if (SingletonBehaviour<AvatarManager>.Instance.IsCapacityOver)
		{
			ButlerConfirmDialog.GenerateDialog(Localization.Get("ButlerMenuView.ErrorMessage.MyHouseCapacityOver"), Localization.Get("Common.Dialog.OKButtonText"), null);
			return;
		}

		// 結婚手続きOKなアバターリスト取得
		var avatarList = SingletonBehaviour<AvatarManager>.Instance.Workers.FindAll(a => a.CanMarry);
		foreach (ProposalModel proposalModel in SingletonBehaviour<GameController>.Instance.Proposals)
		{
			var hesitantState = proposalModel.state == ProposalModel.State.Hesitant;
			var rejectedState = proposalModel.state == ProposalModel.State.Rejected;
			if (hesitantState || rejectedState)
			{
				// Iterates backwards so removals do not shift the indices still to be visited.
				for (int i = avatarList.Count - 1; i >= 0; i--)
				{
					//プロポーズ受けた側、プロポーズした側は選択対象外
					if (avatarList[i].id == proposalModel.fromAvatarId || avatarList[i].id == proposalModel.toAvatarId && proposalModel.state == ProposalModel.State.Hesitant)
					{
						// Because && binds tighter than ||, the proposer is dropped for both
						// states but the receiver only for Hesitant. For example, a Rejected
						// proposal removes its fromAvatarId worker and keeps its toAvatarId
						// worker.
						avatarList.Remove(avatarList[i]);
					}
				}
			}
		}

		// 対象のアバターがいなければ抜ける
        if (avatarList.Count == 0)
        {
			ButlerConfirmDialog.GenerateDialog(Localization.Get("ButlerMenuView.ErrorMessage.NothingMarrigableAvatar"), Localization.Get("Common.Dialog.OKButtonText"), null);
            return;
        }

		// ソート
		AvatarCollection.SortBirthday(avatarList, false);

		// The window is presented once, and the player's choice goes to
		// OnAvatarSelectDialogDecide.
		if (avatarSelectWindow == null)
		{
		    avatarSelectWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarSelectWindow>("AvatarSelectWindow");
		    avatarSelectWindow.ReceiveSettingsProposal(Localization.Get("ButlerMenuView.ButlerBringFriend.SelectAvatarMessage"), DisplayNumType.None, avatarList, null, 1);
		    avatarSelectWindow.onDecide = OnAvatarSelectDialogDecide;
		}
    }

    /// <summary>
    /// アバターセレクトウインドウにて決定が押された時に呼ばれるメソッド
    /// </summary>
    private void OnAvatarSelectDialogDecide(List<AvatarModel> list)
	{
		// While a crystal window is held in this field, further decisions are ignored.
		if (butlerCrystalWindow != null)
		{
			return;
		}

		// Only the first selected avatar is used.
		var avatarModel = list[0];
		
		// 確認メッセージ取得
		string butlerMessage = Localization.Get("ButlerMenuView.ButlerBringFriend.ButlerMessage");
		string butlerOk = Localization.Get("ButlerUseCrystalWindow.AdoptedSelect.Ok");
		string butlerBack = Localization.Get("ButlerUseCrystalWindow.AdoptedSelect.Cancel");
		bool isAccepted = false; // プロポーズ受諾状態確認用
		bool isProposed = false; // プロポーズした人かどうか確認
		// The cost shown comes from the master config's fianceCandidates price.
		int needCrystal = Mst.Instance.mstConfig.prices.fianceCandidates; // 必要クリスタル
		// クリスタル確認ウインドウを表示
		butlerCrystalWindow = ButlerUseCrystalWindow.GenerateDialog(needCrystal, butlerMessage, butlerOk, butlerBack);
		
		// Okで遷移
        butlerCrystalWindow.onUseCrystal = applyMethod =>
		{
			// プロポーズが来てる人とのみ、プロポーズをOKするという話になる
			foreach (var proposalModel in SingletonBehaviour<GameController>.Instance.Proposals)
			{
				// isProposed is set here in the loop rather than in the reload callback. So the
				// direct path at the end runs only when no proposal from this avatar exists.
				if (proposalModel.fromAvatarId == avatarModel.id.Value)
				{
					isProposed = true;
					SingletonBehaviour<UIManager>.Instance.Lock();
                    // Reloads proposals to see whether the one this avatar sent has been accepted
                    // in the meantime.
                    SingletonBehaviour<AvatarEventChecker>.Instance.ReloadProposal(collection =>
                    {
						SingletonBehaviour<UIManager>.Instance.Unlock();
                        foreach (var reloadedModel in collection)
						{
							if (reloadedModel.fromAvatarId == avatarModel.id.Value)
							{
								if (reloadedModel.state == ProposalModel.State.Accepted)
								{
									// isAccepted keeps the accepted dialog from opening twice when
									// several reloaded proposals match.
									if (!isAccepted)
									{
										isAccepted = true;
										butlerCrystalWindow.Close();
										ShowButlerConfirmDialog
											(Localization.Get("ButlerMenuView.Proposal.Confirm.Accepted.Message"),
											() =>
												{
													if (navigation != null)
													{
														navigation.BaseUI.Close();
													}
													OnMarryRequestSuccsess(avatarModel, reloadedModel);
												});
									}
								}
							}
						}

						// With no accepted proposal, the player is told it is still pending and
						// then proceeds to spend crystals and fetch candidates as usual.
						if (!isAccepted)
						{
							ShowButlerConfirmDialog
								(Localization.Get("ButlerMenuView.Proposal.Confirm.Pending.Message"),
								() =>
									{
										if (navigation != null)
										{
											navigation.BaseUI.Close();
										}
										ExecUseCrystal(needCrystal, avatarModel, applyMethod);
									});
						}
					});
				}
			}

			if (!isProposed)
			{
				if (navigation != null)
				{
					navigation.BaseUI.Close();
				}
				ExecUseCrystal (needCrystal, avatarModel, applyMethod);
			}
		};
	}

    /// <summary>
    /// クリスタル消費に同意した場合の処理
    /// </summary>
    /// <param name="needCrystal">必要クリスタル数</param>
    /// <param name="avatarModel">対象アバター</param>
    /// <param name="applyMethod">クリスタル値適用処理</param>
    private void ExecUseCrystal(int needCrystal, AvatarModel avatarModel, System.Action<int, Vector3> applyMethod)
    {
        // 適切なデータがない場合早期return
        if (this == null || applyMethod == null)
            return;
		
		// npcAvatars is filled by the Do step and read in Subscribe; the UI stays locked until
		// Subscribe runs.
		FianceAvatarModel[] npcAvatars = null;
		SingletonBehaviour<UIManager>.Instance.Lock();
		Observable.WhenAll
		(
			// NPCアバターモデル取得
			FianceAvatarModel.Candidates
			(
				avatarModel.id.GetValueOrDefault(),
				message =>
				{
					// This callback receives a message from Candidates. Proposals are reloaded,
					// and each accepted proposal sent by the avatar gets a confirm dialog showing
					// that message.
					SingletonBehaviour<UIManager>.Instance.Lock();
					SingletonBehaviour<AvatarEventChecker>.Instance.ReloadProposal(collection =>
					{
                        SingletonBehaviour<UIManager>.Instance.Unlock();
                        foreach (var reloadedModel in collection)
						{
							if (reloadedModel.fromAvatarId == avatarModel.id.Value && reloadedModel.state == ProposalModel.State.Accepted)
							{
                                    ShowButlerConfirmDialog
                                    (message,
                                        () =>
                                        {
                                            if (navigation != null)
                                            {
                                                navigation.BaseUI.Close();
                                            }
                                            OnMarryRequestSuccsess(avatarModel, reloadedModel);
                                        });
							}
						}
					});
				}
			).Do(models => {npcAvatars = models;}).Select(_ => Unit.Default)
		).Subscribe
		(_ =>
			{
				// Runs once the candidates have arrived: unlock, present the friend window if it
				// does not exist yet, then call applyMethod with the cost and Vector3.zero.
				SingletonBehaviour<UIManager>.Instance.Unlock();
                if (butlerBringFriendWindow == null)
                {
                    butlerBringFriendWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<ButlerBringFriendWindow>("ButlerBringFriendWindow");
                    butlerBringFriendWindow.Initialize(avatarModel, npcAvatars);
                }
                applyMethod(needCrystal, Vector3.zero);
			}
		);
    }
    
    /// <summary>
    /// 夫婦を選択するウィンドウを開くメソッド
    /// </summary>
    private void OpenAvatarMenuCaseBornBaby()
	{
		// A couple window that already exists blocks reopening.
		if (coupleSelectWindow != null)
		{
			return;
		}

		List<AvatarCouple> coupleList = SingletonBehaviour<GameController>.Instance.Avatars.FindCouples();

		// 対象を絞る（子供ができることのある者だけ抽出）
		coupleList = coupleList.FindAll(a => a.husband.IsAvailable && a.wife.IsAvailable);

		// 対象がいなければ抜ける
		if (coupleList.Count == 0) {
			ButlerMessagePopup.Generate (Localization.Get ("BornBaby.NoCouple.Message"));
			return;
		}
		// Sorts descending by MaxAge, so couples with MaxAge 40 and 35 are listed 40 first, then
		// 35.
		coupleList.Sort((a, b) => b.MaxAge.CompareTo(a.MaxAge));

		coupleSelectWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<MarriedCoupleSelectWindow>("MarriedCoupleSelectWindow");
		coupleSelectWindow.Initialize(Localization.Get("MarriedCoupleSelectWindow.Title"), coupleList);
		coupleSelectWindow.onDecide = OnDecideBearAvatar;
	}
    
	/// <summary>
	/// アバターが選択された時に呼ばれる
	/// </summary>
	private void OnDecideBearAvatar(AvatarCouple couple)
	{
		// Locks the UI while the next child's crystal price is fetched; the confirmation then
		// opens with that price.
		SingletonBehaviour<UIManager>.Instance.Lock();
		couple.wife.NextChildrenCrystal(price =>
			{
				SingletonBehaviour<UIManager>.Instance.Unlock();
				ConfirmBearBaby(couple, price);
			});
	}
		


	/// <summary>
	/// 神頼みするか確認する
	/// </summary>
	private void ConfirmBearBaby(AvatarCouple couple, int price)
	{
		var window = UseDiamondWindow.Generate(Localization.Format("BornBaby.Confirm.Message", price), price, Localization.Get("BornBaby.Confirm.OK"), Localization.Get("BornBaby.Confirm.Cancel"));
		window.onUseCrystal = applyMethod =>
			{
				// On success the price is applied through applyMethod (when given), the couple
				// goes to pray with the new baby and the menu closes. On failure the window
				// closes, and the menu closes once the error popup disappears.
				SingletonBehaviour<UIManager>.Instance.Lock();
				couple.wife.CreateChildren(price,
					baby =>
				{
					SingletonBehaviour<UIManager>.Instance.Unlock();
					if (applyMethod != null)
					{
						applyMethod(price, Vector3.zero);
					}

					GoToChurch(couple, baby);
					navigation.BaseUI.Close();
				}, 
					message =>
					{
						SingletonBehaviour<UIManager>.Instance.Unlock();
						window.Close();
						var popup = ButlerMessagePopup.Generate(message);
						popup.OnDisappeared = () =>
						{
							navigation.BaseUI.Close();
							
						};
					});
			};
	}

	/// <summary>
	/// 祈りに行く
	/// </summary>
	private void GoToChurch(AvatarCouple couple, AvatarModel baby)
	{
		SingletonBehaviour<AvatarManager>.Instance.GoPraingBaby(couple, baby);
		
	}
	
    /// <summary>
    /// 執事の確認ダイアログを開き、OKボタンならコールバックを実行する共通メソッド
    /// </summary>
    /// <param name="message"></param>
    /// <param name="callback"></param>
    private void ShowButlerConfirmDialog(string message, System.Action callback = null)
	{
		// The dialog has only an OK button; after the callback runs, the base UI is closed as
		// well.
		var confirm = ButlerConfirmDialog.GenerateDialog(message, Localization.Get("ButlerMenuView.Proposal.Confirm.OK"));
		confirm.onOK = d =>
		{
			if (callback != null)
				callback();
			navigation.BaseUI.Close();
		};
	}

	/// <summary>
	/// 結婚申込み成功時の処理
	/// </summary>
	private void OnMarryRequestSuccsess(AvatarModel fromAvatar, ProposalModel proposal)
	{
		// プロポーズが変更したのを触った時に確認をもう一度する
		SingletonBehaviour<AvatarEventChecker>.Instance.CheckProposalEvent(false);
	}
	#endregion
}
