/*
 * Sets up the lock overlay on an order board slot that is not yet open, showing either the rank
 * that unlocks it or a crystal button that expands the board. Initialize picks the mode. A
 * confirmed purchase goes through OnExpand, which calls OrderModel.Expand and then passes the new
 * order to onUnlock.
 */
using System;
using UnityEngine;

public class OrderItemLockView : MonoBehaviour
{
    public enum UnlockType { Rankup, Crystal }

    [SerializeField]
    Prefab supplementButtonPrefab;

    [SerializeField]
    GameObject buttonPos;

    [SerializeField]
    GameObject rankIcon;

    [SerializeField]
    UILabel rankLabel;

    /// <summary>
    /// Slot number, used both to look up its unlock rank and to expand that slot.
    /// </summary>
    int orderNumber;

    public Action<OrderModel> onUnlock;

    public void Initialize(int orderNumber, UnlockType type)
    {
        this.orderNumber = orderNumber;

        // During the tutorial only the slot number is stored; neither the rank icon nor the button
        // is set up.
        if (SingletonBehaviour<TutorialManager>.Instance.InTutorial)
        {
            return;
        }

        switch (type)
        {
            case UnlockType.Rankup:
                InitForRankUnlock();
                break;
            case UnlockType.Crystal:
                InitForCrystalUnlock();
                break;
        }
    }

    void InitForCrystalUnlock()
    {
        buttonPos.SetActive(true);
        rankIcon.SetActive(false);

        // Stays 0 when there is no next expansion; otherwise the price is the first ingredient's
        // amount.
        int needCrystal = 0;
        MstFacilityExpansion nextExpansion = SingletonBehaviour<GameController>.Instance.Facilities.OrderBoard.NextExpansion;
        if (nextExpansion != null)
        {
            needCrystal = nextExpansion.Ingredients[0].amount;
        }

        UseDiamondButton useDiamondButtonObj = GenerateSupplementButton();
        useDiamondButtonObj.Initialize(needCrystal);
        useDiamondButtonObj.okOnClickListener = OnExpand;
    }

    void InitForRankUnlock()
    {
        rankIcon.SetActive(true);
        buttonPos.SetActive(false);

        var rank = MstRankupActivation.OrderBoardUnlockRank(orderNumber);
        // A null rank shows the localized unknown text instead of a rank name.
        if (rank == null)
        {
            rankLabel.text = Localization.Get("OrderBoard.Unlock.Unknown");
        }
        else
        {
            rankLabel.text = MstRank.GetCategoryName(rank.Value);
        }
    }

    UseDiamondButton GenerateSupplementButton()
    {
        GameObject buttonObj = Util.InstantiateTo(buttonPos, supplementButtonPrefab);
        UseDiamondButton button = buttonObj.GetComponent<UseDiamondButton>();
        button.dialogMessage = Localization.Get("OrderBoard.UseDiamondWindow.ExpandOrder.Message");
        button.okButtonText = Localization.Get("OrderBoard.UseDiamondWindow.ExpandOrder.OK");
        button.cancelButtonText = Localization.Get("OrderBoard.UseDiamondWindow.ExpandOrder.Cancel");

        return button;
    }

    void OnExpand(int crystal, Action<int, Vector3> applyMethod)
    {
        OrderModel.Expand(orderNumber, delegate (OrderModel model)
        {
            // The crystal cost is applied before onUnlock receives the new order; both callbacks
            // are optional.
            if (applyMethod != null) applyMethod(crystal, Vector3.zero);
            if (onUnlock != null) onUnlock(model);
        });
    }
}
