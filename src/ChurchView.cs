/*
 * Builds and drives the church screen, which lists every worker avatar by marriage state and
 * handles the actions on each row. Opening the screen reloads the sent proposals from the server,
 * runs the avatar event check, and then rebuilds the grid. Each row's prefab is picked from the
 * worker's proposal and the remaining seat capacity. Row buttons open dialogs and server calls,
 * and their callbacks either rebuild the whole list through RefreshView and then UpdateView, or
 * swap a single row in place. sentModels and contentList are shared by all of these paths, and
 * most lookups go through them by avatar id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class ChurchView : BaseUI
{

	[SerializeField]
	UIGrid	contentsGrid;

	[SerializeField]
	UILabel proposalCountLabel;	// お見合い席：XX/XX

	[SerializeField]
	GameObject loadingIcon;		// ロード中アイコン

	[SerializeField]
	Prefab		approachingPrefab;

	[SerializeField]
	Prefab		doArrangedMarriagePrefab;

	[SerializeField]
	Prefab		extendInventoryPrefab;

	[SerializeField]
	Prefab		heartBrokenPrefab;


	// サーバから受け取った送信予約データ
	private List<ProposalModel> sentModels;

	// コンテンツのリスト
	List<ChurchContentBase> contentList = new List<ChurchContentBase>();


	// ここから変数：UIが開くときに初期化


	// 教会施設
	FacilityModel facility;

	// お見合いリストView
	ChurchListView churchListView;

	// アプローチビュー
	ChurchDetailView churchDetailView;


	/// <summary>
	/// Order matters: facility must be set before UpdateView reads its capacity, and the event
	/// check runs only after proposals have loaded.
	/// </summary>
	public override void Open (bool animation)
	{
		base.Open (animation);

		// ここから変数：UIが開くときに初期化してからResetListViewへ
		this.facility = GameController.Instance.Facilities.Church;

		this.RefreshView (() => {
			this.OpenProccess ();
		});
	}
	void OpenProccess()
	{

		// A destroyed view returns early, because the callback can arrive after the screen is
		// closed.
		AvatarEventChecker.Instance.CheckAllEvent(false, true, () => {
			if (this.AlreadyDestroyed())
			{
				return;
			}
			this.UpdateView ();
		});
	}

	/// <summary>
	/// Clears the grid, the row list and the proposals, shows the loading icon, then asks the
	/// server for proposals. The rows are not rebuilt here; callers pass UpdateView as onSuccess to
	/// do that.
	/// </summary>
	private void RefreshView(System.Action onSuccess=null)
	{
		Util.DeleteAllChildren (this.contentsGrid.transform);

		// お見合い席表示：CheckWaitingProposal()を呼ぶと更新される
		proposalCountLabel.text = "お見合い席：" + "-" + "/" + "-";

		this.sentModels = null;
		this.contentList.Clear ();

		UIManager.Instance.CopyLoadingIconTo (loadingIcon, 100);

		AvatarEventChecker.Instance.ReloadProposal ((ProposalCollection c) => {
			if (this.AlreadyDestroyed())
			{
				return;
			}

			// Only the sent proposals are kept; the other parts of the collection are not used by
			// this view.
			this.sentModels = c.Sent;

			if(onSuccess != null)
			{
				onSuccess();
			}
		});
	}
	

	private void UpdateView()
	{
		// UIが消えているなら処理を抜けます
		if (this == null)
		{
			return;
		}

		// ロードアイコンを消す
		Util.DeleteAllChildren (loadingIcon.transform);

		// 申請数取得
		int proposalCount = this.GetProposalCount ();
		int capacity			= this.facility.Capacity;
		// Example: with 2 arranged proposals and a capacity of 3, marriageable avatars get the
		// ready-to-match row; at 3 of 3 they get the extend-seats row instead.
		bool isProposableCapacity = proposalCount < capacity;

		// Counts only the rows actually created, so skipped avatars leave no gap in the row
		// indices.
		int childCount = 0;

		List<AvatarModel> workerList = AvatarManager.Instance.Workers;

		// 誕生日で並び替え
		AvatarCollection.SortBirthday (workerList, true);

		// After the birthday sort, the family head is moved to the top.
		AvatarCollection.HeadToFirst (workerList);

		foreach(AvatarModel avatarModel in workerList)
		{
			ProposalModel proposal = this.FindProposal(avatarModel);

			// 申請中、応募された場合：断られた
			if (proposal != null)
			{
				// 断られた
				if(proposal.Rejected)
				{
					this.AddHeartBroken(avatarModel, childCount);
				}

				// アプローチ中
				else
				{
					this.AddApproaching(avatarModel, proposal, childCount);
				}
			}
			else
			{
				// 未婚
				if(avatarModel.CanMarry == true)
				{
					// まだアプローチ可能
					if(isProposableCapacity == true)
					{
						this.AddDoArrangedMarriage(avatarModel, childCount);
					}

					// キャパいっぱいで取り組めない
					else
					{
						this.AddExtendInventory(avatarModel, childCount);
					}
				}
				else
				{
					// Avatars that cannot marry get no row, and continue skips the index increment
					// below.
					continue;
				}
			}

			childCount++;
		}

		// Asks the grid to lay out the new rows again.
		this.contentsGrid.repositionNow = true;

		// お見合い席表示
		proposalCountLabel.text = "お見合い席：" + proposalCount + "/" + capacity;
	}


	/// <summary>
	/// アプローチ中
	/// </summary>
	/// <param name="avatar">Avatar.</param>
	private void AddApproaching(AvatarModel avatar, ProposalModel proposal, int num)
	{
		// Creates the row under the grid and records it in contentList before setting it up.
		ChurchApproaching component = this.CreateContent<ChurchApproaching>(this.approachingPrefab, num);

		// アプローチ中情報設定
		component.Initialize(num, avatar, proposal);

		// 結婚相手への挨拶
		component.onApproachingButton = (ChurchContentBase content, AvatarModel avatarModel) => {
			this.OnApproachingButton(content, avatarModel);
		};
	}

	/// <summary>
	/// 失恋
	/// </summary>
	/// <param name="avatar">Avatar.</param>
	private void AddHeartBroken(AvatarModel avatar, int num)
	{
		// No diamond amount is passed, so any diamond label on this row shows a dash.
		ChurchNotApproach component = this.CreateContent<ChurchNotApproach>(this.heartBrokenPrefab, num);

		// 失恋状態設定
		component.Initialize(num, avatar);

		// 失恋ボタン
		component.onHeartBrokenButton = (ChurchContentBase content, AvatarModel avatarModel) => {
			this.OnHeartBrokenButton(content, avatarModel);
		};
	}

	/// <summary>
	/// アプローチ可能
	/// </summary>
	private void AddDoArrangedMarriage(AvatarModel avatar, int num)
	{
		ChurchNotApproach component = this.CreateContent<ChurchNotApproach>(this.doArrangedMarriagePrefab, num);

		// 未アプローチ状態（結婚したがっている状態）設定
		component.Initialize(num, avatar);

		// 結婚相手の選択
		component.onArrangedMarriageButton = (ChurchContentBase content,AvatarModel avatarModel) => {
			this.OnArrangedMarriageButton(content,avatarModel);
		};
	}

	/// <summary>
	/// 席を拡張
	/// </summary>
	/// <param name="avatar">Avatar.</param>
	private void AddExtendInventory(AvatarModel avatar, int num)
	{
		ChurchNotApproach component = this.CreateContent<ChurchNotApproach>(this.extendInventoryPrefab, num);

		// 未アプローチ状態（結婚したがっている状態）設定
		component.Initialize(num, avatar, this.GetRequireExtendCrystal());

		// お見合い席の拡張
		component.onExtendInventoryButton = (ChurchContentBase content,AvatarModel avatarModel) => {
			this.OnExtendInventoryButton(content,avatarModel);
		};
	}




	/// <summary>
	/// 結婚相手への挨拶のボタンを押されたとき
	/// </summary>
	private void OnApproachingButton(ChurchContentBase component, AvatarModel avatar)
	{
		ProposalModel proposal = this.FindProposal(avatar);

		// 取り消されていた
		if (proposal.IsInvalid)
		{
			ConfirmDialog dialog = ConfirmDialog.Generate("すでに取り消されています", "OK", null, null, false);
			dialog.OnDisappeared = delegate() {
				// アプローチ可能人数のリセットのためにRefreshを挟む
				this.RefreshView(() => {
					this.UpdateView();
				});
			};
			return;
		}

		// 悩んでいる
		if(proposal.Hesitant)
		{
			// 説明チュートリアル挿入
			SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.AvatarAgonied, ()=> {

				// ウィンドウ生成
				ProposeApproachWindow window = UIManager.Instance.PresentUI<ProposeApproachWindow>("ChurchProposeWindow");

				window.Initialize(avatar, proposal.toAvatar);
				window.SetAgonyView("相手が悩んでいるみたいです", "指輪をもっていく", "あきらめる");

				// 指輪を持っていくボタン
				window.onOK = (AvatarModel avatarModel) => {
					this.SelectRing(avatarModel);
				};

				// あきらめるボタン
				window.onCancel = (AvatarModel avatarModel) => {
					this.ConfirmGiveUp(avatarModel);
				};

				// 詳細ボタン
				window.onDetail = delegate() {
					this.OnApproachDetail(proposal.toAvatar);
				};

			}, true);
		}

		// 悩んでいない
		else
		{
			// ウィンドウ生成
			ProposeApproachWindow window = UIManager.Instance.PresentUI<ProposeApproachWindow>("ChurchProposeWindow");

			window.Initialize(avatar, proposal.toAvatar);

			// アプローチ中、おみあい応募中
			string options = proposal.approachString;

			// The text is built from the proposal's approach wording, so one window serves every
			// approach kind.
			window.SetCancelView(proposal, options + "中です", options + "を取り消す");

			// 取り消しOKボタン
			window.onOK = (AvatarModel avatarModel) => {
				this.ConfirmCancel(avatarModel);
			};

			// 詳細ボタン
			window.onDetail = delegate() {
				this.OnApproachDetail(proposal.toAvatar);
			};
		}
	}


	/// <summary>
	/// 結婚相手選択のボタンを押されたとき
	/// </summary>
	private void OnArrangedMarriageButton(ChurchContentBase component, AvatarModel avatar)
	{
		// Blocks a second list view while one is still held.
		if (this.churchListView != null)
		{
			return;
		}

		// 無料枠埋まるなら断る
		if (AvatarManager.Instance.IsCapacityOver)
		{
			string avatarComment = Localization.Get("ChurchView.InventoryMaxAvatarComment");
			string textComment = Localization.Get("ChurchView.InventoryMaxTextComment");

			AvatarCommentWindow window = UIManager.Instance.PresentUI<AvatarCommentWindow>("ChurchAvatarRejectWindow");

			window.Initialize(avatar, avatarComment, textComment, AnimationStatus.Hate);
			return;
		}


		// お見合い所ＵＩ
		this.churchListView = UIManager.Instance.GenerateUI<ChurchListView>("ChurchListView");
		this.churchListView.Initialize (avatar);
		// The list view reports a newly made proposal back through this callback, so the row can
		// change without a full reload.
		this.churchListView.changePending = (AvatarModel a, ProposalModel p) => {
			this.ChangePending(a, p);
		};

		//NavigationUIに追加
		this.navigation.BaseUI.AddChild (this.churchListView);

		//NavigationUIから呼び出し
		this.navigation.PushUI (this.churchListView, true);
	}

	/// <summary>
	/// 「もっと見合い席作る」ボタン。「<< >>」の隣のボタン。
	/// </summary>
	/// <param name="component">Component.</param>
	/// <param name="avatar">Avatar.</param>
	private void OnExtendInventoryButton(ChurchContentBase component,AvatarModel avatar)
	{
		int? needCrystal = this.GetRequireExtendCrystal();
		
		// Null means no further expansion exists, so only a message is shown.
		if (needCrystal == null)
		{
			ButlerMessagePopup.Generate (Localization.Get ("ChurchView.ExtendCapacityFullMessage"), null, null);
			return;
		}
			
		// 「もっと見合い席作る」ボタンのダイヤ確認ウィンドウ
		UseDiamondWindow window = UseDiamondWindow.Generate( "お見合い席を増やしますか？", needCrystal.GetValueOrDefault(), "増やす", "やめておく", string.Empty);
		window.Type = UseDiamondWindow.WindowType.Church;

		// お見合い席のAnimatorをアニメーションが再生できる状態にしておく
		Animator animator = this.proposalCountLabel.GetComponent<Animator>();
		this.ResetExpandingAnimator(animator);


		// The window hands over applyMethod, which performs the diamond deduction once the server
		// confirms.
		window.onUseCrystal = (Action<int, Vector3> applyMethod) => {
			
			// ダイヤ計算
			this.OnCrystalChargesOK( needCrystal.GetValueOrDefault(), applyMethod);
			
			// お見合い席の拡張エフェクト表示
			Effect effect = this.proposalCountLabel.GetComponent<Effect>();
			effect.Show ();

			animator.enabled = true;
		};
	}

	/// <summary>
	/// 「お見合い席を増やす」ＯＫボタン。
	/// </summary>
	private void OnCrystalChargesOK(int needCrystal, Action<int, Vector3> applyMethod)
	{
		// アイテム関係のスクリプト
		ItemCollection items = GameController.Instance.Items;

		// The diamond deduction and the reload both wait for the expansion to succeed, so the new
		// capacity is what gets shown.
		this.facility.ExpandWithCrystal (items, ()=>{
			if(applyMethod != null)
			{
				applyMethod (needCrystal, Vector3.zero); // ダイヤ計算
			
			}
			// 再表示
			this.RefreshView(() => {
				this.UpdateView();
			});
		});
	}

	/// <summary>
	/// HPゲージゼロ中のボタンを押されたとき
	/// </summary>
	private void OnHeartBrokenButton(ChurchContentBase component, AvatarModel avatarModel)
	{
		ProposalModel proposal = this.FindProposal(avatarModel);

		// 失られてしまった
		UIManager.Instance.Lock(UIManager.LockType.Normal);
		proposal.CheerUp((ProposalResultPoint model) => {
			UIManager.Instance.Unlock();

			if (this.AlreadyDestroyed())
			{
				return;
			}

			//アバターアイコンの位置を取得する
			ChurchContentBase selectedView = this.FindContent(avatarModel);

			// Only one reward popup is shown: experience takes precedence, and rank points are
			// shown only when no experience was earned.
			if (model.exp != 0)
			{
				//アバターの位置にアイコンが出るように修正
				IngameController.Instance.IncreaseExp(model.exp, selectedView.gameObject.transform.position, IconLauncher.IconType.Popup);
			}
			else if (model.rankPoint != 0)
			{
				//アバターの位置にアイコンが出るように修正
				IngameController.Instance.IncreaseRankPoint(model.rankPoint, selectedView.gameObject.transform.position, IconLauncher.IconType.Popup);
			}

			// リロードして更新
			this.RefreshView(() => {
				this.UpdateView();
			});

		}, (string err) => {
			UIManager.Instance.Unlock();
			// The error text is split into an avatar comment and a window comment, and both keys
			// are read.
			Dictionary<string, string> messages = ProposalModel.ErrorMassageSplit (err);

			AvatarCommentWindow window = UIManager.Instance.PresentUI<AvatarCommentWindow>("AvatarCommentWindow");
			window.Initialize(avatarModel, messages["AvatarComment"], messages["WindowComment"], AnimationStatus.Hate);
		});
	}

	/// <summary>
	/// 指輪を持っていく（悩んでいるのでアクションを起こす）
	/// </summary>
	/// <param name="avatar">Avatar.</param>
	private void SelectRing(AvatarModel avatar)
	{
		// Same capacity refusal as the ready-to-match button, checked before any cost is worked
		// out.
		if (AvatarManager.Instance.IsCapacityOver)
		{
			string avatarComment = Localization.Get("ChurchView.InventoryMaxAvatarComment");
			string textComment = Localization.Get("ChurchView.InventoryMaxTextComment");

			AvatarCommentWindow window = UIManager.Instance.PresentUI<AvatarCommentWindow>("ChurchAvatarRejectWindow");

			window.Initialize(avatar, avatarComment, textComment, AnimationStatus.Hate);

			return;
		}

		// The cost depends on the proposal's compatibility value and is worked out once, before
		// the window opens.
		int needCrystal = this.GetRequireRetryCrystal(avatar);

		ChurchSelectRingWindow window2 = UIManager.Instance.PresentUI<ChurchSelectRingWindow>("ChurchSelectRingWindow");
		window2.Initialize(avatar, needCrystal);

		// リング持っていくを押されたときのコールバック
		window2.onRing = (AvatarModel a) => {
			// The plain ring passes no applyMethod, so no diamonds are taken.
			this.ConfirmRetry(a, needCrystal, null);
		};

		// 高価なリングを持っていくを押されたときのコールバック
		window2.onExpensiveRing = (AvatarModel a, System.Action<int, UnityEngine.Vector3> applyMethod) => {
			this.ConfirmRetry(a, needCrystal, applyMethod);
		};
	}

	/// <summary>
	/// 再度アプローチするときに指輪を付けていく、付けていかないＯＫ直前のウィンドウ
	/// </summary>
	/// <param name="avatar">Avatar.</param>
	private void ConfirmRetry(AvatarModel avatar, int needCrystal, System.Action<int, UnityEngine.Vector3> applyMethod)
	{
		ProposalModel proposal = this.FindProposal(avatar);

		ProposeApproachWindow window = UIManager.Instance.PresentUI<ProposeApproachWindow>("ChurchProposeWindow");

		window.Initialize(avatar, proposal.toAvatar);
		window.SetRetryView("もう一度アプローチしますか？", "アプローチする", "もう少し考える");

		// Whether diamonds are spent is decided only by whether applyMethod was supplied.
		bool isExpensive = (applyMethod != null);

		// 持っていくボタンのコールバック
		window.onOK = delegate(AvatarModel a)
		{
			proposal.Retry(isExpensive, (bool success) => {
				if (this.AlreadyDestroyed())
				{
					return;
				}

				if(success)
				{
					// ダイヤ消費
					if (applyMethod != null)
					{
						applyMethod (needCrystal, Vector3.zero);
					}

					this.RetrySuccess(a, proposal);
				}
				else
				{
					// A failed retry turns into a rejection shown in place, not a reload.
					this.RetryFailed(a, proposal);
				}
			},
				(string err)=> {
				Dictionary<string, string> messages = ProposalModel.ErrorMassageSplit (err);

				AvatarCommentWindow window2 = UIManager.Instance.PresentUI<AvatarCommentWindow>("AvatarCommentWindow");
				window2.Initialize(avatar, messages["AvatarComment"], messages["WindowComment"], AnimationStatus.Hate);
				// Input is unlocked when this error window closes.
				window2.onClose = delegate() {
					UIManager.Instance.Unlock();
				};
			});
		};
	}

	/// <summary>
	/// 再度アプローチに成功した時
	/// </summary>
	private void RetrySuccess(AvatarModel avatar, ProposalModel proposal)
	{
		// 悩んでる身代わり演出：うまくいった

		EventProposeSuccess e = EventManager.Instance.Generate<EventProposeSuccess> (false, false);
		e.Initialize (avatar, proposal);
		// After the success event ends, the list is reloaded, because the proposal's state has
		// changed on the server.
		e.onEventFinish = delegate() {
			this.RefreshView(() => {
				this.UpdateView();
			});
		};

		EventManager.Instance.StartEvent ();
	}

	/// <summary>
	/// 再度アプローチに失敗した時
	/// </summary>
	private void RetryFailed(AvatarModel avatar, ProposalModel proposal)
	{
		// 相手
		AvatarModel toAvatar = proposal.toAvatar;

		// 悩んでる身代わり演出：うまくいかなかった

		EventProposeFail e = EventManager.Instance.Generate<EventProposeFail> (false, false);
		e.SetParameters (avatar,toAvatar);

		// After the failure event, only this avatar's row is swapped to the heartbroken row.
		e.onEventFinish = delegate() {
			this.ChangeRejected(avatar, proposal);
		};
		EventManager.Instance.StartEvent ();
	}

	// そのまま諦める確認
	private void ConfirmGiveUp(AvatarModel avatar)
	{
		// 確認ウィンドウ
		ConfirmDialog window = ConfirmDialog.Generate( "本当にあきらめますか？", "はい", "いいえ", "ChurchGiveUpWindow", false);

		// okボタンでアプローチ中止
		window.onOK = delegate(ConfirmDialog obj) {
			// Giving up is a cancel with no diamonds, which leads into GiveUp below.
			this.GiveUp(avatar);
		};
	}

	// 断念するボタン
	private void GiveUp(AvatarModel avatar)
	{
		ProposalModel proposal = this.FindProposal(avatar);

		// アプローチ解除
		proposal.Cancel(false, () => {

			if (this.AlreadyDestroyed())
			{
				return;
			}
			
			this.RefreshView(() => {
				this.UpdateView();
			});

			}, (string err)=> {
			Dictionary<string, string> messages = ProposalModel.ErrorMassageSplit (err);
			
			AvatarCommentWindow window = UIManager.Instance.PresentUI<AvatarCommentWindow>("AvatarCommentWindow");
			window.Initialize(avatar, messages["AvatarComment"], messages["WindowComment"], AnimationStatus.Hate);
			window.onClose = delegate() {
				UIManager.Instance.Unlock();
			};
		});
	}

	// アプローチ解除（自主的な取消し）
	private void ConfirmCancel(AvatarModel avatar)
	{
		ProposalModel proposal = this.FindProposal(avatar);

		// The price of a paid cancel is fixed, not taken from the proposal.
		int needCrystal = CrystalCalculator.ProposalCancel;

		// アプローチ中止の確認
		ProposeCancelWindow window = UIManager.Instance.PresentUI<ProposeCancelWindow>("ChurchCancelWindow");
		window.Initialize(avatar, proposal, needCrystal);

		// Both buttons go into Cancel; only the paid one supplies applyMethod.
		window.onCancel = delegate(AvatarModel a, ProposalModel p) {
			this.Cancel(a, p, needCrystal, null);
		};

		window.onPay = delegate(AvatarModel a, ProposalModel p, System.Action<int, UnityEngine.Vector3> applyMethod) {
			this.Cancel(a, p, needCrystal, applyMethod);
		};
	}

	private void Cancel(AvatarModel avatar, ProposalModel proposal, int needCrystal, System.Action<int, UnityEngine.Vector3> applyMethod)
	{
		// アプローチ解除
		bool isUseCrystal = (applyMethod != null);

		proposal.Cancel(isUseCrystal, () => {

			if (this.AlreadyDestroyed())
			{
				return;
			}

			// A paid cancel only deducts diamonds, and a free cancel instead costs charm.
			if (isUseCrystal == true)
			{
				// ダイヤ消費
				if (applyMethod != null)
				{
					applyMethod (needCrystal, Vector3.zero);
				}

			}
			else
			{

				// パラメータ変化（ダイヤ消費時はパラメーターなし）
				int charm = avatar.ability.charm - 3;
				avatar.ability.charm  = Mathf.Max (charm, 1);

				string paramStr = Localization.Format ("ChurchView.Param.Charm", 3);

				// The row must be looked up before the reload below clears contentList.
				ChurchContentBase selectedView = this.FindContent(avatar);

				DropCharm param = UIManager.Instance.GenerateUI<DropCharm>("DropCharm");
				param.Initialize(paramStr, selectedView.transform.position, UIPanel.nextUnusedDepth, SeType.Normal);
			}

			this.RefreshView(() => {
				this.UpdateView();
			});

		}, (string err)=> {
			Dictionary<string, string> messages = ProposalModel.ErrorMassageSplit (err);

			AvatarCommentWindow window = UIManager.Instance.PresentUI<AvatarCommentWindow>("AvatarCommentWindow");
			window.Initialize(avatar, messages["AvatarComment"], messages["WindowComment"], AnimationStatus.Hate);
			window.onClose = delegate() {
				UIManager.Instance.Unlock();
			};
		});
	}

	private void CancelCountDownComplete(AvatarModel avatar, ProposalModel proposal)
	{
		// Shows the rejection in place, as RetryFailed does.
		this.ChangeRejected(avatar, proposal);
	}

	/// <summary>
	/// アプローチの詳細ボタン
	/// </summary>
	private void OnApproachDetail(AvatarModel toAvatar)
	{
		// アプローチの詳細
		if (this.churchDetailView != null)
		{
			return;
		}
		
		// お見合い所ＵＩ
		this.churchDetailView = UIManager.Instance.GenerateUI<ChurchDetailView>("ChurchDetailView");
		this.churchDetailView.Initialize (toAvatar);
		
		//NavigationUIに追加
		this.navigation.BaseUI.AddChild (this.churchDetailView);
		
		//NavigationUIから呼び出し
		this.navigation.PushUI (this.churchDetailView, true);
	}

	/// <summary>
	/// Avatarに対応したProposalModelを返す
	/// </summary>
	/// <returns>The proposal.</returns>
	/// <param name="avatar">Avatar.</param>
	private ProposalModel FindProposal(AvatarModel avatar)
	{
		if (this.sentModels == null)
		{
			return null;
		}

		// Matches on the proposal's sender id, so each avatar's own sent proposal is found; the
		// first match is returned, or null when none matches.
		return this.sentModels.Find (delegate(ProposalModel m) {
			return avatar.id == m.fromAvatarId;
		});
	}

	// コンテンツビュー（avatarModelで引く）
	private ChurchContentBase FindContent(AvatarModel avatar)
	{
		// Matches rows by avatar id, not by reference, so a row still matches an avatar model
		// loaded again later.
		return this.contentList.Find (delegate(ChurchContentBase c) {
			return avatar.id == c.avatarModel.id;
		});
	}


	/// <summary>
	/// コンテンツ生成
	/// </summary>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	/// <param name="prefab">Prefab.</param>
	/// <param name="index">Index.</param>
	private T CreateContent<T>(Prefab prefab, int index) where T : ChurchContentBase
	{
		GameObject obj = Util.InstantiateTo (this.contentsGrid.gameObject, prefab);

		T component = obj.GetComponent<T> ();

		// デバッグ用に名前を変更
		component.gameObject.name = index.ToString("D2") + "_" + component.gameObject.name;

		this.contentList.Add (component);

		return component;
	}

	/// <summary>
	/// Counts the seats in use: only proposals that are sent and of the Arranged approach count, so
	/// other approach kinds do not use up capacity.
	/// </summary>
	private int GetProposalCount()
	{
		if (this.sentModels == null)
		{
			return 0;
		}

		int result = 0;
		foreach (ProposalModel model in this.sentModels) {

			if (model.IsSent == false)
			{
				continue;
			}

			// 結婚相手
			if (model.approach == ProposalModel.Approach.Arranged)
			{
				++result;
			}
		}

		return result;
	}

	/// <summary>
	/// Called by the list view after a proposal is made; it removes the old row from the list and
	/// records the proposal before counting, so the count includes the new one.
	/// </summary>
	private void ChangePending(AvatarModel avatar, ProposalModel proposal)
	{
		ChurchContentBase content = this.FindContent (avatar);

		this.contentList.Remove (content);

		if (proposal != null)
		{
			// データ
			if (this.sentModels.Contains (proposal) == false)
			{
				this.sentModels.Add (proposal);
			}
		}

		// アプローチ人数制限
		int proposalCount = this.GetProposalCount ();
		int capacity = this.facility.Capacity;

		// 再度アプローチ可能
		if (proposalCount < capacity)
		{
			this.AddApproaching(avatar, proposal, content.num);

			// 生成したららゴミ箱にいれる（旧アバター情報も捨てる）
			content.transform.parent = null;
			Destroy (content.gameObject);

			this.contentsGrid.repositionNow = true;

			this.proposalCountLabel.text = "お見合い席：" + proposalCount + "/" + capacity;
		}
		// 再度アプローチ不可能
		else
		{
			this.RefreshView(() => {
				this.UpdateView();
			});
		}
	}


	// アプローチできない状態に変更（アプローチから失恋へ）
	private void ChangeRejected(AvatarModel avatar, ProposalModel proposal)
	{
		// Same in-place swap as ChangePending, except that a rejected row is always shown and no
		// capacity check is needed.
		ChurchContentBase content = this.FindContent (avatar);

		this.contentList.Remove (content);

		// サーバから返された最新データを保留アプローチデータに追加
		if (proposal != null)
		{
			// データ
			if (this.sentModels.Contains (proposal) == false)
			{
				this.sentModels.Add (proposal);
			}
		}

		// The new row reuses the old row's index, so it keeps the same place in the grid.
		this.AddHeartBroken(avatar, content.num);

		// 生成したららゴミ箱にいれる（旧アバター情報も捨てる）
		content.transform.parent = null;
		Destroy (content.gameObject);

		this.contentsGrid.repositionNow = true;
	}


	/// <summary>
	/// お見合い席拡張に必要なクリスタル
	/// </summary>
	private int? GetRequireExtendCrystal()
	{
		// A null next expansion means the seats are at their maximum; callers show a dash or a
		// message for that.
		MstFacilityExpansion nextExpansion = this.facility.NextExpansion;
		if (nextExpansion == null)
		{
			return null;
		}

		if (nextExpansion.Ingredients.Count <= 0)
		{
			Debug.LogError ("Error: failed to get MstFacilityExpantionIngredient.");
		}
		
		// The cost is the amount of the first ingredient only; an empty ingredient list is logged
		// just before this read.
		return nextExpansion.Ingredients [0].amount;
	}

	/// <summary>
	/// 再度アプローチに必要なクリスタル
	/// </summary>
	private int GetRequireRetryCrystal(AvatarModel avatar)
	{
		// Needs a loaded proposal for the avatar; the calculator turns its compatibility into a
		// diamond cost.
		ProposalModel proposal = this.FindProposal (avatar);
		int compatibility = proposal.compatibility;
		return CrystalCalculator.ProposalRetry (compatibility);
	}
	
	/// <summary>
	/// お見合い席増やすけど、そのままでは再生しないのでリセットを掛ける
	/// さらに再生を止めているので再生状態にする
	/// </summary>
	/// <param name="pAnimator">P animator.</param>
	private void ResetExpandingAnimator(Animator pAnimator)
	{
		// Reset the animator control allow re play the attached animator.
		RuntimeAnimatorController rac = pAnimator.runtimeAnimatorController;
		// Assigning the controller again resets the animator's state, so the expansion animation
		// can play from the beginning once it is enabled again.
		pAnimator.runtimeAnimatorController = null;
		pAnimator.runtimeAnimatorController = rac;
		
		// Stop the animation.
		pAnimator.enabled = false;
	}
	
}
