/*
 * Runs one production slot of a UtilityFacility as a field object, keeping a view status in step
 * with its FacilitySlotModel. Initialize must come first, since every other member reads the model
 * or facility it binds; Start then resumes a running timer or shows a finished product. Utilize
 * checks the worker, skills and ingredients, queues the request through the FacilityManager's
 * SlotRequestQue, consumes ingredients and starts a RemainingCounter. If ingredients run short, a
 * ShortageItemDialog can lead to Alchemize instead. When the counter completes, the slot becomes
 * Completed and spawns a tappable product, and tapping that product runs Collect, which grants
 * rewards and returns the slot to Waiting.
 */
using System;
using UnityEngine;

public class FacilitySlot : FieldObject
{
	public enum ViewStatus
	{
		Waiting,
		Utilizing,
		Completed
	}

	/// <summary>
	/// Live timer for the current production; SetRemainingTimer stops and replaces it, so at most
	/// one counter per slot drives OnProgress and OnCompleted.
	/// </summary>
	protected RemainingCounter counter;

	protected FacilitySlotModel facilitySlotModel;

	protected UtilityFacility facility;

	/// <summary>
	/// View-side state, set locally by Utilize, Alchemize, OnCompleted and Collect as soon as each
	/// acts, independent of the model's own status.
	/// </summary>
	protected ViewStatus status;

	protected FacilityProduct product;

	protected RemainingTime remainingTime;

	protected UtilizingView utilizingView;

	public Action OnUtilizeSuccess;

	/// <summary>
	/// The three alchemize fields are saved by Utilize when it opens the shortage dialog and read
	/// later by Alchemize; they stay until the next shortage overwrites them.
	/// </summary>
	protected AvatarModel alchemizeAvatar;

	protected MstItemRecipe alchemizeMstItemRecipe;

	protected Action<bool> alchemizeButtonOk;

	/// <summary>
	/// Set by OnChopTime and cleared by OnCompleted; while set, OnCompleted skips model.Complete
	/// because the ChopTime callback already runs CompleteSuccess.
	/// </summary>
	private bool isChopTime;

	public bool IsWating
	{
		get
		{
			return status == ViewStatus.Waiting;
		}
	}

	public bool IsUtilizing
	{
		get
		{
			return status == ViewStatus.Utilizing;
		}
	}

	public bool IsCompleted
	{
		get
		{
			return status == ViewStatus.Completed;
		}
	}

	public int OrderInLayer
	{
		get
		{
			return facility.OrderInLayer;
		}
	}

	public UtilityFacility Facility
	{
		get
		{
			return facility;
		}
	}

	public RemainingCounter Counter
	{
		get
		{
			return counter;
		}
	}

	public GameTime? StartAt
	{
		get
		{
			return facilitySlotModel.startAt;
		}
	}

	public void Initialize(UtilityFacility facility, FacilitySlotModel facilitySlotModel)
	{
		this.facility = facility;
		this.facilitySlotModel = facilitySlotModel;
		InitializeStatus();
	}

	/// <summary>
	/// Model statuses outside these three cases leave the view status unchanged.
	/// </summary>
	public void InitializeStatus()
	{
		switch (facilitySlotModel.UtilizeStatus)
		{
		case FacilitySlotModel.Status.Utilizing:
			status = ViewStatus.Utilizing;
			break;
		case FacilitySlotModel.Status.Completed:
			status = ViewStatus.Completed;
			break;
		case FacilitySlotModel.Status.Waiting:
			status = ViewStatus.Waiting;
			break;
		}
	}

	/// <summary>
	/// A Waiting slot needs nothing here; only a running or finished production needs its timer or
	/// product restored.
	/// </summary>
	public virtual void Start()
	{
		switch (facilitySlotModel.UtilizeStatus)
		{
		case FacilitySlotModel.Status.Utilizing:
			SetRemainingTimer();
			break;
		case FacilitySlotModel.Status.Completed:
			InstantiateProduct();
			break;
		}
	}

	public bool IsWorkShopSlot
	{
		get
		{
			return facility.Category == FacilityCategory.Workshop;
		}
	}

	public MstItem ProducingItem
	{
		get
		{
			if (facilitySlotModel.MstItemRecipe != null)
			{
				return MstItem.FindByID(facilitySlotModel.MstItemRecipe.productId);
			}
			return null;
		}
	}

	/// <summary>
	/// A recipe with no facility id never matches: GetValueOrDefault gives 0, but HasValue is
	/// false. A recipe for facility id 5 matches only when facility.MstData.id is 5.
	/// </summary>
	protected bool IsRecipeMatch(MstItemRecipe recipe)
	{
		int? mstFacilityId = recipe.mstFacilityId;
		return mstFacilityId.GetValueOrDefault() == facility.MstData.id && mstFacilityId.HasValue;
	}

