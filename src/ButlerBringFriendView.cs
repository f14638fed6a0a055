/*
 * Screen on which the player's avatar chooses a candidate to propose to. Initialize stores the
 * avatar and candidate list and reorders it; Open rebuilds the candidate rows and the player's own
 * panel. A proposal runs in steps: the approach window, then the ring window with its crystal
 * cost, then Propose. Success starts the success event, disables every row button and raises
 * OnExecuteMarry. Failure reloads proposals and shows a conflict dialog for an accepted proposal
 * from this avatar. selectedAvatar and selectedAvatarIndex carry the choice across these steps and
 * are reset on cancel or when the event ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ButlerBringFriendView : BaseUI
{
    /// <summary>
    /// Holds both buttons of every row created, so ItemButtonOff can disable them together.
    /// </summary>
    private List<UIButton> itemButtonList = new List<UIButton>();

    private AvatarModel myAvatar;
    private List<FianceAvatarModel> avatarModels;

    private FianceAvatarModel selectedAvatar;
    private int selectedAvatarIndex = 0;
    
    [SerializeField]
    private UIAvatarView avatarView;
    [SerializeField]
    private GameObject familyHeadIcon;
    [SerializeField]
    private GameObject konkatuIcon;
    [SerializeField]
    private UILabel nameLabel;
    [SerializeField]
    private UILabel ageLabel;
    [SerializeField]
    private GameObject maleIcon;
    [SerializeField]
    private GameObject femaleIcon;
    [SerializeField]
    private Prefab bringFriendItemPrefab;
    [SerializeField]
    private UIGrid contentsGrid;
    [SerializeField]
    private UIScrollView scrollView;
    [SerializeField]
    private UILabel myHouseCapacity;

    /// <summary>
    /// OnProposal and OnProposalConfirmed create these only while the field is null, so repeated
    /// taps open no second window.
    /// </summary>
    private ProposeApproachWindow approachWindow;
    private SelectRingWindow ringWindow;

    public Action OnExecuteMarry;

    /// <summary>
    /// Becomes true once Propose succeeds and is read through IsPropose.
    /// </summary>
    private bool isPropose = false;

    public bool IsPropose
    {
        get { return this.isPropose; }
    }

    /// <summary>
    /// OnDetail creates and pushes the detail page only while this field is null.
    /// </summary>
    private ButlerBringFriendDetailView detailView;

    /// <summary>
    /// Rows are rebuilt on every open, so Initialize must run before Open.
    /// </summary>
    public override void Open(bool animation)
    {
        base.Open(animation);
        RefreshView();
    }

    public void Initialize(AvatarModel avatar, List<FianceAvatarModel> npcModels)
    {
        this.myAvatar = avatar;
        this.avatarModels = npcModels;
        SortAvatarModels();
    }


    /// <summary>
    /// Order after sorting: new comers in their original order, then non-new-comer dreamboats in
    /// original order, then the rest by relationship. Example: D dreamboat, N new comer, X
    /// relationship 2, Y relationship 1 gives N, D, Y, X. The caller's list is the same object, so
    /// it is sorted in place and loses its dreamboat entries. List.Sort is not stable, so equal
    /// relationships may swap.
    /// </summary>
    private void SortAvatarModels()
    {
        var dreamboat = this.avatarModels.FindAll(f => f.relationship == NpcAvatarModel.Relationship.dreamboat);
        var newComer = this.avatarModels.FindAll(f => f.IsNewComer);

        this.avatarModels.Sort((a, b) => a.relationship.CompareTo(b.relationship));

        for (int i = 0; i < dreamboat.Count; i++)
        {
            this.avatarModels.Remove(dreamboat[i]);
        }

        dreamboat.AddRange(this.avatarModels);

        for (int i = 0; i < newComer.Count; i++)
        {
            dreamboat.Remove(newComer[i]);
        }

        newComer.AddRange(dreamboat);

        this.avatarModels = newComer;
    }


    private void RefreshView()
    {
        // Old rows are deleted first so each refresh leaves one row per candidate.
        Util.DeleteAllChildren(this.contentsGrid.transform);
        UpdateView();
    }

    private void UpdateView()
    {
        RightContentsSet();
        LeftContentsSet();
    }

    private void RightContentsSet()
    {
        for (int i = 0; i < this.avatarModels.Count; i++)
        {
            FianceAvatarModel model = this.avatarModels[i];
            var item = Util.InstantiateTo(this.contentsGrid.gameObject, this.bringFriendItemPrefab);

            // The four-digit prefix, such as 0012 for row 12, keeps object names in list order.
            item.name = i.ToString("D4") + item.name;

            ButlerBringFriendItem itemScript = item.GetComponent<ButlerBringFriendItem>();
            itemScript.Initialize(model, i);
            itemScript.onProposal = OnProposal;
            itemScript.onDetailButton = OnDetail;

            itemButtonList.Add(itemScript.ProposalButton);
            itemButtonList.Add(itemScript.DetailButton);
        }

        this.contentsGrid.repositionNow = true;
        this.scrollView.ResetPosition();
    }

    private void LeftContentsSet()
    {
        this.avatarView.Initialize(this.myAvatar, true, AnimationStatus.Idle, false);
        this.nameLabel.text = this.myAvatar.name;
        this.ageLabel.text = Localization.Format("Common.Avatar.AgeText", this.myAvatar.Age);

        if (this.myAvatar.gender == AvatarModel.Gender.Male)
        {
            this.maleIcon.SetActive(true);
            this.femaleIcon.SetActive(false);
        }
        else
        {
            this.maleIcon.SetActive(false);
            this.femaleIcon.SetActive(true);
        }

        // The head icon and konkatuIcon follow the avatar's IsHead and MarriageActivity flags.
        this.familyHeadIcon.SetActive(this.myAvatar.IsHead);
        this.konkatuIcon.SetActive(myAvatar.MarriageActivity);

        UpdateCapacityLabel();
    }

    private void UpdateCapacityLabel()
    {
        // Shows the worker count against the capacity of the player's house facility.
        this.myHouseCapacity.text = Localization.Format(
            "Common.Avatar.AdultChildLabel", 
            SingletonBehaviour<AvatarManager>.Instance.Workers.Count,
            SingletonBehaviour<FacilityManager>.Instance.MyHouseFacility.Model.Capacity);
    }

    private void PlayExpandAnimation()
    {
        // Either component may be absent; each is used only when present, and the label is
        // refreshed afterwards.
        var effect = this.myHouseCapacity.GetComponent<Effect>();
        var animator = this.myHouseCapacity.GetComponent<Animator>();

        if (effect != null) 
        {
            effect.Show();
        }
        if (animator != null)
        {
            animator.enabled = true;
        }

        UpdateCapacityLabel();
    }

    /// <summary>
    /// Called from rows and from the detail page; num is a position in the sorted list.
    /// </summary>
    private void OnProposal(FianceAvatarModel model, int num)
    {
        this.selectedAvatar = model;
        this.selectedAvatarIndex = num;

        if (this.approachWindow == null)
        {
            approachWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<ProposeApproachWindow>("AvatarListProposeWindow");
            approachWindow.Initialize(this.myAvatar, this.selectedAvatar);
            approachWindow.SetView(
                Localization.Get("ProposeApproachWindow.Propose.Message"),
                Localization.Format("ProposeApproachWindow.Propose.SubMessage", model.name),
                Localization.Get("ProposeApproachWindow.Propose.OK"),
                Localization.Get("ProposeApproachWindow.Propose.Cancel"));
            approachWindow.onOK = (ap) => OnProposalConfirmed(ap);
            // Cancelling clears the selection so the next proposal starts fresh.
            approachWindow.onCancel = (ap) =>
            {
                this.selectedAvatar = null;
                this.selectedAvatarIndex = 0;
            };
        }
    }

    private void OnProposalConfirmed(AvatarModel avatarModel)
    {
        if (this.ringWindow == null)
        {
            // The crystal cost depends on the candidate's relationship and is captured so the ring
            // callback uses the same amount.
            var needCrystal = CrystalCalculator.ProposalNpc(this.selectedAvatar.relationship);
            ringWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<SelectRingWindow>("SingleRingWindow");
            ringWindow.InitializeCrystal(needCrystal);

            ringWindow.onRing = () => OnRingSelected(needCrystal, null);
        }
    }

    private void OnRingSelected(int needCrystal, Action<int, Vector3> applyMethod)
    {
        // The lock is released in the success callback or, on failure, once proposals have
        // reloaded.
        SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);

        this.selectedAvatar.Propose(
            m =>
            {
                SingletonBehaviour<UIManager>.Instance.Unlock();
                this.isPropose = true;
                OnMarryRequestSuccsess(m);
            },
            s =>
            {
                // On failure, proposals are reloaded and each accepted one sent by this avatar
                // gets its own conflict dialog carrying the failure message. With no match, the UI
                // is only unlocked.
                SingletonBehaviour<AvatarEventChecker>.Instance.ReloadProposal(collection =>
                    {
                        SingletonBehaviour<UIManager>.Instance.Unlock();
                        foreach (var reloadedModel in collection)
                        {
                            if (reloadedModel.fromAvatarId == myAvatar.id && reloadedModel.state == ProposalModel.State.Accepted)
                            {
                                // Runs when the dialog is confirmed: it closes the navigation root
                                // and then triggers the proposal event check.
                                Action callback = () =>
                                    {
                                        if (this.navigation != null)
                                        {
                                            this.navigation.BaseUI.Close();
                                        }
                                        OnMarryRequestSuccsess(myAvatar, reloadedModel);
                                    };
                                OnMarryRequestConflict(s, callback);
                            }
                        }
                    });
            });
    }

    private void OnMarryRequestSuccsess(FianceAvatarModel spouse)
    {
        var eventObject = SingletonBehaviour<EventManager>.Instance.Generate<EventProposeSuccess>();

        // The tutorial variant also receives the selected row's index.
        if (SingletonBehaviour<TutorialManager>.Instance.InTutorial)
        {
            eventObject.InitializeNpcInTutorial(this.myAvatar, spouse, this.selectedAvatarIndex);
        }
        else
        {
            eventObject.InitializeNpc(this.myAvatar, spouse);
        }
        eventObject.onEventFinish = () => OnMarriageCutinFinish();
        SingletonBehaviour<EventManager>.Instance.StartEvent();
        // Row buttons are disabled so no second proposal can start while the event plays.
        ItemButtonOff();

        if (this.OnExecuteMarry != null) { OnExecuteMarry(); }
    }

    private void OnMarryRequestSuccsess(AvatarModel fromAvatar, ProposalModel proposal)
    {
        // Hands off to AvatarEventChecker's proposal check instead of starting a success event
        // here.
        SingletonBehaviour<AvatarEventChecker>.Instance.CheckProposalEvent();
    }

    private void OnMarryRequestFail(FianceAvatarModel newAvatar)
    {
        var eventObject = SingletonBehaviour<EventManager>.Instance.Generate<EventProposeFail>();
        eventObject.SetParameters(this.myAvatar, newAvatar);
        eventObject.onEventFinish = () => OnMarriageCutinFinish();
        SingletonBehaviour<EventManager>.Instance.StartEvent();
        ItemButtonOff();
    }

    private void OnMarryRequestConflict(string message, Action callback=null)
    {
        // Confirming runs the callback, if any, and then closes the navigation root.
        var dialog = ButlerConfirmDialog.GenerateDialog(message, "OK");
        dialog.onOK = d =>
        {
            if (callback != null)
            {
                callback();
            }
            this.navigation.BaseUI.Close();
        };
    }

    /// <summary>
    /// When the event ends, the selection is cleared and the whole navigation root is closed.
    /// </summary>
    private void OnMarriageCutinFinish()
    {
        this.selectedAvatar = null;
        this.selectedAvatarIndex = 0;
        this.navigation.BaseUI.Close();
    }

    private void OnDetail(int index)
    {
        if (this.detailView == null)
        {
            detailView = SingletonBehaviour<UIManager>.Instance.GenerateUI<ButlerBringFriendDetailView>("ButlerBringFriendDetailView");
            // The index refers to the sorted list, which the detail page also receives for paging.
            detailView.Initialize(this.avatarModels[index], this.avatarModels, this.myAvatar, index);
            detailView.onProposal = OnProposal;
            this.navigation.BaseUI.AddChild(detailView);
            this.navigation.PushUI(detailView, true);
        }
    }

    private void ItemButtonOff()
    {
        // With no rows nothing is done; buttons of rows already destroyed are skipped by the null
        // check.
        if (itemButtonList.Count <= 0)
        {
            return;
        }

        itemButtonList.ForEach(n =>
            {
                if (n != null)
                {
                    n.isEnabled = false;
                }
            });
    }
}
