/*
 * Shows the details of an avatar in another player's territory and lets the visiting player's
 * avatar propose to it, give up on a proposal, or cancel one. It is opened either with a list of
 * avatars, which turns on the counter and left/right paging, or for one tapped avatar, which hides
 * them. Every refresh goes through UpdateView, which rebuilds the appearance, skills and abilities
 * panels and then picks one button layout from CheckProposeState. The proposal actions call the
 * server through ProposalModel. On success they edit the local sent and received lists themselves,
 * so the next CheckProposeState reflects the change without a reload.
 */
using UnityEngine;
using System.Collections.Generic;

public class OtherTerritoryDetailView : BaseUI {
	/// <summary>
	/// Threshold used by CheckProposeState: once this many non-rejected proposals to the viewed
	/// avatar are in the neighbor's received list, the state becomes FullOffer.
	/// </summary>
	private const int maxProposalNum = 10;
	private const int marriageOkAge = 18;
	private const int marriageMaxAge = 50;
	private const string defaultComment = "こんにちは";
	private const string requestComment = "少し考えさせてください";
	private const string popularComment = "少しお時間をください";
	private const string confessionComment = "お返事まってます";
	private const string refusedComment = "・・・。";
	private const string hesitantCommnet = "もう少し考えさせてください";
	// リストから開いた場合:申込状況を確認して「申し込む」を出したり消したりする。
	// 全リストの情報が入ってる。
	// タップから開いた場合:隣人と自分の情報だけ

	private enum OpenType {
		AvatarList,
		AvatarTap
	}
	/// <summary>
	/// Set by whichever Initialize overload ran; UpdateView uses it to show or hide the counter and
	/// the paging buttons.
	/// </summary>
	private OpenType type;

	private AvatarModel otherAvatar;
	/// <summary>
	/// Data of the visited neighbor, read from IngameController; its received and sent proposal
	/// lists are what CheckProposeState, SelectOfferedModels and RemoveProposal search.
	/// </summary>
	private IngameController.NeighborHolder neighbor = null;
	/// <summary>
	/// The visiting player's own avatar, taken from the neighbor's visitAvatar; it is the proposing
	/// side in every proposal action here.
	/// </summary>
	private AvatarModel myAvatar = null;

	/// <summary>
	/// Result of CheckProposeState; each value maps to exactly one button and comment layout in
	/// UpdateView.
	/// </summary>
	private enum ProposeState {
		Accept,  // 婚約したい:
		Worry,   // 保留中だが考え中。
		Wait,    // はねられて様子見
		Refused, // 拒否られた:受諾：辞退
		FullOffer, // リクエストした数が限界。
		OfferInvalid, // リクエスト可能条件チェック:カウント以外のNG
		OfferValid// リクエスト可能条件チェック:カウントだけでNGにならない
	}

	[SerializeField]
	private UILabel nameLabel;
	[SerializeField]
	private UILabel ageLabel;
	[SerializeField]
	private GameObject maleIcon;
	[SerializeField]
	private GameObject femaleIcon;
	[SerializeField]
	private GameObject iconMarried;

	[SerializeField]
	private GameObject countContents;
	[SerializeField]
	private UILabel sumLabel;
	[SerializeField]
	private UILabel currentLabel;

	[SerializeField]
	private UILabel commentLabel;
	[SerializeField]
	private UIButton offerButton;
	[SerializeField]
	private UIButton giveupButton; // あきらめる。対象者に「申し込み拒否済み」の通知行く＆リクエストが消えて「申し込める」状態に戻る
	[SerializeField]
	private UIButton cancelButton;
	[SerializeField]
	private GameObject notOffer;

	//くりっく
	[SerializeField]
	private GameObject leftButton;
	[SerializeField]
	private GameObject rightButton;
	[SerializeField]
	private GameObject backButton;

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
	/// <summary>
	/// Set when OnFamilyButton opens the family list; while it is non-null, further presses of that
	/// button return at once.
	/// </summary>
	private FamilyListWindow familyListWindow;
	[SerializeField]
	private float avatarScale = 1.5f;

	/// <summary>
	/// Paging list; it stays empty when the view is opened by tap, so the left/right handlers
	/// return immediately.
	/// </summary>
	private List<AvatarModel> otherAvatarModels = new List<AvatarModel>();