	/// <summary>
	/// Checks run in a fixed order and the first failure returns false. State or wrong-recipe
	/// failures are silent, while worker, skill and ingredient failures show a field notice. The
	/// skill check is made against all workers in AvatarManager, not only avatarModel.
	/// </summary>
	public virtual bool Utilize(MstItemRecipe mstItemRecipe, AvatarModel avatarModel, Action<bool> onUseCrystalOk)
	{
		if (!IsWating)
		{
			return false;
		}
		if (!IsRecipeMatch(mstItemRecipe))
		{
			return false;
		}
		if (!avatarModel.Workable)
		{
			SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage("働ける年齢ではありません.", base.transform.position);
			return false;
		}
		if (avatarModel.AvailableWorkload() <= 0)
		{
			SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage("体力がありません", base.transform.position);
			return false;
		}
		if (!mstItemRecipe.isSkillOk(SingletonBehaviour<AvatarManager>.Instance.Workers))
		{
			SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage("スキルが足りません", base.transform.position);
			return false;
		}
		// Stops at the first short ingredient, before anything is consumed. With a callback, the
		// dialog opens and the avatar, recipe and callback are stored for Alchemize; without one,
		// a notice is shown instead.
		foreach (MstItemRecipeIngredient ingredient in mstItemRecipe.ingredients)
		{
			ItemModel itemModel = SingletonBehaviour<GameController>.Instance.Items.FindByMstID(ingredient.mstItemId);
			if (!itemModel.IsEnough(ingredient.amount))
			{
				if (onUseCrystalOk != null)
				{
					ShortageItemDialog dialog = ShortageItemDialog.Generate(Localization.Get("ShortageItemDialog.Notice"), "使う", "やめておく", mstItemRecipe);
					alchemizeAvatar = avatarModel;
					alchemizeMstItemRecipe = mstItemRecipe;
					alchemizeButtonOk = onUseCrystalOk;
					// The delegate captures the dialog, so NeedCrystalAmount is read when the
					// player confirms, not when the dialog is built.
					dialog.onUseCrystal = delegate(Action<int, Vector3> applyMethod)
					{
						OnOKButton(dialog.NeedCrystalAmount, applyMethod);
					};
				}
				else
				{
					SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage("材料が足りません", base.transform.position);
				}
				return false;
			}
		}
		// The recipe goes on the model first so ProducingItem and Collect can read it later;
		// ingredients are consumed only after the request is queued.
		facilitySlotModel.MstItemRecipe = mstItemRecipe;
		status = ViewStatus.Utilizing;
		facilitySlotModel.Utilize(SingletonBehaviour<FacilityManager>.Instance.SlotRequestQue, avatarModel, mstItemRecipe.id, OnUtilizeSuccess);
		foreach (MstItemRecipeIngredient usedIngredient in mstItemRecipe.ingredients)
		{
			SingletonBehaviour<GameController>.Instance.Items.UseItem(usedIngredient.mstItemId, usedIngredient.amount);
		}
		// Reads startAt.Value and endAt.Value, so both must be set on the model by now or the
		// nullable access throws.
		SetRemainingTimer();
		OnUtilize(mstItemRecipe, avatarModel);
		facility.OnUtilized(mstItemRecipe, avatarModel, false);
		return true;
	}

	/// <summary>
	/// Crystal path: it consumes min(owned, required) of each ingredient. For example, owning 2 of
	/// an ingredient that needs 5 uses 2. applyMethod runs from the model's callback with
	/// Vector3.zero, OnUtilized is told true, and the stored button callback receives true.
	/// </summary>
	public void Alchemize(int needCrystal, Action<int, Vector3> applyMethod)
	{
		facilitySlotModel.MstItemRecipe = alchemizeMstItemRecipe;
		status = ViewStatus.Utilizing;
		facilitySlotModel.Alchemize(alchemizeAvatar, alchemizeMstItemRecipe.id, delegate
		{
			if (applyMethod != null)
			{
				applyMethod(needCrystal, Vector3.zero);
			}
		});
		ItemCollection items = SingletonBehaviour<GameController>.Instance.Items;
		foreach (MstItemRecipeIngredient ingredient in alchemizeMstItemRecipe.ingredients)
		{
			ItemModel itemModel = items.FindByMstID(ingredient.mstItemId);
			int ownedAmount = itemModel.amount;
			int requiredAmount = ingredient.amount;
			int useAmount = ownedAmount;
			if (useAmount > requiredAmount)
			{
				useAmount = requiredAmount;
			}
			items.UseItem(ingredient.mstItemId, useAmount);
		}
		SetRemainingTimer();
		OnUtilize(alchemizeMstItemRecipe, alchemizeAvatar);
		facility.OnUtilized(alchemizeMstItemRecipe, alchemizeAvatar, true);
		if (alchemizeButtonOk != null)
		{
			alchemizeButtonOk(true);
		}
	}

