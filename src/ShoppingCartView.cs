/*
 * Builds one ShoppingCartItem for each cart that has a model and lays them out in a grid. It keeps
 * a "rented / total" label current through each item's OnRentalStateChange. ReleaseItems stops
 * every item's timers, then closes the view.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShoppingCartView : BaseUI
{
    [SerializeField]
    private Prefab itemPrefab;

    [SerializeField]
    private UIGrid grid;

    [SerializeField]
    private UILabel cartCountLabel;

    // 表示されてるアイテムのリスト
    private List<ShoppingCartItem> items;

    public void Initialize(ShoppingCart[] carts) {
        items = new List<ShoppingCartItem> ();
        // Items are drawn one depth above this view.
        int viewDepth = BaseDepth + 1;

        foreach(ShoppingCart cart in carts) {
            // 空の場合は生成しない
            if(cart.Model == null) {
                continue;
            }

            GameObject obj = Util.InstantiateTo(grid.gameObject, itemPrefab);
            ShoppingCartItem details = obj.GetComponent<ShoppingCartItem>();

            // 表示更新
            details.Initialize(cart, viewDepth);
            details.OnRentalStateChange = UpdateCartCount;

            items.Add(details);
        }

        UpdateCartCount();

        grid.Reposition();
    }

    private void UpdateCartCount()
    {
        // Both counts cover only the carts actually listed, since carts without a model were
        // skipped.
        var rentedCount = items.FindAll(s => s.cart.Model.IsRented).Count;
        var totalCount = items.Count;

        cartCountLabel.text = Localization.Format("ShoppingCartView.CartCount.RentedAndMax", rentedCount, totalCount);
    }

    public void ReleaseItems()
    {
        for (int i = 0; i < items.Count; i++)
        {
            items[i].ReleaseRemainCounter();
        }

        items.Clear();
        Close();
    }
}
