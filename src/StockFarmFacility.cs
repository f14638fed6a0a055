/*
 * Farm facility whose slots hold stock animals fed by a worker. A home tap collects the first
 * completed slot; otherwise, if a slot is waiting, it opens the worker picker or, when a main
 * avatar already belongs, the feed dialog listing this facility's recipes. Tutorial event tags
 * block taps, advance steps or point the indicator at the first slot. Back-facing placement
 * mirrors left and right on path vertex properties.
 */
using System.Collections.Generic;
using UnityEngine;

public class StockFarmFacility : UtilityFacility
{
	ItemChooseDialog itemChooseDialog;
	AvatarSelectWindow avatarSelectWindow;

	[SerializeField]
	private string otherTerritoryNothingSE = "se_common_open";

	/// <summary>
	/// Returns null when the base AddSlot fails; otherwise the new slot is moved to the given point
	/// and adjusts its drop position.
	/// </summary>
	public StockSlot AddSlot(Vector3 createPosition, bool isUsedCrystal, System.Action onSuccess)
	{
		var slot = (StockSlot)AddSlot(isUsedCrystal, onSuccess);
		if (slot == null)
		{
			return null;
		}

		slot.transform.position = createPosition;
		slot.AdjustDropPosition();

		return slot;
	}

	public override void Restore()
	{
		base.Restore();
		// Every slot here is treated as a StockSlot.
		foreach (var slot0 in facilitySlots)
		{
			StockSlot slot = (StockSlot)slot0;
			slot.RestorePosition();
		}
	}

	public override AvatarControl LinkAvatar(AvatarModel avatarModel, bool restore, float delaySeconds)
	{
		var control = base.LinkAvatar(avatarModel, restore, delaySeconds);
		// Assumes the base link returns a control; the animation is replaced with Feed.
		control.OverrideAnimation(SingletonBehaviour<AvatarManager>.Instance.FindAvatarAnimation("Feed"));
		return control;
	}

	public override void OnCollected()
	{
		base.OnCollected();
		if (SingletonBehaviour<TutorialManager>.Instance.InTutorial)
		{
			// Only the CollectEgg tutorial step is advanced by a collect.
			if (SingletonBehaviour<TutorialManager>.Instance.CurrentTutorial.eventTag == "CollectEgg")
			{
				SingletonBehaviour<TutorialManager>.Instance.CompleteOneStep();
			}
		}
	}

	public override void OnTap(bool isHome)
	{
		if (SingletonBehaviour<TutorialManager>.Instance.InTutorial)
		{
			// During the BuyChicken step all taps are ignored.
			if (SingletonBehaviour<TutorialManager>.Instance.CurrentTutorial.eventTag == "BuyChicken")
			{
				return;
			}
		}

		if (CheckOnTapTutorialTarget)
		{
			return;
		}

		// Base OnTap runs with the tap sound blanked so this method can choose the sound itself;
		// the saved value is put back straight after.
		string tempTapSE = facilityTapSE;
		facilityTapSE = string.Empty;
		base.OnTap(isHome);
		facilityTapSE = tempTapSE;

		// At home with no slots, only a notice is shown and no sound plays.
		if (isHome && this.SlotCount <= 0)
		{
			var message = Localization.Format("DoseNotHaveAnyAnimal", 
											  MstData.name, 
											  MstData.slotConfig.name);
			SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(message, GetCenterPoint());
			return;
		}

		if (this.SlotCount > 0)
		{
			PlayTapSE();
		}
		else if (!isHome && this.SlotCount <= 0)
		{
			facilityTapSE = otherTerritoryNothingSE;
			PlayTapSE();
		}

		//他の陣地が選ばれた時は、どっちみち処理しない
		if (!isHome)
		{
			return;
		}

		//収穫可能なスロットがあったら吸い込ませる
		foreach (var slot in facilitySlots)
		{
			if (slot.IsCompleted)
			{
				slot.Collect();
				return;
			}
		}

		if (IsExistWaitingSlot())
		{
			if (BelongMainAvatar == null)
			{
				OpenAvatarMenu();
			}
			else
			{
				OpenFeedDialog(BelongMainAvatar.ModelData);
			}
		}
		else
		{
			var message = Localization.Format("DoseNotHaveHungryAnimal", MstData.slotConfig.name);
			SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(message, GetCenterPoint());
		}
	}

	public override void OnAvatarTap(bool isHome)
	{
		this.OnTap(isHome);
	}

