/*
 * Handles taps on an apparel facility. A tap at home first collects the first completed slot.
 * Otherwise it runs a tutorial hook and then opens the apparel dialog for the facility's main
 * avatar, or an avatar picker when there is none. The picker feeds its chosen avatar into the same
 * dialog, and the dialog is also stored as the tool tip UI. Linking an avatar starts a
 * manufacturing animation, and unlinking is skipped while any slot is still in use. When
 * production completes, an open dialog is refreshed if slots remain busy; otherwise all slot tool
 * tips are hidden.
 */
using UnityEngine;
using System.Collections.Generic;

public class ApparelFacility : UtilityFacility
{
    private AvatarSelectWindow avatarSelectWindow;
    private ApparelDialog apparelDialog;
    
    public override void OnTap(bool isHome)
    {
        base.OnTap(isHome);
        // Taps away from home get only the base handling.
        if (isHome == false) { return; }

        // 完成済みのスロットがあれば
        foreach (var slot in this.facilitySlots)
        {
            // At most one completed slot is collected per tap, and the return keeps the dialog
            // from also opening on that tap.
            if (slot.IsCompleted)
            {
                slot.Collect();
                return;
            }
        }

        // チュートリアル用施設タップ
        SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.WorkshopTap, () =>
        {
            // スロットをタップしたらアバター選択画面
            if (this.BelongMainAvatar == null)
            {
                // This runs inside the tutorial callback, so nothing opens until the hook calls
                // back; with no main avatar the player must pick one first.
                this.OpenAvatarMenu();
            }
            else
            {
                this.OpenApparelDialog(this.BelongMainAvatar.ModelData);
            }
        });
    }

    private void OpenAvatarMenu()
    {
        // Returns early while a picker reference is held, so a second picker is not opened over
        // it.
        if (this.avatarSelectWindow != null) { return; }

        // Candidates are workers that are workable, available and not already working; they are
        // then ordered using the facility's master data.
        List<AvatarModel> avatars = SingletonBehaviour<AvatarManager>.Instance.Workers.FindAll((a) => a.Workable && a.IsAvailable && a.IsWorking() == false);
        avatars = AvatarCollection.SortAvatarListToWork(avatars, this.Model.Mst);

        // With no candidates, a floating message appears at the facility's center instead of an
        // empty picker.
        if (avatars.Count == 0)
        {
            SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(Localization.Get("DoseNotHaveAnyWorkableAvatar"), this.GetCenterPoint(), 1000, SeType.Normal);
            return;
        }

        avatarSelectWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarSelectWindow>("AvatarSelectWindow");
        avatarSelectWindow.ReceiveSettings(this.MstData.name, DisplayNumType.Vitality, avatars, this.MstData, 1);
        // The picker's decision comes back through OnAvatarSelectDialogDecide, which opens the
        // same dialog as the main-avatar path.
        avatarSelectWindow.onDecide = this.OnAvatarSelectDialogDecide;
    }

    private void OnAvatarSelectDialogDecide(List<AvatarModel> list)
    {
        // Only the first entry of the decided list is used, so the list must hold at least one
        // avatar.
        var selected = list[0];
        this.OpenApparelDialog(selected);
    }

    private void OpenApparelDialog(AvatarModel avatar)
    {
        this.apparelDialog = SingletonBehaviour<UIManager>.Instance.PresentUI<ApparelDialog>("ApparelDialog");
        this.apparelDialog.Initialize(this, avatar, this.Slots);

        // The dialog is kept in toolTipUI, the field the facility uses for its tool tip.
        this.toolTipUI = this.apparelDialog;
    }

    public override AvatarControl LinkAvatar(AvatarModel avatarModel, bool restore, float delaySeconds = 0f)
    {
        AvatarControl avatar = base.LinkAvatar(avatarModel, restore, delaySeconds);
        // The base link result gets a manufacturing animation override before the facility's own
        // working animation starts.
        avatar.OverrideAnimation(SingletonBehaviour<AvatarManager>.Instance.FindAvatarAnimation("WorkingManufacturer"));
        this.StartWorkingAnimation();
        return avatar;
    }

    public override void UnlinkAvatar(AvatarControl avatar, float delaySeconds = 0f)
    {
        // While any slot model is still in use, the avatar stays linked and the working animation
        // keeps running.
        if (this.Model.IsExistUtilizingSlotModel) { return; }
        
        this.EndWorkingAnimation();
        base.UnlinkAvatar(avatar, delaySeconds);
    }

    public override void OnProduceCompleted()
    {
        // If slots are still busy, an open dialog reinitializes its production view as a
        // coroutine; otherwise all slot tool tips close. The base handler runs after either
        // branch.
        if (this.IsExistUtilizingSlot())
        {
            if (this.apparelDialog != null)
            {
                this.StartCoroutine(this.apparelDialog.InitializeProduce());
            }
        }
        else
        {
            this.CloseAllRetainUI();
        }

        base.OnProduceCompleted();
    }

    public override void CloseAllRetainUI()
    {
        foreach (var slot in this.facilitySlots)
        {
            slot.HideToolTip();
        }
    }

    public int GetVertexPropertyCount()
    {
        var path = this.GetComponent<PathWithDirection>();
        // Returns 0 when there is no PathWithDirection component, so callers looping up to this
        // count make no GetVertexProperty calls.
        if (path == null) { return 0; }

        return path.Count;
    }

    public VertexProperty GetVertexProperty(int index)
    {
        var path = this.GetComponent<PathWithDirection>();
        var property = path.GetProperty(index);

        // For a back-facing facility, the left and right sides of a vertex are swapped and other
        // horizon values pass through. For example, a Left vertex is returned as Right.
        if (this.Direction == FacilityModel.Direction.Back)
        {
            if (property.horizon == VertexProperty.Horizon.Left)
            {
                property.horizon = VertexProperty.Horizon.Right;
            }
            else if (property.horizon == VertexProperty.Horizon.Right)
            {
                property.horizon = VertexProperty.Horizon.Left;
            }
        }

        return property;
    }
}
