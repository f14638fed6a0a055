/*
 * Board item for the princess order, whose view depends on the player's rank and on the order's
 * failed, recovered, daily-limit, Ready and Activated states. UpdateView goes through
 * SetReceiveUI, which picks the graphics and labels and refreshes the timer through
 * SetRemainingTimer. When the timer ends it calls OnComplete, which moves the order on and
 * redraws. ReceiveOrder checks the workshop and asks for confirmation before activating a Ready
 * order. The crystal button recovers a failed order through OnDiamondUsed.
 */
using System;
using UnityEngine;

public class PrincessOrderBoardItem : OrderBoardItem
{
    [SerializeField] UISprite lockImageSprite;
    [SerializeField] GameObject activeOrderGraphic;              //グラフィック
    [SerializeField] GameObject executeOrderGraphic;
    [SerializeField] GameObject failedOrderGraphic;
    [SerializeField] UILabel activePercentageLabel;              //テキスト
    [SerializeField] UILabel executeAddPercentageLabel;
    [SerializeField] UILabel failedPercentageLabel;
    [SerializeField] UILabel countLabel;
    [SerializeField] UILabel needCrystalLabel;
    [SerializeField] UILabel rankLabel;
    [SerializeField] Prefab princessTimerPrefab;
    [SerializeField] GameObject activeBadge;

    OrderBoardRemainingTime princessRemainingTime;

    void Update()
    {
        // Below the activation rank the item stays in its locked view and nothing is refreshed.
        if (SingletonBehaviour<GameController>.Instance.User.RankLevel < PrincessOrderModel.activateRankLevel)
        {
            return;
        }

        PrincessOrderModel princessOrder = order as PrincessOrderModel;
        // Only the failed label is refreshed each frame, so a changing enjoyment value shows
        // without a full UpdateView.
        if (princessOrder.IsFailed)
        {
            failedPercentageLabel.text = Localization.Format("PrincessOrder.Enjoyment.Parcent", princessOrder.CurrentEnjoyment);
        }
    }

    public override void UpdateView()
    {
        SetReceiveUI();
    }

    public override void ThrowDustBox()
    {
        // Princess orders are not discarded; only a message popup is shown.
        ButlerMessagePopup.Generate(Localization.Get("OrderBoardItem.ThrowPrincessOrderMessage"), null, null);
    }

    protected override void GenerateRemainingTime(int remainingTimeDepth)
    {
        // The timer object is created once; the depth argument is not used here.
        if (princessRemainingTime != null)
        {
            return;
        }

        GameObject remainingTimeObj = Util.InstantiateTo(remainingTimePos, princessTimerPrefab);
        princessRemainingTime = remainingTimeObj.GetComponent<OrderBoardRemainingTime>();
    }

    protected override void SetRemainingTimer()
    {
        PrincessOrderModel princessOrder = order as PrincessOrderModel;
        GameTime now = GameTime.Now;
        GameTime finishTime;
        // Failed orders count down to RecoverAt, Ready orders to the start of the next day, and
        // all other orders to FailAt.
        if (princessOrder.IsFailed)
        {
            finishTime = princessOrder.RecoverAt;
        }
        else if (princessOrder.princessOrderState == PrincessOrderModel.States.Ready)
        {
            //当日中に再納品が可能なら(依頼品が完成済み) 次の日0時をリセットの時間に設定する(予め受け取り可能であることがわかるように)
            finishTime = GameTimeHelper.BeginningOfDay(1);
        }
        else
        {
            finishTime = princessOrder.FailAt;
        }

        // 再納品が可能な場合はタイマーをなくす
        if (princessOrder.princessOrderState == PrincessOrderModel.States.Ready && !princessOrder.IsLimitOverTodayActivate)
        {
            princessRemainingTime.gameObject.SetActive(false);
        }
        else
        {
            princessRemainingTime.gameObject.SetActive(true);
        }

        // The first call builds the counter and binds OnComplete; later calls only reset its start
        // and finish times.
        if (counter == null)
        {
            counter = new RemainingCounter();
            princessRemainingTime.Initialize(counter, now, finishTime, OnComplete);
        }
        else
        {
            princessRemainingTime.ResetTimer(now, finishTime);
        }
    }

    protected override void OnComplete()
    {
        PrincessOrderModel princessOrder = order as PrincessOrderModel;

        // A recovered order is replaced with the manager's princess order. A failed one reports
        // itself through onSelect so the board can reset its detail. For a Ready order, today's
        // delivered count is reset. Every case then redraws.
        if (princessOrder.IsRecovered)
        {
            order = SingletonBehaviour<OrderBoardManager>.Instance.GetPrincessOrder();
        }
        else if (princessOrder.IsFailed)
        {
            if (onSelect != null) onSelect(this);
        }
        else if (princessOrder.princessOrderState == PrincessOrderModel.States.Ready)
        {
            princessOrder.resetTodayDeliveredCountInChangeDay();
        }

        UpdateView();
    }