	//listを渡された場合:
	//leftを押したら、(リストのindexを調べた後。)前
	//rightを押したら、(リストのindexを調べた後。)後
	public void Initialize(AvatarModel model, List<AvatarModel> avatars, List<ProposalModel> proposals) {
		// A model outside the list would make IndexOf return -1, so the list is replaced with an
		// empty one, which disables paging because its count is at most 1.
		if(!avatars.Contains(model)) {
			Debug.LogError("Error: not contains list.");
			avatars = new List<AvatarModel>();
		}
		type = OpenType.AvatarList;
		otherAvatar = model;
		otherAvatarModels = avatars;
		neighbor = IngameController.Instance.Neighbor;
		myAvatar = neighbor.visitAvatar.ModelData;
		UpdateView();
	}
	public void Initialize(AvatarModel model) {
		type = OpenType.AvatarTap;
		otherAvatar = model;
		neighbor = IngameController.Instance.Neighbor;
		myAvatar = neighbor.visitAvatar.ModelData;
		UpdateView();
	}

	/// <summary>
	/// Rebuilds the view whenever navigation returns here, so changes made in windows opened from
	/// this view are shown.
	/// </summary>
	public override void Resume(bool animation) {
		base.Resume(animation);
		UpdateView();
	}

	public void UpdateView() {
		// 固有情報のアップデート
		nameLabel.text = otherAvatar.name;
		ageLabel.text = otherAvatar.AgeToString();
		if(otherAvatar.gender == AvatarModel.Gender.Male) {
			maleIcon.SetActive(true);
			femaleIcon.SetActive(false);
		} else {
			maleIcon.SetActive(false);
			femaleIcon.SetActive(true);
		}
		iconMarried.SetActive(otherAvatar.IsMarried);
		
		if(type == OpenType.AvatarList) {
			countContents.SetActive(true);
			//avatar list index
			int avatarIndex = otherAvatarModels.IndexOf(otherAvatar);
			currentLabel.text = (avatarIndex + 1).ToString();
			sumLabel.text = "/ " + otherAvatarModels.Count + " 人";
			//くりっく
			leftButton.SetActive(true);
			rightButton.SetActive(true);
			backButton.SetActive(true);
		} else { //atrTap
			countContents.SetActive(false);
			//くりっく
			leftButton.SetActive(false);
			rightButton.SetActive(false);
			backButton.SetActive(false);
		}
		//くりっくここまで

		// 共通機能のアップデート
		// Avatarの外見表示
		Util.DeleteAllChildren(uiAvatarPos.transform);
		GameObject uiAvatarPanel = Util.InstantiateTo(uiAvatarPos, uiAvatarPrefab);
		var avatarDetailPanel = uiAvatarPanel.GetComponent<AvatarDetailPanel>();
		avatarDetailPanel.Initialize(avatarScale:avatarScale, model:otherAvatar, proposalModels:SelectOfferedModels());
		// SkillsList
		Util.DeleteAllChildren(uiAvatarSkillsPos.transform);
        GameObject uiAvatarSkillsPanel = Util.InstantiateTo(uiAvatarSkillsPos, uiAvatarSkillsPrefab);
		var skills = uiAvatarSkillsPanel.GetComponent<UIAvatarSkills>();
		skills.ReceiveSettings(otherAvatarModels, otherAvatar);
		skills.SetView (true, true);
        // AbilityList
		Util.DeleteAllChildren(uiAvatarAbilitiesPos.transform);
        GameObject uiAvatarAbilitiesPanel = Util.InstantiateTo(uiAvatarAbilitiesPos, uiAvatarAbilitiesPrefab);
		var Abilities = uiAvatarAbilitiesPanel.GetComponent<UIAvatarAbilities>();
		Abilities.ReceiveSettings(neighbor.model.user.id.Value, otherAvatar, true);
		// 申し込むボタン等
		offerButton.gameObject.SetActive(false);
		giveupButton.gameObject.SetActive(false);
		cancelButton.gameObject.SetActive(false);
		notOffer.SetActive(false);
		ProposeState state = CheckProposeState();
		switch(state) {
		case ProposeState.Accept:
			cancelButton.gameObject.SetActive(true);
			commentLabel.text = requestComment;
			break;
		case ProposeState.Worry:
			giveupButton.gameObject.SetActive(true);
			commentLabel.text = hesitantCommnet;
			break;
		// Wait, Refused and OfferInvalid all show the offer button disabled and differ only in the
		// comment text.
		case ProposeState.Wait:
			offerButton.gameObject.SetActive(true);
			offerButton.isEnabled = false;
			commentLabel.text = confessionComment;
			break;
		case ProposeState.Refused:
			offerButton.gameObject.SetActive(true);
			offerButton.isEnabled = false;
			commentLabel.text = refusedComment;
			break;
		case ProposeState.FullOffer: // 10件以上offerListに来ててる
			notOffer.SetActive(true);
			commentLabel.text = popularComment;
			break;
		case ProposeState.OfferInvalid:
			offerButton.gameObject.SetActive(true);
			offerButton.isEnabled = false;
			commentLabel.text = defaultComment;
			break;
		case ProposeState.OfferValid://リクエスト可能な場合:offerList < 10以下ならリクエストできるよ
			offerButton.gameObject.SetActive(true);
			offerButton.isEnabled = true;
			commentLabel.text = defaultComment;
			break;
		}
	}

