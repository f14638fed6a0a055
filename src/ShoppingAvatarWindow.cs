/*
 * Shows a neighbor's shopping-cart request: their avatar, name and rank, plus either the product
 * they ask for or a thank-you once sold. The product is either a costume with a color id or a
 * regular item, and every step branches on IsCostumeType. The single button sells while unsold: it
 * checks stock, locks the UI and calls ShoppingCartModel.Sell. On success it deducts stock,
 * credits money and closes. Once sold, the button closes the window and leads to choosing an
 * avatar to visit the neighbor.
 */
using UnityEngine;
using System;

public class ShoppingAvatarWindow : WindowUI
{
    private ShoppingCartNeighborModel model;
    private ItemModel itemModel;
    private CostumeItemModel costumeItemModel;

    [SerializeField]
    private Color color;

    [SerializeField]
    private Prefab inventoryItemPrefab;

    [SerializeField]
    private Prefab costumeItemPrefab;

    [SerializeField]
    private UILabel playerName;

    [SerializeField]
    private UILabel generation;

    [SerializeField]
    private UISprite rankIcon;

    [SerializeField]
    private UISprite rankStarIcon;

    [SerializeField]
    private UISprite rankBgIcon;

    [SerializeField]
    private UILabel buttonLabel;

    [SerializeField]
    private UILabel messageLabel;

    [SerializeField]
    private GameObject itemInfoContents;

    [SerializeField]
    private UILabel moneyAmountLabel;

    [SerializeField]
    private GameObject itemIconPos;

    [SerializeField]
    private GameObject costumeIconPos;

    [SerializeField]
    private BoxCollider itemDescriptionCol;

    [SerializeField]
    private GameObject nguiAvatarPos;

    public Action onSold;

    /// <summary>
    /// Set only for regular items, so the balloon press handlers do nothing for costumes.
    /// </summary>
    private InventoryItem inventoryItem = null;

    public void Initialize(ShoppingCartNeighborModel model)
    {
        this.model = model;

        // Exactly one of costumeItemModel or itemModel is filled here, and later methods pick the
        // same one by IsCostumeType.
        if (model.IsCostumeType)
        {
            var inventory2 = SingletonBehaviour<GameController>.Instance.CostumeInventory;
            var costumeCollection = new CostumeItemCollection(inventory2);
            costumeItemModel = costumeCollection.FindByMstID(model.MstCostume.id);
        }
        else
        {
            var inventory = SingletonBehaviour<GameController>.Instance.Items;
            itemModel = model.GetProduct(inventory);
        }

        UpdateView(model.Purchased);
    }

    private void UpdateView(bool isSold)
    {
        // アバター表示
        var ngui = SingletonBehaviour<AvatarManager>.Instance.AcquireNGUIAvatar(model.avatar, nguiAvatarPos, depth: 0, flip: false);

        playerName.text = model.user.Nickname;
        generation.text = model.avatar.name;
        SetRankIcon();

        if (isSold)
        {
            // 売ってくれたやつ
            ngui.AnimationChange(AnimationStatus.Idle, "ShoppingComplete");
            buttonLabel.text = "遊びに行く";
            SetThankYouComment();
            itemInfoContents.SetActive(false);
            // After a sale the item info is hidden and the description collider is off, so the
            // balloon no longer reacts.
            itemDescriptionCol.enabled = false;
        }
        else
        {
            // 売ってくれてないやつ
            ngui.AnimationChange(AnimationStatus.Idle, "Shopping");
            buttonLabel.text = "売る";
            SetBeggarComment();
            // The product icon is created only in the unsold view.
            moneyAmountLabel.text = model.Price.ToString();
            if (model.IsCostumeType)
            {
                CreateCostumeIcon();
            }
            else
            {
                CreateItemIcon(itemModel);
            }
            itemDescriptionCol.enabled = true;
        }
    }

    private void SetRankIcon()
    {
        // The rank master is looked up by the user's rank level; all three sprites are then named
        // from that level.
        MstRank userRank = MstRank.FindByRankLevel(model.user.MstRank.level);
        rankIcon.spriteName = MstRank.GetRankIconPath(userRank.level);
        rankStarIcon.spriteName = MstRank.GetRankStarIconPath(userRank.level);
        rankBgIcon.spriteName = MstRank.GetRankBgIconPath(userRank.level);
    }

    private void SetBeggarComment()
    {
        // Product name and quantity are drawn in the configured color, the rest in black; amount
        // 3, for example, gives "3個".
        messageLabel.text = Util.FormatTextColorBBCode("「" + model.ProductName + "」", color)
        + Util.FormatTextColorBBCode("を", UnityEngine.Color.black)
        + Util.FormatTextColorBBCode(model.amount + "個", color)
        + Util.FormatTextColorBBCode("\n売ってください", UnityEngine.Color.black);
    }

    private void SetThankYouComment()
    {
        messageLabel.text = Util.FormatTextColorBBCode("売ってくれてありがとう\n私の領地にも遊びにきてね♪", UnityEngine.Color.black);
    }

    private void CreateItemIcon(ItemModel itemModel)
    {
        GameObject obj = Util.InstantiateTo(itemIconPos.gameObject, inventoryItemPrefab);
        inventoryItem = obj.GetComponent<InventoryItem>();
        inventoryItem.Initialize(itemModel);
        inventoryItem.SetAmountLabelText(itemModel.amount.ToString());
        inventoryItem.Offset = new Vector3(0.0f, -40.0f, 0.0f);
    }

