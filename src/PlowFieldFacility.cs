/*
 * Runs a plow field. Tapping a waiting field either shows a butler gift message, when a needed
 * seed is missing everywhere, or opens avatar selection followed by the seed menu. A static list
 * of groups lets one worker avatar serve several fields at once. LinkAvatar creates a group on the
 * first link and adds more fields after that. UnlinkAvatar releases the avatar only when its last
 * field is removed. Every instance shares the groups and the cached butler, and ClearGroup empties
 * the groups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 밭
/// </summary>
public class PlowFieldFacility : UtilityFacility
{
	/// <summary>
	/// Set while the seed dialog is open. It blocks a second dialog and is exposed through
	/// ItemChooseUI so a group can close it.
	/// </summary>
	private ItemChooseDialog itemChooseDialog;
	private AvatarSelectWindow avatarSelectWindow;

	// 집사 선물 메시지 팝업
	private ButlerGiftMessagePopup giftMessagePopup;

	// json serialize value
	[SerializeField] private GameObject selectCoverObject;
	[SerializeField] private GameObject remainTimeCoverObject;

	public ItemChooseDialog ItemChooseUI { get { return itemChooseDialog; } }

	/// <summary>
	/// Groups check this so that only one gift popup is shown across all fields.
	/// </summary>
	public bool IsOpenedGiftPopup { get { return (giftMessagePopup != null) ? true : false; } }

	/// <summary>
	/// Shared by every field. Once set, GetHandoffButler keeps returning this same model.
	/// </summary>
	private static AvatarModel restoreButler = null;

	// 연결된 모든 밭을 종류와 상관없이 관리
	private static List<PlowFieldGroup> groupList = new List<PlowFieldGroup>();

	/// <summary>
	/// Apart from this method, a group leaves the list only when UnlinkAvatar empties it.
	/// </summary>
	public static void ClearGroup()
	{
		groupList.Clear();
	}

	/// <summary>
	/// Both lookups return null when no group matches. This one compares the control reference, and
	/// the next compares the model id.
	/// </summary>
	private static PlowFieldGroup FindGroup(AvatarControl assignAvatar)
	{
		return groupList.Find(g => g.assignAvatar == assignAvatar);
	}
    private static PlowFieldGroup FindGroup(AvatarModel model)
    {
        return groupList.Find(g => g.assignAvatar.Id == model.id);
    }

    /// <summary>
    /// Always slot 0. CloseAllRetainUI checks SlotCount before using it.
    /// </summary>
    public FacilitySlot FacilitySlot
	{
		get
		{
			return facilitySlots[0];
		}
	}

	public override void Start()
	{
		base.Start();
		AnimeNone();
	}

	public override void OnTap(bool isHome)
	{
		base.OnTap(isHome);
		if (!isHome)
		{
			return;
		}

		// When this is true, all further tap handling stops.
		if (CheckOnTapTutorialTarget) { return; }

		// Menus open only for a waiting slot, but the tap is passed to the slot in every case.
		if (FacilitySlot.IsWating)
		{
			var isAppeareGiftPopup = ButlerGiftItem(MstItemRecipe.FindAllRecipeByFacilityID(Model.mstFacilityId));
			if(!isAppeareGiftPopup)
				OpenAvatarMenu();
		}
		FacilitySlot.OnTap(isHome);
	}
	
	/// <summary>
	/// Returns true at the first recipe whose seed is eligible, out of stock and not growing on any
	/// field. In that case a popup is created unless a group already has one open, and true is
	/// still returned, which keeps the avatar menu closed. Example: a base seed with amount 0 that
	/// no field is growing gives true. The recipes array must not be empty, because recipes[0] is
	/// read.
	/// </summary>
	private bool ButlerGiftItem(MstItemRecipe[] recipes)
	{
		var facilityList = FacilityManager.Instance.FindAllSlotModelByCategory(FacilityCategory.Field);
		bool isChecker = false;
		// A seed whose id equals the first recipe's product counts as the base item.
		int recipeProductId = recipes[0].productId;
        foreach (var recipe in recipes)
        {
            var ingredientItemId = recipe.ingredients[0].mstItemId;
            var ingredientItemModel = GameController.Instance.Items.FindByMstID(ingredientItemId);

            // 레벨보상받은 아이템 또는 기본 아이템이 아니면 PASS
            if (recipeProductId != ingredientItemId && !MstLevelupReward.CheckRewarded(IngameController.Instance.User.Level, ingredientItemId))
                continue;

			// A seed that is in stock needs no gift.
			if (ingredientItemModel.amount > 0)
				continue;

            bool findItem = false;
            foreach (var facility in facilityList)
            {
	            // A field that is already growing this seed counts as the seed being available.
	            var itemSlot = facility.MstItemRecipe;
	            if (itemSlot != null && itemSlot.MstItem.id == ingredientItemId)
	            {
		            findItem = true;
		            break;
	            }
            }

            if (findItem)
				continue;

			if (!findItem)
				isChecker = true;
			
			if(isChecker)
			{
				// 이미 선물메시지 팝업이 띄어져 있는지
				var cancelMessageGiftPopup = groupList.Exists(fg => fg.IsOpenedGiftMessagePopup());
				if (!cancelMessageGiftPopup)
				{
					var message = Localization.Get("ButlerGiftMessagePopup.Message");
					giftMessagePopup = ButlerGiftMessagePopup.Generate(message);
				}
				break;
			}
        }
		return isChecker;
	}

	/// <summary>
	/// These three methods keep the two covers exclusive: none shown, the selection cover, or the
	/// remaining time cover.
	/// </summary>
	private void AnimeNone()
	{
		selectCoverObject.SetActive(false);
		remainTimeCoverObject.SetActive(false);
	}

	private void AnimeSelected()
	{
		selectCoverObject.SetActive(true);
		remainTimeCoverObject.SetActive(false);
	}

	private void AnimeRemainTime()
	{
		selectCoverObject.SetActive(false);
		remainTimeCoverObject.SetActive(true);
	}

	public void OpenAvatarMenu()
	{
		// A field whose main avatar is a butler shows the handoff message instead of any menu.
		if (BelongMainAvatar != null && BelongMainAvatar.ModelData.IsButler)
		{
			ShowButlerHandoffMessage();
			return;
		}

		if (itemChooseDialog != null)
		{
			return;
		}

		// 자유로운 아바타 정보만 넘긴다.
		var models = new List<AvatarModel>();
		var fields = FacilityManager.Instance.FindAll<PlowFieldFacility>(f => f is PlowFieldFacility);
        foreach (var am in AvatarManager.Instance.Workers)
        {
            if (!am.Workable)
                continue;

            // A busy worker still qualifies if it is already the main avatar of some plow field,
            // so it can take on more fields.
            var bFindLink = fields.Exists(f => f.BelongMainAvatar != null && f.BelongMainAvatar.ModelData.id == am.id);
            if (am.IsBusy && !bFindLink)
                continue;

	        // Workers with no workload left are skipped, so an empty list produces the toast
	        // below.
	        if (am.AvailableWorkload() == 0)
		        continue;

            models.Add(am);
        }

		// 잔여 작업량이 있는 일꾼들이 없으면 토스트 메세지 띄우기
		if (models.Count == 0)
		{
			FieldMessageNoticer.Instance.NoticeMessage(Localization.Get("DoseNotHaveAnyWorkableAvatar"), GetCenterPoint());
			return;
		}

		if (avatarSelectWindow == null)
		{
			// The list is sorted for this facility's master data before it is shown. The window
			// then sends its choice to OnAvatarSelectDialogDecide.
			models = AvatarCollection.SortAvatarListToWork(models, Model.Mst);
			UIManager.Instance.PresentUI<AvatarSelectWindow>("AvatarSelectWindow", window =>
			{
				avatarSelectWindow = window;
				avatarSelectWindow.ReceiveSettings(MstData.name, DisplayNumType.Vitality, models, MstData);
				avatarSelectWindow.onDecide = OnAvatarSelectDialogDecide;
			});
		}
	}

	private void OnAvatarSelectDialogDecide(List<AvatarModel> list)
	{
		// Only the first selected avatar is used, so the list must not be empty.
		AvatarModel selectedAvatar = list[0];

		OpenSeedMenu(selectedAvatar, false);
	}

	private void OpenSeedMenu(AvatarModel avatarModel, bool targetAvatar)
	{
		if (BelongMainAvatar != null && BelongMainAvatar.ModelData.IsButler)
		{
			ShowButlerHandoffMessage();
			return;
		}

		Vector2 tooltipPosition = Vector2.zero;
		// When targetAvatar is true the tooltip uses a fixed offset of (0, 80). Otherwise it uses
		// ToolTipPosition.
		if (targetAvatar)
		{
			tooltipPosition = new Vector3(0, 80f);
		}
		else
		{
			tooltipPosition = ToolTipPosition();
		}

		itemChooseDialog = UIManager.Instance.PresentUI<ItemChooseDialog>("ItemChooseDialog");
		var recipes = MstItemRecipe.FindAllRecipeByFacilityID(Model.mstFacilityId);
		itemChooseDialog.Initialize(this, recipes, avatarModel, transform, tooltipPosition);
		AnimeSelected();
		// Opening the dialog shows the selection cover, and closing it hides both covers.
		itemChooseDialog.OnClose = ()=>{ AnimeNone(); };
	}

	/// <summary>
	/// Walks the square ring of half width distance around center, one loop per edge, starting at
	/// the middle of the left edge. For a distance of 1, the loops for the top, right and bottom
	/// edges each add two cells. The counterclockwise version below mirrors this order.
	/// </summary>
	private List<GridUV> GetClockwiseOrder(GridUV center, int distance)
	{
		GridUV left_top = center + new GridUV(-distance, -distance);
		GridUV left_bottom = center + new GridUV(-distance, distance);
		GridUV right_top = center + new GridUV(distance, distance);
		GridUV right_bottom = center + new GridUV(distance, -distance);


		List<GridUV> list = new List<GridUV>();
		float step = (left_top.v + left_bottom.v) / 2;
		//left -> top
		for (int i = 0; i <= (left_bottom.v - left_top.v + 1) / 2; ++i)
		{
			list.Add(new GridUV(left_top.u, step + i));
		}
		//top -> right
		for (int i = 1; i < right_top.u - left_bottom.u + 1; ++i)
		{
			list.Add(new GridUV(left_bottom.u + i, left_bottom.v));
		}
		//right -> bottom
		for (int i = 1; i < right_top.v - right_bottom.v + 1; ++i)
		{
			list.Add(new GridUV(right_top.u, right_top.v - i));
		}
		//bottom -> left
		for (int i = 1; i < right_bottom.u - left_top.u + 1; ++i)
		{
			list.Add(new GridUV(right_bottom.u - i, right_bottom.v));
		}
		//left
		for (int i = 1; i < (left_bottom.v - left_top.v + 1) / 2; ++i)
		{
			list.Add(new GridUV(left_top.u, left_top.v + i));
		}
		return list;
	}

	private List<GridUV> GetCounterclockwiseOrder(GridUV center, int distance)
	{
		GridUV left_top = center + new GridUV(-distance, -distance);
		GridUV left_bottom = center + new GridUV(-distance, distance);
		GridUV right_top = center + new GridUV(distance, distance);
		GridUV right_bottom = center + new GridUV(distance, -distance);

		List<GridUV> list = new List<GridUV>();
		float step = (left_top.v + left_bottom.v) / 2;
		//left -> top
		for (int i = 0; i < (left_bottom.v - left_top.v + 1) / 2; ++i)
		{
			list.Add(new GridUV(left_bottom.u, step - (i + 1)));
		}
		//top -> right
		for (int i = 1; i < right_bottom.u - left_top.u + 1; ++i)
		{
			list.Add(new GridUV(left_top.u + i, left_top.v));
		}
		//right -> bottom
		for (int i = 1; i < right_top.v - right_bottom.v + 1; ++i)
		{
			list.Add(new GridUV(right_bottom.u, right_bottom.v + i));
		}
		//bottom -> left
		for (int i = 1; i < right_top.u - left_bottom.u + 1; ++i)
		{
			list.Add(new GridUV(right_top.u - i, right_top.v));
		}
		//left
		for (int i = 1; i <= (left_bottom.v - left_top.v + 1) / 2; ++i)
		{
			list.Add(new GridUV(left_bottom.u, left_bottom.v - i));
		}
		return list;
	}

	/// <summary>
	/// Returns false for null, for no workload left, or when the avatar is attached to a facility
	/// that is not a field. An avatar already working another field still counts as free.
	/// </summary>
	public static bool IsFreeAvatar(AvatarModel avatar)
	{
		// 없으면 다시 고르기
		if (avatar == null)
		{
			return false;
		}

		if (avatar.AvailableWorkload() <= 0)
		{
			return false;
		}

		var control = AvatarManager.Instance.FindControlByID(avatar.id.Value);
		if (control != null && control.Facility != null && control.Facility.Category != FacilityCategory.Field)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// True only when the avatar is attached to a facility in the Field category.
	/// </summary>
	public static bool IsPlowFieldAvatar(AvatarControl avatar)
	{
		// 없으면 다시 고르기
		if (avatar == null)
		{
			return false;
		}

		if (avatar.Facility  == null)
		{
			return false;
		}

		if (avatar.Facility.Category != FacilityCategory.Field)
		{
			return false;
		}

		return true;
	}

	public override void CloseAllRetainUI()
	{
		// Slot UI is closed only when slots exist. The covers and the seed dialog are closed in
		// either case.
		if(SlotCount != 0)
			FacilitySlot.CloseAllRetainUI();

		AnimeNone();
		if (itemChooseDialog != null)
		{
			itemChooseDialog.Close(false);
		}
	}


	public override AvatarControl LinkAvatar(AvatarModel avatarModel, bool restore, float delaySeconds = 0f)
	{
		if (avatarModel == null)
		{
			return null;
		}

		// When the model has no group yet, a new control is created with the watering animation
		// and a new group is registered. When a group exists, no control is created and the return
		// value is this field's BelongMainAvatar as read before linking.
		var group = FindGroup(avatarModel);
		AvatarControl assignAvatar = BelongMainAvatar;

		if (group == null)
		{
			assignAvatar = base.LinkAvatar(avatarModel, restore, delaySeconds);
			assignAvatar.OverrideAnimation(AvatarManager.Instance.FindAvatarAnimation("Watering"));
			group = new PlowFieldGroup(assignAvatar);
			groupList.Add(group);
		}
		else if (restore == false)
		{
			// Restoring skips AssignWork, so loading saved links does not assign the work again.
			avatarModel.AssignWork();
		}
		// Replaces this field's avatar list with the group's avatar.
		group.Link(this);
	
		
		return assignAvatar;
	}



	public override void UnlinkAvatar(AvatarControl avatar,float delaySeconds = 0f)
	{
		// Does nothing for an avatar that is not on this field.
		if (!avatars.Contains(avatar))
		{
			return;
		}
		
		var group = FindGroup(avatar);
		if (group == null)
		{
			Debug.LogWarning("this avatar is not assigned to any fields.");
			return;
		}
		group.UnLink(this);
		// The avatar is released through the base class and its group dropped only after the
		// group's last field is removed.
		if (group.IsCompleted())
		{
			base.UnlinkAvatar(avatar, delaySeconds);
			groupList.Remove(group);
		}


	}

	protected override AvatarModel GetHandoffButler()
	{
		if (restoreButler == null)
		{
			restoreButler = base.GetHandoffButler();
		}
		return restoreButler;
	}

	public override Vector2 GetRestoreAvatarPosition(AvatarControl avatar)
	{
		return TerritorySettings.tileTop(GetEntranceTile(avatar));
	}

	/// <summary>
	/// Plays the slot sound unless it is empty or this is an alchemize call, then links the avatar
	/// as a new link rather than a restore.
	/// </summary>
	public override void OnUtilized(MstItemRecipe mstRecipe, AvatarModel avatarModel, bool alchemizeFlg = false)
	{
		if (slotSe != string.Empty && alchemizeFlg == false)
		{
			SoundManager.Instance.PlaySound(slotSe, 0);
		}
		LinkAvatar(avatarModel, false);
	}

	public override void OnCollected()
	{
		base.OnCollected();
	}

	/// <summary>
	/// 생산 완료.
	/// </summary>
	public override void OnProduceCompleted()
	{
		AnimeNone();
		AvatarControl avatar = BelongMainAvatar;
		if (!avatars.Contains(avatar))
		{
			return;
		}
		// The group is looked up before unlinking because UnlinkAvatar can remove it from the
		// list. When the group is now empty, the first field's dialog is closed and the UI is
		// unlocked during the FieldCollect tutorial.
		var group = FindGroup(avatar);
		UnlinkAvatar(BelongMainAvatar);
		if (group.IsCompleted())
		{
			if (group.firstField != null && group.firstField.ItemChooseUI != null)
			{
				group.firstField.ItemChooseUI.Close();
			}

			// 튜토리얼 밭 집사에 의한 재배 완료.
			if (TutorialManager.Instance.InTutorial && TutorialManager.Instance.CurrentTutorial.eventTag == "FieldCollect")
			{
				UIManager.Instance.Unlock();
			}
		}
	}

	/// <summary>
	/// Opens the seed menu only when no dialog is open, the avatar has workload left, and at least
	/// one recipe has enough seed, the required user level and a skilled worker. It stops at the
	/// first recipe that matches.
	/// </summary>
	public void AgainOpenChooseDialog(AvatarModel avatar)
	{
		if (itemChooseDialog != null)
		{
			return;
		}

		if (avatar.AvailableWorkload() == 0)
		{
			return;
		}

		MstItemRecipe[] recipes = MstItemRecipe.FindAllRecipeByFacilityID(Model.mstFacilityId);
		foreach (var mstRecipe in recipes)
		{
			var modelSeed = mstRecipe.ingredients[0];
			ItemModel itemSeed = GameController.Instance.Items.FindByMstID(modelSeed.mstItemId);
			var userLevelCheck = (GameController.Instance.User.Level >= mstRecipe.requiredLevel);
			var skillCheck = mstRecipe.isSkillOk(AvatarManager.Instance.Workers);
			var itemIsEnough = itemSeed.IsEnough(modelSeed.amount);

			if (itemIsEnough)
			{
				if (userLevelCheck)
				{
					if (skillCheck)
					{
						OpenSeedMenu(avatar, false);
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Holds one avatar control and the fields it serves in link order. firstField is set to
	/// fields[0] after each Link.
	/// </summary>
	private class PlowFieldGroup
	{
		public AvatarControl assignAvatar;
		public List<PlowFieldFacility> fields;
		public PlowFieldFacility firstField;

		public PlowFieldGroup(AvatarControl avatar)
		{
			this.assignAvatar = avatar;
			fields = new List<PlowFieldFacility>();
		}

		public void Link(PlowFieldFacility field)
		{
			field.avatars.Clear();
			field.avatars.Add(assignAvatar);
			fields.Add(field);
			// The avatar's facility is set only when it has none, so it stays on the earliest
			// linked field.
			if (assignAvatar.Facility == null)
			{
				assignAvatar.Facility = field;
			}
			firstField = fields[0];
		}

		public void UnLink(PlowFieldFacility field)
		{
			fields.Remove(field);
			// While fields remain, the avatar moves to the new first field and this field's avatar
			// list is cleared. When no fields remain, the caller releases the avatar. firstField
			// is not updated here.
			if (IsCompleted() == false)
			{
				assignAvatar.Facility = fields[0];
				field.avatars.Clear();
			}
		}

		public bool IsCompleted()
		{
			return fields.Count == 0;
		}
		
		public bool IsOpenedGiftMessagePopup()
		{
			return fields.Exists(f=>f.IsOpenedGiftPopup == true);
		}
	}
}
