/*
 * Shows a balloon's cargo list, either the player's own or a neighbor's, and runs the actions on
 * it: packing, asking for help, changing a cargo and shipping. Initialize or InitializeNeighbor
 * loads the balloon through GetCargos and then calls InitializeView. InitializeView builds a
 * CargoItem for each cargo and connects the detail view's buttons to this class's handlers.
 * Tapping an item stores it in selectingCargo, and every cargo action reads that field. Server
 * calls lock the UI and unlock it in both the success and failure callbacks. A "common" conflict
 * or load failure goes to ShowMessageAndClose, which closes the screen. After shipping, the reward
 * icons are shown and the onFlightBalloon callback runs.
 */
using UnityEngine;
using System.Linq;
using System;
using System.Collections.Generic;

/// <summary>
/// 気球画面
/// </summary>
public class BalloonView : BaseUI {

	[SerializeField]
	private Prefab cargoItemPrefab;

	[SerializeField]
	private GameObject loadingIconPos;

	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private BannerLoader bannerLoader;

	[SerializeField]
	private UILabel periodLabel;

	[SerializeField]
	private BalloonRewardDetailUI balloonRewardDetail;

	[SerializeField]
	private UILabel shipedLabel;

	[SerializeField]
	private UIButton showKingTrendButton;

	[SerializeField]
	private UIButton showRewardButton;

	[SerializeField]
	private UILabel neighborNameLabel;

	[SerializeField]
	private BalloonViewDetail detailView;

	/// <summary>
	/// Set by GetCargos. Its Cargos list is null once shipping has ended.
	/// </summary>
	private BalloonModel balloonModel;

	/// <summary>
	/// True only after Initialize. InitializeNeighbor does not set it, so neighbor mode depends on
	/// it being false.
	/// </summary>
	private bool isOwnBalloon;

	/// <summary>
	/// Fever state seen when the view was set up; OnShippingButtonTap compares it with the current
	/// state.
	/// </summary>
	private bool isBalloonFever;

	private List<CargoItem> cargoItems = new List<CargoItem>();

	/// <summary>
	/// Item last tapped; PackCargo, RequestHelp and ChangeCargo read its Model. ResetSelecting sets
	/// it back to null.
	/// </summary>
	private CargoItem selectingCargo;

	private PlayerModel playerModel;

	public PlayerModel CurrentPlayer{get{ return this.playerModel; }}

	/// <summary>
	/// Null until a balloon has been loaded.
	/// </summary>
	public List<BalloonCargoModel> CurrentCargos {
		get {
			if(this.balloonModel == null) return null;
			return this.balloonModel.Cargos;
		}
	}

	private KingTrendView kingTrendView;

	private BalloonRewardView balloonRewardView;

	/// <summary>
	/// 気球から出発した時
	/// </summary>
	private Action onflightBalloon;

	/// <summary>
	/// Called with the cargo after each successful pack, whether paid with items or crystals.
	/// </summary>
	public Action<BalloonCargoModel> OnPack;

	private bool IsAllPacked {
		get {
			// A balloon whose shipping has ended has null Cargos, so it never counts as fully
			// packed.
			if (this.balloonModel.Cargos == null) return false;
			return this.balloonModel.Cargos.TrueForAll(m => m.IsPacked);
		}
	}

	/// <summary>
	/// Counts cargoes already asking friends for help. The limit is reached when that count is at
	/// least the event maximum: with a maximum of 2, two friend-help cargoes give true.
	/// </summary>
	private bool IsFriendHelpLimit {
		get {
			var friendCargoes = this.balloonModel.Cargos.FindAll(m => m.helpType == BalloonCargoModel.HelpType.FriendHelp);
			return Evt.Instance.evtBalloon.maxFriendHelpCount <= friendCargoes.Count;
		}
	}

