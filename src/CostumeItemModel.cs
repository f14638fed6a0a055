/*
 * Tracks how many of one costume the user owns, split by color id, and looks up the costume and
 * product master records lazily. The per-color counts live in one dictionary. Amount,
 * IncreaseAmount and IsEnough all read it, and SumAmount totals it.
 */
using System.Collections.Generic;
using UnityEngine;

public class CostumeItemModel
{		
	/// <summary>
	/// Upper clamp for each color's count; IncreaseAmount never stores more than this.
	/// </summary>
	private const int AmountMax = 999999999;
	
	private int mstCostumeId;
	private int amount;
	
	private MstCostume _mstCostume = null;
	private MstProduct _mstProduct = null;
	
	private Dictionary<int, int> colors = new Dictionary<int, int>();
	private bool isAmountDirty = true;
	
	//************************************************************
	//	Init
	//************************************************************

	public CostumeItemModel(int mstCostumeId)
	{
		this.mstCostumeId = mstCostumeId;
	}
		
	public CostumeItemModel(MstCostume mstCostume)
	{
		_mstCostume = mstCostume;
		mstCostumeId = mstCostume.id;
	}		
	
	//************************************************************
	//	getter
	//************************************************************
	
	// mstCostumeId
	public int MstCostumeId { get { return mstCostumeId; } }
	
	// MstCostume
	public MstCostume MstCostume {
		get {
			if (_mstCostume == null) _mstCostume = MstCostume.FindByID(mstCostumeId);
			return _mstCostume;
		}
	}
	
	// MstProduct
	public MstProduct MstProduct {
		get {
			if (_mstProduct == null)
				_mstProduct = MstProduct.FindByProductIdAsCostume(mstCostumeId);
			return _mstProduct;
		}
	}

	public int SumAmount {
		get {
			if (!isAmountDirty) return amount;
			
			amount = 0;
			// Adds up every color's count, so a costume with no colors recorded gives a total of
			// 0.
			foreach (int i in colors.Values)
				amount += i;
			
			return amount;
		}
	}
	
	//************************************************************
	//	function
	//************************************************************
	// 色ごとの所持数を取得
	public int Amount(int mstColorId)
	{	
		// Reading an unknown color adds a zero entry, so even a plain query grows the dictionary.
		if (!colors.ContainsKey(mstColorId)) colors.Add(mstColorId, 0);
		return colors[mstColorId];
	}
	
	public void IncreaseAmount(int mstColorId, int num)
	{
		// Clamps to 0..AmountMax: owning 5 and adding -8 stores 0, not -3.
		colors[mstColorId] = Mathf.Clamp(Amount(mstColorId) + num, 0, AmountMax);
		isAmountDirty = true;
	}
	
	public void DecreaseAmount(int mstColorId, int num)
	{
		// Negates num and reuses the clamp in IncreaseAmount, so decreases also stop at zero.
		IncreaseAmount(mstColorId, -num);
	}
	
	public bool IsEnough(int mstColorId, int useAmount) {
		return Amount(mstColorId) >= useAmount;
	}
}
