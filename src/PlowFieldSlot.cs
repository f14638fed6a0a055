/*
 * Drives a plowed-field slot through planting, growth, harvest and the tutorial steps tied to
 * them. Planting records the recipe and puts in the crop's four stage sprites, chosen from its
 * item keyword. Every progress, completion and collection event then calls UpdateView, which shows
 * exactly one stage object, and UpdateOrders, which reapplies sorting. A flag is set false in
 * Utilize and true in the success callback. The field-collect tutorial waits on it before it
 * shortens the grow timer.
 */
using System;
using UnityEngine;

public class PlowFieldSlot : FacilitySlot
{
	public enum SeedType
	{
		Wheat = 0, // 小麦
		Corn = 1, // トウモロコシ
		Soybean = 2, // ダイズ
		SugarCane = 3, // サトウキビ
		Carrot = 4, // ニンジン
		Tomato = 5, // トマト
		Rice = 6, // 玄米
		Garlic = 7, // ニンニク
		Potato = 8, // ジャガイモ
		RedPepper = 9, // 赤唐辛子
		Strawberry = 10, // イチゴ
		Saffron = 11, // サフラン
		Cabbage = 12, // キャベツ
		Pumpkin = 13, // カボチャ
	}

	[Serializable]
	public class PlowFieldSlotSprites
	{
		public SeedType type;
		public Sprite seed;
		public Sprite growing;
		public Sprite green;
		public Sprite ripe;
	}

	[SerializeField]
	private GameObject[] deepObjects;
	[SerializeField]
	private GameObject[] middleObjects;

	[SerializeField]
	private GameObject[] viewLevels;

	[SerializeField]
	private PlowFieldSlotSprites[] slotSpriteList;

	SickleDialog sickleDialog;

	/// <summary>
	/// False from Utilize until OnUtilizeSuccess runs; WaitForTutorialProductComplete polls it
	/// every frame.
	/// </summary>
	bool isUtilizeSuccess = true;

	void Awake()
	{
		// Runs in Awake so the local z offsets are applied once, before Start and any UpdateOrders
		// call.
		InitializeLocalZOrder();
	}

	public override void Start()
	{
		base.Start();
		// The harvest effect is parented to the last view level, which UpdateView activates only
		// when the slot is completed, so the effect appears with the ripe crop.
		Util.InstantiateTo(viewLevels[viewLevels.Length - 1], SingletonBehaviour<SharedPrefab>.Instance.Find("EffectHarvest"));

		var recipe = facilitySlotModel.MstItemRecipe;
		if (recipe != null) {
			var item = recipe.MstItem;
			// SetViewSprite activates every level, so UpdateView must follow to hide all but one.
			SetViewSprite(item);
		}

		UpdateView();

		UpdateOrders();
	}

	public override void OnTap(bool isHome)
	{
		base.OnTap(isHome);

		if (!isHome) {
			return;
		}

		if (IsCompleted) {
			OpenSickleMenu();
		}
	}

	public override bool Utilize(MstItemRecipe mstItemRecipe, AvatarModel avatarModel, System.Action<bool> onUseDiamondOk)
	{
		isUtilizeSuccess = false;

		OnUtilizeSuccess = () => {
			isUtilizeSuccess = true;
			RecipeStorage.UpdateRecord(mstItemRecipe);
		};

		// The caller's onUseDiamondOk is not forwarded; the base receives null.
		return base.Utilize(mstItemRecipe, avatarModel, null);
	}

	protected override void OnUtilize(MstItemRecipe mstItemRecipe, AvatarModel avatarModel)
	{
		base.OnUtilize(mstItemRecipe, avatarModel);

		SingletonBehaviour<SoundManager>.Instance.PlaySound("se_farm_seed", 0);
		Util.InstantiateTo(gameObject, SingletonBehaviour<SharedPrefab>.Instance.Find("EffectSeed"));
		SetViewSprite(mstItemRecipe.MstItem);

		UpdateView();

		UpdateOrders();

		// tutorial event complete
		SingletonBehaviour<TutorialManager>.Instance.CompleteOneStep();
	}

	protected override void OnProgress()
	{
		base.OnProgress();

		UpdateView();

		UpdateOrders();
	}

	protected override void OnCompleted()
	{
		base.OnCompleted();

		UpdateView();

		UpdateOrders();
	}

	protected override void OnCollected()
	{
		base.OnCollected();

		// エフェクトを読み込む
		SingletonBehaviour<SoundManager>.Instance.PlaySound("se_farm_reap", 0);
		var eff = Util.InstantiateTo(gameObject, SingletonBehaviour<SharedPrefab>.Instance.Find("ReapWheat"));
		var wheat = eff.GetComponent<ReapWheatEffect>();
		// Index 3 holds the ripe sprite. GetComponentInChildren skips inactive objects by default,
		// so the level is briefly activated to read its sprite for the reap effect. It is then
		// hidden again before UpdateView.
		var notHiddenGameObject = viewLevels[3];
		notHiddenGameObject.SetActive(true);
		wheat.Initialize(notHiddenGameObject.GetComponentInChildren<SpriteRenderer>().sprite);
		notHiddenGameObject.SetActive(false);

		UpdateView();

		UpdateOrders();

		if (SingletonBehaviour<TutorialManager>.Instance.InTutorial &&
			SingletonBehaviour<TutorialManager>.Instance.CurrentTutorial.eventTag == "FieldCollect") {
			// tutorial event complete
			SingletonBehaviour<TutorialManager>.Instance.CompleteOneStep();
			// After the tutorial collect step the facility's 2D collider is turned off, so it no
			// longer receives hits.
			Facility.collider2D.enabled = false;
		}
	}

