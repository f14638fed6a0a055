using System;
using UnityEngine;

/// <summary>
/// A popup over a costume: one item per colour with the amount owned, beside the production detail
/// of the costume. With onDecide a colour can be chosen, which closes the popup; without it the
/// popup only informs.
/// </summary>
public class CostumeColorPickerWithDetail : BaseUI
{
	[SerializeField]
	private UIGrid colorGrid;

	[SerializeField]
	private Prefab colorItemPrefab;

	[SerializeField]
	private UILabel nameLabel;

	[SerializeField]
	private ProduceDetailUI produceDetail;

	private float produceScale = 1f;

	private bool flipPosProduceDetail;

	private CostumeItemModel costume;

	private Action<CostumeItemModel, int> onDecide;

	/// <summary>
	/// Scale of the production detail, e.g. 0.8 draws it at four fifths of its size.
	/// </summary>
	public float ProduceScale
	{
		get
		{
			return produceScale;
		}
		set
		{
			produceScale = value;
		}
	}

	/// <summary>
	/// True puts the production detail on the left of the colours instead of the right.
	/// </summary>
	public bool FlipPosProduceDetail
	{
		get
		{
			return flipPosProduceDetail;
		}
		set
		{
			flipPosProduceDetail = value;
		}
	}

	/// <summary>
	/// Set ProduceScale and FlipPosProduceDetail first. The popup is placed at positionSource.
	/// </summary>
	public void Initialize(CostumeItemModel costume, Action<CostumeItemModel, int> onDecide, Transform positionSource)
	{
		this.costume = costume;
		this.onDecide = onDecide;

		if (positionSource != null)
		{
			transform.position = positionSource.position;
		}

		MstCostume mstCostume = costume.MstCostume;
		nameLabel.text = mstCostume.name;

		Util.DeleteAllChildren(colorGrid.transform);
		int[] colors = mstCostume.colors ?? new int[0];
		for (int i = 0; i < colors.Length; i++)
		{
			GameObject itemObject = Util.InstantiateTo(colorGrid.gameObject, colorItemPrefab);
			itemObject.name = string.Format("color{0:000}", i);
			CostumeColorPickerItem item = itemObject.GetComponent<CostumeColorPickerItem>();
			item.Initialize(mstCostume, colors[i], costume.Amount(colors[i]), onDecide != null);
			item.onSelect = OnSelectColor;
		}
		colorGrid.Reposition();

		MstItemRecipe recipe = MstItemRecipe.FindByMstCostumeID(mstCostume.id);
		produceDetail.gameObject.SetActive(recipe != null);
		if (recipe != null)
		{
			produceDetail.Initialize(recipe, null);
			Transform detail = produceDetail.transform;
			detail.localScale = new Vector3(produceScale, produceScale, 1f);
			Vector3 position = detail.localPosition;
			position.x = flipPosProduceDetail ? -Mathf.Abs(position.x) : Mathf.Abs(position.x);
			detail.localPosition = position;
		}
	}

	private void OnSelectColor(CostumeColorPickerItem item)
	{
		if (onDecide != null)
		{
			onDecide(costume, item.MstCostumeColorId);
		}
		Close();
	}
}
