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

	private InventoryItem inventoryItem;

	private int needAmount;

	private int mstFacilityId;

	public ItemModel Item
	{
		get
		{
			return inventoryItem.Item;
		}
	}

	public int NeedAmount
	{
		get
		{
			return needAmount;
		}
	}

	/// <summary>
	/// The facility that is being expanded.
	/// </summary>
	public int MstFacilityId
	{
		get
		{
			return mstFacilityId;
		}
	}

	public bool IsEnough
	{
		get
		{
			return inventoryItem.Item.IsEnough(needAmount);
		}
	}

	/// <summary>
	/// Shows e.g. "3/5" for 3 held of 5 needed.
	/// </summary>
	public void Initialize(ItemModel item, int needAmount, int mstFacilityId)
	{
		this.needAmount = needAmount;
		this.mstFacilityId = mstFacilityId;
		inventoryItem = GetComponent<InventoryItem>();
		inventoryItem.Initialize(item);
		string text = string.Format("{0}/{1}", item.amount, needAmount);
		inventoryItem.SetAmountLabelText(text, item.IsEnough(needAmount) ? enoughColor : shortageColor);
	}
}