	private void OnOKButton(int needCrystal, Action<int, Vector3> applyMethod)
	{
		Alchemize(needCrystal, applyMethod);
	}

	public void SetRemainingTimer()
	{
		if (Counter != null)
		{
			RemainingTimeExecuter.StopTimer(Counter);
		}
		counter = new RemainingCounter();
		counter.Initialize(facilitySlotModel.startAt.Value, facilitySlotModel.endAt.Value);
		counter.OnProgress = OnProgress;
		counter.OnCompleted = OnCompleted;
		RemainingTimeExecuter.StartTimer(counter);
	}

	/// <summary>
	/// Gated on the model's IsCompleted, not on the view status. When storage cannot take the
	/// product, a notice names the barn for InBarn items and the silo for other items, and nothing
	/// changes.
	/// </summary>
	public virtual bool Collect()
	{
		if (!facilitySlotModel.IsCompleted)
		{
			return false;
		}
		MstItemRecipe mstItemRecipe = facilitySlotModel.MstItemRecipe;
		if (!SingletonBehaviour<GameController>.Instance.Items.CanObtain(mstItemRecipe.productId, mstItemRecipe.producedAmount))
		{
			if (mstItemRecipe.MstItem.stored == ItemStoreType.InBarn)
			{
				SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage("納屋の容量が一杯です", base.transform.position);
			}
			else
			{
				SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage("サイロの容量が一杯です", base.transform.position);
			}
			return false;
		}
		// Achievement, experience and the item with its homing icon are all granted before
		// model.Collect is queued.
		IngameController.Instance.Achieve(MstAchievement.Category.CollectRecipe, 1, facility.MstData.id);
		Vector3 startPoint = SingletonBehaviour<IconLauncher>.Instance.WorldToUIPoint(base.transform);
		IngameController.Instance.IncreaseExp(mstItemRecipe.gainedExpPoint, startPoint, IconLauncher.IconType.Homing);
		MstItem mstItem = MstItem.FindByID(mstItemRecipe.productId);
		IngameController.Instance.ObtainItemWithHomingIcon(mstItem, mstItemRecipe.producedAmount, startPoint);
		status = ViewStatus.Waiting;
		facilitySlotModel.Collect(SingletonBehaviour<FacilityManager>.Instance.SlotRequestQue);
		OnCollected();
		facility.OnCollected();
		return true;
	}

	protected virtual void OnUtilize(MstItemRecipe mstItemRecipe, AvatarModel avatarModel)
	{
	}

	protected virtual void OnProgress()
	{
	}

	/// <summary>
	/// Runs when the counter finishes; also hides any open timer tooltip, since a finished slot has
	/// no remaining time to show.
	/// </summary>
	protected virtual void OnCompleted()
	{
		status = ViewStatus.Completed;
		if (!isChopTime)
		{
			SlotRequestQue que = SingletonBehaviour<FacilityManager>.Instance.SlotRequestQue;
			facilitySlotModel.Complete(que, CompleteSuccess);
		}
		InstantiateProduct();
		HideToolTip();
		isChopTime = false;
	}

	/// <summary>
	/// Unity's overloaded equality makes this == null true once the component is destroyed, so a
	/// late model callback does nothing. Otherwise it marks the model completed, gives skill points
	/// to the facility's main avatar if there is one, and notifies the facility.
	/// </summary>
	private void CompleteSuccess()
	{
		if (this == null)
		{
			return;
		}
		facilitySlotModel.completed = true;
		AvatarModel avatarModel = ((!(facility.BelongMainAvatar != null)) ? null : facility.BelongMainAvatar.ModelData);
		if (avatarModel != null)
		{
			GainedSkillPoint(avatarModel);
		}
		facility.OnProduceCompleted();
	}

	/// <summary>
	/// Removes the spawned product so the next production can place its own.
	/// </summary>
	protected virtual void OnCollected()
	{
		if (product != null)
		{
			UnityEngine.Object.Destroy(product.gameObject);
			product = null;
		}
	}

	/// <summary>
	/// Writes z in local space, unlike the base version, which writes world position.
	/// </summary>
	protected override void SetZOrder(float order)
	{
		Vector3 localPosition = base.transform.localPosition;
		localPosition.z = order;
		base.transform.localPosition = localPosition;
	}

	/// <summary>
	/// Does not call the base, so tapping a slot never fires the animator's Tap trigger; the
	/// tooltip opens only at home while Utilizing.
	/// </summary>
	public override void OnTap(bool isHome)
	{
		if (isHome && IsUtilizing)
		{
			ShowToolTip();
		}
	}

