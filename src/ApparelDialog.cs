/*
 * Runs the apparel workshop dialog for one avatar. Initialize places the tooltip and spawns the
 * avatar preview. It then fills the production strip with slot stocks and builds one pattern grid
 * per gender from the costumes the player holds patterns for, plus a princess entry when that
 * order is active. Tapping a pattern replaces that gender's grid with one item per color. Dragging
 * a color onto a stock starts production in the first waiting slot. costumeFlg records, per
 * gender, whether the color level is showing, and this drives the back button and the title
 * labels.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ApparelDialog : ToolTipUI {

	const int avatarDepth = 310;

	CostumeCollection costumes;
	UtilityFacility facility;

	AvatarModel avatar;

	List<CostumeStock> costumeStocks = new List<CostumeStock>();

	AvatarModel.Gender gender;

	/// <summary>
	/// Both entries are set to false in Initialize before UpdateGender reads them. An entry is true
	/// while that gender's grid shows colors rather than patterns.
	/// </summary>
	Dictionary<AvatarModel.Gender, bool> costumeFlg = new Dictionary<AvatarModel.Gender, bool>();

	List<FacilitySlot> slots;

	/// <summary>
	/// Holds the item being dragged so that Close can end the drag. It is cleared on release.
	/// </summary>
	ApparelWorkshopItem dragItem;

	[SerializeField]
	UILabel avatarPhysicalLabel;

	[SerializeField]
	GameObject NGUIAvatar;

	[SerializeField]
	UIScrollView maleScrollView;
	[SerializeField]
	UIScrollView femaleScrollView;

	[SerializeField]
	UIGrid produceGrid;

	[SerializeField]
	UIGrid maleGrid;
	[SerializeField]
	UIGrid femaleGrid;

	[SerializeField]
	UIToggle maleToggle;
	[SerializeField]
	UIToggle femaleToggle;

	[SerializeField]
	UIButton backButton;

	[SerializeField]
	GameObject dragRoot;

	[SerializeField]
	GameObject detailUIRoot;
	[SerializeField]
	GameObject detailUILeftPos;
	[SerializeField]
	GameObject detailUIRightPos;

	[SerializeField]
	UILabel patternTitleLabel;
	[SerializeField]
	UILabel costumeTitleLabel;

	[SerializeField]
	Prefab produceStockPrefab;

	[SerializeField]
	Prefab costumePatternPrefab;
	[SerializeField]
	Prefab workShopItemPrefab;
	[SerializeField]
	Prefab detailUIPrefab;

	public void Initialize(UtilityFacility facility, AvatarModel avatar,List<FacilitySlot> slots)
	{
		
		base.Initialize(facility.transform,facility.ToolTipPosition());

		costumes = GameController.Instance.CostumeInventory;
		this.facility = facility;

		this.avatar = avatar;
		this.slots = slots;

		IsPermittedCloseWhenUIOpen = false;

		costumeFlg[AvatarModel.Gender.Male] = false;
		costumeFlg[AvatarModel.Gender.Female] = false;

		//アバター生成
		var a = AvatarManager.Instance.AcquireNGUIAvatar(avatar,NGUIAvatar,avatarDepth);
		a.AnimationSync(avatar);
		//レストパワー更新
		UpdateAvatarPhysicalLabel();
		//性別
		UpdateGender();
		//ソート 
		maleGrid.onCustomSort = SortByAlphabeticDesc;
		femaleGrid.onCustomSort = SortByAlphabeticDesc;
		//担当しているサプライ
		StartCoroutine(InitializeProduce());

		// Each grid is cleared here, and cleared again inside its coroutine, which adds items one
		// frame later.
		InitializeGrid(AvatarModel.Gender.Male);
		InitializeGrid(AvatarModel.Gender.Female);
		//初期設定
		StartCoroutine("InitializeCostumeGrid",AvatarModel.Gender.Male);
		StartCoroutine("InitializeCostumeGrid",AvatarModel.Gender.Female);
	}

	/// <summary>
	/// 担当しているプロダクションの初期化
	/// </summary>
	/// <returns>The produce.</returns>
	public IEnumerator InitializeProduce()
	{
		costumeStocks.Clear();
		Util.DeleteAllChildren(produceGrid.transform);

		//Resetを反映
		yield return new WaitForSeconds(0f);

		//製作中の子だけ抜き出し
		var utilizingSlots = slots.FindAll(s=>s.IsUtilizing);
		//開始時刻の昇順にソート
		utilizingSlots.Sort(SlotSortComparison);
		// Stock objects get zero-padded sequence names, numbered first through the utilizing slots
		// and then through the waiting slots.
		var objNumber = 0;
		//はじめは製作中のスロットの情報を挿入
		foreach(var slot in utilizingSlots)
		{
			CreateSlot(slot,objNumber);
			objNumber++;
		}
		//製作者がいないスロットを獲得
		var emptySlots = slots.FindAll(s=>s.IsWating);
		//アバターの残り作業量
		int availableWorkload = avatar.AvailableWorkload();
		//wating状態のスロットの情報を挿入
		foreach(var slot in emptySlots)
		{
			if(availableWorkload <= 0)
				break;
			
			CreateSlot(slot,objNumber);
			objNumber++;
			availableWorkload--;
		}
		//再計算
		produceGrid.Reposition();
		//表示範囲を再計算
		CalcBounds();
	}
	/// <summary>
	/// 開始時刻で比較する
	/// </summary>
	/// <param name="slot1">Slot1.</param>
	/// <param name="slot2">Slot2.</param>
	int SlotSortComparison(FacilitySlot slot1, FacilitySlot slot2)
	{	
		// Sorts in ascending order of start time, so the production that started earliest is
		// listed first.
		if(slot1.StartAt < slot2.StartAt) return -1;
		else if(slot1.StartAt > slot2.StartAt) return 1;
		return 0;
	}

	/// <summary>
	/// スロット情報を製作中の場所に挿入
	/// </summary>
	/// <param name="slot">Slot.</param>
	/// <param name="objNumber">Object number.</param>
	void CreateSlot (FacilitySlot slot,int objNumber)
	{
		var obj = Util.InstantiateTo(produceGrid.gameObject,produceStockPrefab);
		obj.name = string.Format("{0:0000}",objNumber);

		var costumeStock = obj.GetComponent<CostumeStock>();
		costumeStock.Initialize(slot);

		costumeStocks.Add(costumeStock);
	}
		
	UIGrid CurrentGrid (AvatarModel.Gender gender)
	{
		if (gender == AvatarModel.Gender.Male) return maleGrid;
		else return femaleGrid;
	}
	UIScrollView CurrentScrollView (AvatarModel.Gender gender)
	{
		if (gender == AvatarModel.Gender.Male) return maleScrollView;
		else return femaleScrollView;
	}
	UIGrid InitializeGrid(AvatarModel.Gender gender)
	{
		var grid = CurrentGrid(gender);
		Util.DeleteAllChildren(grid.transform);
		return grid;
	}
	/// <summary>
	/// 所持している型紙から性別に合う服を返す
	/// </summary>
	/// <returns>The pattern.</returns>
	MstCostume[] DressPattern (AvatarModel.Gender gender)
	{
		List<MstCostume> dresses = new List<MstCostume>();
		foreach (var item in GameController.Instance.Items.WorkshopItems())
		{
			// Patterns with no units held are skipped. A pattern with no matching costume is
			// logged and left out.
			if(item.amount <= 0) continue;
			var costume = MstCostume.FindByPatternID(item.mstItemId);
			if(costume == null){
				Debug.Log("MstCostume null!");

			}
			if(costume != null && costume.gender == gender) dresses.Add(costume);
		}
		return dresses.ToArray();
	}
	void CreatePrincessItem (UIGrid grid)
	{
		var order = OrderBoardManager.Instance.GetPrincessOrder();
		// No entry is added unless a princess order exists and is enabled.
		if(order == null || !order.IsEnabled) return;

		var obj = Util.InstantiateTo(grid.gameObject,costumePatternPrefab);
		var item = obj.GetComponent<ApparelCostumePatternItem>();

		item.OnTaped = OnPrincessPattern;

		var patternItems = GameController.Instance.Items.WorkshopItems();
		// The entry is enabled when the player holds at least one unit of the pattern for any
		// product in the order.
		var existPattern = order.products.Exists(p => patternItems.Exists(i => i.amount > 0 && i.mstItemId == p.mstCostume.costumePatternId));

		item.InitializePrincess(existPattern);
			
		grid.AddChild(obj.transform);
		obj.name = "Princess";
		Util.Normalize(obj.transform);
	}

	/// <summary>
	/// Switches to the color level in the same way as OnDressPattern, but lists the order's
	/// products instead of one costume's colors.
	/// </summary>
	void OnPrincessPattern (MstCostume mst)
	{
		var order = OrderBoardManager.Instance.GetPrincessOrder();

		costumeFlg[gender] = true;
		backButton.gameObject.SetActive(true);

		UpdateTitleLabel();
		StartCoroutine("InitializePrincessColorGrid",order.products);
	}
	IEnumerator InitializeCostumeGrid (AvatarModel.Gender gender)
	{
		var grid = InitializeGrid(gender);
		var scrollView = CurrentScrollView(gender);

		yield return null;

		// Added before the patterns. The grid's comparer decides where it ends up.
		CreatePrincessItem(grid);

		//所持している型紙の服を取得
		foreach(var mst in DressPattern(gender))
		{
			//オブジェクト生成
			var obj = Util.InstantiateTo(grid.gameObject,costumePatternPrefab);
			//型紙アイテム設定
			var patternItem = obj.GetComponent<ApparelCostumePatternItem>();
			patternItem.Initialize(mst,facility);
			patternItem.OnTaped = OnDressPattern;
			patternItem.OnPressed = OnCostumePatternItemPress;

			grid.AddChild(obj.transform);
			obj.name = string.Format("{0:0000}",mst.id);
			Util.Normalize(obj.transform);
		}
		//再計算
		grid.repositionNow = true;
		//表示領域再計算
		scrollView.ResetPosition();
	}

	/// <summary>
	/// カラーグリッドの初期化
	/// </summary>
	/// <param name="mst">Mst.</param>
	IEnumerator InitializeColorGrid (MstCostume mst)
	{
		var grid = InitializeGrid(gender);
		var scrollView = CurrentScrollView(gender);
		//変更を反映
		yield return null;

		//mstのカラーのID一覧
		foreach(var color in mst.colors)
		{
			//所持している同じ服・同じ色のコスチューム
			var colorSeats = costumes.FindAll(c=>c.mstCostumeId == mst.id && c.mstCostumeColorId == color);

			//色ごとに用意したオブジェクトの生成
			var obj = Util.InstantiateTo(grid.gameObject,workShopItemPrefab);

			//コスチュームのアイコンやら生成スロットの設定
			var workItem = obj.GetComponent<ApparelWorkshopItem>();
			workItem.Initialize(mst,color,colorSeats.Count,facility);
			workItem.SetRequireAmountLabel(colorSeats.Count,1);
			workItem.CallbackDragDropStart = OnDragStart;
			workItem.CallbackDragDropRelease = OnDragDropRelease;
			workItem.CallbackStartProduce = OnStartProduce;
			workItem.onPressed = OnPressWorkItem;

			grid.AddChild(obj.transform);
			obj.name = string.Format("{0}",mst.id.ToString());
			Util.Normalize(obj.transform);
		}
		//再計算
		grid.repositionNow = true;
		//表示領域再計算
		scrollView.ResetPosition();
	}

	IEnumerator InitializePrincessColorGrid(List<PrincessOrderModel.PrincessOrderProduct> products)
	{
		var grid = InitializeGrid(gender);
		var scrollView = CurrentScrollView(gender);

		yield return null;

		int sortNumber = 0;

		foreach(var p in products)
		{
			var patternItems = GameController.Instance.Items.WorkshopItems();
			var existPattern = patternItems.Exists(i => i.amount > 0 && i.mstItemId == p.mstCostume.costumePatternId);

			// Products whose pattern the player does not hold are left out.
			if(!existPattern) continue;

			var mstColor = MstCostumeColor.FindByID(p.mstCostumeColorId);
			var cms = costumes.FindAll(c=>c.mstCostumeId == p.mstCostume.id && c.mstCostumeColorId == mstColor.id);
			var obj = Util.InstantiateTo(grid.gameObject,workShopItemPrefab);
			var workItem = obj.GetComponent<ApparelWorkshopItem>();

			workItem.Initialize(p.mstCostume,mstColor.id,cms.Count,facility);
			// The required amount comes from the order, so the label turns red while fewer are
			// owned, for example 1 owned against 3 required.
			workItem.SetRequireAmountLabel(cms.Count,p.amount);
			workItem.CallbackDragDropStart = OnDragStart;
			workItem.CallbackDragDropRelease = OnDragDropRelease;
			workItem.CallbackStartProduce = OnStartProduce;
			workItem.onPressed = OnPressWorkItem;

			grid.AddChild(obj.transform);
			// Names are unpadded sequence numbers, and the grid comparer compares them as strings.
			obj.name = string.Format("{0}",sortNumber.ToString());
			Util.Normalize(obj.transform);

			sortNumber++;
		}
		grid.repositionNow = true;
		scrollView.ResetPosition();
	}
		

	/// <summary>
	/// 服意匠UIを開く
	/// </summary>
	/// <param name="recipe">Recipe.</param>
	/// <param name="pos">Parent position.</param>
	void OpenDetailUI (MstItemRecipe recipe,GameObject pos)
	{
		var obj = Util.InstantiateTo(pos,detailUIPrefab);
		var detailUI = obj.GetComponent<ProduceDetailUI>();
		detailUI.Initialize(recipe,avatar);
	}
	/// <summary>
	/// 詳細UIを閉じる
	/// </summary>
	void CloseDetailUI()
	{
		Util.DeleteAllChildren(detailUIRoot.transform);
		Util.DeleteAllChildren(detailUILeftPos.transform);
		Util.DeleteAllChildren(detailUIRightPos.transform);
	}
	void UpdateAvatarPhysicalLabel()
	{
		var availableWorkload = 0;
		availableWorkload = avatar.AvailableWorkload();
		avatarPhysicalLabel.text = availableWorkload.ToString();
	}


	#region btn
	/// <summary>
	/// トグルから性別を決め，戻るボタンの表示を切り替える
	/// </summary>
	void UpdateGender ()
	{
		if (maleToggle.value) {
			gender = AvatarModel.Gender.Male;
			backButton.gameObject.SetActive(costumeFlg[gender]);
		}
		else if(femaleToggle.value) {
			gender = AvatarModel.Gender.Female;
			backButton.gameObject.SetActive(costumeFlg[gender]);
		}
		else gender = AvatarModel.Gender.Male;
	}
	public void OnGenderChange ()
	{
		UpdateGender();
		UpdateTitleLabel();
	}
	public void OnDragStart (ApparelWorkshopItem item)
	{
		dragItem = item;
		// Camera steering stays off for the whole drag. OnDragDropRelease turns it back on.
		IngameCamera.Instance.SetSteer(false);
		dragRoot.SetActive(true);
	}
	public void OnDragDropRelease (ApparelWorkshopItem item, GameObject surface)
	{
		dragItem = null;
		IngameCamera.Instance.SetSteer(true);
		// Repositioning puts the dropped item back into the grid layout.
		CurrentGrid(gender).Reposition();
		CloseDetailUI();
	}
	public void OnPressWorkItem (GameObject item)
	{	
		if(item != null){
			var recipe = item.GetComponent<ApparelWorkshopItem>().Recipe;
			// カメラから見た時左側にあるかどうか
			var pos = UIManager.WorldToScreenPoint(item.transform.position);
			var standardPos = UIManager.WorldToScreenPoint(detailUILeftPos.transform.position);
			// The detail panel is taken as 220 units wide, scaled by the left anchor. An item
			// within that span of the left anchor gets the panel on the right so the panel does
			// not cover it. For example, an anchor at x 100 with scale 1 and an item at x 250
			// gives 250 < 320, so the panel opens on the right.
			var width = 220f * detailUILeftPos.transform.localScale.x;

			if(pos.x < standardPos.x + width){
				OpenDetailUI(recipe,detailUIRightPos);
			}else{
				OpenDetailUI(recipe,detailUILeftPos);
			}
		}
		else CloseDetailUI();
	}
	public void OnDressPattern (MstCostume mst)
	{
		costumeFlg[gender] = true;
		backButton.gameObject.SetActive(true);

		UpdateTitleLabel();
		StartCoroutine("InitializeColorGrid",mst);
	}
	public void OnBackButton ()
	{
		// Returns the current gender's grid to the pattern list.
		costumeFlg[gender] = false;

		UpdateTitleLabel();
		backButton.gameObject.SetActive(false);
		StartCoroutine("InitializeCostumeGrid",gender);
	}
	void UpdateTitleLabel()
	{
		if(costumeFlg[gender])
		{
			patternTitleLabel.gameObject.SetActive(false);
			costumeTitleLabel.gameObject.SetActive(true);

		}
		else
		{
			patternTitleLabel.gameObject.SetActive(true);
			costumeTitleLabel.gameObject.SetActive(false);
		}
	}

	void OnCostumePatternItemPress (MstItemRecipe recipe)
	{
		if(recipe != null)
			OpenDetailUI(recipe,detailUIRoot);
		else 
			CloseDetailUI();
	}
	/// <summary>
	/// 服製作のサプライ稼働の処理
	/// 選んだ服を座席にドラッグしてリリースした時に通る
	/// </summary>
	/// <param name="recipe">Recipe.</param>
	/// <param name="mstCostumeColorId">Mst costume color identifier.</param>
	public void OnStartProduce (MstItemRecipe recipe,int mstCostumeColorId)
	{
		//待機状態の物を割り当て
		CostumeStock tmp = null;
		// Takes the first waiting stock in list order. InitializeProduce lists utilizing stocks
		// first, so this is the first waiting slot shown. Nothing happens when no stock is
		// waiting.
		foreach(var stock in costumeStocks)
		{
			if(stock.Slot.IsWating) {
				tmp = stock;
				break;
			}
		}
		if(tmp == null) return;
		//サプライ稼働
		//すぐに開始できなければダイヤ使用の確認後に開始する
		bool larges = tmp.Slot.CostumeUtilize(recipe,avatar,mstCostumeColorId,isUseDiamondOk=>{
			if(!AlreadyDestroyed())
			{
				if(isUseDiamondOk)
				{
					StartProduce(tmp);
				}
			}
		});
		if(larges) StartProduce(tmp);
	}

	void StartProduce (CostumeStock stock)
	{
		//ドロップする服の画像設定
		//画像ロードしてるから必要
		if(stock != null){
			stock.UpdateDropItemView();
		}
		//レストパワーの残量の変化を見る
		UpdateAvatarPhysicalLabel();
	}
	#endregion

	#region Comparison
	int SortByAlphabeticDesc (Transform a, Transform b)
	{
		return string.Compare(b.name, a.name);
	}
	#endregion

	public override void Close (bool animation)
	{
		// Ends any drag in progress before the dialog goes away.
		if(dragItem != null) dragItem.Release();
		base.Close (animation);
	}
}
