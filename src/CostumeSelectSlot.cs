using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One slot of the gift screen. A tap puts the next owned costume in it, skipping costumes that
/// other slots hold; after the last one the slot is empty again. The remove button empties it.
/// </summary>
public class CostumeSelectSlot : MonoBehaviour
{
	[SerializeField]
	private UI2DSprite icon;

	[SerializeField]
	private GameObject emptyObj;

	[SerializeField]
	private GameObject removeButton;

	private DonationSelectView view;

	private CostumeModel costume;

	/// <summary>
	/// Index in the view's costume groups, or -1 when the slot is empty.
	/// </summary>
	private int groupIndex = -1;

	/// <summary>
	/// The costume in the slot, or null when it is empty.
	/// </summary>
	public CostumeModel Costume
	{
		get
		{
			return costume;
		}
	}

	/// <summary>
	/// Every opening of the gift screen starts with empty slots.
	/// </summary>
	public void Initialize(DonationSelectView view)
	{
		this.view = view;
		SetCostume(null, -1);
	}

	public void OnSlotButton()
	{
		// The choice needs the owned costumes and their thumbnails.
		if (view == null || !view.CostumeLoadFinishFlg)
		{
			return;
		}
		List<List<CostumeModel>> groups = view.CostumeList;
		for (int i = groupIndex + 1; i < groups.Count; i++)
		{
			CostumeModel free = groups[i].Find(c => c != costume && !view.SelectCostumes.Contains(c));
			if (free != null)
			{
				SetCostume(free, i);
				view.SlotSetCheck();
				return;
			}
		}
		SetCostume(null, -1);
		view.SlotSetCheck();
	}

	public void OnRemoveButton()
	{
		if (view == null)
		{
			return;
		}
		SetCostume(null, -1);
		view.SlotSetCheck();
	}

	private void SetCostume(CostumeModel model, int index)
	{
		costume = model;
		groupIndex = index;
		emptyObj.SetActive(model == null);
		removeButton.SetActive(model != null);
		icon.sprite2D = null;
		if (model != null)
		{
			try
			{
				icon.sprite2D = view.GetColorCostume(view.CostumeList[index][0]);
			}
			catch (KeyNotFoundException)
			{
				// Its thumbnail failed to load; the slot holds the costume without a picture.
			}
		}
	}
}