    protected override void ReceiveOrder()
    {
        // The workshop check applies only once princess orders are unlocked by rank; an inactive
        // workshop shows a warning and stops here.
        if (SingletonBehaviour<GameController>.Instance.User.RankLevel >= PrincessOrderModel.activateRankLevel)
        {
            //ドレスエディター未解放のままアルバイトに出すとき、警告を表示する
            FacilityBase workshop = SingletonBehaviour<FacilityManager>.Instance.Find(f => f.Category == FacilityCategory.Workshop);

            if (!workshop.Model.activated)
            {
                ButlerConfirmDialog.GenerateDialog(Localization.Get("PrincessOrder.Confirm.Message.ApparelNotActivated"), Localization.Get("Common.Dialog.OKButtonText"), null);
                return;
            }
        }

        PrincessOrderModel princessOrder = order as PrincessOrderModel;
        // A Ready order needs confirmation. OK activates it, redraws and continues with the base
        // receive. Cancel clears the toggle and reports through onSelect, where the board's Ready
        // check resets the detail.
        if (princessOrder.princessOrderState == PrincessOrderModel.States.Ready)
        {
            ConfirmDialog confirmDialog = ConfirmDialog.Generate(
              Localization.Get("OrderBoardWindow.ReceivePrincessOrder.Message"),
              Localization.Get("OrderBoardWindow.ReceivePrincessOrder.OK"),
              Localization.Get("OrderBoardWindow.ReceivePrincessOrder.Cancel"));
            confirmDialog.onOK = delegate(ConfirmDialog d)
            {
                princessOrder.Activate();
                UpdateView();
                base.ReceiveOrder();
            };
            confirmDialog.onCancel = delegate(ConfirmDialog d)
            {
                SetActiveToggle(false);
                if (onSelect != null) onSelect(this);
            };
            return;
        }
        // Any other state reaches the base receive only while the order is enabled.
        if (princessOrder.IsEnabled)
        {
            base.ReceiveOrder();
        }
    }

    protected override void OnDiamondUsed(int needCrystal, Action<int, Vector3> applyMethod)
    {
        PrincessOrderModel princessOrder = order as PrincessOrderModel;

        // The UI stays locked until Recover's callback runs; the manager swaps in the new order
        // before this item switches to it.
        SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
        PrincessOrderModel.Recover(delegate (PrincessOrderModel newOrder)
        {
            SingletonBehaviour<UIManager>.Instance.Unlock();

            SingletonBehaviour<OrderBoardManager>.Instance.ChangeOrder(princessOrder, newOrder);
            order = newOrder;
            UpdateView();
            // Unity's null check skips the crystal cost if this item was destroyed while waiting.
            if (this != null && applyMethod != null)
            {
                applyMethod(needCrystal, Vector3.zero);
            }
        });
    }

