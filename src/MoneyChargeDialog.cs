/*
 * Builds six fixed money entries into a grid, with amounts 10 to 60 paid with 100 to 600. A
 * reserved shop item, if given, keeps the title visible, and its object is destroyed on cancel.
 */
using UnityEngine;

public class MoneyChargeDialog : BaseUI
{
	[SerializeField]
	Prefab contentPrefab;
	
	[SerializeField]
	UIGrid grid;

    [SerializeField]
    GameObject titleObj;

	ShopReserveBuyItem reserveBuyItem;

    public void Initialize(ShopReserveBuyItem reserveBuyItem = null)
	{
		this.reserveBuyItem = reserveBuyItem;

		if(reserveBuyItem == null)
		{
            titleObj.SetActive(false);
		}

		// Names "0000" to "0005" set below make the grid keep creation order.
		for(int i=0; i<6; i++)
		{
			GameObject go = Util.InstantiateTo(grid.gameObject, contentPrefab);
			MoneyChargeContent content = go.GetComponent<MoneyChargeContent>();
			// Index i gives amount (i+1)*10 and pay (i+1)*100; for example, i=2 gives 30 for 300.
			int amount = (i + 1) * 10;
			int pay = (i + 1) * 100;
			content.Initialize(amount, pay, OnClickContent);

			// GridはNameでソーティングされるので、Nameを並び順にする。
			content.name = string.Format("{0:0000}", i);
		}

		grid.Reposition();
	}

	public void OnCancel()
	{
		if(this.reserveBuyItem != null)
		{
			Destroy(this.reserveBuyItem.ReserveObj.gameObject);
		}
		this.Close();
	}

	public void OnClickContent(MoneyChargeContent content)
	{
		Debug.Log("Pay:" + content.Pay + " Money:" + content.MoneyAmount);
	}
}