	/// <summary>
	/// The checks are ordered and the first match wins. First eligibility: both can marry and
	/// differ in gender. Next, a proposal in the neighbor's sent list from the viewed avatar to
	/// mine gives Refused if rejected, otherwise Wait. Then any sent proposal from my avatar, then
	/// the proposal limit, then whether the viewed avatar is a head. For example, with 10
	/// non-rejected received proposals to the viewed avatar and no earlier match, the result is
	/// FullOffer; with 9 it falls through to the IsHead check.
	/// </summary>
	private ProposeState CheckProposeState() {
		if(!myAvatar.CanMarry || !otherAvatar.CanMarry || myAvatar.gender == otherAvatar.gender) {
			return ProposeState.OfferInvalid;
		}

		int myId = myAvatar.id.Value;
		int otherId = otherAvatar.id.Value;
		List<ProposalModel> offerdProposals = neighbor.received.FindAll(m => m.toAvatarId == otherId);
		ProposalModel toMeProposal = offerdProposals.Find(m => m.fromAvatarId == myId);
		ProposalModel fromMeProposal = neighbor.sent.Find(m => m.fromAvatarId == otherId && m.toAvatarId == myId);

		ProposalCollection proposals = GameController.Instance.Proposals;
		if(fromMeProposal != null) {
			if(fromMeProposal.Rejected) {
				return ProposeState.Refused;
			} else {
				return ProposeState.Wait;
			}
		} else if(proposals.Sent.Exists(m => m.fromAvatarId == myId)) {
			if(toMeProposal != null) {
				if(toMeProposal.Pending) {
					return ProposeState.Accept;
				} else if(toMeProposal.Hesitant) {
					return ProposeState.Worry;
				} else {
					Debug.LogWarning("ko ko wo to o ru ha zu ga na i n da ga ?");
					return ProposeState.OfferInvalid;
				}
			} else {
				return ProposeState.OfferInvalid;
			}
		} else if(offerdProposals.FindAll(m => !m.Rejected).Count >= maxProposalNum) {
			return ProposeState.FullOffer;
		} else if(otherAvatar.IsHead) {
			return ProposeState.OfferInvalid;
		} else {
			return ProposeState.OfferValid;
		}
	}

	public void OnBackButton() {
		if(navigation != null) {
			navigation.Back();
		}
	}

