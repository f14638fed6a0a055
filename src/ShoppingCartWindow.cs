/*
 * Window for the shopping cart list. Initialize only stores the carts; the view is built from them
 * in Start, so Initialize must run first. When the window disappears, the items' timers are
 * released.
 */
using UnityEngine;

public class ShoppingCartWindow : WindowUI {
    private ShoppingCartView view = null;

    private ShoppingCart[] carts;

    public void Initialize(ShoppingCart[] carts)
    {
        this.carts = carts;
    }

    void Start() {
        if(view == null) {
            view = SingletonBehaviour<UIManager>.Instance.GenerateUI<ShoppingCartView>("ShoppingCartView");
            SetRootUI(view);
            view.Initialize(carts);
        }
    }

    protected override void OnDisappear()
    {
        // UIを消した時に全部削除
        if(view != null) {
            view.ReleaseItems();
        }
        base.OnDisappear();
    }
}
