/*
 * Fills a grid with one row per roulette prize and then one per limited shop item, and orders them
 * by name alone: prizes get "1_" plus a reversed index, shop items get "0_" plus their
 * displayOrder, and the grid sorts names in descending order.
 */
using System.Collections.Generic;
using UnityEngine;

public class RouletteListView : BaseUI
{
	[SerializeField]
	private Prefab rouletteItem;

	[SerializeField]
	private Prefab shopItem;

	[SerializeField]
	private UIGrid grid;

	private OprRoulettePrize[] prizes;

	private List<MstShop> limitedShopItems;

	private void Start()
	{
		// With no current roulette the arrays stay null and no rows are built.
		if (OprRoulette.Current == null)
		{
			return;
		}
		this.prizes = OprRoulette.Current.roulettePrizes;
		this.limitedShopItems = OprRoulette.Current.LimitedMstShops;
		this.UpdateView();
	}

	private void UpdateView()
	{
		Util.DeleteAllChildren(this.grid.transform);
		for (int i = 0; i < this.prizes.Length; i++)
		{
			GameObject gameObject = Util.InstantiateTo(this.grid.gameObject, this.rouletteItem, true, false);
			gameObject.name = string.Concat(new string[]
			{
				"1_",
				(this.prizes.Length - 1 - i).ToString("D4"),
				"_",
				gameObject.name
			});
			RouletteListItem component = gameObject.GetComponent<RouletteListItem>();
			component.Initialize(this.prizes[i].MstShop);
		}
		using (List<MstShop>.Enumerator enumerator = this.limitedShopItems.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				MstShop mstShop = enumerator.Current;
				GameObject gameObject2 = Util.InstantiateTo(this.grid.gameObject, this.shopItem, true, false);
				gameObject2.name = "0_" + mstShop.displayOrder.ToString("D4") + "_" + gameObject2.name;
				RouletteListItem component2 = gameObject2.GetComponent<RouletteListItem>();
				component2.Initialize(mstShop);
			}
		}
		// Descending order puts every "1_" prize before every "0_" shop item. With 3 prizes, i =
		// 0, 1 and 2 get 0002, 0001 and 0000, so the prizes keep their array order. Shop items run
		// from the highest displayOrder down.
		this.grid.onCustomSort = ((Transform a, Transform b) => string.Compare(b.name, a.name));
		this.grid.repositionNow = true;
		this.grid.Reposition();
	}
}