    private void CreateCostumeIcon()
    {
        GameObject obj = Util.InstantiateTo(costumeIconPos.gameObject, costumeItemPrefab);
        CostumeColorPickerItem details = obj.GetComponent<CostumeColorPickerItem>();

        // mstCostumeColorId is nullable, and costume requests rely on it having a value here and
        // in SoldItem.
        var colorID = model.mstCostumeColorId.Value;
        details.Initialize(model.MstCostume, colorID, costumeItemModel.Amount(colorID), false);
    }

    private void SoldItem()
    {
        // Runs only after the server accepted the sale. It removes the sold stock locally,
        // launches money and product icons from the origin, and adds the price to the user's
        // money.
        int amount = model.amount;
        var money = model.Price;
        var imagePath = string.Empty;
        if (model.IsCostumeType)
        {
            imagePath = CostumeModel.ThumbnailPath(model.MstCostume.id, model.mstCostumeColorId.Value);
            var inventory2 = SingletonBehaviour<GameController>.Instance.CostumeInventory;
            inventory2.Remove(model.MstCostume.id, model.mstCostumeColorId.Value, model.amount);
        }
        else
        {
            imagePath = itemModel.MstItem.imagePath;
            itemModel.DecreaseAmount(amount);
        }

        SingletonBehaviour<IconLauncher>.Instance.CreateHomingMoneyIcon(Vector3.zero, money);
        SingletonBehaviour<IconLauncher>.Instance.CreateFallProductIcon(Vector3.zero, amount, imagePath);
        SingletonBehaviour<GameController>.Instance.User.Money += money;
    }

    private void OpenAvatarMenu()
    {
        SingletonBehaviour<AvatarManager>.Instance.SelectAvatarForOtherTerritory(
            delegate (AvatarModel avatar)
            {
                // The chosen avatar visits this neighbor with visitor permission.
                IngameController.Instance.VisitFriend(avatar, model.user.userId, NeighborModel.Permission.Visitor);
            }
        );
    }

    private void SaleButtonClicked()
    {
        bool isEnough = false;
        if (model.IsCostumeType)
        {
            isEnough = costumeItemModel.IsEnough((int)model.mstCostumeColorId, model.amount);
        }
        else
        {
            isEnough = itemModel.IsEnough(model.amount);
        }

        if (isEnough)
        {
            // The UI stays locked during the request; both the success and conflict callbacks
            // unlock it.
            SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
            ShoppingCartModel.Sell(model, onSuccess: () =>
            {
                SingletonBehaviour<UIManager>.Instance.Unlock();
                IngameController.Instance.Achieve(MstAchievement.Category.PurchaseFriendCart); // 近所の買い物アチーブメント-必須度:低
                // Purchased is set before SoldItem and onSold, so a later tap leads to the visit
                // path instead of selling again.
                model.Purchased = true; // 一瞬売れてから別ユーザーが購入した表示から更新
                SoldItem();
                if (onSold != null)
                {
                    onSold();
                }
                // The window may be gone by the time the response arrives, so Close is called only
                // if it still exists.
                if (!AlreadyDestroyed())
                {
                    Close(); // 消す
                }
            },
            onConflict: (error) =>
            {
                SingletonBehaviour<UIManager>.Instance.Unlock();
                // Every Sell conflict is shown as another player having sold first; the error
                // itself is not inspected.
                var dialog = ConfirmDialog.Generate("他の人が売ってくれたようです", "OK", null, null);
                // The window closes only after the player dismisses the dialog, again only if it
                // still exists.
                dialog.onOK = delegate (ConfirmDialog content)
                {
                    if (!AlreadyDestroyed())
                    {
                        Close(); // 消す
                    }
                };
            });
        }
        else
        {
            // アイテムたりない
            ButlerMessagePopup popup = SingletonBehaviour<UIManager>.Instance.PresentUI<ButlerMessagePopup>("ButlerMessagePopup");
            popup.Initialize("アイテムが足りないですぞ！\n急いで用意してきてくだされ！");
        }
    }

    /// <summary>
    /// The window is closed first. When avatar capacity is exceeded, a warning is shown and the
    /// avatar menu opens only after the warning disappears.
    /// </summary>
    private void GoNeihborHomeButtonClicked()
    {
        // 画面を消す
        OnCloseButtonClicked();

        if (SingletonBehaviour<AvatarManager>.Instance.IsCapacityOver) // 上限人数超えてたら警告
        {
            ButlerMessagePopup popup = SingletonBehaviour<UIManager>.Instance.PresentUI<ButlerMessagePopup>("ButlerMessagePopup");
            popup.Initialize(Localization.Get("ButlerMessagePopup.MyHouseInventoryMax"), null);
            popup.OnDisappeared = OpenAvatarMenu; // ポップアップが消えたら開く
        }
        else
        {
            OpenAvatarMenu(); // 開く
        }
    }

    // メッセージ吹き出し長押し対応
    public void OnPressDownMessageBalloon()
    {
        if (inventoryItem != null)
        {
            inventoryItem.OpenDetailUI();
        }
    }

    public void OnPressUpMessageBalloon()
    {
        if (inventoryItem != null)
        {
            inventoryItem.CloseDetailUI();
        }
    }

    /// <summary>
    /// The purchase state decides the button's meaning: sell when unsold, visit when sold.
    /// </summary>
    public void OnButtonTap()
    {
        if (model.Purchased)
        {
            GoNeihborHomeButtonClicked();
        }
        else
        {
            SaleButtonClicked();
        }
    }
}