    void SetReceiveUI()
    {
        PrincessOrderModel princessOrder = order as PrincessOrderModel;

        // ドレス工房未解放時
        if (SingletonBehaviour<GameController>.Instance.User.RankLevel < PrincessOrderModel.activateRankLevel)
        {
            DisableView();
            activeOrderGraphic.SetActive(false);              //グラフィック
            executeOrderGraphic.SetActive(false);
            failedOrderGraphic.SetActive(false);

            failedPercentageLabel.gameObject.SetActive(false);  //ラベル
            activePercentageLabel.gameObject.SetActive(false);
            countLabel.gameObject.SetActive(false);
            rankLabel.gameObject.SetActive(false);
            executeAddPercentageLabel.gameObject.SetActive(false);
            lockImageSprite.gameObject.SetActive(true);
            activeBadge.SetActive(false);

            princessRemainingTime.gameObject.SetActive(false);  //タイマー
        }
        //エンサ0%で失敗した時
        else if (princessOrder.IsFailed || princessOrder.IsRecovered)
        {
            EnableStandbyView();
            activeOrderGraphic.SetActive(false);              //グラフィック
            executeOrderGraphic.SetActive(false);
            failedOrderGraphic.SetActive(true);

            failedPercentageLabel.gameObject.SetActive(true); //ラベル
            failedPercentageLabel.text = Localization.Format("PrincessOrder.Enjoyment.Parcent", princessOrder.CurrentEnjoyment);
            activePercentageLabel.gameObject.SetActive(false);
            // Recovery price from the master config, the same value OnUseCryStalButton charges.
            needCrystalLabel.text = Mst.Instance.mstConfig.prices.princessOrderRecoverPrice.ToString();
            countLabel.gameObject.SetActive(false);
            rankLabel.gameObject.SetActive(false);
            executeAddPercentageLabel.gameObject.SetActive(false);
            lockImageSprite.gameObject.SetActive(false);
            activeBadge.SetActive(false);

            SetRemainingTimer();
        }
        //当日注文個数を越えていたら、プランの準備ができていない
        else if (princessOrder.IsLimitOverTodayActivate)
        {
            EnableStandbyView(); // Activeになる→timerが見えちゃう
            activeOrderGraphic.SetActive(true);              //グラフィック
            executeOrderGraphic.SetActive(false);
            failedOrderGraphic.SetActive(false);

            failedPercentageLabel.gameObject.SetActive(false);     //ラベル
            activePercentageLabel.gameObject.SetActive(true);
            activePercentageLabel.text = Localization.Format("PrincessOrder.Enjoyment.Parcent", princessOrder.CurrentEnjoyment);
            countLabel.gameObject.SetActive(false);                //依頼ができる個数
            rankLabel.gameObject.SetActive(true);                 //ランク
            // Rank points shown are computed for the player's current rank level.
            rankLabel.text = princessOrder.GainedRankPoint(SingletonBehaviour<GameController>.Instance.User.RankLevel).ToString();
            executeAddPercentageLabel.gameObject.SetActive(false);
            lockImageSprite.gameObject.SetActive(false);
            activeBadge.SetActive(false);

            SetRemainingTimer();
        }
        else
        {
            switch (princessOrder.princessOrderState)
            {
                case PrincessOrderModel.States.Ready:
                    EnableActiveView();
                    activeOrderGraphic.SetActive(true);              //グラフィック
                    executeOrderGraphic.SetActive(false);
                    failedOrderGraphic.SetActive(false);

                    failedPercentageLabel.gameObject.SetActive(false);     //ラベル
                    activePercentageLabel.gameObject.SetActive(true);
                    activePercentageLabel.text = Localization.Format("PrincessOrder.Enjoyment.Parcent", princessOrder.CurrentEnjoyment);
                    countLabel.gameObject.SetActive(true);                //依頼ができる個数
                    countLabel.text = string.Format(Localization.Get("PrincessOrderItem.CountLabel"), princessOrder.TodayRemainCount);
                    rankLabel.gameObject.SetActive(true);                 //ランク
                    rankLabel.text = princessOrder.GainedRankPoint(SingletonBehaviour<GameController>.Instance.User.RankLevel).ToString();
                    executeAddPercentageLabel.gameObject.SetActive(false);
                    lockImageSprite.gameObject.SetActive(false);
                    activeBadge.SetActive(true);

                    SetRemainingTimer();
                    break;
                case PrincessOrderModel.States.Activated:
                    EnableActiveView();
                    activeOrderGraphic.SetActive(false);             //グラフィック
                    executeOrderGraphic.SetActive(true);
                    failedOrderGraphic.SetActive(false);

                    failedPercentageLabel.gameObject.SetActive(false);    //ラベル
                    activePercentageLabel.gameObject.SetActive(false);
                    countLabel.gameObject.SetActive(false);
                    rankLabel.gameObject.SetActive(true);                //ランク
                    rankLabel.text = princessOrder.GainedRankPoint(SingletonBehaviour<GameController>.Instance.User.RankLevel).ToString();
                    executeAddPercentageLabel.gameObject.SetActive(true);      //依頼で得られるエンジョイ率
                    executeAddPercentageLabel.text = Localization.Format("PrincessOrder.Enjoyment.Parcent", princessOrder.CurrentEnjoyment);
                    lockImageSprite.gameObject.SetActive(false);
                    activeBadge.SetActive(false);

                    SetRemainingTimer();
                    break;
            }
        }
    }

    protected override void EnableActiveView()
    {
        PrincessOrderModel princessOrder = order as PrincessOrderModel;
        // The check icon shows only for an Activated order whose costumes are all in the
        // inventory.
        checkIcon.SetActive(princessOrder.princessOrderState == PrincessOrderModel.States.Activated && princessOrder.IsPossible(SingletonBehaviour<GameController>.Instance.CostumeInventory));
        activeGraphic.SetActive(true);
        standbyGraphic.SetActive(false);
        // lockView is optional and is hidden only if it is set.
        if (lockView != null)
        {
            lockView.SetActive(false);
        }
        collider.enabled = true;
    }

    public void OnUseCryStalButton()
    {
        // Any supplemental crystal tutorial runs first, and the crystal window opens in its
        // callback.
        SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.PrincessOrderUseCrystal, delegate
        {
            int needCrystal = Mst.Instance.mstConfig.prices.princessOrderRecoverPrice;
            UseDiamondWindow wnd = UseDiamondWindow.Generate(
                Localization.Get("PrincessOrder.UseDiamondWindow.Message"), needCrystal,
                Localization.Get("PrincessOrder.UseDiamondWindow.OK"),
                Localization.Get("PrincessOrder.UseDiamondWindow.Cancel"));

            wnd.onUseCrystal = delegate(Action<int, Vector3> applyMethod)
            {
                OnDiamondUsed(needCrystal, applyMethod);
            };
        }, true);
    }
}
