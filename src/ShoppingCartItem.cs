/*
 * One cart slot in the shopping cart list. It shows rental state, shopping progress, the purchased
 * product icon, a free badge and a rental countdown. A tap on a cart that is not rented opens the
 * rental window. A successful rental restarts the countdown and notifies the owner through
 * OnRentalStateChange. When that window closes on a rented cart, avatar selection opens, then the
 * shopping window, and going shopping restarts the Shopping timer. The countdown is a
 * RemainingCounter run by RemainingTimeExecuter. It targets either the rental end or the next free
 * rental time, and ReleaseRemainCounter stops it along with the Shopping counter.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ShoppingCartItem : MonoBehaviour
{
    [SerializeField]
    private GameObject rentable;

    [SerializeField]
    private GameObject rented;

    [SerializeField]
    private GameObject add;

    [SerializeField]
    private GameObject purchased;

    [SerializeField]
    private GameObject freeBadge;

    [SerializeField]
    private UILabel freeLabel;

    [SerializeField]
    private UILabel remainHeadLabel; // レンタル/レンタル可能

    [SerializeField]
    private UILabel rentableLabel;

    [SerializeField]
    private UILabel rentedRemainingTimeLabel;

    [SerializeField]
    private Shopping shopping;

    [SerializeField]
    private UISprite cartSplite;

    [SerializeField]
    private UI2DSprite purchasedItemIcon;

    [SerializeField]
    private UIButton cartButton;

    // このアイテムに対応したカート
    public ShoppingCart cart;

    private AvatarSelectWindow avatarSelectWindow;

    // ショッピング開始ウィンドウ
    private ShoppingWindow shoppingWindow;

    private ButlerMessagePopup butlerPopup;
    /// <summary>
    /// One counter per slot; SetupCounter re-initializes this same instance each time it restarts.
    /// </summary>
    private RemainingCounter rentalCounter = null;

    public Action OnRentalStateChange;

    public void Initialize(ShoppingCart cart, int viewDepth)
    {
        this.cart = cart;
        shopping.Initialize(cart, viewDepth);
        shopping.OnShoppingComplete = UpdateView;
        shopping.SetupTimer();

        rentalCounter = new RemainingCounter();

        SetupCounter();
        UpdateView();
    }

    private void SetupCounter()
    {
        var cartModel = cart.Model;

        // Only rented carts, and free carts whose free rental is used up, show a countdown.
        if (!cartModel.IsRented && !cartModel.IsNotRentFreeCart)
        {
            // レンタル中・レンタル済み以外はタイマーは表示しない
            return;
        }

        if (cartModel.IsRented)
        {
            // レンタル中
            rentalCounter.Initialize(GameTime.Now, cartModel.rentalEndAt);
        }
        else if (cartModel.IsNotRentFreeCart)
        {
            // レンタル済み
            rentalCounter.Initialize(GameTime.Now, cartModel.NextRentableFreeTime);
        }

        // When a free cart's countdown ends it is set up again, e.g. switching from the rental end
        // to the next free rental time. The owner is then notified and the view refreshed.
        rentalCounter.OnCompleted = () =>
        {
            if (cartModel.IsFreeCart)
            {
                // フリーカートは回収したらカウントダウンを再開する
                SetupCounter();
            }

            if (OnRentalStateChange != null)
            {
                OnRentalStateChange();
            }

            // レンタル完了時
            UpdateView(); // 残り時間表示を更新します
        };

        rentalCounter.OnProgress = () =>
        {
            // レンタル中の残り時間表示
            ShowRentalRemainingTime();
        };

        // The timer drives OnProgress and OnCompleted until ReleaseRemainCounter stops it.
        RemainingTimeExecuter.StartTimer(rentalCounter);
    }

    public void ReleaseRemainCounter()
    {
        if (shopping != null)
        {
            shopping.ReleaseCounter();
        }

        if (rentalCounter != null)
        {
            RemainingTimeExecuter.StopTimer(rentalCounter);
        }

        // Called when the list is torn down; stops both the Shopping counter and the rental
        // counter.
        rentalCounter = null;
    }

    private void UpdateView()
    {
        var cartModel = cart.Model;

        // The add marker is always hidden in this view.
        add.SetActive(false);

        cartButton.isEnabled = CartButtonIsEnable();

        shopping.gameObject.SetActive(cartModel.IsShopping);
        cartSplite.gameObject.SetActive(!cartModel.IsShopping);

        purchased.SetActive(cartModel.IsPurchased);

        // 購入できる場合は取得したアイテムの画像を設定する
        if (cartModel.IsPurchased)
        {
            // The sprite loads asynchronously and is assigned whenever the callback runs.
            SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(cartModel.ProductIconPath, (sprite) =>
            {
                purchasedItemIcon.sprite2D = sprite;
            });
        }

        // レンタル中ラベル
        SetupRentalLabel();

        // 無料ラベル
        SetupFreeBadge();

        // Shopping refreshes its own view only while it is visible.
        if (shopping.gameObject.activeSelf)
        {
            shopping.UpdateView();
        }
    }

    private void SetupRentalLabel()
    {
        var cartModel = cart.Model;

        // The rented block shows both for active rentals and for shopping-ready carts whose free
        // rental is used up; only the heading and the timer differ.
        if (cartModel.IsRented || (cartModel.IsGoToShopping && cartModel.IsNotRentFreeCart))
        {
            rented.SetActive(true);
            rentable.SetActive(false);

            // 切り替わるのはラベルとタイマー表示のみ
            if (cartModel.IsRented)
            {
                // レンタル中
                remainHeadLabel.text = Localization.Get("ShoppingCartItem.Rental.Rented");
            }
            else
            {
                // レンタル済み
                remainHeadLabel.text = Localization.Get("ShoppingCartItem.Rental.NotRentable");
            }

            ShowRentalRemainingTime();
        }
        else
        {
            rented.SetActive(false);
            rentable.SetActive(true);

            if (cartModel.IsShopping)
            {
                // お買い物中
                rentableLabel.text = Localization.Get("ShoppingCartItem.Rental.Shpping");
            }
            else if (cartModel.IsPurchased)
            {
                // 回収可能
                rentableLabel.text = Localization.Get("ShoppingCartItem.Rental.Collectable");
            }
            else
            {
                // レンタル可能
                rentableLabel.text = Localization.Get("ShoppingCartItem.Rental.Rentable");
            }
        }
    }

    private void ShowRentalRemainingTime()
    {
        if (cart.Model.IsRented)
        {
            // レンタル中
            rentedRemainingTimeLabel.text = Localization.Format("ShoppingCartItem.Rental.RemainingTime", cart.Model.RemaingTimeRental);
        }
        else if(cart.Model.IsNotRentFreeCart)
        {
            // レンタル済みカート
            var span = cart.Model.NextRentableFreeTime - GameTime.Now;
            rentedRemainingTimeLabel.text = Localization.Format("ShoppingCartItem.Rental.RemainingTime",
                                                                GameTimeHelper.GetTimeText((int)span.TotalSeconds));
        }
    }

    private bool CartButtonIsEnable()
    {
        var cartModel = cart.Model;

        // The button works only when the cart is ready to go shopping and is either rented or
        // still has its free rental.
        return (
               // 購入待ち 
               (cartModel.IsGoToShopping) &&

               // レンタル中、レンタル可能
               (cartModel.IsRented || !cartModel.IsNotRentFreeCart)
               );
    }

    private void SetupFreeBadge()
    {
        var cartModel = cart.Model;

        freeBadge.SetActive(cartModel.IsRentableFree);
        if (cartModel.IsRentableFree)
        {
            freeLabel.text = Localization.Get("ShoppingCartItem.RentalFree.General");
        }
    }

    private void OpenRentalMenu()
    {
        // レンタルウィンドウを開く
        RentalCartWindow window = SingletonBehaviour<UIManager>.Instance.PresentUI<RentalCartWindow>("RentalCartWindow");
        window.Initialize(cart.Model);

        // レンタル確定時の処理
        window.OnRentalSuccess = () =>
        {
            SetupCounter();

            if (OnRentalStateChange != null)
            {
                OnRentalStateChange();
            }

            UpdateView();
        };

        window.OnDisappeared = () =>
        {
            // ウィンドウが閉じた場合に、レンタルが正常に完了していたら配置画面へ遷移
            if (cart.Model.IsRented)
            {
                OpenAvatarMenu();
            }
        };
    }

    private void OpenAvatarMenu()
    {
        // Opens only when no selection window is held.
        if (avatarSelectWindow == null)
        {
            var avatars = SingletonBehaviour<AvatarManager>.Instance.GetAbleToGoOutAvatarModels();
            // Candidates must be workable, available and not already working.
            var abeles = avatars.FindAll(a => a.Workable && a.IsAvailable == true && a.IsWorking() == false);

            // 選択候補がいないので、管家の警告を出すだけ
            if (abeles.Count == 0)
            {
                // While a warning popup is held, a second one is not opened.
                if (butlerPopup != null)
                {
                    return;
                }

                butlerPopup = SingletonBehaviour<UIManager>.Instance.PresentUI<ButlerMessagePopup>("ButlerMessagePopup");
                butlerPopup.Initialize(Localization.Get("DoseNotHaveAnyWorkableAvatar"));
                return;
            }

            abeles = AvatarCollection.SortAvatarListToWork(abeles, null);

            // 今が活動時間で働ける状態のキャラから選択して買い物を始める
            avatarSelectWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarSelectWindow>("AvatarSelectWindow");
            avatarSelectWindow.ReceiveSettings(Localization.Get("ShoppingCartItem.AvatarSelect.Title"), DisplayNumType.Vitality, abeles);
            avatarSelectWindow.onDecide = OpenItemSelectMenu;
        }
    }

    private void OpenItemSelectMenu(List<AvatarModel> selectAvatars)
    {
        // At most one shopping window is opened from this slot.
        if (shoppingWindow != null)
        {
            return;
        }

        shoppingWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<ShoppingWindow>("ShoppingWindow");
        // Only the first selected avatar is passed on.
        shoppingWindow.Initialize(cart, selectAvatars[0]);
        shoppingWindow.OnGoShopping = delegate ()
        {
            shopping.SetupTimer();
            UpdateView();
        };
    }

    public void OnButtonTap()
    {
        // A rented cart that is already shopping ignores the tap; a cart that is not rented opens
        // the rental window.
        if (cart.Model.IsRented)
        {
            // レンタル中
            if (!cart.Model.IsShopping)
            {
                OpenAvatarMenu();
            }
        }
        else
        {
            // レンタル可能
            OpenRentalMenu();
        }
    }
}
