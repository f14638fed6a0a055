/*
 * Drives a workshop slot that produces costumes. CostumeUtilize checks that the slot is waiting,
 * that the recipe matches and that the workers have the skill. It then either starts production by
 * consuming the ingredients or, when an ingredient is short and a callback was given, opens a
 * shortage dialog. The dialog's crystal choice goes through OnOKButton into CostumeAlchemize,
 * which reads the recipe, avatar, color and callback that CostumeUtilize stored in the alchemize
 * fields, so those fields must be set before the dialog fires. Collect moves a finished costume
 * into the costume inventory and returns the slot to waiting, and InstantiateProduct shows the
 * product through the two Producing properties.
 */
using System;
using UnityEngine;

/// <summary>
/// 工房のスロット
/// </summary>
public class ApparelWorkshopSlot : FacilitySlot
{
	/// <summary>
	/// Color id stored when the shortage dialog opens, so that CostumeAlchemize can apply it later;
	/// the matching avatar, recipe and callback fields are set at the same moment.
	/// </summary>
	private int alchemizeMstCostumeColorId;

	/// <summary>
	/// Costume for the recipe's product, or null when this is not a workshop slot or no recipe is
	/// set.
	/// </summary>
	public MstCostume ProducingCostume
	{
		get
		{
			if (!IsWorkShopSlot)
			{
				return null;
			}

			if (facilitySlotModel.MstItemRecipe == null)
			{
				return null;
			}

			return MstCostume.FindByID(facilitySlotModel.MstItemRecipe.productId);
		}
	}

	public MstCostumeColor ProducingCostumeColor
	{
		get
		{
			if (!IsWorkShopSlot)
			{
				return null;
			}

			if (facilitySlotModel.MstItemRecipe == null)
			{
				return null;
			}

			MstCostumeColor mstCostumeColor;

			// Any exception from the lookup, such as a missing supplement or a color id with no
			// value, becomes a null result instead of propagating.
			try
			{
				mstCostumeColor = MstCostumeColor.FindByID(facilitySlotModel.supplement.mstCostumeColorId.Value);
			}
			catch
			{
				return null;
			}

			return mstCostumeColor;
		}
	}

	/// <summary>
	/// 作っているもの(開発中)のアイテム情報を更新する
	/// </summary>
	public bool CostumeUtilize(MstItemRecipe mstItemRecipe, AvatarModel avatar, int mstCostumeColorId, Action<bool> onUseCrystalOk)
	{
		// Returns false with no side effects unless the slot is waiting and the recipe is one this
		// slot accepts.
		if (!IsWating)
		{
			return false;
		}

		if (!IsRecipeMatch(mstItemRecipe)) 
		{
			return false;
		}

		// Skill is checked against the whole worker list from AvatarManager, not only the given
		// avatar; on failure a field message appears at the slot.
		if (!mstItemRecipe.isSkillOk (SingletonBehaviour<AvatarManager>.Instance.Workers)) 
		{
			SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(Localization.Get("ApparelWorkshopSlot.Skill.NotEnough"), transform.position);
				return false;
		}
		//可能なら開発を始める
		foreach (var ingredient in mstItemRecipe.ingredients)
		{
			// Every ingredient is checked before any is consumed, so a shortage leaves the
			// inventory untouched, and the first short ingredient ends the method.
			ItemModel itemModel = SingletonBehaviour<GameController>.Instance.Items.FindByMstID(ingredient.mstItemId);

			// Check Enough
			if (!itemModel.IsEnough(ingredient.amount))
			{
				// With a callback, the request is parked in the alchemize fields and a dialog is
				// shown. The method still returns false; production starts later only if the
				// player picks the crystal option, which calls CostumeAlchemize with the dialog's
				// needed crystal amount.
				if (onUseCrystalOk != null)
				{
					var dialog = ShortageItemDialog.Generate(Localization.Get("ShortageItemDialog.Notice"), Localization.Get("ApparelWorkshopSlot.UserCrystal.Yes"), Localization.Get("ApparelWorkshopSlot.UserCrystal.No"), mstItemRecipe, string.Empty);
					alchemizeMstCostumeColorId = mstCostumeColorId;
					alchemizeAvatar = avatar;
					alchemizeMstItemRecipe = mstItemRecipe;
					alchemizeButtonOk = onUseCrystalOk;

					dialog.onUseCrystal = (applyMethod) => OnOKButton(dialog.NeedCrystalAmount, applyMethod);
				}
				else
					SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(Localization.Get("ApparelWorkshopSlot.Material.NotEnough"), transform.position);

				return false;
			}
		}

		// From here production is committed: the recipe and a fresh supplement carrying the color
		// are written before the model's CostumeUtilize call.
		facilitySlotModel.MstItemRecipe = mstItemRecipe;

		facilitySlotModel.supplement = new Supplement();
		facilitySlotModel.supplement.mstCostumeColorId = mstCostumeColorId;

		//素材消耗
		status = ViewStatus.Utilizing;
		facilitySlotModel.CostumeUtilize(avatar, mstItemRecipe.id, mstCostumeColorId);
		// Consumption happens only after the loop above confirmed that each amount is available.
		foreach (var ingredient in mstItemRecipe.ingredients)
		{
			SingletonBehaviour<GameController>.Instance.Items.UseItem(ingredient.mstItemId, ingredient.amount);
		}

		// Timer, slot callbacks and then the facility notification, which plays the slot sound and
		// links the avatar.
		SetRemainingTimer();
		OnUtilize(mstItemRecipe, avatar);

		facility.OnUtilized(mstItemRecipe, avatar);

		return true;
	}

