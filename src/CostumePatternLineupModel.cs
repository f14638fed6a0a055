/*
 * Represents one tradable costume pattern in the harbor lineup and decides whether the user can
 * trade for it, either with crystals or with the item ingredients in its recipe. The master item
 * and recipe are looked up lazily by mstItemId. Static calls fetch the harbor lineup and push the
 * ship in or out, and the trade calls post a form. Each of these parses the reply as Harbor and
 * hands back its facility's operationalAt.
 */
using System;
using UnityEngine;

public class CostumePatternLineupModel : BaseModel
{
	public int mstItemId;
	public bool soldout;
	
	private MstItemRecipe mstItemRecipe = null;
	private MstItem mstItem = null;

	public static readonly string ResourcePath = "/api/harbor";

	public bool IsEvtItem { get { return this.MstItem.IsEvtCostumePattern; } }
	public bool IsCrystalTrade
	{
		get
		{
			// True when every ingredient is the crystal item; an empty ingredient array makes both
			// this and IsItemTrade true.
			return Array.TrueForAll(
				this.MstItemRecipe.ingredients, ingredient => ingredient.mstItemId == MstItem.CRYSTAL_ID);
		}
	}
	public bool IsItemTrade
	{
		get
		{
			return Array.TrueForAll(
				this.MstItemRecipe.ingredients, ingredient => ingredient.mstItemId != MstItem.CRYSTAL_ID);
		}
	}
	
	public bool IsSkillFulCostume(AvatarCollection workers)
	{
		// Finds the costume whose pattern is this item, then checks its recipe's skill rule
		// against the AvatarManager's current workers.
		var cos = MstCostume.FindByPatternID(this.MstItem.id);
		var recipe = MstItemRecipe.FindByMstCostumeID(cos.id);
		return recipe.isSkillOk(SingletonBehaviour<AvatarManager>.Instance.Workers);
	}
	
	public bool IsTradable(int userCrystal, ItemCollection userItems)
	{
		if (IsCrystalTrade) return NeedCrystal <= userCrystal;
		// Each ingredient must be owned in at least its required amount: needing 3 of an item with
		// 2 owned returns false.
		return Array.TrueForAll(this.MstItemRecipe.ingredients, ingredient => userItems.FindByMstID(ingredient.mstItemId).amount >= ingredient.amount);
	}
	
	/// <summary>
	/// A crystal trade costs the first ingredient's amount.
	/// </summary>
	public int NeedCrystal { get { return IsCrystalTrade ? this.MstItemRecipe.ingredients[0].amount : 0; } }
	
	// MstItem
	public MstItem MstItem {
		get {
			if (mstItem == null) mstItem = MstItem.FindByID(mstItemId);
			return mstItem;
		}
	}

	// MstItemRecipe
	public MstItemRecipe MstItemRecipe 
	{
		get {
			if (mstItemRecipe == null) mstItemRecipe = MstItemRecipe.FindByMstItemID(mstItemId);
			return mstItemRecipe; 
		}
	}

	/// <summary>
	/// Shape of the harbor responses parsed by every request here.
	/// </summary>
	class Harbor
	{
		public Facility facility;
		public CostumePatternLineupModel[] costumePatternLineup;
		public CostumePatternLineupModel[] costumePatternLineupForEvt;
		public EvtCostumePatternLineup evtCostumePatternLineup;

		public struct Facility
		{
			public GameTime? operationalAt;
		}
	}

	public static void HarborIndex(System.Action<CostumePatternLineupModel[], GameTime?, CostumePatternLineupModel[], EvtCostumePatternLineup> Callback)
	{
		System.Action<Harbor> onGet = (Harbor harbor) => {
			if (Callback != null) {
				Callback(harbor.costumePatternLineup, harbor.facility.operationalAt, harbor.costumePatternLineupForEvt, harbor.evtCostumePatternLineup);
			}
		};

		Net.HTTP.GetAndParse(ResourcePath, null, onGet);
	}

	public void Trade(
		Action<GameTime?> onSuccess = null,
		Action<string> onConflict = null)
	{
		// Marked sold out before the request is sent, whether or not the trade then succeeds.
		soldout = true;
		var form = new WWWForm();
		if (IsEvtItem)
		{
			// Event items are sent by master item id and all others by lineup id, with a null id
			// sent as 0.
			form.AddField("mst_item_id", mstItemId);
		}
		else
		{
			form.AddField("costume_pattern_lineup_id", id.GetValueOrDefault());
		}
		
		Net.HTTP.PostAndParse<Harbor>(
			string.Format("{0}/{1}", ResourcePath, "trade"), form,
			harbor => { if (onSuccess != null) onSuccess.Invoke(harbor.facility.operationalAt); },
			s => { if (onConflict != null) onConflict.Invoke(s); }
		);
	}
	
	public void TradeByCrystal(
		Action<GameTime?> onSuccess = null,
		Action<string> onConflict = null)
	{
		soldout = true;
		var form = new WWWForm();
		if (IsEvtItem)
		{
			form.AddField("mst_item_id", mstItemId);
		}else{			
			form.AddField("costume_pattern_lineup_id", id.GetValueOrDefault());
		}
		
		Net.HTTP.PostAndParse<Harbor>(
			string.Format("{0}/{1}", ResourcePath, "trade_by_crystal"), form,
			harbor => { if (onSuccess != null) onSuccess.Invoke(harbor.facility.operationalAt); },
			s => { if (onConflict != null) onConflict.Invoke(s); }
		);
	}

	public static void ShipForceLeave(
		Action<GameTime?> onSuccess = null)
	{
		Net.HTTP.PatchAndParse<Harbor>(
			string.Format("{0}/{1}/{2}", ResourcePath, "ship", "force_leave"), null,
			harbor => { if (onSuccess != null) onSuccess.Invoke(harbor.facility.operationalAt); }
		);
	}

	public static void ShipForceEnter(
		Action<GameTime?> onSuccess = null)
	{
		Net.HTTP.PatchAndParse<Harbor>(
			string.Format("{0}/{1}/{2}", ResourcePath, "ship", "force_enter"), null,
			harbor => { if (onSuccess != null) onSuccess.Invoke(harbor.facility.operationalAt); }
		);
	}
}