	private bool IsGlobalHelpLimit {
		get {
			var globalCargoes = balloonModel.Cargos.FindAll(m => m.helpType == BalloonCargoModel.HelpType.GlobalHelp);
			return Evt.Instance.evtBalloon.maxNeighborHelpCount <= globalCargoes.Count;
		}
	}

	void Start () {
		var evt = EvtBalloon.Current;
		periodLabel.text = Localization.Format("BalloonView.Period",
			evt.startAt.ToString ("M/d H:mm"),
			evt.endAt.ToString ("M/d H:mm"));
		// Period label, for example "3/5 9:00" to "3/12 23:59".
		bannerLoader.LoadImage (evt.bannerPath);
	}

	public void Initialize(Action onFlightBalloon) {
		this.isOwnBalloon = true;
		this.onflightBalloon = onFlightBalloon;
		// The shipping button is wired only here, because only the owner can ship.
		this.detailView.onShippingButtonTap = OnShippingButtonTap;

		SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingIconPos, MainPanel.depth + 1);

		this.GetCargos(SingletonBehaviour<GameController>.Instance.User.id.Value, () => {
			if(AlreadyDestroyed()) return;

			// The refresh prompt is checked before the view is built; confirming it calls
			// Initialize again.
			this.OpenRefreshDialog();
			this.InitializeView();
		}, message => {
			if(AlreadyDestroyed()) return;
			ShowMessageAndClose(message);
		});
	}

	public void InitializeNeighbor(PlayerModel player) {
		this.playerModel = player;
		this.neighborNameLabel.gameObject.SetActive(true);
		this.neighborNameLabel.text = player.Nickname;

		SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingIconPos, MainPanel.depth + 1);

		this.GetCargos(player.id.Value, () => {
			if(AlreadyDestroyed()) return;
			this.InitializeView();
		}, message => {
			if(AlreadyDestroyed()) return;
			ShowMessageAndClose(message);
		});
	}

	private void InitializeView() {
		Util.DeleteAllChildren(this.loadingIconPos.transform);

		// Items are built only when there are cargoes, since GetCargos sets Cargos to null after
		// shipping.
		if(this.balloonModel.Cargos != null) this.GenerateCargoItems(this.balloonModel.Cargos);
		this.detailView.Initialize(this.balloonModel, this.isOwnBalloon, this.playerModel);
		this.detailView.onPackButtonTap = this.PackCargo;
		this.detailView.onHelpButtonTap = this.RequestHelp;
		this.detailView.onChangeButtonTap = this.ChangeCargo;
		this.detailView.UpdateView(null, this.IsAllPacked);

		if(this.isOwnBalloon) {
			this.showKingTrendButton.gameObject.SetActive(true);
			this.showRewardButton.gameObject.SetActive(true);

			this.balloonRewardDetail.gameObject.SetActive(true);

			this.isBalloonFever = EvtBalloon.Current.IsFever;
			this.balloonRewardDetail.InitializeView(this.balloonModel.reward);

			// After shipping, the reward panel is swapped for the "shipped" label.
			if(this.balloonModel.IsShippingEnd) {
				this.balloonRewardDetail.gameObject.SetActive(false);
				this.shipedLabel.enabled = true;
			} else {
				this.shipedLabel.enabled = false;
			}

		} else {
			this.showKingTrendButton.gameObject.SetActive(false);
			this.showRewardButton.gameObject.SetActive(false);

			this.balloonRewardDetail.gameObject.SetActive(false);
		}
	}




	/// <summary>
	/// For the owner, a missing or old balloon is replaced by a newly created one. A balloon that
	/// has already shipped keeps its model but drops its cargoes. For a neighbor, a missing balloon
	/// is reported as a conflict instead. Errors reach onConflict only when it was given.
	/// </summary>
	private void GetCargos(int userId, Action onSuccess, Action<string> onConflict = null) {
		BalloonModel.Index(userId, b => {
			if(isOwnBalloon) {
				if(b == null || b.IsOld) {
					BalloonModel.Create(newBalloon =>  {
						balloonModel = newBalloon;
						onSuccess();
					}, message => {
						if(onConflict != null) onConflict(message);
					});
				} else {
					balloonModel = b;
					if(balloonModel.IsShippingEnd) {
						balloonModel.Cargos = null;
					}
					onSuccess();
				}
			} else {
				balloonModel = b;
				if(b == null) {
					if(onConflict != null) onConflict("気球がありません");
					return;
				}
				onSuccess();
			}

		}, message => {
			if(onConflict != null) onConflict(message);
		});
	}

	private void GenerateCargoItems(List<BalloonCargoModel> models) {
		// The old items and children are cleared first, so a reload after Refresh does not add a
		// second set.
		this.cargoItems.Clear();
		Util.DeleteAllChildren(this.grid.transform);
		foreach (BalloonCargoModel model in models){
			GameObject item = Util.InstantiateTo(this.grid.gameObject, this.cargoItemPrefab);
			CargoItem itemScr = item.GetComponent<CargoItem>();
			itemScr.onRemainingTimeConflict = ShowMessageAndClose;
			this.cargoItems.Add(itemScr);
			if(this.isOwnBalloon) {
				itemScr.Initialize(model, this.BaseDepth + 1);
			} else {
				itemScr.InitializeNeighbor(model, this.playerModel);
			}
			itemScr.onTap = this.OnSelectCargo;
		}
		this.grid.Reposition();
	}

	/// <summary>
	/// Needs a non-null selectingCargo.
	/// </summary>
	private void ResetSelecting() {
		this.selectingCargo.SetActiveSelectCursor(false);
		this.selectingCargo = null;
		this.detailView.UpdateView(null, this.IsAllPacked);
	}


	private void GainCargoReward(BalloonModel.Point point) {
		// Money is always added here. Exp and rank are applied directly only at home; away, pooled
		// icons are used.
		SingletonBehaviour<GameController>.Instance.User.Money += point.money;
		SingletonBehaviour<IconLauncher>.Instance.CreateHomingMoneyIcon(Vector3.zero, point.money);

		if(IngameController.IsHome) {
			SingletonBehaviour<IconLauncher>.Instance.CreateHomingBalloonPointIcon(Vector3.zero, point.balloonPoint);
			IngameController.Instance.IncreaseExp(point.expPoint, Vector3.zero, IconLauncher.IconType.Homing);
			IngameController.Instance.IncreaseRankPoint(point.rankPoint, Vector3.zero, IconLauncher.IconType.Homing);
		} else {
			SingletonBehaviour<IconLauncher>.Instance.CreateHomingNeighborBalloonPointIcon(Vector3.zero, point.balloonPoint);
			SingletonBehaviour<IconLauncher>.Instance.CreatePoolingRankIcon(Vector3.zero, point.rankPoint);
			SingletonBehaviour<IconLauncher>.Instance.CreatePoolingExpIcon(Vector3.zero, point.expPoint);
		}
	}

	/// <summary>
	/// Once the message is closed, an owner whose event has ended is taken to the reward page, and
	/// this view is removed. In any other case the whole base UI is closed.
	/// </summary>
	private void ShowMessageAndClose(string message) {
		var _dialog = ConfirmDialog.Generate (message, Localization.Get ("BalloonView.Popup.OK"), null, null, false);
		_dialog.OnDisappeared = () => {
			if (isOwnBalloon && EvtBalloon.Current.IsActive == false) {
				ShowReward ();
				navigation.RemoveUI (this);
			} else {
				navigation.BaseUI.Close ();
			}
		};

	}

	private void OpenButlerConflictDialog(string message) {
		ButlerConfirmDialog.GenerateDialog(message, "OK", null);
	}

	private void PackCargo() {
		BalloonCargoModel model = this.selectingCargo.Model;
		ItemModel itemModel = SingletonBehaviour<GameController>.Instance.Items.FindByMstID(model.MstItem.id);
		// If the player holds enough of the item, it is used; otherwise the crystal purchase
		// dialog is offered.
		if(itemModel.IsEnough(model.amount)) {
			this.PackByItem(itemModel);
		} else {
			this.PackByCrystal(itemModel);
		}
	}

	private void PackByItem(ItemModel itemModel) {
		BalloonCargoModel model = this.selectingCargo.Model;
		SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Transparent);
		model.Pack(IngameController.IsHome, point => {
			model.packedUserId = SingletonBehaviour<GameController>.Instance.User.id;
			model.packedUserName = SingletonBehaviour<GameController>.Instance.User.nickname;
			this.OnPackSuccess(point, itemModel);
			if(this.OnPack != null) this.OnPack(model);
		}, conflict => {
			this.OnPackConflict(conflict);
		});
	}

	private ShortageItemDialog shortageDialog;

	/// <summary>
	/// The shortage dialog receives the one item with the cargo's required amount. The crystal cost
	/// is charged through applyMethod only after the server accepts the alchemize pack.
	/// </summary>
	private void PackByCrystal(ItemModel itemModel) {
		BalloonCargoModel model = this.selectingCargo.Model;
		Dictionary<ItemModel, int> items = new Dictionary<ItemModel, int>();
		items.Add(itemModel, model.amount);
		if(this.shortageDialog == null) {
			this.shortageDialog = ShortageItemDialog.Generate(
				Localization.Get("CargoView.UseDiamondWindow.NoticeMessage"),
				Localization.Get("CargoView.UseDiamondWindow.OK"),
				Localization.Get("CargoView.UseDiamondWindow.Cancel"), items, string.Empty);
			this.shortageDialog.onUseCrystal = applyMethod => {
				SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Transparent);
				model.AlchemizePack(IngameController.IsHome, point => {

					applyMethod(this.shortageDialog.NeedCrystalAmount, Vector3.zero);
					model.packedUserId = SingletonBehaviour<GameController>.Instance.User.id;
					model.packedUserName = SingletonBehaviour<GameController>.Instance.User.nickname;
					this.OnPackSuccess(point, itemModel);
					if(this.OnPack != null) this.OnPack(model);
				}, conflict => {
					this.OnPackConflict(conflict);
				});
			};
		}
	}

	private void OpenRefreshDialog() {
		if(this.balloonModel.IsResetedShipRemainCount && BalloonStorage.ShouldShowRefreshing(this.balloonModel)) {
			ConfirmDialog dialog = SingletonBehaviour<UIManager>.Instance.PresentUI<ConfirmDialog>("BalloonRefreshConfirmDialog");
			dialog.onOK = d => {
				SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
				this.balloonModel.Refresh(() => {
					SingletonBehaviour<UIManager>.Instance.Unlock();
					this.Initialize(this.onflightBalloon);
				}, message => {
					SingletonBehaviour<UIManager>.Instance.Unlock();
					ShowMessageAndClose(message);
				});
			};
			// The id is captured now, so the balloon is recorded whenever the dialog disappears,
			// whether the player confirmed or cancelled.
			var recordBalloonId = balloonModel.id.Value;
			dialog.OnDisappeared = () => {
				BalloonStorage.Record(recordBalloonId);
			};
		}
	}

	private void OnPackSuccess(BalloonModel.Point point, ItemModel item) {
		SingletonBehaviour<UIManager>.Instance.Unlock();
		// The held item is reduced by the cargo amount on both pack paths, before all items are
		// redrawn.
		item.DecreaseAmount(this.selectingCargo.Model.amount);
		this.selectingCargo.Model.PackedUserName = SingletonBehaviour<GameController>.Instance.User.nickname;
		this.GainCargoReward(point);
		for(int i = 0; i < this.cargoItems.Count; i++) {
			this.cargoItems[i].UpdateView();
		}
		this.ResetSelecting();
	}

	private void OnPackConflict(BalloonCargoModel.Conflict conflict) {
		SingletonBehaviour<UIManager>.Instance.Unlock();
		// A common conflict closes the screen. Any other conflict shows a message, refreshes the
		// selected item and clears the selection. An open shortage dialog is closed in both cases.
		if(conflict.IsCommon) {
			ShowMessageAndClose(conflict.message);
		} else {
			ConfirmDialog.Generate(conflict.message, Localization.Get("BalloonView.Popup.OK"), null, null, false);
			this.selectingCargo.UpdateView();
			this.ResetSelecting();
		}

		if(this.shortageDialog != null) this.shortageDialog.Close();
	}

	private void OnSelectCargo(CargoItem cargo) {
		if(this.selectingCargo != null) this.selectingCargo.SetActiveSelectCursor(false);
		this.selectingCargo = cargo;
		// The detail view gets false here because it is showing one cargo rather than the packed
		// summary.
		this.detailView.UpdateView(this.selectingCargo.Model, false);
	}

	public void OnShowKingTrendButton() {
		this.ShowKingTrend();
	}
	public void OnShowRewardButton(){

		this.ShowReward ();
	}


	private void RequestHelp(BalloonCargoModel.HelpType helpType) {
		BalloonCargoModel model = this.selectingCargo.Model;
		// Choosing the help type the cargo already has turns it off. For example, FriendHelp
		// tapped on a friend-help cargo sends NoHelp, which is never limited.
		if(model.helpType == helpType) {
			helpType = BalloonCargoModel.HelpType.NoHelp;
		}
		bool isHelpLimit = this.IsHelpLimit(helpType);
		if(isHelpLimit) {
			ConfirmDialog.Generate(Localization.Get("BalloonView.Popup.RequestHelpLimit"),
				Localization.Get("BalloonView.Popup.OK"), null, null, false);
		} else {
			SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Transparent);
			this.selectingCargo.Model.Help(helpType, () => {
				SingletonBehaviour<UIManager>.Instance.Unlock();
				this.selectingCargo.UpdateView();
				this.detailView.UpdateView(this.selectingCargo.Model, false);
			}, conflict => {
				SingletonBehaviour<UIManager>.Instance.Unlock();
				if(conflict.IsCommon) {
					ShowMessageAndClose(conflict.message);
				} else {
					ConfirmDialog.Generate(conflict.message, Localization.Get("BalloonView.Popup.OK"), null, null, false);
					this.selectingCargo.UpdateView();
					this.ResetSelecting();
				}
			});
		}
	}

	/// <summary>
	/// NoHelp and unknown types are never limited.
	/// </summary>
	private bool IsHelpLimit(BalloonCargoModel.HelpType help) {
		switch(help) {
		case BalloonCargoModel.HelpType.NoHelp: return false;
		case BalloonCargoModel.HelpType.FriendHelp: return this.IsFriendHelpLimit;
		case BalloonCargoModel.HelpType.GlobalHelp: return this.IsGlobalHelpLimit;
		default: return false;
		}
	}

	/// <summary>
	/// The view is created once and reused. It is added to the base UI and pushed on the navigation
	/// stack before Initialize is called.
	/// </summary>
	private void ShowKingTrend() {
		if(this.kingTrendView == null) {
			this.kingTrendView = SingletonBehaviour<UIManager>.Instance.GenerateUI<KingTrendView>("KingTrendView");
		}
		this.navigation.BaseUI.AddChild(this.kingTrendView);
		this.navigation.PushUI(this.kingTrendView, true);
		this.kingTrendView.Initialize();
	}

	private void ShowReward(){
		if(this.balloonRewardView == null) {
			this.balloonRewardView = SingletonBehaviour<UIManager>.Instance.GenerateUI<BalloonRewardView>("BalloonRewardView");
		}
		this.navigation.BaseUI.AddChild(this.balloonRewardView);
		this.navigation.PushUI(this.balloonRewardView, true);
		this.balloonRewardView.Initialize();
	}

	/// <summary>
	/// The balloon-point icon shows points times the fever multiplier, rounded up, plus the total
	/// king trend. For example, 15 points at ×1.5 gives 22.5, which rounds to 23, and a trend of 4
	/// makes 27. Decimal is used for the multiplication.
	/// </summary>
	private void GainBalloonReward() {
		BalloonModel.Point point = this.balloonModel.reward;
		SingletonBehaviour<GameController>.Instance.User.Money += point.money;
		SingletonBehaviour<IconLauncher>.Instance.CreateHomingMoneyIcon(Vector3.zero, point.money);

		var evt = EvtBalloon.Current;
		var feverMagnification = evt.IsFever ? evt.CurrentFever.magnification : 1f;

		SingletonBehaviour<IconLauncher>.Instance.CreateHomingBalloonPointIcon(Vector3.zero, (int)Math.Ceiling((decimal)point.balloonPoint * (decimal)feverMagnification) + evt.GetTotalKingTrend(SingletonBehaviour<FacilityManager>.Instance));
		IngameController.Instance.IncreaseExp(point.expPoint, Vector3.zero, IconLauncher.IconType.Homing);
		IngameController.Instance.IncreaseRankPoint(point.rankPoint, Vector3.zero, IconLauncher.IconType.Homing);
	}

	private void OnShippingButtonTap() {
		bool currentFever = EvtBalloon.Current.IsFever;
		this.balloonRewardDetail.UpdateFeverView(this.balloonModel.reward);

		// If fever began or ended since the view loaded, the stored state is updated and a message
		// is shown instead of shipping. A second tap then ships with the new state.
		if(!isBalloonFever) {
			if(currentFever) {
				this.isBalloonFever = true;
				this.OpenButlerConflictDialog(Localization.Get("BalloonView.Fever.Start.Messsage"));
				return;
			}
		}

		if(isBalloonFever && !currentFever) {
			this.isBalloonFever = false;
			this.OpenButlerConflictDialog(Localization.Get("BalloonView.Fever.End.Messsage"));
			return;
		}
		// The button is disabled before the request so it cannot be tapped twice.
		this.detailView.ShippingButtonActive(false);
		SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Transparent);
		this.balloonModel.Shipping(p => {
			SingletonBehaviour<UIManager>.Instance.Unlock();
			this.GainBalloonReward();
			if(this.onflightBalloon != null) this.onflightBalloon();
			// After a successful shipment the whole base UI closes.
			this.navigation.BaseUI.Close();
		}, str => {
			SingletonBehaviour<UIManager>.Instance.Unlock();
			ShowMessageAndClose(str);
		});
	}

	/// <summary>
	/// 積み荷を変える
	/// </summary>
	private void ChangeCargo() {
		// After the player confirms, Redraw replaces the selected cargo. Its remaining time is
		// rebuilt, the item is redrawn and the selection is cleared.
		ConfirmDialog dialog = ConfirmDialog.Generate("積荷を変更しますか？", "はい", "いいえ", null, false);
		dialog.onOK = d => {
			SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Transparent);
			this.selectingCargo.Model.Redraw(() => {
				SingletonBehaviour<UIManager>.Instance.Unlock();
				this.selectingCargo.GenerateRemainingTime();
				this.selectingCargo.UpdateView();
				this.ResetSelecting();
			}, message => {
				SingletonBehaviour<UIManager>.Instance.Unlock();
				ShowMessageAndClose(message);
			});
		};
	}

	public void OnBannerTap () {
		var evt = EvtBalloon.Current;
		// Opens the event's web page given in the event data.
		Application.OpenURL(evt.webUrl);
	}
}