	/// <summary>
	/// The guard keeps at most one of the two tooltips, UtilizingView or RemainingTime, open at
	/// once.
	/// </summary>
	public void ShowToolTip()
	{
		if (IsUtilizing && !(remainingTime != null) && !(utilizingView != null))
		{
			utilizingView = SingletonBehaviour<UIManager>.Instance.PresentUI<UtilizingView>("UtilizingView");
			AvatarModel modelData = ((!(facility.BelongMainAvatar != null)) ? null : facility.BelongMainAvatar.ModelData);
			utilizingView.Initialize(modelData, this, OnChopTime);
		}
	}

	/// <summary>
	/// Shares the slot's live counter, so the attached RemainingTime follows the same timer, and
	/// using crystals there goes to OnChopTime.
	/// </summary>
	public void ShowToolTipToManufacture(GameObject root)
	{
		if (IsUtilizing && !(remainingTime != null) && !(utilizingView != null))
		{
			remainingTime = SingletonBehaviour<UIManager>.Instance.GenerateUI<RemainingTime>("RemainingTime");
			remainingTime.Initialize(counter);
			remainingTime.OnCrystalUsed = OnChopTime;
			Util.Reparent(root, remainingTime.gameObject);
		}
	}

	public void HideToolTip()
	{
		if (remainingTime != null)
		{
			remainingTime.Close();
			remainingTime = null;
		}
		if (utilizingView != null)
		{
			utilizingView.Close();
			utilizingView = null;
		}
	}

	/// <summary>
	/// The model callback applies the crystal cost and runs CompleteSuccess itself; isChopTime then
	/// tells the counter's later OnCompleted not to request completion again.
	/// </summary>
	protected virtual void OnChopTime(int needCrystal, Action<int, Vector3> applyMethod)
	{
		facilitySlotModel.ChopTime(delegate
		{
			if (applyMethod != null)
			{
				applyMethod(needCrystal, Vector3.zero);
			}
			CompleteSuccess();
		});
		isChopTime = true;
	}

	/// <summary>
	/// With no empty production point, no product is created and product is left as it was. The
	/// product's tap handler is OnProductTapped, which collects.
	/// </summary>
	protected virtual void InstantiateProduct()
	{
		GameObject emptyProductionPoint = facility.GetEmptyProductionPoint();
		if (!(emptyProductionPoint == null))
		{
			Prefab prefab = SingletonBehaviour<SharedPrefab>.Instance.Find("FacilityProduct");
			GameObject gameObject = Util.InstantiateTo(emptyProductionPoint, prefab);
			product = gameObject.GetComponent<FacilityProduct>();
			product.Initialize(ProducingItem, OrderInLayer, OnProductTapped);
		}
	}

	public override void CloseAllRetainUI()
	{
		HideToolTip();
	}

	public void OnProductTapped(FacilityProduct product)
	{
		Collect();
	}

	/// <summary>
	/// Each missing master record logs a warning and grants nothing. Points come from the recipe's
	/// base value and the avatar's intelligence through Skill.GainedSkillPoint, and skillType.Value
	/// throws if the recipe has no skill type. A level-up posts a message and updates the avatar's
	/// skill record.
	/// </summary>
	private void GainedSkillPoint(AvatarModel avatar)
	{
		MstItemRecipe mstItemRecipe = facilitySlotModel.MstItemRecipe;
		if (mstItemRecipe == null)
		{
			Debug.LogWarning("MstItemRecipe is null!!!");
			return;
		}
		if (!mstItemRecipe.mstFacilityId.HasValue)
		{
			Debug.LogWarning("mstFacilityId is null!!!!");
			return;
		}
		int? mstFacilityId = mstItemRecipe.mstFacilityId;
		MstFacility mstFacility = MstFacility.FindByID(mstFacilityId.Value);
		if (mstFacility == null)
		{
			Debug.LogWarning("MstFacility is null!!!!!");
			return;
		}
		int gainedPoint = Skill.GainedSkillPoint(mstItemRecipe.gainedSkillPoint, avatar.ability.intelligence);
		Skill.Type skillType = mstItemRecipe.skillType.Value;
		bool isSkillUp = avatar.skill.SkillPointAddition(skillType, gainedPoint);
		if (isSkillUp)
		{
			string message = Localization.Format("SimpleMessage.SkillUp", avatar.name, Skill.GetName(skillType));
			SingletonBehaviour<SimpleMessageNoticer>.Instance.Add(message, avatar);
			avatar.UpdateSkillRecord();
		}
		Debug.Log("SkillPoint:" + gainedPoint + " AvatarName:" + avatar.name + " id:" + avatar.id);
	}

	/// <summary>
	/// Empty hooks for subclasses; MoveEnd below is the same.
	/// </summary>
	public virtual void MoveStart()
	{
	}

	public virtual void MoveEnd()
	{
	}
}
