using UnityEngine;

/// <summary>
/// One material of a facility expansion: the item icon with the stock against the amount needed,
/// shown in red when the stock is short.
/// </summary>
[RequireComponent(typeof(InventoryItem))]
public class ExtensionInventoryItem : MonoBehaviour
{
	[SerializeField]
	private Color enoughColor = Color.white;

	[SerializeField]
	private Color shortageColor = Color.red;

	/// <summary>
	/// Shows e.g. "3/5" for 3 held of 5 needed. mstFacilityId names the facility being expanded; the
	/// item's detail is the same whichever facility asks for it.
	/// </summary>
	public void Initialize(ItemModel item, int needAmount, int mstFacilityId)
	{
		InventoryItem inventoryItem = GetComponent<InventoryItem>();
		inventoryItem.Initialize(item);
		string text = string.Format("{0}/{1}", item.amount, needAmount);
		inventoryItem.SetAmountLabelText(text, item.IsEnough(needAmount) ? enoughColor : shortageColor);
	}
}
