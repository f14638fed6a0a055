/*
 * Avatar picker for a gathering trip with up to five staff, each of whom can be flagged to take
 * one tool. Initialize clears every explorer's useTool, reads how many tools the player owns, sets
 * the tool icon by facility category and hands the avatars to the base window. GenerateItem then
 * ties each row's ExplorerSelectItem to its explorer and routes taps and checkbox changes back
 * here. OnDecideButtonTap passes the selected explorers on through onQuestDecide.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ExplorerSelectWindow : AvatarSelectWindow
{

    #region Tool
    [SerializeField]
    UI2DSprite useItemIcon;

    [SerializeField]
    UILabel useItemNumLebel;

    [SerializeField]
    Sprite hammer;
    [SerializeField]
    Sprite gun;
    [SerializeField]
    Sprite fishingRod;
    #endregion

    Sprite avatarUseItemIcon;

    List<FacilityModel.Explorer> explorerModels;

    int toolItemAmount;

    /// <summary>
    /// Running count of checked tool boxes, moved by 1 up or down by each row's checkbox callback.
    /// </summary>
    int useItemNum = 0;

    public Action<List<FacilityModel.Explorer>> onQuestDecide;

    public void Initialize(string title, List<FacilityModel.Explorer> sortedList, MstFacility mstFacility)
    {
        List<AvatarModel> list = new List<AvatarModel>();

        this.explorerModels = sortedList;

        foreach (var item in sortedList)
        {
            // Clears tool choices left over on the same explorer objects.
            item.useTool = false;

            list.Add(item.Avatar);
        }

        // 必要ツール
        int toolItemId = FacilityModel.Explorer.ToolItemId(mstFacility.id);
        ItemModel item2 = SingletonBehaviour<GameController>.Instance.Items.FindByMstID(toolItemId);

        this.toolItemAmount = item2.amount;

        switch (mstFacility.category)
        {
            case FacilityCategory.Mine:
                useItemIcon.sprite2D = hammer;
                break;

            case FacilityCategory.Mountain:
                useItemIcon.sprite2D = this.gun;
                break;

            case FacilityCategory.Sea:
                useItemIcon.sprite2D = this.fishingRod;
                break;
        }

        // The item's own image is stored for the rows; the fixed per-category sprite above is used
        // for the header icon.
        SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(item2.MstItem.imagePath, sprite =>
        {
            this.avatarUseItemIcon = sprite;
        });
        this.UpdateUseItemNumLevel();

        ReceiveSettings(title, DisplayNumType.Vitality, list, mstFacility, 5);

        this.SetMaxAvatar(5);
    }


    public override void Close(bool animation = true)
    {
        base.Close(animation);
    }


    protected override void GenerateItem()
    {
        base.GenerateItem();
        for (int i = 0; i < this.itemList.Count; i++)
        {
            AvatarSelectItem item = this.itemList[i];
            item.onTap = this.OnSelectAvatar;

            ExplorerSelectItem explorerItem = item.GetComponent<ExplorerSelectItem>();
            // Rows are matched to explorers by avatar reference.
            FacilityModel.Explorer explorerModel = this.explorerModels.Find(e => e.Avatar == item.avatar);
            explorerItem.Initialize(explorerModel, this.avatarUseItemIcon);
            explorerItem.onCheckBox = OnUseItemCheckBox;
        }
    }


    public void OnDecideButtonTap()
    {
        // No-op when nothing is selected.
        if (this.selectAvatars.Count <= 0)
            return;

        List<FacilityModel.Explorer> decided = new List<FacilityModel.Explorer>();

        foreach (var avatar in this.selectAvatars)
        {
            // The decided list follows the order of selectAvatars.
            FacilityModel.Explorer explorer = this.explorerModels.Find(e => e.Avatar == avatar);
            decided.Add(explorer);
        }

        if (this.onQuestDecide != null)
            this.onQuestDecide(decided);
    }


    public void OnSelectAvatar(AvatarSelectItem selectItem)
    {
        // At the limit a new avatar cannot be added, but a selected one can still be tapped off.
        if (this.IsSelectMax && !selectItem.IsSelect)
            return;

        base.TapItem(selectItem);

        ExplorerSelectItem item = selectItem.GetComponent<ExplorerSelectItem>();

        // After the base toggle, a row that has just been deselected has its tool box cleared.
        bool IsItemCheck = selectItem.IsSelect;
        if (IsItemCheck)
        {
            item.OnSelectQuestAvatar(true);
        }
        else
        {
            item.OnSelectQuestAvatar(false);
        }
    }


    public void OnUseItemCheckBox(bool enabled)
    {
        this.useItemNum += enabled ? 1 : -1;
        this.UpdateUseItemNumLevel();
    }


    void UpdateUseItemNumLevel()
    {
        string overText = string.Empty;

        // Red when more tools are checked than owned; e.g. 3 checked with 2 owned gives "[000000]…
        // [FF0000]3[000000]/2個".
        if (this.useItemNum > this.toolItemAmount)
            overText = "[FF0000]";

        this.useItemNumLebel.text = "[000000]… " + overText + this.useItemNum + "[000000]/" + this.toolItemAmount + "個";
    }
}
