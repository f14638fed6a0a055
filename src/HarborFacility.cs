/*
 * Drives a harbor whose ship comes in, sits idle while its costume-pattern lineup can be bought,
 * and sails away on a timer. Start runs only at home, choosing from the model whether to wait for
 * the ship's entry or show it idle until it leaves. Tapping checks lock, sold-out rank, a voyaging
 * ship and a busy ship in that order before opening the harbor window through the tutorial gate. A
 * repeating coroutine keeps the campaign sprites and their collider enabled only while a costume
 * campaign runs and the workshop is activated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HarborFacility : FacilityBase
{
    [SerializeField]
    private Prefab shipPrefab;

    /// <summary>
    /// Null while the ship is at sea; OnTap then shows the voyaging view instead of the shop.
    /// </summary>
    private Ship ship;

    /// <summary>
    /// One counter shared by every timer here, so each SetRemainingTimer call overwrites the
    /// previous time and callback.
    /// </summary>
    private RemainingCounter remainingCounter;

    private HarborWindow window;

    private VoyagingView voyagingView;

    [SerializeField]
    private SpriteRenderer[] campaignSprites; //港側で配信日時の間だけ有効にする在庫更新お知らせ用スプライト

    [SerializeField]
    private PolygonCollider2D campaignCollider; //在庫更新告知用スプライト上のタップ用コライダ

    //SE
    [SerializeField]
    private string leaveSe;
    [SerializeField]
    private string arrivalSe;

    /// <summary>
    /// The harbor is usable only once the workshop facility is activated.
    /// </summary>
    private bool IsUnlocked { get { return GameController.Instance.Facilities.Workshop.activated; } }

    public override void Start()
    {
        base.Start();

        if (IngameController.IsHome)
        {
            //配信中であれば告知スプライトをアクティブにするコルーチン開始
            bool isCampaign = Evt.Instance.IsCostumeCampaign;
            // Campaign art needs both an active campaign and an unlocked harbor; the coroutine
            // then rechecks this every 10 seconds.
            SetActiveCampaignObjects(isCampaign && IsUnlocked);
            StartCoroutine(SetActiveCampaignRoutine());
        }
        else
        {
            SetActiveCampaignObjects(false);
            return;
        }
        // Away from home Start has already returned, so remainingCounter exists only at home.
        remainingCounter = new RemainingCounter();

        if (!IsUnlocked)
        {
            return;
        }

        // A ship that is away waits for its entry time. Otherwise it is shown idle and leaves at
        // LeaveTime; when the rank is sold out, ShipLeave does nothing.
        if (!IsRankCompleted() && Model.IsLeaving)
        {
            SetRemainingTimer(Model.EntryTime(), () => { InitShip(Ship.ActionStateType.Entering); });
        }
        else
        {
            SetRemainingTimer(Model.LeaveTime(), ShipLeave);
            InitShip(Ship.ActionStateType.Idle);
        }
    }

    public override bool IsCallChangeRankLevel()
    {
        return true;
    }

    public void FirstArriveShip()
    {
        // Stamps the current time as the operating start, then the ship enters right away.
        Model.operationalAt = GameTime.Now;
        InitShip(Ship.ActionStateType.Entering);
    }

    public override void OnTap(bool isHome)
    {
        base.OnTap(isHome);
        if (!isHome)
        {
            return;
        }

        if (!IsUnlocked)
        {
            SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(Model.LockedMessage, GetCenterPoint());
            return;
        }

        if (IsRankCompleted())
        {
            ButlerMessagePopup.Generate("服の型番を売り切って\n船員たちは\n休みに入ったようです");
            return;
        }

        if (ship == null)
        {
            ShowVoyagingView();
            return;
        }

        // Only an idle ship opens the shop; entering or leaving ships show a message instead.
        if (ship.ActionState != Ship.ActionStateType.Idle)
        {
            SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage("現在、呼び戻す事はできません", GetCenterPoint());
            return;
        }

        SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.ActivateHarbor, () =>
        {
            OpenHarborWindow();

            // The lineup fills only in the server callback, normal models first and then event
            // models, and the window is initialized with both.
            List<CostumePatternLineupModel> lineups = new List<CostumePatternLineupModel>();
            CostumePatternLineupModel.HarborIndex((models, operationalAt, evtLineups, evt) => {
                Model.operationalAt = operationalAt;
                Evt.Instance.EvtCostumePatternLineup = evt;
                lineups.AddRange(models);
                lineups.AddRange(evtLineups);
                window.Initialize(lineups, Model);
            });
        });
    }

    public override void OnChangeRankLevel(int beforeRankLevel, int currentRankLevel)
    {
        
    }

    private void ShowVoyagingView()
    {
        // Only one voyaging view at a time.
        if (voyagingView != null)
        {
            return;
        }

        voyagingView = SingletonBehaviour<UIManager>.Instance.PresentUI<VoyagingView>("VoyagingView");

        // When the entry time is reached, the ship enters and the view closes if it is still open.
        SetRemainingTimer(Model.EntryTime(), () => {
            InitShip(Ship.ActionStateType.Entering);
            if (voyagingView != null)
            {
                voyagingView.Close();
            }
        });
        voyagingView.Initialize(remainingCounter, transform, (needCrystal, applyMethod) =>
        {
            // Paying to bring the ship in early charges crystals only after the server answers,
            // and the entry time is then taken from the returned operationalAt.
            CostumePatternLineupModel.ShipForceEnter((operationalAt) =>
            {
                if (applyMethod != null)
                {
                    applyMethod(needCrystal, Vector3.zero);
                }
                Model.operationalAt = operationalAt;
            });
        });
    }

    private void OpenHarborWindow()
    {
        if (window == null)
        {
            window = SingletonBehaviour<UIManager>.Instance.PresentUI<HarborWindow>("HarborWindow");
            window.OnLeaveListener = ShipLeave;
        }
    }

    private void InitShip(Ship.ActionStateType state)
    {
        ship = SingletonBehaviour<IngameTerritory>.Instance.Instantiate<Ship>(shipPrefab);
        ship.ExecuteAction(state);
        // Taps on the ship go to the facility's own OnTap.
        ship.OnTapListener = OnTap;
        if(state == Ship.ActionStateType.Entering)
        {
            SingletonBehaviour<SoundManager>.Instance.PlaySound(arrivalSe);
        }
    }

    private void ShipLeave()
    {
        if (IsRankCompleted())
        {
            return;
        }
        SingletonBehaviour<SoundManager>.Instance.PlaySound(leaveSe);
        ship.ExecuteAction(Ship.ActionStateType.Leaving);
    }

    private void SetRemainingTimer(GameTime triggerTime, Action onCompletedCallback)
    {
        // The timer runs from now to triggerTime and then calls the callback.
        remainingCounter.Initialize(GameTime.Now, triggerTime);
        remainingCounter.OnCompleted = onCompletedCallback;
        RemainingTimeExecuter.StartTimer(remainingCounter);
    }

    /// <summary>
    /// 現在のランクのコスチュームを全て購入したかどうか
    /// </summary>
    /// <returns></returns>
    private bool IsRankCompleted()
    {
        // Gathers the pattern items for costumes whose rarity belongs to the user's rank.
        List<int> rarityList = MstItem.CostumeRarities(IngameController.Instance.User.RankLevel);
        MstCostume[] mstCostumes = Array.FindAll(Mst.Instance.mstCostume, costume => rarityList.Contains(costume.rarity));
        MstItem[] mstItems = Array.FindAll(Mst.Instance.mstItem, i => Array.Exists(mstCostumes, c => c.costumePatternId == i.id));
        List<MstItem> mstItemList = new List<MstItem>(mstItems);

        // While the player's items are not loaded, the rank counts as not completed.
        if (GameController.Instance.Items == null)
        {
            return false;
        }

        //EVT中はEVT用の型求め、違うなら除外
        if (Evt.Instance.IsCostumeCampaign)
        {
            // During a campaign the event lineup items are added, and event patterns outside that
            // lineup are dropped; with no campaign every event pattern is dropped.
            int[] evtItemIds = Evt.Instance.evtCostumePatternLineup.LineupMstIds;
            foreach (int id in evtItemIds)
            {
                MstItem mst = MstItem.FindByID(id);
                mstItemList.Add(mst);
            }
            mstItemList.RemoveAll(m => m.IsEvtCostumePattern && !Array.Exists(evtItemIds, id => id == m.id));
        }
        else
        {
            mstItemList.RemoveAll(m => m.IsEvtCostumePattern);
        }

        // An empty list counts as not completed; otherwise every remaining pattern must be held
        // with amount above zero.
        return mstItemList.Count > 0 && mstItemList.TrueForAll(i => GameController.Instance.Items.FindByMstID(i.id).amount > 0);
    }

    /// <summary>
    /// 在庫更新告知用のアクティベートリクエスト処理
    /// </summary>
    /// <param name="isActive"></param>
    private void SetActiveCampaignObjects(bool isActive)
    {
        foreach(SpriteRenderer sr in campaignSprites)
        {
            sr.enabled = isActive;
        }
        campaignCollider.enabled = isActive;
    }

    /// <summary>
    /// 10秒ごとに配信中か確かめ続ける永久ループ
    /// </summary>
    /// <returns></returns>
    private IEnumerator SetActiveCampaignRoutine()
    {
        // Runs for as long as the component's coroutines run, checking again every 10 seconds.
        while (true)
        {
            yield return new WaitForSeconds(10f);
            bool isCampaign = Evt.Instance.IsCostumeCampaign;
            SetActiveCampaignObjects(isCampaign && IsUnlocked);
        }
    }
}
