/*
 * Grid cell showing a facility slot's product. UpdateDropItemView loads the product icon
 * asynchronously through AssetManager and shows the remaining-time tooltip. It does this only
 * while the slot is utilizing and has a producing item; otherwise it leaves the view unchanged.
 */
using UnityEngine;

public class ProduceStock : MonoBehaviour {
	[SerializeField] protected UI2DSprite itemIcon;

    [SerializeField] protected GameObject remainingTimeRoot;

    protected FacilitySlot slot;
    public FacilitySlot Slot { get {
        return slot;
    } }

    public void Initialize(FacilitySlot slot)
    {
        this.slot = slot;

        UpdateDropItemView();
    }

    public virtual void UpdateDropItemView()
    {
        var produceItem = slot.ProducingItem;
        if (produceItem != null && slot.IsUtilizing)
        {
            SetProduceItemIcon(produceItem);

            slot.ShowToolTipToManufacture(remainingTimeRoot);
        }
    }

    private void SetProduceItemIcon(MstItem mstItem)
    {
        SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(mstItem.imagePath, (sprite) =>
        {
            itemIcon.sprite2D = sprite;
        });
    }
}
