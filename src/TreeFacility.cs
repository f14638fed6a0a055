/*
 * Runs a fruit tree that grows produce in its slots, can wither, and can be chopped down with a
 * tool item or with crystals, either at home or at a friend's place. Restore moves each slot onto
 * its fruit point and rebuilds the harvest effect. When the model is created, and again once every
 * slot has been collected, each slot restarts the first recipe of the facility. Chopping runs from
 * OnTap to the dialog, then to ChopDown and the item or crystal path, then to the model's success
 * or conflict callbacks. Those callbacks lead to rewards and the chop animation, or to a conflict
 * dialog followed by removal or a name plate. At home, tapping a felled tree collects it.
 */
using UnityEngine;
using System;

#pragma warning disable 0109
#pragma warning disable 0219
#pragma warning disable 0618
public class TreeFacility : UtilityFacility {
	[SerializeField]
	private Transform slotOriginPoint; // 果物エフェクト発生源
	[SerializeField]
	private Transform[] slotPoints; // 実のなる場所
	[SerializeField]
	private Prefab deadWoodPrefab; // 枯れ枝

	/// <summary>
	/// Recreated under slotOriginPoint on each Restore, and active only while some slot is
	/// complete.
	/// </summary>
	private GameObject harvestEffect; // 収穫できる時にエフェクト

	// 木を伐採する時のエフェクト
	private GameObject cuttingEffect;

	// 伐採ダイアログ
	private DestructionDialog dialog;

	// 他プレイヤーの木を伐採する時に表示
	private FellerNamePlate plate;

	/// <summary>
	/// When left empty, PlayChopDownEffect plays no sound.
	/// </summary>
	public string treeCutSe = string.Empty;

	public override void OnTap(bool isHome){
		// A felled tree skips the base tap handling, so only the collect path below applies to it.
		if(!Model.IsFelled){
			base.OnTap(isHome);
		}
		if(!isHome){
			// Away from home, only a friend who is not watching continues; everyone else gets at
			// most the base tap.
			if(IngameController.IsWatcher || !IngameController.Instance.User.relationship.IsFriend){
				return;
			}
		}

		if(Model.IsFelled){
			if(isHome){
				CollectTree();
			}
			else{
				return;
			}
		}
		else if(Model.IsWithered){
			// The chop dialog opens in a supplementary tutorial callback. The tool item it holds
			// later decides between the item and crystal paths in ChopDown.
			TutorialManager.Instance.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.TreeWithered, () => {
				var item = GameController.Instance.Items.FindByMstID(Model.Drop.requiredMstItemId);

				dialog = DestructionDialog.Generate(gameObject, ToolTipPosition());
				dialog.SetToolItem(item);
				dialog.SetOnSelectListener(gameObject => {
					if(dialog != null){
						dialog.Close();
					}

					ChopDown(isHome, item);

					return false;
				});
			}, true);

			return;
		}

		// A neighbour tapping a living, unwithered tree stops here; the basket and tool tip are
		// home only.
		if(!isHome) return;