	/// <summary>
	/// Starts production from the request parked by CostumeUtilize; applyMethod receives
	/// needCrystal when the model's CostumeAlchemize completion callback runs.
	/// </summary>
	public void CostumeAlchemize(int needCrystal, Action<int, Vector3> applyMethod)
	{
		facilitySlotModel.MstItemRecipe = alchemizeMstItemRecipe;

		facilitySlotModel.supplement = new Supplement();
		facilitySlotModel.supplement.mstCostumeColorId = alchemizeMstCostumeColorId;

		//素材消耗
		status = ViewStatus.Utilizing;
		facilitySlotModel.CostumeAlchemize(alchemizeAvatar, alchemizeMstItemRecipe.id, alchemizeMstCostumeColorId, () =>
			{
				if (applyMethod != null)
					applyMethod(needCrystal, Vector3.zero);
			});

		var gameController = SingletonBehaviour<GameController>.Instance;
		var itemCollection = gameController.Items;

		// 錬金: 必要素材が存在する分だけ消費する 無い場合は0を消費する
		foreach (var ingredient in alchemizeMstItemRecipe.ingredients)
		{
			var itemModel = itemCollection.FindByMstID(ingredient.mstItemId);
			var nowHave = itemModel.amount;
			var needAmount = ingredient.amount;

			// Consumes the smaller of held and needed per ingredient: holding 3 of 5 uses 3 and
			// leaves 0, holding 7 of 5 uses 5.
			var useAmount = (nowHave > needAmount) ? needAmount : nowHave;
			itemCollection.UseItem(ingredient.mstItemId, useAmount);
		}

		SetRemainingTimer();
		OnUtilize(alchemizeMstItemRecipe, alchemizeAvatar);
		{
			// Passing false as the alchemize flag would let OnUtilized play slotSe, so the field
			// is blanked for the call and restored afterwards, which keeps the crystal path
			// silent.
			var cache = facility.slotSe;
			facility.slotSe = string.Empty;
			facility.OnUtilized(alchemizeMstItemRecipe, alchemizeAvatar, false);
			facility.slotSe = cache;
			if (alchemizeButtonOk != null)
				alchemizeButtonOk(true);
		}
	}

	/// <summary>
	/// 作成完了したものを回収する
	/// </summary>
	public override bool Collect()
	{
		// Nothing happens until the model reports completion; a full costume inventory shows a
		// notice and leaves the product in the slot.
		if (!facilitySlotModel.IsCompleted)
		{
			return false;
		}

		var recipe = facilitySlotModel.MstItemRecipe;

		var items = SingletonBehaviour<GameController>.Instance.CostumeInventory;
		if (!items.CanObtain(1)) {
			SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(Localization.Get("ApparelWorkshopSlot.InventoryMax"), transform.position, 2, SeType.Normal);
			return false;
		}

		//実績
		IngameController.Instance.Achieve(MstAchievement.Category.CollectRecipe, 1, facility.MstData.id);

		//ステータス上げる
		Vector3 pos = SingletonBehaviour<IconLauncher>.Instance.WorldToUIPoint(this.transform);
		// Exp and the homing costume icon both start from the slot's UI position computed just
		// above.
		IngameController.Instance.IncreaseExp(recipe.gainedExpPoint, pos, IconLauncher.IconType.Homing);

		MstCostume tmpItem = MstCostume.FindByID(recipe.productId);
		SingletonBehaviour<IconLauncher>.Instance.CreateHomingCostumeIcon(pos, tmpItem.id, facilitySlotModel.supplement.mstCostumeColorId.Value, 1);

		var inventory = SingletonBehaviour<GameController>.Instance.CostumeInventory;
		// The costume is added with the color stored in the supplement when production began.
		inventory.Add(tmpItem.id, facilitySlotModel.supplement.mstCostumeColorId.Value);


		// The slot returns to waiting before the model's Collect, which is given the facility
		// manager's slot request queue.
		status = ViewStatus.Waiting;
		facilitySlotModel.Collect( SingletonBehaviour<FacilityManager>.Instance.SlotRequestQue );

		OnCollected();

		facility.OnCollected();

		return true;
	}

	/// <summary>
	/// Only for a producing slot: builds a RemainingTime UI bound to the slot counter, routes
	/// crystal use to OnChopTime and parents the UI under root.
	/// </summary>
	public void ShowToolTipToApparel(GameObject root)
	{
		if (!IsUtilizing)
		{
			return;
		}

		remainingTime = SingletonBehaviour<UIManager>.Instance.GenerateUI<RemainingTime>("RemainingTime");
		remainingTime.Initialize(counter);
		remainingTime.OnCrystalUsed = OnChopTime;
		Util.Reparent(root, remainingTime.gameObject);
	}

	/// <summary>
	/// Target of the shortage dialog's crystal callback set up in CostumeUtilize.
	/// </summary>
	private void OnOKButton(int needCrystal, Action<int, Vector3> applyMethod)
	{
		CostumeAlchemize(needCrystal, applyMethod);
	}

	protected override void InstantiateProduct()
	{
		GameObject pos = facility.GetEmptyProductionPoint();

		// Without a free production point no product object is made, and product keeps its
		// previous value.
		if (pos == null)
		{
			return;
		}

		var prefab = SingletonBehaviour<SharedPrefab>.Instance.Find("FacilityProduct");
		GameObject obj = Util.InstantiateTo(pos, prefab);

		product = obj.GetComponent<FacilityProduct>();
		product.Initialize(ProducingCostume, ProducingCostumeColor, OrderInLayer, OnProductTapped);
	}
}
