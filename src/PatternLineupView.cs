/*
 * Builds a scrollable grid of the slot machine event's prize patterns and marks each one obtained
 * or not from the model. A long press on a row opens a costume detail popup next to that row.
 * Release, drag or tap closes it. The list is built once, from the event data, when Initialize
 * runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class PatternLineupView : BaseUI
{
    [SerializeField]
    private Prefab itemPrefab;

    [SerializeField]
    private UIGrid grid;

    [SerializeField]
    private UIScrollView scrollView;

    [SerializeField]
    private UISprite areaBackground;

    private List<EvtSlotMachinePrize> slotPrizes;
    private CostumeColorPickerWithDetail costumeDetailUI;
    private SlotMachineModel model;

    // 在庫データを使って初期化する
    public void Initialize(SlotMachineModel model)
    {
        this.model = model;

        // With no slot machine event the grid stays empty.
        if (Evt.Instance.evtSlotMachine != null)
        {
            slotPrizes = new List<EvtSlotMachinePrize>(Evt.Instance.evtSlotMachine.evtSlotMachinePrizes);
            GenerateItems(slotPrizes);
        }
    }


    private void GenerateItems(List<EvtSlotMachinePrize> prizes)
    {
        // index counts only the prizes whose item was found. Names therefore stay consecutive: a
        // skipped prize leaves no gap.
        int index = 0;
        foreach (var prize in prizes)
        {
            MstItem item = MstItem.FindByID(prize.mstCostumePatternId);

            if (item != null)
            {
                InstantiateItem(item, prize, index);
                ++index;
            }
        }

        // Laid out once, after all rows are added; the scroll view then returns to its start.
        grid.Reposition();
        scrollView.ResetPosition();
    }

    private void InstantiateItem(MstItem item, EvtSlotMachinePrize prize, int index)
    {
        GameObject obj = Util.InstantiateTo(grid.gameObject, itemPrefab);

        PatternLineupListItem details = obj.GetComponent<PatternLineupListItem>();
        // Zero-padded to three digits, e.g. index 7 gives "item007".
        details.name = string.Format("item{0:000}", index);

        // A prize counts as obtained once its id is no longer in the model's remaining prize ids.
        bool isGot = !model.remainPrizeIds.Exists(p => p == prize.id);
        details.Initialize(item, isGot);

        details.onPressUp = CloseCostumeDetail;
        details.onDrag = CloseCostumeDetail;
        details.onLongPress = OnLongPressItem;
    }

    public void CloseCostumeDetail()
    {
        // 詳細のみ作って常時表示は止める
        if (costumeDetailUI != null)
        {
            costumeDetailUI.Close();
        }
    }

    public void OnTapItem()
    {
        CloseCostumeDetail();
    }

    public void OnLongPressItem(PatternLineupListItem listItem)
    {
        // Does nothing while a detail UI is already held, or for a row that was never initialized
        // (id -1).
        if (costumeDetailUI != null || listItem.MstItemId < 0)
        {
            return;
        }

        MstCostume mstCostume = MstCostume.FindByPatternID(listItem.MstItemId);

        var costumeItemCollection = new CostumeItemCollection(SingletonBehaviour<GameController>.Instance.CostumeInventory);
        CostumeItemModel costume = costumeItemCollection.FindByMstID(mstCostume.id);

        costumeDetailUI = SingletonBehaviour<UIManager>.Instance.GenerateUI<CostumeColorPickerWithDetail>("CostumeColorPickerWithDetail");
        costumeDetailUI.ProduceScale = 0.8f;
        // The popup is flipped when the row sits to the right of half the background's width, so
        // it opens toward the middle.
        costumeDetailUI.FlipPosProduceDetail = areaBackground.width / 2 < listItem.transform.localPosition.x;
        costumeDetailUI.Initialize(costume, onDecide:null, positionSource:listItem.transform);
        costumeDetailUI.Open ();

        Debug.Log("OnLongPressItem");
    }

}
