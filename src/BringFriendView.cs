/*
 * Lists marriage candidates on the right and the player's avatar with household capacity on the
 * left, and runs the proposal flow. Choosing a candidate from a row or from the detail view calls
 * OnProposal, which checks that the offer has not expired and opens an approach window. Confirming
 * that window either deals with a full household (retire someone or expand) or opens the ring
 * window. The chosen ring leads to OnRingSelected, which sends the proposal and, on reply, plays a
 * success or failure event and then closes the whole UI. selectedAvatar and selectedAvatarIndex
 * carry the choice between these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MiniJSON;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

public class BringFriendView : BaseUI {
    /// <summary>
    /// One ring is used up when proposing with a ring item; this is the amount passed to the item
    /// apply callback.
    /// </summary>
    private const int DecreaseRingItem = 1;
    AvatarModel myAvatar;
    List<NpcAvatarModel> avatarModels;
    NpcAvatarModel selectedAvatar;
    /// <summary>
    /// Index of the selected candidate; it is read only by the tutorial success event.
    /// </summary>
    int selectedAvatarIndex;

    [SerializeField]
    UIAvatarView avatarView;
    [SerializeField]
    GameObject familyHeadIcon;
    [SerializeField]
    GameObject konkatuIcon;
    [SerializeField]
    UILabel nameLabel;
    [SerializeField]
    UILabel ageLabel;
    [SerializeField]
    GameObject maleIcon;
    [SerializeField]
    GameObject femaleIcon;
    [SerializeField]
    Prefab bringFriendItemPrefab;
    [SerializeField]
    UIGrid contentsGrid;
    [SerializeField]
    UIScrollView scrollView;

    [SerializeField]
    UILabel myHouseCapacity;

    ProposeApproachWindow approachWindow;
    SelectRingWindow ringWindow;
    RetirableAvatarListWindow retirableAvatarListWindow;

    /// <summary>
    /// Proposal and detail buttons of every row, collected so they can all be disabled once a
    /// result event starts.
    /// </summary>
    List<UIButton> itemButtonList = new List<UIButton>();

    bool isPropose;
    /// <summary>
    /// Set once the server has answered a proposal; the window reads it and refuses to close.
    /// </summary>
    public bool IsPropose { get { return isPropose; } }

    BringFriendDetailView detailView;

    /// <summary>
    /// Rendering happens on open, so Initialize must have supplied the models before this.
    /// </summary>
    public override void Open(bool animation) {
        base.Open(animation);

        RefreshView();
    }

    public void Initialize(AvatarModel avatar, List<NpcAvatarModel> npcModels) {
        myAvatar = avatar;
        avatarModels = npcModels;
    }

    private void RefreshView() {
        // Clears the earlier rows so that reopening does not duplicate them.
        Util.DeleteAllChildren(contentsGrid.transform);
        UpdateView();
    }

    private void UpdateView() {
        // -------- 右側の処理　--------------
        RightContentsSet();

        // -------- 左側の処理 ---------------
        LeftContentsSet();
    }

    private void RightContentsSet() {
        for (int i = 0; i < avatarModels.Count; i++) {
            NpcAvatarModel model = avatarModels[i];
            GameObject itemObj = Util.InstantiateTo(contentsGrid.gameObject, bringFriendItemPrefab);
            // Prefixes a zero-padded index (row 7 becomes "0007" plus the prefab name), so rows
            // keep list order when ordered by name.
            itemObj.name = i.ToString("D4") + itemObj.name;
            BringFriendItem item = itemObj.GetComponent<BringFriendItem>();
            item.Initialize(model, i);
            item.onProposal = OnProposal;
            item.onDetailButton = OnDetail;
            itemButtonList.Add(item.ProposalButton);
            itemButtonList.Add(item.DetailButton);
        }

        // Asks the grid to lay out the new rows and resets the scroll position.
        contentsGrid.repositionNow = true;
        scrollView.ResetPosition();
    }

    private void LeftContentsSet() {
        avatarView.Initialize(myAvatar, true, AnimationStatus.Idle);
        nameLabel.text = myAvatar.name;
        ageLabel.text = Localization.Format("Common.Avatar.AgeText", myAvatar.Age);

        if (myAvatar.gender == AvatarModel.Gender.Male) {
            maleIcon.SetActive(true);
            femaleIcon.SetActive(false);
        }
        else {
            maleIcon.SetActive(false);
            femaleIcon.SetActive(true);
        }

        //家督の確認
        familyHeadIcon.SetActive(myAvatar.IsHead);

        //婚活の確認
        konkatuIcon.SetActive(myAvatar.MarriageActivity);

        UpdateCapacityLabel();
    }

    private void UpdateCapacityLabel() {
        // Shows workers in use over house capacity, for example "5/6人".
        myHouseCapacity.text = string.Format("{0}/{1}人",
            SingletonBehaviour<AvatarManager>.Instance.Workers.Count,
            SingletonBehaviour<FacilityManager>.Instance.MyHouseFacility.Model.Capacity);
    }

    /// <summary>
    /// Runs after the house is expanded: plays the optional effect and animator on the capacity
    /// label, then shows the new capacity.
    /// </summary>
    private void PlayExpandAnimation() {
        Effect effectPlayer = myHouseCapacity.GetComponent<Effect>();
        Animator animator = myHouseCapacity.GetComponent<Animator>();

        if (effectPlayer != null)
            effectPlayer.Show();

        if (animator != null)
            animator.enabled = true;

        UpdateCapacityLabel();
    }

    /// <summary>
    /// Returns false and shows the time-limit window if the candidate's offer has expired. Expiry
    /// is not checked during the tutorial.
    /// </summary>
    private bool TryProposal(NpcAvatarModel model) {
        if (SingletonBehaviour<TutorialManager>.Instance.InTutorial) {
            return true;
        }

        if (GameTime.Now > model.expiresAt.Value) {
            FriendTimeLimitOver();
            return false;
        }

        return true;
    }

    // -------- ①親友の選択から --------
    private void OnProposal(NpcAvatarModel model, int num) {
        selectedAvatar = model;
        selectedAvatarIndex = num;

        // The expiry check runs before any window opens; if it fails, the time-limit window takes
        // over.
        if (!TryProposal(selectedAvatar)) {
            return;
        }

        // No second approach window opens while an earlier one still exists. Unity reports
        // destroyed windows as null, so a new one can open later.
        if (approachWindow == null) {
            approachWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<ProposeApproachWindow>("AvatarListProposeWindow");
            approachWindow.Initialize(myAvatar, selectedAvatar);
            approachWindow.SetView(
                Localization.Get("ProposeApproachWindow.Propose.Message"),
                Localization.Format("ProposeApproachWindow.Propose.SubMessage", model.name),
                Localization.Get("ProposeApproachWindow.Propose.OK"),
                Localization.Get("ProposeApproachWindow.Propose.Cancel"));

            approachWindow.onOK = OnProposalConfirmed;
            // Cancelling clears the selection so that a later step cannot act on it.
            approachWindow.onCancel = (AvatarModel m) => {
                selectedAvatar = null;
                selectedAvatarIndex = 0;
            };
        }
    }

    /// <summary>
    /// Runs after the approach window is confirmed. If the household is full, it routes to freeing
    /// room and returns without proposing, so the player has to propose again afterwards. Otherwise
    /// it opens the ring window with the options that apply.
    /// </summary>
    private void OnProposalConfirmed(AvatarModel avatarModel) {
        //婚活のプロポーズ時に空きがない場合
        if (SingletonBehaviour<AvatarManager>.Instance.IsCapacityOver) {
            MstFacilityExpansion ex = SingletonBehaviour<FacilityManager>.Instance.facilityCollection.MyHouse.NextExpansion;
            //拡張できない場合（最大Lv・Lv足りない）
            if (ex == null || ex.requiredLevel > IngameController.Instance.User.Level) {
                ButlerConfirmDialog dialog = ButlerConfirmDialog.GenerateDialog(
                                    Localization.Get("BringFriendView.MyHouseCapacityOver.UnExpandable.ButlerMessage"),
                                    Localization.Get("Common.Dialog.YesButtonText"),
                                    Localization.Get("Common.Dialog.NoButtonText"));

                dialog.onOK = (ConfirmDialog c) => {
                    if (retirableAvatarListWindow == null) {
                        retirableAvatarListWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<RetirableAvatarListWindow>("RetirableAvatarListWindow");
                        // Retirement candidates are workers who can retire, minus those
                        // FindNotHesitant filters out against received proposals, minus the
                        // player's own avatar. They are sorted by birthday, with the head placed
                        // first.
                        AvatarCollection collection = SingletonBehaviour<AvatarManager>.Instance.Workers.FindCanRetire();
                        collection = collection.FindNotHesitant(SingletonBehaviour<GameController>.Instance.Proposals.Received);
                        collection.Remove(myAvatar);
                        AvatarCollection.SortBirthday(collection);
                        AvatarCollection.HeadToFirst(collection);
                        // When the list closes, the capacity label is refreshed, and if
                        // IsReloadBringFriend is set the whole UI closes.
                        retirableAvatarListWindow.OnDisappeared = () => {
                            UpdateCapacityLabel();
                            if (IngameController.Instance.IsReloadBringFriend) {
                                navigation.BaseUI.Close();
                            }
                        };
                        retirableAvatarListWindow.Initialize(collection);
                    }
                };
            }
            //拡張できる場合
            else {
                ConfirmAvatarCommentWindow dialog = ConfirmAvatarCommentWindow.Generate(
                avatarModel,
                Localization.Get("BringFriendView.MyHouseCapacityOver.Expandable.AvatarMessage"),
                Localization.Get("BringFriendView.MyHouseCapacityOver.Expandable.ConfirmExpand")
                );
                dialog.onOK = (ConfirmDialog c) => {
                    //拡張ウィンドウを開いて処理
                    InventoryExtensionWindow expandWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<InventoryExtensionWindow>("InventoryExtensionWindow");
                    expandWindow.Initialize(SingletonBehaviour<FacilityManager>.Instance.facilityCollection.MyHouse);

                    // After a successful expansion the label animates and shows the new capacity;
                    // the proposal still has to be made again.
                    expandWindow.SetExpandCallback((InventoryExtensionWindow d) => {
                        PlayExpandAnimation();
                    });
                };
            }
            return;
        }


        //婚活のプロポーズ時に空きがあればリング選択
        //--------- リングの処理 ---------
        if (ringWindow == null) {
            // The crystal price depends on the candidate's relationship. It is also the amount
            // passed by the plain ring button.
            int needCrystal = CrystalCalculator.ProposalNpc(selectedAvatar.relationship);

            ringWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<SelectRingWindow>("SelectRingWindow");

            MstItem ringItem = GetMstRingItem(selectedAvatar);
            // A value of -1 means there is no ring item for this relationship or none is owned;
            // both -1 and 0 fail the check below.
            int havingAmount = GetHavingAmount(SingletonBehaviour<GameController>.Instance.Items, ringItem);
            Debug.Log("havingAmount = " + havingAmount);

            //「各関係」のリングを所有していれば
            if (ringItem != null && havingAmount > 0 && !SingletonBehaviour<TutorialManager>.Instance.InTutorial) {
                ringWindow.InitializeItem(ringItem, havingAmount);
                ringWindow.onItemRing = (System.Action<int, Vector3> applyItemMethod) => {
                    ConfirmDialog dialog = ConfirmDialog.Generate(
                        string.Format(Localization.Get("BringFriendView.UseItemRing.Message"), ringItem.name),
                        Localization.Get("BringFriendView.UseItemRing.OK"),
                        Localization.Get("BringFriendView.UseItemRing.Cancel"),
                        null,
                        true
                        );
                    dialog.onOK = (ConfirmDialog c) => {
                        // Passing only the item apply callback selects the item proposal in
                        // OnRingSelected.
                        OnRingSelected(DecreaseRingItem, null, applyItemMethod);
                    };
                };
            }
            else {
                ringWindow.InitializeCrystal(needCrystal);

                ringWindow.onExpensiveRing = (System.Action<int, Vector3> applyCrystalMethod) => {
                    // During the tutorial the crystal ring skips the confirmation; OnRingSelected
                    // then only shows a butler message.
                    if (SingletonBehaviour<TutorialManager>.Instance.InTutorial) {
                        OnRingSelected(needCrystal, applyCrystalMethod, null);
                    }
                    else {
                        ConfirmDialog dialog = ConfirmDialog.Generate(
                            string.Format(Localization.Get("BringFriendView.UseExpensiveRing.Message"), needCrystal),
                            Localization.Get("BringFriendView.UseExpensiveRing.OK"),
                            Localization.Get("BringFriendView.UseExpensiveRing.Cancel"));
                        dialog.onOK = (ConfirmDialog c) => {
                            OnRingSelected(needCrystal, applyCrystalMethod, null);
                        };
                    }
                };
            }
            // The plain ring passes no apply callbacks, so OnRingSelected sends a normal proposal
            // without the expensive flag.
            ringWindow.onRing = () => {
                OnRingSelected(needCrystal, null, null);
            };


        }
    }

    /// <summary>
    /// Sends the proposal for the chosen ring, and which callback is non-null picks the kind. A
    /// crystal callback means the expensive ring, an item callback means a ring item, and neither
    /// means the plain ring. UI input stays locked until the server replies through either
    /// callback.
    /// </summary>
    private void OnRingSelected(int needAmount, Action<int, Vector3> applyCrystalMethod, Action<int, Vector3> applyItemMethod) {
        // Checked again because time passes while the ring window is open.
        if (!TryProposal(selectedAvatar)) {
            return;
        }
        bool isExpensiveRing = (applyCrystalMethod != null);
        bool useItemRing = (applyItemMethod != null && !SingletonBehaviour<TutorialManager>.Instance.InTutorial);

        // The tutorial sends no request: the expensive ring only gets a butler message, and any
        // other ring goes straight to the success event.
        if (SingletonBehaviour<TutorialManager>.Instance.InTutorial) {
            if (isExpensiveRing) {
                ButlerMessageWindow butlerMessageWindow = SingletonBehaviour<UIManager>.Instance.GenerateUI<ButlerMessageWindow>("ButlerMessageWindow");
                butlerMessageWindow.Initialize(Localization.Get("Tutorial.BringFriend.Butler.ExpensiveRingMessage"));
                butlerMessageWindow.NoticeMessageMode = true;
                butlerMessageWindow.Open();
            }
            else {
                OnMarryRequestSuccsess(selectedAvatar);
            }
        }
        else {
            SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
            if (useItemRing) {
                selectedAvatar.ProposeWithItem((NpcAvatarModel m) => {
                    SingletonBehaviour<UIManager>.Instance.Unlock();
                    // Marks the proposal as answered before the result is shown; from here on the
                    // window refuses to close.
                    isPropose = true;
                    if (applyItemMethod != null) {
                        // Reports the one ring used to the ring window, with a zero position.
                        applyItemMethod(needAmount, Vector3.zero);
                    }

                    // The returned model has an id only when the proposal was accepted; without
                    // one, the failure event plays.
                    if (m.id.HasValue) {
                        OnMarryRequestSuccsess(m);
                    } else {
                        OnMarryRequestFail(m);
                    }
                }, (string s) => {
                    SingletonBehaviour<UIManager>.Instance.Unlock();
                    // On a request error, input is unlocked and the message is shown in a dialog
                    // that closes the UI.
                    OnMarryRequestConflict(s);
                });
            } else {
                selectedAvatar.Propose(isExpensiveRing, (NpcAvatarModel m) => {
                    SingletonBehaviour<UIManager>.Instance.Unlock();
                    isPropose = true;
                    if (applyCrystalMethod != null) {
                        applyCrystalMethod(needAmount, Vector3.zero);
                    }

                    if (m.id.HasValue) {
                        OnMarryRequestSuccsess(m);
                    } else {
                        OnMarryRequestFail(m);
                    }
                }, (string s) => {
                    SingletonBehaviour<UIManager>.Instance.Unlock();
                    OnMarryRequestConflict(s);
                });
            }
        }

    }

    /// <summary>
    /// Finds the first master item whose category is the ring category for the candidate's
    /// relationship. Returns null if none matches or the relationship is not handled.
    /// </summary>
    private MstItem GetMstRingItem(NpcAvatarModel avatar) {
        List<MstItem> itemList = new List<MstItem>(Mst.Instance.mstItem);
        MstItem ringItem = null;
        switch (avatar.relationship) {
            case NpcAvatarModel.Relationship.dreamboat:
                ringItem = itemList.Find((MstItem m) => m.category == ItemCategory.DreamboatRing);
                break;
            case NpcAvatarModel.Relationship.weirdo:
                ringItem = itemList.Find((MstItem m) => m.category == ItemCategory.AttractiveRing);
                break;
            case NpcAvatarModel.Relationship.attractive:
                ringItem = itemList.Find((MstItem m) => m.category == ItemCategory.AttractiveRing);
                break;
            case NpcAvatarModel.Relationship.pleasing:
                ringItem = itemList.Find((MstItem m) => m.category == ItemCategory.PleasingRing);
                break;
            case NpcAvatarModel.Relationship.unsavory:
                ringItem = itemList.Find((MstItem m) => m.category == ItemCategory.UnsavoryRing);
                break;
            case NpcAvatarModel.Relationship.newComer:
                ringItem = itemList.Find((MstItem m) => m.category == ItemCategory.AttractiveRing);
                break;
            default:
                Debug.Log("relationship is not found");
                break;
        }
        return ringItem;
    }

    /// <summary>
    /// Returns the owned count of the given ring, or -1 when there is no master item or the player
    /// owns none of it.
    /// </summary>
    private int GetHavingAmount(ItemCollection items, MstItem targetMstItem) {
        if (targetMstItem == null) {
            return -1;
        }
        int amount = -1;
        ItemModel targetItem = items.FindByMstID(targetMstItem.id);
        if (targetItem != null) {
            amount = targetItem.amount;
        }
        return amount;
    }

    // -------- ③結果表示 ---------
    private void OnMarryRequestSuccsess(NpcAvatarModel spouse) {
        // Both result events end by clearing the selection and closing the UI. Row buttons are
        // disabled at once, so no second proposal can start while the event plays.
        EventProposeSuccess eventSuccess = SingletonBehaviour<EventManager>.Instance.Generate<EventProposeSuccess>(false, false);

        if (SingletonBehaviour<TutorialManager>.Instance.InTutorial) {
            // The tutorial variant also takes the selected row index.
            eventSuccess.InitializeNpcInTutorial(myAvatar, spouse, selectedAvatarIndex);
        }
        else {
            eventSuccess.InitializeNpc(myAvatar, spouse);
        }

        eventSuccess.onEventFinish = () => {
            OnMarriageCutinFinish();
        };

        SingletonBehaviour<EventManager>.Instance.StartEvent();

        ItemButtonOff();
    }

    private void OnMarryRequestFail(NpcAvatarModel newAvatar) {
        EventProposeFail eventFail = SingletonBehaviour<EventManager>.Instance.Generate<EventProposeFail>(false, false);

        eventFail.SetParameters(myAvatar, newAvatar);
        eventFail.onEventFinish = () => {
            OnMarriageCutinFinish();
        };

        SingletonBehaviour<EventManager>.Instance.StartEvent();

        ItemButtonOff();
    }

    // -------- ④リクエスト拒否 ---------
    private void OnMarryRequestConflict(string message) {
        ConfirmDialog errorDialog = ConfirmDialog.Generate(
            message,
            "OK");
        errorDialog.onOK = (ConfirmDialog d) => {
            navigation.BaseUI.Close();
        };
    }

    // -------- ⑤ムービー終わり ---------
    private void OnMarriageCutinFinish() {
        selectedAvatar = null;
        selectedAvatarIndex = 0;

        navigation.BaseUI.Close();
    }

    // -------- ⑥詳細 ---------
    private void OnDetail(int index) {
        // The detail view is created only while no earlier one exists, then pushed onto this UI's
        // navigation. Its offer button uses this same OnProposal, carrying the detail view's
        // current index.
        if (detailView == null) {
            detailView = SingletonBehaviour<UIManager>.Instance.GenerateUI<BringFriendDetailView>("BringFriendDetailView");
            detailView.Initialize(avatarModels[index], avatarModels, myAvatar, index);

            detailView.onProposal = OnProposal;

            navigation.BaseUI.AddChild(detailView);
            navigation.PushUI(detailView);
        }
    }

    private void FriendTimeLimitOver() {
        AvatarCommentWindow expandWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarCommentWindow>("AvatarCommentWindow");
        expandWindow.Initialize(
            myAvatar,
            Localization.Get("BringFriendView.FriendTimeLimitOver.AvatarMessage"),
            Localization.Get("BringFriendView.FriendTimeLimitOver.ButlerMessage"),
            AnimationStatus.Idle
            );

        // Closing the time-limit message closes the whole UI.
        expandWindow.onClose = () => {
            navigation.BaseUI.Close();
        };
    }

    // ボタン使用不可にする処理
    private void ItemButtonOff() {
        // Buttons destroyed since being collected compare equal to null and are skipped.
        if (itemButtonList.Count <= 0) {
            return;
        }

        foreach (UIButton button in itemButtonList) {
            if (button != null) {
                button.isEnabled = false;
            }
        }
    }
}
