/*
 * Runs an exploration facility where the player sends workable avatars out and later collects what
 * they bring back. Tapping at home leads either to avatar selection and the quest window, or to
 * collecting leftover items, or, while a trip runs, back to the quest window. Once a party is
 * chosen, the model's explorers are replaced, avatars are linked with staggered delays, one
 * ExplorationSlot is built per explorer, and a shared counter times the trip. When that counter
 * completes, the model is told, every slot is completed and its avatar unlinked. Restore rebuilds
 * the same state after a reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ExplorationFacility : FacilityBase
{
    [SerializeField]
    private List<GameObject> productPosList;

    [SerializeField]
    private List<GameObject> dropPosList;

    private RemainingCounter counter;

    private ExplorerSelectWindow selectWindow;
    private ExplorationWindow questWindow;

    /// <summary>
    /// Holds the party chosen in the select window until the quest is confirmed; CreateExplorers
    /// copies it into the model.
    /// </summary>
    private List<FacilityModel.Explorer> tempExplorers = new List<FacilityModel.Explorer>();

    /// <summary>
    /// One slot per entry of Model.explorers, rebuilt by BuildSlots in the same order, so the slot
    /// at index i matches explorer i.
    /// </summary>
    private List<ExplorationSlot> explorationSlots = new List<ExplorationSlot>();

    /// <summary>
    /// Set when the player pays to finish the trip early, so Completed skips its own completion
    /// request that once.
    /// </summary>
    private bool isChopTime;

    //SE
    [SerializeField]
    private string collectionSE = "se_common_item_get";

    public bool NetworkLock { get; set; }

    public override void Restore()
    {
        // With no explorers there is nothing to restore, and slots stay empty.
        if (Model.explorers.Count == 0)
        {
            return;
        }

        BuildSlots();

        //探索済みのキャラがいたらステートを変更
        if (!Model.explorers[0].IsReturn)
        {
            //探索中・完了済み・帰還中のキャラがいるならば探索状態にし、アバターを配置
            foreach (FacilityModel.Explorer explorer in Model.explorers)
            {
                if (explorer.Avatar == null)
                {
                    explorer.Avatar = GetHandoffButler();
                }
                LinkAvatar(explorer.Avatar, true, 0f);
            }
            StartExploring();
        }
    }

    /// <summary>
    /// アバター管理者にアバターモデル使用予約を入れてコントローラーを取得
    /// </summary>
    /// <param name="avatarModel"></param>
    /// <param name="restore"></param>
    /// <param name="delaySeconds"></param>
    public override AvatarControl LinkAvatar(AvatarModel avatarModel, bool restore, float delaySeconds)
    {
        // The base call books the avatar; the override then swaps in the facility's travel
        // animation.
        AvatarControl control = base.LinkAvatar(avatarModel, restore, delaySeconds);

        //探索中はばらばら用アニメーションを生成して設定
        control.OverrideAnimation(GetAvatarAnimation());
        return control;
    }

    /// <summary>
    /// 探索施設用のアバターアニメーションを取得
    /// </summary>
    /// <returns></returns>
    private AvatarAnimation GetAvatarAnimation()
    {
        // An unmatched category leaves the name empty, and the lookup is done with that name.
        string name = string.Empty;
        switch (Category)
        {
            case FacilityCategory.Mine: name = "GoMine"; break;
            case FacilityCategory.Mountain: name = "GoMountain"; break;
            case FacilityCategory.Sea: name = "GoSea"; break;
        }
        return SingletonBehaviour<AvatarManager>.Instance.FindAvatarAnimation(name);
    }

    private void BuildSlots()
    {
        explorationSlots.Clear();

        foreach (FacilityModel.Explorer model in Model.explorers)
        {
            // Each explorer's avatar is looked up again by its stored avatarId, so the slot is
            // built against the current avatar model.
            AvatarModel avatar = SingletonBehaviour<AvatarManager>.Instance.FindModelByID(model.avatarId);
            model.Avatar = avatar;
            ExplorationSlot slot = new ExplorationSlot();
            slot.Initialize(this, model, OnCollected);
            explorationSlots.Add(slot);
        }
    }

    public override void OnTap(bool isHome)
    {
        if (!isHome)
        {
            base.OnTap(isHome);
            return;
        }

        // Not exploring: with everything collected a new party can be picked; otherwise one tap
        // collects one item and skips the base tap handling.
        if (!IsExploring)
        {
            if (IsAllCollected())
            {
                OpenAvatarMenu();
            }
            else
            {
                CollectFirstProduct();
                return;
            }
        }
        else
        {
            OpenQuestWindow(Model.explorers);
        }

        base.OnTap(isHome);
    }

    public void OpenAvatarMenu()
    {
        // Only avatars that are both Workable and IsAvailable are offered; if none are, a field
        // message is shown and no window opens.
        List<AvatarModel> workers = SingletonBehaviour<AvatarManager>.Instance.Workers.FindAll(a => a.Workable && a.IsAvailable);
        if (workers.Count == 0)
        {
            SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(Localization.Get("DoseNotHaveAnyWorkableAvatar"), GetCenterPoint());
            return;
        }

        AvatarCollection.SortAvatarListToExplore(workers, MstData.category);
        List<FacilityModel.Explorer> avatars = new List<FacilityModel.Explorer>();
        foreach (AvatarModel avatar in workers)
        {
            avatars.Add(new FacilityModel.Explorer
            {
                Avatar = avatar,
                facilityId = (int) Model.id
            });
        }
        
        selectWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<ExplorerSelectWindow>("QuestAvatarSelectWindow");
        
        selectWindow.Initialize(MstData.name, avatars, MstData);
        selectWindow.onQuestDecide = OnAvatarSelectDialogDecide;
        // Closing the select window drops the pending party.
        selectWindow.OnDisappeared += () =>
        {
            tempExplorers = null;
        };
    }

    private void OnAvatarSelectDialogDecide(List<FacilityModel.Explorer> list)
    {
        //参加者リストを一度一時保管
        tempExplorers = list;
        OpenQuestWindow(list);
    }

    /// <summary>
    /// クエスト発行に進むボタンコールバック
    /// </summary>
    /// <param name="list"></param>
    private void OpenQuestWindow(List<FacilityModel.Explorer> list)
    {
        questWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<ExplorationWindow>("QuestWindow");
        // The current counter is passed in, so the window can show remaining time while a trip
        // runs; it is null before a trip starts.
        questWindow.Initialize(list, Model, counter);
        questWindow.onQuestOk = OnQuestOKButton;
        questWindow.onShortageDialogOk = OnShortageDialogOkButton;
        questWindow.OnDisappeared = () =>
        {
        };
        questWindow.onShortenButtonOk = ChopTime;
    }

    /// <summary>
    /// おしごと開始ボタンコールバック
    /// </summary>
    private void OnQuestOKButton()
    {
        int needCrystal = 0;
        // Starting with no crystal cost passes a null apply method, which CreateExplorers reads as
        // "no crystals used".
        CreateExplorers(needCrystal, null);

    }

    private void OnShortageDialogOkButton(int needCrystal, Action<int, Vector3> applyMethod)
    {
        CreateExplorers(needCrystal, applyMethod);
    }

    /// <summary>
    /// Forces everyone home on the server; the crystal charge and slot completion run only in the
    /// server callback. isChopTime stops Completed from sending a second completion when the
    /// counter ends.
    /// </summary>
    private void ChopTime(int needCrystal, Action<int, Vector3> applyMethod)
    {
        isChopTime = true;
        Model.ForceReturnExplorers(() => {
            if (applyMethod != null)
            {
                applyMethod(needCrystal, Vector3.zero);
            }
            CompleteSlots();
        });
    }

    private void CreateExplorers(int needCrystal, Action<int, Vector3> applyMethod)
    {
        if (selectWindow != null)
        {
            selectWindow.Close();
        }

        // The model list is emptied and replaced by the pending party before avatars are linked.
        Model.explorers.Clear();

        Model.explorers = tempExplorers;
        Debug.Log(tempExplorers);
        //アバターのアサインを行う
        for (int i = 0; i < tempExplorers.Count; i++)
        {
            FacilityModel.Explorer explorer = tempExplorers[i];
            // Avatars appear one after another, two seconds apart: 0 s, 2 s, 4 s for three
            // explorers.
            LinkAvatar(explorer.Avatar, false, i * 2.0f);
        }

        bool useCrytal = applyMethod != null;

        // The server response fills in ids, the drop id and the obtained recipe by matching
        // avatarId. Slots and the timer below start without waiting for this callback.
        Model.CreateExplorers(tempExplorers, useCrytal, (models) =>
        {
            if (applyMethod != null)
            {
                applyMethod(needCrystal, Vector3.zero);
            }

            foreach (FacilityModel.Explorer model in models)
            {
                FacilityModel.Explorer explorer = Model.explorers.Find(e => e.avatarId == model.avatarId);
                if (explorer != null)
                {
                    explorer.id = model.id;
                    explorer.mstFacilityDropId = model.mstFacilityDropId;
                    explorer.ObtainRecipe = MstItemRecipe.FindByID(model.mstItemRecipeId);
                }
            }
        });

        BuildSlots();
        StartExploring();
    }

    /// <summary>
    /// 探索開始
    /// </summary>
    private void StartExploring()
    {
        //探索できるキャラが居ない
        if (Model.explorers.Count == 0)
        {
            return;
        }

        //すでに探索中
        if (IsExploring)
        {
            return;
        }

        // Trip timing comes from the first explorer's returnAt and GoingDuration; the counter is
        // also given the explorer count.
        FacilityModel.Explorer headExplorer = Model.explorers[0];
        counter = new ExplorationCounter(Model.explorers.Count);
        counter.Initialize(headExplorer.returnAt, headExplorer.GoingDuration);

        // IsExploring depends on counter being non-null, so setting it here is what marks the
        // facility as busy.
        counter.OnProgress = Progress;
        counter.OnCompleted = Completed;

        RemainingTimeExecuter.StartTimer(counter);

        StartWorkingAnimation();

        ExplorationStarted();
    }

    protected virtual void ExplorationStarted()
    {
    }

    /// <summary>
    /// 探索についての通達進捗をお知らせ
    /// </summary>
    protected virtual void Progress()
    {

    }

    /// <summary>
    /// Unless the trip was cut short, this sends the completion request; NetworkLock stays true
    /// until the server answers, and slots complete only then. Clearing counter ends the exploring
    /// state right away, before that answer arrives.
    /// </summary>
    protected virtual void Completed()
    {
        if (!isChopTime)
        {
            NetworkLock = true;
            Model.CompleteExplorers(()=> {
                NetworkLock = false;
                CompleteSlots();
            });
        }

        isChopTime = false;

        EndWorkingAnimation();
        counter = null;

        if (questWindow != null)
        {
            questWindow.Close();
        }
    }

    /// <summary>
    /// Each slot finishes, and its avatar control is found by avatar id and unlinked; staggered
    /// like linking, 2 s apart per index.
    /// </summary>
    public virtual void CompleteSlots()
    {
        for (int i = 0; i < explorationSlots.Count; i++)
        {
            ExplorationSlot slot = explorationSlots[i];
            
            slot.OnCompleted();
            AvatarControl avatar = avatars.Find(a => a.Id == slot.Explorer.Avatar.id.Value);
            UnlinkAvatar(avatar, i * 2.0f);
        }
    }

    /// <summary>
    /// 探索中か
    /// </summary>
    protected bool IsExploring
    {
        get { return counter != null; }
    }


    /// <summary>
    /// 探索完了とみなせるかどうか
    /// </summary>
    protected bool IsCompleted
    {
        get { return counter != null && counter.IsCompleted(); }
    }

    /// <summary>
    /// Returns the first anchor in list order with no children, meaning nothing is placed there
    /// yet, or null when all are taken.
    /// </summary>
    public GameObject GetEmptyProductionPoint()
    {
        foreach (GameObject pos in productPosList)
        {
            if (pos.transform.childCount == 0)
            {
                return pos;
            }
        }
        return null;
    }

    public GameObject GetEmptyDropPoint()
    {
        foreach (GameObject pos in dropPosList)
        {
            if (pos.transform.childCount == 0)
            {
                return pos;
            }
        }
        return null;
    }

    /// <summary>
    /// True when no explorer still holds an obtained item or a drop; with no explorers it is true.
    /// </summary>
    private bool IsAllCollected()
    {
        foreach (FacilityModel.Explorer explorer in Model.explorers)
        {
            if (explorer.IsExistObtainItem || explorer.IsExistDropItem)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Walks slots in order and stops after the first successful collection, trying the obtained
    /// item before the drop for each slot.
    /// </summary>
    private void CollectFirstProduct()
    {
        foreach (ExplorationSlot slot in explorationSlots)
        {
            FacilityModel.Explorer explorer = slot.Explorer;
            if (explorer.IsExistObtainItem)
            {
                if (slot.CollectObtainItem())
                {
                    return;
                }
            }
            if (explorer.IsExistDropItem)
            {
                if (slot.CollectDropItem())
                {
                    return;
                }
            }
        }
    }

    protected override void RenewalAvatarWorkHistory(AvatarModel avatarModel)
    {
        // Exploration renews an avatar's work history with null instead of the base behaviour.
        avatarModel.RenewalWorkHistory(null);
    }

    private void OnCollected()
    {
        SingletonBehaviour<SoundManager>.Instance.PlaySound(collectionSE);
    }
}
