/*
 * Tool checkbox on an avatar selection row. It keeps the toggle, the explorer's useTool flag and
 * the window's counter (through onCheckBox) in step, and it clears itself when the row is
 * deselected.
 */
using UnityEngine;
using System;

public class ExplorerSelectItem : MonoBehaviour 
{

    [SerializeField]
    GameObject checkIcon;

    [SerializeField]
    UIToggle checkIconToggle;

    [SerializeField]
    UI2DSprite useItemIcon;

    bool isUseItemCheck;
    FacilityModel.Explorer explorerModel;
    AvatarSelectItem selectItem;

    public Action<bool> onCheckBox;

    void Awake()
    {
    }


    public void Initialize(FacilityModel.Explorer explorerModel, Sprite useItemSprite)
    {
        this.explorerModel = explorerModel;
        this.selectItem = this.gameObject.GetComponent<AvatarSelectItem>();
        this.useItemIcon.sprite2D = useItemSprite;
    }


    public void OnSelectQuestAvatar(bool isSelect)
    {
        if (isSelect)
        {
        }
        else
        {
            // Unchecking goes through OnCheckBox so the window's tool count is lowered too.
            if (isUseItemCheck)
            {
                checkIconToggle.value = false;
                OnCheckBox();
            }
            isUseItemCheck = false;
        }
    }


    public void OnCheckBox()
    {
        if (isUseItemCheck)
        {
            isUseItemCheck = false;
        }
        else
        {
            // Checking an unselected row first tries to select it through the row's tap handler.
            if (!this.selectItem.IsSelect)
            {
                if (selectItem.onTap != null)
                    this.selectItem.onTap(this.selectItem);

                // If the selection was refused, e.g. because the team is full, the box stays
                // unchecked and nothing is reported.
                if (!this.selectItem.IsSelect)
                    return;
            }
            isUseItemCheck = true;
        }
        this.checkIconToggle.value = this.isUseItemCheck;
        // The explorer model carries the choice into the list the window hands on when the team is
        // decided.
        this.explorerModel.useTool = this.isUseItemCheck;

        if (this.onCheckBox != null)
            this.onCheckBox(isUseItemCheck);
    }
}