	/// <summary>
	/// A butler-owned facility only shows the handoff message. Otherwise workers that are workable,
	/// available and idle are listed, sorted for this facility and shown in a window presented only
	/// once.
	/// </summary>
	public void OpenAvatarMenu()
	{
		if (BelongMainAvatar != null && BelongMainAvatar.ModelData.IsButler)
		{
			ShowButlerHandoffMessage();
			return;
		}

		//仕事可能で、手の空いている作業員のリストを作成する
		List<AvatarModel> list = SingletonBehaviour<AvatarManager>.Instance.Workers.FindAll(a => a.Workable && a.IsAvailable && !a.IsWorking());
		if (list.Count == 0)
		{
			SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(Localization.Get("DoseNotHaveAnyWorkableAvatar"), GetCenterPoint());
			return;
		}

		// When a window already exists nothing new is presented.
		if (avatarSelectWindow == null)
		{
			list = AvatarCollection.SortAvatarListToWork(list, Model.Mst);

			avatarSelectWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarSelectWindow>("AvatarSelectWindow");
			avatarSelectWindow.openSe = string.Empty;
			avatarSelectWindow.ReceiveSettings(MstData.name, DisplayNumType.Vitality, list, MstData, 1);
			avatarSelectWindow.onDecide = OnAvatarSelectDialogDecide;
		}
	}

	void OnAvatarSelectDialogDecide(List<AvatarModel> list)
	{
		// Only the first chosen avatar is used.
		var avatar = list[0];
		this.OpenFeedDialog(avatar);
	}

	public void OpenFeedDialog(AvatarModel avatarModel)
	{
		if (BelongMainAvatar != null && BelongMainAvatar.ModelData.IsButler)
		{
			ShowButlerHandoffMessage();
			return;
		}

		// A new dialog is presented on each call and stored as toolTipUI.
		itemChooseDialog = SingletonBehaviour<UIManager>.Instance.PresentUI<ItemChooseDialog>("FeedDialog");

		var recipes = MstItemRecipe.FindAllRecipeByFacilityID(Model.mstFacilityId);

		itemChooseDialog.Initialize(this, recipes, avatarModel, base.transform, ToolTipPosition());

		toolTipUI = itemChooseDialog;
	}

	public override void CloseAllRetainUI()
	{
		foreach (var slot in facilitySlots)
		{
			slot.HideToolTip();
		}

		if (itemChooseDialog != null)
		{
			itemChooseDialog.Close(false);
		}
	}

	public void OnEnterTutorial(TutorialEvent e)
	{
		var tag = e.tutorial.eventTag;

		switch (tag)
		{
			case "FeedChicken":
			{
				// Everything except the first slot and this facility is locked, and the indicator
				// points at that slot.
				SingletonBehaviour<TutorialManager>.Instance.LockAllFieldObjectWithoutTarget(facilitySlots[0].gameObject, this.gameObject);
				SingletonBehaviour<TutorialManager>.Instance.PushFieldIndicator(facilitySlots[0].gameObject);
			}
			break;

			case "ShorteningOfTime":
			{
				// If the first slot is already done, the step completes at once.
				if (facilitySlots[0].IsCompleted)
				{
					SingletonBehaviour<TutorialManager>.Instance.CompleteOneStep();
				}
				else
				{
					SingletonBehaviour<TutorialManager>.Instance.LockAllFieldObjectWithoutTarget(facilitySlots[0].gameObject);
					SingletonBehaviour<TutorialManager>.Instance.PushFieldIndicator(facilitySlots[0].gameObject);
				}
			}
			break;
		}
	}

	public void OnExitTutorial(TutorialEvent e)
	{
	}

	/// <summary>
	/// Zero when there is no PathWithDirection component.
	/// </summary>
	public int GetVertexPropertyCount()
	{
		var path = GetComponent<PathWithDirection>();
		if (path == null)
		{
			return 0;
		}

		return path.Count;
	}

	public VertexProperty GetVertexProperty(int index)
	{
		// Needs the PathWithDirection component; back-facing swaps Left and Right, leaving any
		// other horizon unchanged.
		var path = GetComponent<PathWithDirection>();
		var prop = path.GetProperty(index);

		if (Direction == FacilityModel.Direction.Back)
		{
			if (prop.horizon == VertexProperty.Horizon.Left)
			{
				prop.horizon = VertexProperty.Horizon.Right;
			}
			else if (prop.horizon == VertexProperty.Horizon.Right)
			{
				prop.horizon = VertexProperty.Horizon.Left;
			}
		}

		return prop;
	}
}