		if(IsExistCompletedSlot()){
			OpenBasketMenu();
		}
		else{
			OpenUtilizingView();
		}
	}

	public override void Start(){
		// Swaps in the dead wood before base.Start runs.
		if(Model.IsWithered){
			ChangeDeadTree();
		}

		base.Start();
	}

	public override void Restore(){
		base.Restore();
		SetSlotsPosition();
		SetSwingSlot();
		// Removes the previous effect so repeated Restore calls leave only one.
		if(harvestEffect != null){
			Destroy(harvestEffect.gameObject);
			harvestEffect = null;
		}
		harvestEffect = Util.InstantiateTo(slotOriginPoint.gameObject,SingletonBehaviour<SharedPrefab>.Instance.Find("EffectHarvest"));
		UpdateHarvestEffect();
	}

	/// <summary>
	/// 収穫がMAXまでいった
	/// </summary>
	public override void OnProduceCompleted(){
		base.OnProduceCompleted();
		UpdateHarvestEffect();
	}

	/// <summary>
	/// 収穫した
	/// </summary>
	public override void OnCollected(){
		base.OnCollected();
		// While any slot still holds produce, nothing changes. Once all are collected, the tree
		// either turns dead or restarts every slot.
		if(IsExistCompletedSlot()){
			return;
		}

		UpdateHarvestEffect();
		if(Model.IsWithered){
			ChangeDeadTree();
		}
		else{
			foreach(FacilitySlot slot in Slots){
				slot.Utilize(GetTreeItemRecipe(), null, null);
			}
		}
	}

	/// <summary>
	/// Finishes each running slot timer at once: its completion callback runs once, is cleared so
	/// it cannot fire again, and the timer is stopped. The model then ripens, and the crystal cost
	/// is applied through applyMethod.
	/// </summary>
	public void OnChopTime(int needCrystal, Action<int, Vector3> applyMethod){
		foreach(FacilitySlot slot in Slots){
			if(slot.Counter != null){
				slot.Counter.OnCompleted();
				slot.Counter.OnCompleted = null;
				RemainingTimeExecuter.StopTimer(slot.Counter);
			}
		}

		Model.ForceRipen(() => {
			applyMethod(needCrystal, Vector3.zero);
		});
	}

	/// <summary>
	/// 籠のメニューを開く
	/// </summary>
	void OpenBasketMenu(){
		var window = BasketDialog.Generate(gameObject, ToolTipPosition());
	}

	/// <summary>
	/// 使用UIを開く
	/// </summary>
	void OpenUtilizingView(){
		// Always opens the tool tip of the slot at index 3, so the tree needs at least four slots.
		Slots[3].ShowToolTip();
	}

	/// <summary>
	/// 収穫可能エフェクトを更新
	/// </summary>
	void UpdateHarvestEffect(){
		harvestEffect.SetActive(IsExistCompletedSlot());
	}

	/// <summary>
	/// 枯れた木に変更
	/// </summary>
	void ChangeDeadTree(){
		// 葉っぱ消して大枝を配置する
		foreach(Transform child in transform){
			child.gameObject.SetActive(false);
		}

		// The new dead wood is passed to ResetFacility00, and the order is updated after every
		// child has been hidden.
		var facility00 = Util.InstantiateTo(gameObject, deadWoodPrefab);
		ResetFacility00(facility00);
		UpdateOrders();
	}

	public override void CloseAllRetainUI(){
		base.CloseAllRetainUI();
		foreach(FacilitySlot slot in Slots){
			slot.CloseAllRetainUI();
		}
	}

	/// <summary>
	/// 植樹ツリーのもととなるレシピを返す
	/// </summary>
	public MstItemRecipe GetTreeItemRecipe(){
		var recipes = MstItemRecipe.FindAllRecipeByFacilityID(Model.mstFacilityId);

		// 現在のところは必ずアイテム一つ目を返す
		return recipes[0];
	}

	/// <summary>
	/// 機の場所をセットする
	/// </summary>
	void SetSlotsPosition(){
		// Slot i moves to slotPoints[i], so there must be at least as many points as slots.
		int counter = 0;
		foreach(FacilitySlot slot in Slots){
			slot.transform.parent = slotPoints[counter];
			slot.transform.localPosition = Vector3.zero;
			counter++;
		}
	}

	/// <summary>
	/// スロットの揺れ処理に追加
	/// </summary>
	void SetSwingSlot(){
		// Needs a SwingTree on the same object. Inactive renderers are included, so fruit that is
		// hidden now still swings once shown.
		var swing = gameObject.GetComponent<SwingTree>();
		foreach(var point in slotPoints){
			var renderers = point.GetComponentsInChildren<SpriteRenderer>(true);
			swing.AddRenderers(renderers);
		}
	}

	protected override void OnModelCreated(){
		base.OnModelCreated();
		foreach(FacilitySlot slot in Slots){
			slot.Utilize(GetTreeItemRecipe(), null, null);
		}
	}


	#region ChopDown

	/// <summary>
	/// 伐採成功時
	/// </summary>
	public void ChangeFelledTree(string fellerName){
		var success = CreatePlate(fellerName);
		if(!success){
			// 重複してプレートを表示しているので、押せないようにしておく
			return;
		}

		// 木のプレートを表示
		collider2D.enabled = true;

		if(cuttingEffect != null){
			Destroy(cuttingEffect);
		}

		// 木に伐採モーションを再生
		animeController.Animator.enabled = false;

		var model = Util.FindInChildren(transform, "facility00");
		var animator = model.gameObject.GetComponent<Animator>();
		animator.SetBool("Felling",true);
	}

	/// <summary>
	/// 広場で他のプレイヤーの伐採中の木に表示するプレートを生成
	/// </summary>
	/// <returns>true:生成した false:生成しなかった</returns>
	bool CreatePlate(string name){
		// Only one plate is ever created; any later call returns false and leaves the existing
		// plate.
		if(plate != null){
			return false;
		}

		plate = UIManager.Instance.GenerateUI<FellerNamePlate>("FellerNamePlate");
		plate.Initialize(gameObject,ToolTipPosition(), name);
		return true;
	}

	/// <summary>
	/// 伐採前の演出再生
	/// </summary>
	void PlayCuttingEffect(){
		// Taps are blocked during the effect until ChangeFelledTree or OnPlayedRemoveAnimation
		// turns the collider back on.
		collider2D.enabled = false;
		cuttingEffect = Util.InstantiateTo(gameObject,SingletonBehaviour<SharedPrefab>.Instance.Find("EffectCuttingTree"));
	}

	/// <summary>
	/// 伐採に失敗した場合のダイアログを表示
	/// </summary>
	void ShowConflictDialog(FacilityModel.ChopDownConflict conflict, Action onClose){
		var dialog = ButlerConfirmDialog.GenerateDialog(conflict.message,"OK", null);
		dialog.onOK = (d) => {
			onClose();
		};
	}

	void PlayChopDownEffect(){
		if(cuttingEffect != null){
			Destroy(cuttingEffect);
		}

		// 木に伐採モーションを再生
		animeController.Animator.enabled = false;

		var model = Util.FindInChildren(transform, "facility00");
		var animator = model.gameObject.GetComponent<Animator>();
		animator.SetBool("ChopDown",true);

		var animeControl = model.GetComponent<AnimationControl>();
		// With an AnimationControl on the model, removal waits for its onDestroyDeadTree event. At
		// home that destroys the tree; elsewhere it shows a plate with the player's own nickname.
		if(animeControl != null){
			animeControl.onDestroyDeadTree = OnPlayedRemoveAnimation;
		}
		else{
			// アニメーションイベントが設定されてないときは即削除
			OnPlayedRemoveAnimation();
		}
		if(treeCutSe != string.Empty) {
			SingletonBehaviour<SoundManager>.Instance.PlaySound(treeCutSe, SoundManager.Category.Se);
		}	
	}

	void OnPlayedRemoveAnimation(){
		if(IngameController.IsHome){
			Debug.LogWarning("Call Animation Event 'DestoryTree'");
			DestroyTree();
		}
		else{
			Debug.LogWarning("Call Animation Event 'CreatePlate'");
			collider2D.enabled = true;
			CreatePlate(GameController.Instance.User.nickname);
		}
	}

	#endregion

	#region ChopDown

	void ChopDown(bool isHome, ItemModel item){
		if(Model.IsFelled){
			return;
		}

		// Any tool in stock is used; with none, the cost is paid in crystals instead.
		if(item.amount > 0){
			ChopDownByItem(isHome, item);
		}
		else{
			ChopDownByCrystal(isHome, item);
		}
	}

	void ChopDownByItem(bool isHome, ItemModel item){
		PlayCuttingEffect();
		if(isHome){
			Model.ChopDown(
				() => {
					// The tool is only used up after the model reports success.
					item.DecreaseAmount(1);

				    OnChopDownSuccess();
				},
				(conflict) => {
				    OnChopDownConflict(conflict);
				}
			);
		}
		else{
			Model.NeighborChopDown(IngameController.HostPlayerId.Value,
			                       () =>
			                       {
			                       		item.DecreaseAmount(1);

			                       		OnNeighborChopDownSuccess();
			                       		// The achievement is counted on the item path only, not
			                       		// when crystals are spent.
			                       		IngameController.Instance.Achieve(MstAchievement.Category.NeighborTreeChopDown,1);
			                       },
			                       (conflict) =>
			                       {
			                       		OnNeighborChopDownConflict(conflict);
			                       });
		}
	}

	void ChopDownByCrystal(bool isHome, ItemModel item){
		// The crystal price comes from the config's obstacle remove cost.
		var needCrystal = Mst.Instance.mstConfig.prices.obstacleRemoveCost;
		var message = Localization.Get("Obstacle.UseDiamondWindow.Message");
		var window = UseDiamondWindow.Generate(
			message,
			needCrystal,
			Localization.Get("Obstacle.UseDiamondWindow.OK"),
			Localization.Get("Obstacle.UseDiamondWindow.Cancel"), Localization.Get("Obstacle.UseDiamondWindow.NoticeMessage"));

		// Runs only when the player confirms. Crystals are applied only in the model's success
		// callback, and on conflict the window is closed first.
		window.onUseCrystal = (Action<int,Vector3> applyMethod) => {
			PlayCuttingEffect();

			if(isHome){
				Model.AlchemizeChopDown(
					() => {
						applyMethod(needCrystal,Vector3.zero);

					    OnChopDownSuccess();
					},
					(conflict) => {
						window.Close();
						OnChopDownConflict(conflict);
					}
				);
			}
			else{
				Model.NeighborAlchemizeChopDown(IngameController.HostPlayerId.Value,
			                       () =>
			                       {
			                       		applyMethod(needCrystal,Vector3.zero);

			                       		OnNeighborChopDownSuccess();
			                       },
			                       (conflict) =>
			                       {
			                       		window.Close();
			                       		OnNeighborChopDownConflict(conflict);
			                       });
			}
		};
	}

	/// <summary>
	/// 伐採に成功した
	/// </summary>
	void OnChopDownSuccess(){
		RewardExp();
		RewardDropItem();
		PlayChopDownEffect();
	}

	/// <summary>
	/// 伐採に失敗した
	/// </summary>
	void OnChopDownConflict(FacilityModel.ChopDownConflict conflict){
		// After the dialog, the tree shows a plate with the nickname reported by the conflict.
		ShowConflictDialog(conflict, () => {
			ChangeFelledTree(conflict.nickname);
		});
	}

	/// <summary>
	/// 他人の家での伐採に成功した
	/// </summary>
	void OnNeighborChopDownSuccess(){
		ShowPoolingRankPoint();
		RewardDropItem();
		PlayChopDownEffect();
	}

	/// <summary>
	/// 他人の家での伐採に失敗した
	/// </summary>
	void OnNeighborChopDownConflict(FacilityModel.ChopDownConflict conflict){
		ShowConflictDialog(conflict, () => {
			var nickname = conflict.nickname;
			// An empty nickname removes the tree instead of showing a plate.
			if(nickname == string.Empty){
				DestroyTree();
			}
			else{
				ChangeFelledTree(conflict.nickname);
			}
		});
	}

	/// <summary>
	/// 伐採報酬(drop)を表示
	/// </summary>
	void RewardDropItem(){
		var drop = Model.Drop;
		var globalPoint = SingletonBehaviour<IconLauncher>.Instance.WorldToUIPoint(transform);
		// Grants at most one kind, checked in order: crystal, then money, then item. A drop with
		// none of them, or no drop, grants nothing.
		if(drop != null){
			if(drop.crystal != null){
				GameController.Instance.User.Crystal += (int)drop.crystal;
				SingletonBehaviour<IconLauncher>.Instance.CreateHomingCrystalIcon(globalPoint,(int)drop.crystal);
			}
			else if(drop.money != null){
				GameController.Instance.User.Money += (int)drop.money;
				SingletonBehaviour<IconLauncher>.Instance.CreateHomingMoneyIcon(globalPoint,(int)drop.money);
			}
			else if(drop.mstItemId != null){
				// Item drops always give the fixed DESTROY_GAIN_ITEM_AMOUNT.
				var amount = FacilityModel.DESTROY_GAIN_ITEM_AMOUNT;
				var item = MstItem.FindByID((int)drop.mstItemId);
				IngameController.Instance.ObtainItemWithHomingIcon(item,amount,globalPoint);
			}
		}
	}

	/// <summary>
	/// 伐採報酬(食材ポイント)を表示
	/// </summary>
	void RewardExp(){
		var globalPoint = SingletonBehaviour<IconLauncher>.Instance.WorldToUIPoint(transform);
		// Home chopping and collecting give a fixed experience amount; neighbour chopping gives
		// rank points instead.
		IngameController.Instance.IncreaseExp(FacilityModel.DESTROY_GAIN_EXP_POINT,globalPoint,IconLauncher.IconType.Homing);
	}

	/// <summary>
	/// 報酬(ランクポイント)を表示
	/// </summary>
	void ShowPoolingRankPoint(){
		var globalPoint = SingletonBehaviour<IconLauncher>.Instance.WorldToUIPoint(transform);
		SingletonBehaviour<IconLauncher>.Instance.CreatePoolingRankIcon(globalPoint,FacilityModel.DESTROY_GAIN_RANK_POINT);
	}

	/// <summary>
	/// 木を削除
	/// </summary>
	void DestroyTree(){
		collider2D.enabled = false;
		SingletonBehaviour<FacilityManager>.Instance.DestroyFacility(this);
	}



	#endregion

	#region Collect

	/// <summary>
	/// 木を回収した(圧縮の書の伐採完了と同じ)
	/// </summary>
	void CollectTree(){
		// 花火エフェクト
		var collectEffect = plate.CollectEffect;
		var model = Util.FindInChildren(transform, "facility00");
		// The effect is placed on the model only to take its position. It is then detached, so
		// removing the tree does not take it along, and it is destroyed after 5 seconds.
		var effect = Util.InstantiateTo(model.gameObject, collectEffect);
		effect.transform.parent = null;
		Destroy(effect, 5.0f);
		DestroyTree();
		Model.CollectTree(null);
		RewardExp();
		RewardDropItem();
	}

	#endregion

	/// <summary>
	/// アバターのロードバランスに利用するダミーメソッド
	/// </summary>
	public override AvatarControl LinkAvatar(AvatarModel avatarModel,bool restore, float delaySeconds = 0){
		return null;
	}

	/// <summary>
	/// 機領域からアバターが巣立つ
	/// </summary>
	public override void UnlinkAvatar(AvatarControl avatar, float delaySeconds = 0){
	}
}
