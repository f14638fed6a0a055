/*
 * Confirm dialog for sending staff to a gathering facility, or for viewing a trip already under
 * way. Initialize counts how many explorers use a tool, finds the player's tool item, and fills
 * the reward grid and the staff grid. With a RemainingCounter it hides the confirm buttons and
 * shows the countdown and a title; otherwise it wires OK to OnQuestOk and shows the return time.
 * OnQuestOk either opens a shortage dialog or uses up the tools and raises onQuestOk. Crystal
 * spending is passed on to the owner through onShortageDialogOk and onShortenButtonOk.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ExplorationWindow : ConfirmDialog
{
    /// <summary>アイテム報酬グリッド</summary>
    [SerializeField]
    UIGrid obtainItemGrid;

    /// <summary>施設スタッフグリッド</summary>
    [SerializeField]
    UIGrid workAvatarGrid;

    [SerializeField]
    Prefab itemContentPrefab;

    [SerializeField]
    Prefab avatarContentPrefab;

    [SerializeField]
    GameObject confirmButtons;
    
    [SerializeField]
    GameObject remainingTimePosition;

    [SerializeField]
    UIScrollView scrollView;

    ItemModel toolItemModel;
    /// <summary>
    /// Number of explorers flagged useTool; each needs one tool.
    /// </summary>
    int requiredToolAmount = 0;

    /// <summary>行き先施設</summary>
    FacilityModel facility;

    /// <summary>OKボタン押下時のコールバック</summary>
    public Action onQuestOk;

    /// <summary>不足アラート→OKボタン選択時のコールバック</summary>
    public Action<int, Action<int, Vector3>> onShortageDialogOk;

    /// <summary>クエスト一覧で短縮ボタン押下したときのコールバック</summary>
    public Action<int, Action<int, Vector3>> onShortenButtonOk;


    public void Initialize(List<FacilityModel.Explorer> explorers, FacilityModel facility, RemainingCounter counter)
    {
        this.facility = facility;
        foreach (var e in explorers)
        {
            if (e.useTool)
            {
                // e.g. three explorers with two of them flagged need 2 tools.
                this.requiredToolAmount++;
            }
        }

        int toolItemId = FacilityModel.Explorer.ToolItemId(facility.mstFacilityId);
        this.toolItemModel = SingletonBehaviour<GameController>.Instance.Items.FindByMstID(toolItemId);

        // アイテム報酬表示
        this.InitializeObtainView();
        // スタッフ表示
        this.InitializeAvatarsView(explorers);

        // 施設稼働中
        if (counter != null)
        {
            // A running trip has nothing to confirm, so OK is not wired in this branch.
            this.confirmButtons.SetActive(false);

            this.InitializeRemainingTime(counter);

            this.SetExploringWindowTitle();
        }
        // 派遣開始時
        else
        {
            this.onOK = OnQuestOk;

            // 完了予定時間
            int time = explorers[0].GoingDuration;
            // Reads only the first explorer, so the list must not be empty; integer division
            // truncates, e.g. 150 shows "2分後に帰還します".
            descriptionLabel.text = (time / 60) + "分後に帰還します";
        }
    }


    /// <summary>
    /// 残り時間UI
    /// </summary>
    /// <param name="counter"></param>
    void InitializeRemainingTime(RemainingCounter counter)
    {
        // Returns without building any countdown when no counter is given.
        if (counter == null) { return; }

        RemainingTime timeUI = SingletonBehaviour<UIManager>.Instance.GenerateUI<RemainingTime>("QuestRemainingTime");
        timeUI.Initialize(counter);
        // Spending crystals in the countdown goes through OnChopTime, which also closes this
        // window.
        timeUI.OnCrystalUsed = OnChopTime;
        this.AddChild(timeUI);

        timeUI.BaseDepth += 1;
        Util.Reparent(remainingTimePosition, timeUI.gameObject);
    }


    /// <summary>
    /// 決定（施設稼働開始）ボタン
    /// </summary>
    void OnQuestOk(ConfirmDialog dialog)
    {
        // Short when the player owns fewer tools than explorers flagged to use one, e.g. 1 hammer
        // for 2 explorers.
        if (toolItemModel.amount < this.requiredToolAmount)
        {
            SingletonBehaviour<SoundManager>.Instance.PlaySound("se_common_decide");

            
            // ハンマー数が足りていないならアラートを出す。
            var list = new Dictionary<ItemModel, int>();
            list.Add(this.toolItemModel, this.requiredToolAmount);
            ShortageItemDialog shortageDialog = ShortageItemDialog.Generate(toolItemModel.MstItem.name + "が不足しています", "購入する", "やめておく", list, string.Empty);
            shortageDialog.onUseCrystal = (applyMethod) => {

                // Uses up all the tools currently held, not the required count, before passing the
                // crystal amount and apply callback on.
                SingletonBehaviour<GameController>.Instance.Items.UseItem(
                                                                            toolItemModel.mstItemId,
                                                                            toolItemModel.amount);

                // アラートのコールバックに繋げる
                if (this.onShortageDialogOk != null)
                    onShortageDialogOk(shortageDialog.NeedCrystalAmount, applyMethod);
            };
            // Cancelling the shortage dialog runs this window's own cancel handler.
            shortageDialog.onCancel = this.onCancel;
        }
        else
        {
            // 施設の種類によった効果音を出力

            switch (facility.Mst.category)
            {
                case FacilityCategory.Mine:

                    SingletonBehaviour<SoundManager>.Instance.PlaySound("se_etc_mine");

                    break;

                case FacilityCategory.Sea:

                    SingletonBehaviour<SoundManager>.Instance.PlaySound("se_etc_see");

                    break;


                case FacilityCategory.Mountain:

                    SingletonBehaviour<SoundManager>.Instance.PlaySound("se_etc_mount");

                    break;

                default:
                    // Categories without their own sound use the common decide sound.
                    SingletonBehaviour<SoundManager>.Instance.PlaySound("se_common_decide");
                    break;
            }


            // Uses exactly one tool per flagged explorer, then starts the trip through onQuestOk.
            SingletonBehaviour<GameController>.Instance.Items.UseItem(
                                                                        toolItemModel.mstItemId,
                                                                        this.requiredToolAmount);

            // 施設稼働開始
            if (onQuestOk != null)
                onQuestOk();
        }
    }


    #region initialize

    void InitializeAvatarsView(List<FacilityModel.Explorer> explorers)
    {
        foreach (var e in explorers)
        {
            // One ExplorerContent per explorer, in list order.
            GameObject go = Util.InstantiateTo(workAvatarGrid.gameObject, avatarContentPrefab);
            ExplorerContent content = go.GetComponent<ExplorerContent>();
            content.Initialize(e, this.facility.Mst);
        }

        workAvatarGrid.repositionNow = true;
    }


    /// <summary>子要素を生成</summary>
    void InitializeObtainView()
    {
        FamilySkillCalculator calculator = new FamilySkillCalculator(SingletonBehaviour<AvatarManager>.Instance.Workers);
        MstItemRecipe[] recipes = MstItemRecipe.FindAllRecipeByFacilityID(facility.mstFacilityId);

        foreach (var r in recipes)
        {
            // Recipes above the player's level are skipped entirely rather than shown locked.
            int userLevel = IngameController.Instance.User.Level;
            if (userLevel < r.requiredLevel)
            {
                continue;
            }

            // Skillful when the staff's combined value for the recipe's skill type reaches the
            // required level: required 3 against 4 is skillful, against 2 it is not. skillType
            // must have a value here, or .Value throws.
            bool isSkillful = r.RequiredSkillLevel <= calculator[r.skillType.Value];
            GameObject go = Util.InstantiateTo(obtainItemGrid.gameObject, itemContentPrefab);
            ExplorationContent content = go.GetComponent<ExplorationContent>();
            content.Initialize(r, isSkillful);
        }

        obtainItemGrid.repositionNow = true;
        // The scroll view is reset after the grid has been told to reposition.
        scrollView.ResetPosition();
    }


    //======================= //
    //↓action
    //======================= //

    /// <summary>施設稼働中のタイトル</summary>
    void SetExploringWindowTitle()
    {
        // Categories other than Sea, Mine and Mountain leave the description empty.
        string title = string.Empty;
        switch (this.facility.Mst.category)
        {
            case FacilityCategory.Sea:
                title = Localization.Get("ExplorationWindow.SeaTitle");
                break;

            case FacilityCategory.Mine:
                title = Localization.Get("ExplorationWindow.MineTitle");
                break;

            case FacilityCategory.Mountain:
                title = Localization.Get("ExplorationWindow.MountainTitle");
                break;
        }

        this.descriptionLabel.text = title;
    }


    /// <summary>時間短縮ボタンをタップしたときのコールバック</summary>
    void OnChopTime(int needCrystal, Action<int, Vector3> applyMethod)
    {
        if (this.onShortenButtonOk != null)
            onShortenButtonOk(needCrystal, applyMethod);

        // The window closes whether or not a handler is attached.
        Close();
    }
    #endregion
}