	/// <summary>
	/// Wraps around: with 5 avatars, pressing left on index 0 gives -1 and moves to index 4.
	/// </summary>
	public void OnLeftButton() {
		if(otherAvatarModels.Count <= 1) {
			return;
		}
		int index = otherAvatarModels.IndexOf(otherAvatar);
		index--;//1人ならindex0-1=-1
		if(index < 0) {//-1だからなるよね
			index = otherAvatarModels.Count - 1;
		}
		otherAvatar = otherAvatarModels[index];
		UpdateView();
	}
	/// <summary>
	/// With 5 avatars, pressing right on index 4 gives 5 and wraps to index 0.
	/// </summary>
	public void OnRightButton() {
		if(otherAvatarModels.Count <= 1) {
			return;
		}
		int index = otherAvatarModels.IndexOf(otherAvatar);
		index++;
		if(index >= otherAvatarModels.Count) {
			index = 0;
		}
		otherAvatar = otherAvatarModels[index];
		UpdateView();
	}
	/// <summary>
	/// Returns null when the neighbor has no received proposals at all. Otherwise it returns a
	/// possibly empty list of proposals from my avatar to the viewed avatar that are still pending
	/// or hesitant; the result feeds AvatarDetailPanel.
	/// </summary>
	private List<ProposalModel> SelectOfferedModels() {
		if(neighbor.received.Count <= 0) {
			return null;
		}
		List<ProposalModel> list = new List<ProposalModel>();
		foreach(var item in neighbor.received) {
			if(item.toAvatarId == otherAvatar.id) {
				if((item.fromAvatarId == myAvatar.id && item.Pending)
					|| (item.fromAvatarId == myAvatar.id && item.Hesitant)) {
					list.Add(item);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// The proposal is sent only from the window's OK callback, through DoArrangedMarriage, which
	/// reads otherAvatar when OK is pressed rather than when the window opened.
	/// </summary>
	public void OnOfferButton() {
		ProposeApproachWindow window = SingletonBehaviour<UIManager>.Instance.PresentUI<ProposeApproachWindow>("AvatarListProposeWindow");
		window.Initialize(myAvatar, otherAvatar);
		window.SetView(
			Localization.Get("ProposeApproachWindow.Propose.Message"),
			Localization.Format("ProposeApproachWindow.Propose.SubMessage", otherAvatar.name),
			Localization.Get("ProposeApproachWindow.Propose.OK"),
			Localization.Get("ProposeApproachWindow.Propose.Cancel"));
		window.onOK = (AvatarModel a) => {
			DoArrangedMarriage(otherAvatar);
		};
	}
	
	public void OnGiveupButton() {
		ConfirmDialog dialog = ConfirmDialog.Generate("本当にあきらめますか？", "はい", "いいえ", "AvatarListGiveUpWindow", false);
		dialog.onOK = delegate(ConfirmDialog d) {
			GiveUp();
		};
	}
	
	/// <summary>
	/// The crystal cost and the matching sent proposal are captured once here. onCancel cancels for
	/// free with the charm penalty, while onPay passes the window's apply callback, so Cancel
	/// treats it as a crystal cancel.
	/// </summary>
	public void OnCancelButton() {
		int needCrystal = CrystalCalculator.ProposalCancel;
		int myId = myAvatar.id.Value;
		int otherId = otherAvatar.id.Value;
		var proposals = GameController.Instance.Proposals;
		var proposal = proposals.Sent.Find(m => m.fromAvatarId == myId && m.toAvatarId == otherId);
		var window = SingletonBehaviour<UIManager>.Instance.PresentUI<ProposeCancelWindow>("AvatarListCancelWindow");
		window.Initialize(myAvatar, proposal, needCrystal);
		window.onCancel = delegate(AvatarModel a, ProposalModel p) {
			Cancel(a, p, needCrystal);
		};
		window.onPay = delegate(AvatarModel a, ProposalModel p, System.Action<int, Vector3> applyMethod) {
			Cancel(a, p, needCrystal, applyMethod);
		};
	}

	/// <summary>
	/// A negative affinity stops the proposal locally with no server call and shows a refusal
	/// comment. Otherwise the UI is locked until the create call returns, and the success path
	/// unlocks it at once while the error path unlocks it when its window closes.
	/// </summary>
	private void DoArrangedMarriage(AvatarModel target) {
		MstRank myRank = GameController.Instance.User.MstRank;
		MstRank otherRank = IngameController.Instance.User.MstRank;
		if(ProposalModel.AffinityPoint(myAvatar, target, myRank, otherRank) >= 0) {
			SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
			ProposalModel.Create(myAvatar.id.Value, target.id.Value, ProposalModel.Approach.Direct, (ProposalModel p) => {
				SingletonBehaviour<UIManager>.Instance.Unlock();
				IngameController.Instance.Achieve(MstAchievement.Category.SendProposal, 1);
				RequestSuccess(p);
			}, (string err) => {
				var errorMessages = ProposalModel.ErrorMassageSplit(err);
				var rejectWindowPopular = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarCommentWindow>("AvatarCommentWindow");
				rejectWindowPopular.Initialize(myAvatar, errorMessages["AvatarComment"], errorMessages["WindowComment"], AnimationStatus.Hate);
				rejectWindowPopular.onClose = delegate() {
					SingletonBehaviour<UIManager>.Instance.Unlock();
				};
			}
			);
		} else {
			string avatarMessage = "イヤ....\n他の人がいい!";
			string windowMessage = "どうやら相手が好みではないようです";
			var window = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarCommentWindow>("AvatarCommentWindow");
			window.Initialize(myAvatar, avatarMessage, windowMessage, AnimationStatus.Hate);
			window.onClose = delegate() {
				SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.AvatarRebel);
			};
		}
	}

	/// <summary>
	/// Adds the new proposal to both the player's sent list and the neighbor's received list, the
	/// two lists CheckProposeState reads, so the view can switch to the cancel layout without
	/// reloading.
	/// </summary>
	private void RequestSuccess(ProposalModel proposal) {
		GameController.Instance.Proposals.Sent.Add(proposal);
		IngameController.Instance.Neighbor.received.Add(proposal);
		ProposeRequestSuccessWindow window = SingletonBehaviour<UIManager>.Instance.PresentUI<ProposeRequestSuccessWindow>("AvatarListRequestSuccessWindow");
		window.Initialize(myAvatar, proposal.toAvatar);
		window.onClose = delegate() {
			UpdateView();
			SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.ProposeNeighbor);
		};
	}
	
	/// <summary>
	/// Cancels without crystals and, unlike the free path of Cancel, applies no charm penalty.
	/// </summary>
	private void GiveUp() {
		int myId = myAvatar.id.Value;
		int otherId = otherAvatar.id.Value;
		var proposals = GameController.Instance.Proposals;
		var proposal = proposals.Sent.Find(m => m.fromAvatarId == myId && m.toAvatarId == otherId);
		proposal.Cancel(
			isUseCrystal:false,
			onSuccess:delegate() {
				// The callback can fire after this view was destroyed, so the local lists and
				// widgets are touched only while it still exists.
				if(!AlreadyDestroyed()) {
					RemoveProposal();
					UpdateView();
				}
			},
			onConflict:delegate(string err) {
				var errorMessages = ProposalModel.ErrorMassageSplit(err);
				var window = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarCommentWindow>("AvatarCommentWindow");
				window.Initialize(myAvatar, errorMessages["AvatarComment"], errorMessages["WindowComment"], AnimationStatus.Hate);
				window.onClose = delegate() {
					SingletonBehaviour<UIManager>.Instance.Unlock();
				};
			});
	}

	/// <summary>
	/// A non-null applyMethod marks a paid cancel; the free path instead lowers the avatar's charm.
	/// </summary>
	private void Cancel(AvatarModel avatar, ProposalModel proposal, int needCrystal, System.Action<int, Vector3> applyMethod = null) {
		bool isUseCrystal = (applyMethod != null);
		proposal.Cancel(
			isUseCrystal:isUseCrystal,
			onSuccess:delegate() {
				if(!AlreadyDestroyed()) {
					if(applyMethod != null) {
						// Reports the spent crystal amount with a zero position.
						applyMethod(needCrystal, Vector3.zero);
					}
					// A free cancel costs charm: 3 is subtracted with a floor of 1, so charm 10
					// becomes 7 and charm 2 becomes 1.
					if(!isUseCrystal) {
						//情報更新
						int newValue =avatar.ability.charm - 3;
						avatar.ability.charm = Mathf.Max(newValue, 1);
						//出すよ
						string label = Localization.Format("OtherTerritoryDetailView.Param.Charm", 3);
						DropCharm drop = SingletonBehaviour<UIManager>.Instance.GenerateUI<DropCharm>("DropCharm");
						drop.Initialize(label, cancelButton.transform.position, UIPanel.nextUnusedDepth, SeType.Normal);
					}
					RemoveProposal();
					UpdateView();
				}
			},
			onConflict:delegate(string err) {
				var errorMessages = ProposalModel.ErrorMassageSplit(err);
				var window = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarCommentWindow>("AvatarCommentWindow");
				window.Initialize(avatar, errorMessages["AvatarComment"], errorMessages["WindowComment"], AnimationStatus.Hate);
				window.onClose = delegate() {
					SingletonBehaviour<UIManager>.Instance.Unlock();
				};
			});
	}

	/// <summary>
	/// Undoes RequestSuccess locally by dropping every proposal from my avatar to the viewed avatar
	/// from both lists.
	/// </summary>
	private void RemoveProposal() {
		int myId = myAvatar.id.Value;
		int otherId = otherAvatar.id.Value;

		neighbor.received.RemoveAll(m => m.fromAvatarId == myId && m.toAvatarId == otherId);
		var proposals = GameController.Instance.Proposals;
		proposals.Sent.RemoveAll(m => m.fromAvatarId == myId && m.toAvatarId == otherId);
	}

	/// <summary>
	/// Candidates are the workers and unworkers from AvatarManager. Picking a different avatar
	/// switches the viewed avatar and refreshes; picking the same one only closes the window.
	/// </summary>
	public void OnFamilyButton() {
		if(familyListWindow != null) {
			return;
		}
		familyListWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<FamilyListWindow>("FamilyListWindow");
		AvatarCollection selectableAvatars = new AvatarCollection();
		selectableAvatars.AddRange(SingletonBehaviour<AvatarManager>.Instance.Workers);
		selectableAvatars.AddRange(SingletonBehaviour<AvatarManager>.Instance.Unworkers);
		familyListWindow.Initialize(otherAvatar, selectableAvatars);
		familyListWindow.OnAvatarSelected = delegate(AvatarModel selectedAvatar) {
			if(selectedAvatar != otherAvatar) {
				otherAvatar = selectedAvatar;
				UpdateView();
			}
			familyListWindow.Close();
		};
	}
}