	void UpdateView()
	{
		// A value of -1 matches no index, so an idle slot shows no level. With four levels a rate
		// of 0.5 gives (int)(3*0.5)=1 and 0.99 gives 2. A rate of 1.0 or more is pinned to 2,
		// which leaves index 3 for the completed state.
		int only_number = -1;
		if (IsCompleted) {
			only_number = viewLevels.Length - 1;
		} else if (IsUtilizing) {
			var r = counter.ProgressRate();
			if (r >= 1.0f) {
				only_number = viewLevels.Length - 2;
			} else {
				only_number = (int)((float)(viewLevels.Length - 1) * 1.0f * r);
			}
		}
		for (int i = 0; i < viewLevels.Length; i++) {
			viewLevels[i].SetActive(only_number == i);
		}
	}

	void SetViewSprite(MstItem item)
	{
		// keywordから種の種類取得
		var seedType = GetSeedType(item.keyword);
		// Takes the first sprite set whose type matches the seed.
		var sprite = System.Array.Find(slotSpriteList, s => s.type == seedType);

		foreach (var levelObject in viewLevels) {
			levelObject.SetActive(true);
		}
		viewLevels[0].GetComponentInChildren<SpriteRenderer>().sprite = sprite.seed;
		viewLevels[1].GetComponentInChildren<SpriteRenderer>().sprite = sprite.growing;
		viewLevels[2].GetComponentInChildren<SpriteRenderer>().sprite = sprite.green;
		viewLevels[3].GetComponentInChildren<SpriteRenderer>().sprite = sprite.ripe;
	}

	SeedType GetSeedType(string keyword)
	{
		switch (keyword) {
			case "wheat":
				return SeedType.Wheat;
			case "corn":
				return SeedType.Corn;
			case "soybean":
				return SeedType.Soybean;
			case "sugar_cane":
				return SeedType.SugarCane;
			case "carrot":
				return SeedType.Carrot;
			case "tomato":
				return SeedType.Tomato;
			case "rice":
				return SeedType.Rice;
			case "garlic":
				return SeedType.Garlic;
			case "potato":
				return SeedType.Potato;
			case "red_pepper":
				return SeedType.RedPepper;
			case "strawberry":
				return SeedType.Strawberry;
			case "saffron":
				return SeedType.Saffron;
			case "cabbage":
				return SeedType.Cabbage;
			case "pumpkin":
				return SeedType.Pumpkin;
		}
		Debug.LogError(keyword);
		// An unrecognised keyword is logged and falls back to the wheat sprites.
		return SeedType.Wheat;
	}

	public void OpenSickleMenu()
	{
		// Keeps the dialog so CloseAllRetainUI can close it later.
		sickleDialog = SickleDialog.Generate(gameObject, facility.ToolTipPosition());
	}

	/// <summary>
	/// 親からのzOrderを使用しながら独自のzOrderを行えるようにします
	/// </summary>
	void InitializeLocalZOrder()
	{
		AddZOrder(deepObjects, 0.0f);
		AddZOrder(middleObjects, -50.0f);
	}

	void AddZOrder(GameObject[] objects, float zOrder)
	{
		// The resulting local z is clamped to the range -99 to 0. For example, a middle object at
		// z -60 would become -110 and is clamped to -99, while one at 0 becomes -50.
		float zOrderLow = -100.0f;
		float zOrderHigh = 0;
		foreach (var obj in objects) {
			var pos = obj.transform.localPosition;
			pos.z = Mathf.Clamp(pos.z + zOrder, zOrderLow + 1, zOrderHigh);
			obj.transform.localPosition = pos;
		}
	}

	protected override void UpdateOrders()
	{
		SetOrderInLayer(facility.OrderInLayer);
		SetZOrder(0.0f);
	}

	public override void CloseAllRetainUI()
	{
		base.CloseAllRetainUI();

		// 鎌UIを閉じる
		if (sickleDialog != null) {
			sickleDialog.Close(false);
		}
	}

	public void OnEnterTutorial(TutorialEvent e)
	{
		if (e.tutorial.eventTag == "FieldCollect") {
			// 小麦の在庫作成中はCoroutineとして処理待ちを行う
			if (counter != null && IsUtilizing) {
				// Started only while the slot is growing; the coroutine shortens the timer once
				// the planting request has succeeded.
				StartCoroutine("WaitForTutorialProductComplete");
			}
		}
	}

	System.Collections.IEnumerator WaitForTutorialProductComplete()
	{
		if (!isUtilizeSuccess) {
			// Blocks input with a transparent lock while the planting request is still pending.
			SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Transparent);
		}

		// 主に育成中はカウンターがnullなので、http通信終了後に検査できるようにループする
		while (!isUtilizeSuccess) {
			yield return null;
		}

		TutorialProductComplete();
		yield break;
	}

	void TutorialProductComplete()
	{
		// Relies on counter being set, which OnEnterTutorial checked before it started the
		// coroutine.
		counter.ExecuteShortenTime();
	}

	public void OnExitTutorial(TutorialEvent e)
	{
	}
}
