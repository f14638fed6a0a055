/*
 * Facility base that owns a list of slot components, one per slot model, and connects them to
 * shared facility behavior. AddSlot appends a new model, starts its Create call and spawns its
 * component at once, while Restore spawns components for all existing models and relinks an avatar
 * if any slot is producing. Slots call back OnUtilized, OnProduceCompleted and OnCollected, which
 * play sounds and link or unlink the avatar. Moves hide the product display and are forwarded to
 * each slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// ユーティリティー施設
/// </summary>
public class UtilityFacility : FacilityBase
{
	[SerializeField]
	private ProductPosition productPosition;

	[SerializeField]
	private Prefab facilitySlotPrefab;

	/// <summary>
	/// Sound played on utilize; an empty string disables it, and ApparelWorkshopSlot blanks it
	/// briefly to silence crystal production.
	/// </summary>
	public string slotSe;

	public string collectionSe;

	protected ToolTipUI toolTipUI;


	protected List<FacilitySlot> facilitySlots = new List<FacilitySlot>();

	public int SlotCount
	{
		get
		{
			return facilitySlots.Count;
		}
	}

	public bool IsSlotMax
	{
		get
		{
			// Counts slot models, not spawned components, against the master maximum.
			return Model.slots.Count >= MstData.slotConfig.max;
		}
	}

	public List<FacilitySlot> Slots
	{
		get
		{
			return facilitySlots;
		}
	}

	public Prefab GetSlotPrefab()
	{
		return facilitySlotPrefab;
	}

	public override void Start()
	{
		base.Start();

		if (productPosition != null)
		{
			productPosition.ShowProduction(IsFront);
		} 
	}

	protected bool CheckOnTapTutorialTarget
	{
		get
		{
			// True while a tutorial runs whose target facility category differs from this
			// facility's.
			TutorialManager tm = SingletonBehaviour<TutorialManager>.Instance;

			return tm.InTutorial && MstData.category != tm.CurrentTutorial.target.facility;
		}
	}

	/// <summary>
	/// A slot can be added only while the count is below both the master maximum and the given
	/// workload; with a workload of 3, counts 0 to 2 pass and 3 fails.
	/// </summary>
	public bool CanAddSlot(int MaxFamilyWorkload)
	{

		if (IsSlotMax)
		{
			return false;
		}

		if (Model.slots.Count >= MaxFamilyWorkload)
		{
			return false;
		}

		return true;
	}

	public FacilitySlot AddSlot(bool isUsedCrystal, Action onSuccess)
	{
		if (IsSlotMax)
		{
			return null;
		}

		FacilitySlotModel slotmodel = new FacilitySlotModel();
		Model.slots.Add(slotmodel);

		// The model is added and the component spawned without waiting for Create to finish;
		// completion only triggers onSuccess.
		slotmodel.Create(Model.id.Value, isUsedCrystal, () => { if (onSuccess != null) { onSuccess(); } });

		return InstantiateSlot(slotmodel);
	}

	private FacilitySlot InstantiateSlot(FacilitySlotModel slot)
	{
		GameObject obj = Util.InstantiateTo(gameObject, facilitySlotPrefab);

		FacilitySlot facilitySlot = obj.GetComponent<FacilitySlot>();

		facilitySlot.Initialize(this, slot);

		facilitySlots.Add(facilitySlot);

		return facilitySlot;
	}

	public override void Restore()
	{
		if (Model == null)
		{
			return;
		}

		if (Model.slots == null)
		{
			return;
		}

		foreach (var slot in Model.slots)
		{
			InstantiateSlot(slot);
		}

		// The avatar to relink is the assigned one if it is still found, otherwise a handoff
		// butler.
		if (Model.IsExistUtilizingSlotModel)
		{
			AvatarModel avatarModel = null;
			if (Model.assignedAvatarId != null)
				avatarModel = SingletonBehaviour<AvatarManager>.Instance.FindModelByID(Model.assignedAvatarId.Value);

			if (avatarModel == null)
				avatarModel = GetHandoffButler();

			LinkAvatar(avatarModel, true, 0f);
		}
	}

	protected override void OnModelCreated()
	{
		Restore();
	}

	public virtual void OnUtilized(MstItemRecipe mstRecipe, AvatarModel avatarModel, bool alchemizeFlg = false)
	{
		// Sound is skipped when slotSe is empty or the alchemize flag is true.
		if(slotSe != string.Empty && alchemizeFlg == false)
		{
			SingletonBehaviour<SoundManager>.Instance.PlaySound(slotSe);
		}

		LinkAvatar(avatarModel, false, 0f);
	}

	public virtual void OnProduceCompleted()
	{
		// Returns while any slot model is still producing, so the avatar stays linked until the
		// last one finishes.
		if (Model.IsExistUtilizingSlotModel)
		{
			return;
		}

		if (toolTipUI != null)
		{
			toolTipUI.Close();
		}

		UnlinkAvatar(BelongMainAvatar);
	}

	public virtual void OnCollected()
	{
		if(collectionSe != string.Empty)
		{
			SingletonBehaviour<SoundManager>.Instance.PlaySound(collectionSe);
		}
	}

	public bool IsExistUtilizingSlot()
	{
		foreach (var slot in facilitySlots)
		{
			if (slot.IsUtilizing)
			{
				return true;
			}
		}

		return false;
	}

	public bool IsExistWaitingSlot()
	{
		foreach (var slot in facilitySlots)
		{
			if (slot.IsWating)
			{
				return true;
			}
		}

		return false;
	}


	public bool IsExistCompletedSlot()
	{
		foreach (var slot in facilitySlots)
		{
			if (slot.IsCompleted)
			{
				return true;
			}
		}

		return false;
	}

	public GameObject GetEmptyProductionPoint()
	{
		if (productPosition == null)
		{
			return null;
		}

		return productPosition.GetEmptyProductionPoint();
	}

	/// <summary>
	/// The product display is hidden before the base move and the slots' moves start.
	/// </summary>
	public override void MoveStart()
	{
		if (productPosition != null)
		{
			productPosition.HideProduction();
		}

		base.MoveStart();

		foreach (var slot in facilitySlots)
		{
			slot.MoveStart();
		}
	}

	/// <summary>
	/// Slots finish first, then the product display reappears, and base.MoveEnd runs last.
	/// </summary>
	public override void MoveEnd()
	{
		foreach (var slot in facilitySlots)
		{
			slot.MoveEnd();
		}

		if (productPosition != null)
		{
			productPosition.ShowProduction(IsFront);
		} 

		base.MoveEnd();
	}

	public void ShowButlerHandoffMessage()
	{
		ButlerMessagePopup.Generate("我々執事たちが\nお手伝いするのはここまでです",null,null);
	}
}
