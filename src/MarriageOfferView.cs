/*
 * Shows one avatar's incoming marriage proposals. The left side holds the avatar, its age, gender
 * and a reject-all button, and the right side holds a scrolling list of OfferAvatarItem rows whose
 * callbacks route back to this view. ReceiveSettings must run first: it stores the avatar and the
 * proposal list that both sides and the detail view read. Accept, reject and block each open a
 * confirmation and lock the UI while the proposal request runs. The UI is then unlocked, and the
 * view either starts the marriage event, shows an error comment, or asks its owner through the
 * refresh delegate to reload. Callbacks check AlreadyDestroyed before touching the view, since a
 * request can finish after it is gone.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class MarriageOfferView : BaseUI
{
    AvatarModel avatarModel;

    [SerializeField] UIGrid           grid;
    [SerializeField] UIScrollView     scrollView;
    [SerializeField] Prefab           uiAvatarPrefab;
    [SerializeField] GameObject       uiAvatarPos;
    [SerializeField] UILabel          avatarAgeLabel;
    [SerializeField] UILabel          avatarNameLabel;
    [SerializeField] GameObject       avatarMaleIcon;
    [SerializeField] GameObject       avatarFemaleIcon;
    [SerializeField] GameObject       offerAvatarContentsObj;
    [SerializeField] GameObject       offerAvatarItemPrefab;
    [SerializeField] GameObject       loadingIcon;
    /// <summary>
    /// Set by the owner to reload the proposals; it receives this view and a completion callback.
    /// While it is null, RefreshView does nothing.
    /// </summary>
    public Action<MarriageOfferView, Action> refresh;
    [SerializeField] UIButton         rejectAllButton;
    /// <summary>
    /// Called with the remaining list after a failed accept has removed the conflicting proposal.
    /// </summary>
    public Action<List<ProposalModel>> onConfricted;
    List<ProposalModel> proposalModels = new List<ProposalModel>();
    [SerializeField] float avatarScale = 1.5f;
    /// <summary>
    /// Re-entry guard for OnAcceptOK so a second OK cannot send another accept while one is
    /// running.
    /// </summary>
    bool isAccept = false;
    /// <summary>
    /// Holds the open detail view so that OnDetail opens at most one.
    /// </summary>
    MarriageDetailView marriageDetailView;

    public void ReceiveSettings(AvatarModel avatar, List<ProposalModel> proposals)
    {
        avatarModel = avatar;
        // The list is kept by reference, so the tutorial dummy added below and later removals also
        // change the caller's list.
        proposalModels = proposals;
        
        if (SingletonBehaviour<TutorialManager>.Instance.InTutorial)
        {
            proposalModels.Add(ProposalModel.CreateTutorialDummyModel(avatar));
        }

        LeftContentsSet();
        RightContentsSet();
    }

    void RefreshView(Action onFinish = null)
    {
        if (refresh == null)
        {
            return;
        }

        // Clears the proposal rows and copies in a loading icon, which is deleted when the refresh
        // completion runs.
        Util.DeleteAllChildren(offerAvatarContentsObj.transform);
        SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingIcon);
        refresh(this, () =>
        {
            Util.DeleteAllChildren(loadingIcon.transform);
            if (onFinish != null)
            {
                onFinish();
            }
            // Checked after the refresh, against whatever the list field then holds; no proposals
            // left closes the view.
            if (proposalModels.Count <= 0)
            {
                OnBackButton();
            }
        });
    }

    void LeftContentsSet()
    {
        Util.DeleteAllChildren(uiAvatarPos.transform);
        var     obj    = Util.InstantiateTo(uiAvatarPos, uiAvatarPrefab);
        var     panel  = obj.GetComponent<AvatarPanel>();
        panel.Initialize
        (
            avatarScale, 
            avatarModel, 
            proposalModels, 
            true, 
            AnimationStatus.Idle
        );
        avatarAgeLabel.text  = Localization.Format("MarriageOfferView.Age", avatarModel.AgeToString());
        avatarNameLabel.text = avatarModel.name;
        if (avatarModel.gender == AvatarModel.Gender.Male)
        {
            avatarMaleIcon.SetActive(true);
            avatarFemaleIcon.SetActive(false);
        }
        else
        {
            avatarMaleIcon.SetActive(false);
            avatarFemaleIcon.SetActive(true);
        }
        // Reject-all is enabled only when at least one proposal is still pending and no tutorial
        // is running.
        rejectAllButton.isEnabled = proposalModels.Exists(p => p.Pending) && !SingletonBehaviour<TutorialManager>.Instance.InTutorial;
    }

    void RightContentsSet()
    {
        // One row per proposal. The row callbacks pass null for the follow-up action, while the
        // detail view is given OnAccept and OnReject directly so it can supply its own.
        foreach (var proposal in proposalModels)
        {
            var obj = Util.InstantiateTo(offerAvatarContentsObj, offerAvatarItemPrefab);
            var item = obj.GetComponent<OfferAvatarItem>();
            item.Initialize(proposal);
            item.onDetail = OnDetail;
            item.onAccept = p => OnAccept(p, null);
            item.onReject = p => OnReject(p, null);
            item.onBlock = OnBlock;
        }

        // Asks the grid to lay out again and resets the scroll so the rebuilt list shows from the
        // top.
        grid.repositionNow = true;
        scrollView.ResetPosition();
    }

    public void OnBackButton()
    {
        if (navigation != null)
        {
            navigation.Back();
        }
    }

    void OnDetail(ProposalModel proposal)
    {
        if (marriageDetailView != null)
        {
            return;
        }
        marriageDetailView = SingletonBehaviour<UIManager>.Instance.GenerateUI<MarriageDetailView>("MarriageDetailView");
        marriageDetailView.ReceiveSettings(proposal, proposalModels);
        marriageDetailView.onAccept = OnAccept;
        marriageDetailView.onReject = OnReject;
        // The detail view is parented under the navigation's base UI and pushed onto the
        // navigation stack.
        navigation.BaseUI.AddChild(marriageDetailView);
        navigation.PushUI(marriageDetailView);
    }

    void OnAccept(ProposalModel proposal, Action onHesitant)
    {
        // Builds the final accept confirmation; its OK leads into OnAcceptOK with the same
        // proposal and follow-up.
        Action flow = () =>
        {
            var message = Localization.Format("MarriageOfferView.AcceptConfirm", avatarModel.name);
            var okStr = Localization.Get("MarriageOfferView.AcceptConfirmOK");
            var cancelStr = Localization.Get("MarriageOfferView.AcceptConfirmCancel");
            var dialog = ConfirmDialog.Generate(message, okStr, cancelStr, "ProposeAcceptWindow");
            Destroy(dialog.OkButton.GetComponent<UIButtonSe>());
            dialog.onOK = d => OnAcceptOK(proposal, onHesitant);
        };

        // Copies the worker list, then drops avatars listed as possibly leaving, to count those
        // that will stay.
        var avatarNotAway = new List<AvatarModel>(SingletonBehaviour<AvatarManager>.Instance.Workers);
        avatarNotAway.RemoveAll(m => SingletonBehaviour<AvatarManager>.Instance.MayLeaveAvatarModels.Contains(m));
        var orders = IngameController.Instance.ShoppingCartModels;
        // Checked in order: an avatar that is in a shopping cart cannot accept, and a butler
        // message is shown. With fewer than 6 staying workers, a butler confirmation comes before
        // the accept dialog. Otherwise the accept dialog opens at once. Example: 8 workers with 3
        // that may leave gives 5, so the extra confirmation appears.
        if (Array.Exists(orders, c => c.avatarId == avatarModel.id))
        {
            var popup = SingletonBehaviour<UIManager>.Instance.PresentUI<ButlerMessagePopup>("ButlerMessagePopup");
            popup.Initialize(Localization.Get("MarriageOfferView.Shopping.ButlerMessage"), Localization.Get("MarriageOfferView.Shopping.ButlerMessage.Supplement"));
        }
        else if (avatarNotAway.Count < 6)
        {
            var message     = Localization.Get("MarriageOfferView.Marry.ButlerConfirm");
            var okStr       = Localization.Get("MarriageOfferView.Marry.ButlerConfirmOK");
            var cancellStr  = Localization.Get("MarriageOfferView.Marry.ButlerConfirmCancel");
            var dialog = ButlerConfirmDialog.GenerateDialog(message, okStr, cancellStr);
            dialog.onOK = dummy => flow();
        }
        else
        {
            flow();
        }
    }

    void OnAcceptOK(ProposalModel proposal, Action onHesitant)
    {
        if (isAccept)
        {
            return;
        }

        isAccept = true;
        // The lock is lifted in each result callback below, or in OnConflict on failure.
        SingletonBehaviour<UIManager>.Instance.Lock();

        // The tutorial sends no proposal request. It completes a tutorial step, runs the tutorial
        // marriage for the avatar id (0 if the id is null) and starts the tutorial marriage event.
        if (SingletonBehaviour<TutorialManager>.Instance.InTutorial)
        {
            SingletonBehaviour<TutorialManager>.Instance.CompleteOneStep();
            TutorialModel.AuntMarriage(avatarModel.id.GetValueOrDefault(), () =>
            {
                SingletonBehaviour<UIManager>.Instance.Unlock();
                if (!AlreadyDestroyed())
                {
                    navigation.BaseUI.Close();
                    var e = SingletonBehaviour<EventManager>.Instance.Generate<EventMarry>(false, false);
                    e.SetParametersTutorial(avatarModel, TutorialModel.marryRankPoint);
                    SingletonBehaviour<EventManager>.Instance.StartEvent();
                    isAccept = false;
                }
            });
        }
        else
        {
            proposal.Accept(
                newProposal =>
                {
                    SingletonBehaviour<UIManager>.Instance.Unlock();
                    if (!AlreadyDestroyed())
                    {
                        // The proposal's target avatar is looked up among the current workers; if
                        // it is not found, the result is null.
                        var fromAvatar = SingletonBehaviour<AvatarManager>.Instance.Workers.Find(m => m.id == proposal.toAvatarId);
                        // Non-negative compatibility starts the marriage event, marks the proposal
                        // accepted and closes the view. A negative value shows a refusal comment
                        // instead, and its close runs the follow-up action, refreshes the list and
                        // queues the AvatarRebel supplemental tutorial.
                        if (proposal.compatibility >= 0)
                        {
                            var e = SingletonBehaviour<EventManager>.Instance.Generate<EventMarry>(false, false);
                            e.SetParameters(fromAvatar, newProposal);
                            SingletonBehaviour<EventManager>.Instance.StartEvent();
                            proposal.state = ProposalModel.State.Accepted;
                            navigation.BaseUI.Close();
                            isAccept = false;
                        }
                        else
                        {
                            var avatarMessage = Localization.Get("MarriageOfferView.ProblemAvatarComment");
                            var windowMessage = Localization.Get("MarriageOfferView.ProblemWindowComment");
                            var window = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarCommentWindow>("AvatarCommentWindow");
                            window.Initialize(fromAvatar, avatarMessage, windowMessage, AnimationStatus.Hate);
                            window.onClose = () =>
                            {
                                if (onHesitant != null)
                                {
                                    onHesitant();
                                }
                                RefreshView();
                                isAccept = false;
                                SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(
                                    SupplementalTutorialModel.Categories.AvatarRebel
                                );
                            };
                        }
                    }
                },
                err =>
                {
                    // After the error comment disappears, the proposal from the same sending
                    // avatar is removed. Then either the rows are rebuilt or, with none left, the
                    // view closes, and the owner is told the remaining list.
                    OnConflict(proposal, err, () =>
                    {
                        var target = proposalModels.Find(m => m.fromAvatar.id == proposal.fromAvatar.id);
                        if (target != null)
                        {
                            proposalModels.Remove(target);
                            if (proposalModels.Count > 0)
                            {
                                Util.DeleteAllChildren(offerAvatarContentsObj.transform);
                                RightContentsSet();
                            }
                            else
                            {
                                if (navigation != null)
                                {
                                    navigation.BaseUI.Close();
                                }
                            }
                            if (onConfricted != null)
                            {
                                onConfricted(proposalModels);
                            }
                        }
                    });
                    // Released straight away on error, not after the comment window closes.
                    isAccept = false;
                }
                , null
            );
        }
    }
    
    void OnReject(ProposalModel proposal, Action onSuccess)
    {
        var message = Localization.Get("MarriageOfferView.RejectConfirm");

        // The reject window hands back a nullable reason, which goes to Reject. The UI stays
        // locked until OnRejectSuccess or OnConflict unlocks it.
        OpenProposeRejectWindow(
            message, 
            reason =>
            {
                SingletonBehaviour<UIManager>.Instance.Lock();
                proposal.Reject(
                    reason,
                    model =>
                    {
                        if (onSuccess != null)
                        {
                            onSuccess();
                        }
                        OnRejectSuccess(model);
                    }, 
                    err => OnConflict(proposal, err)
                );
            }
        );
    }

    void OnBlock(ProposalModel proposal)
    {
        OpenBlockWindow(proposal);
    }


    void OpenProposeRejectWindow(string message, Action<int?> onReject)
    {
        var           okStr      = Localization.Get("MarriageOfferView.RejectConfirmOK");
        var           cancelStr  = Localization.Get("MarriageOfferView.RejectConfirmCancel");
        // Generate is given the ProposeRejectWindow resource name, and its result is cast to that
        // type to reach onReject.
        ProposeRejectWindow dialog = ConfirmDialog.Generate(message, okStr, cancelStr, "ProposeRejectWindow") as ProposeRejectWindow;
        dialog.onReject = onReject;
    }

    void OnRejectSuccess(ProposalResultPoint resultPoint)
    {
        SingletonBehaviour<UIManager>.Instance.Unlock();
        if (!AlreadyDestroyed())
        {
            // Only one reward is applied: experience if it is non-zero, otherwise the rank point.
            // When both are non-zero, the rank point is not added.
            if (resultPoint.exp != 0)
            {
                IngameController.Instance.IncreaseExp(resultPoint.exp, Vector3.zero, IconLauncher.IconType.Popup);
            }
            else if (resultPoint.rankPoint != 0)
            {
                IngameController.Instance.IncreaseRankPoint(resultPoint.rankPoint, Vector3.zero, IconLauncher.IconType.Popup);
            }
            RefreshView();
        }
    }

    void OnConflict(
        ProposalModel       proposal, 
        string              err,
        Action              onOk = null)
    {
        // Every failed request ends here, so the lock is lifted here.
        SingletonBehaviour<UIManager>.Instance.Unlock();
        var avatar = SingletonBehaviour<AvatarManager>.Instance.Workers.Find(m => m.id == proposal.toAvatarId);
        var     messages  = ProposalModel.ErrorMassageSplit(err);
        var     window    = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarCommentWindow>("AvatarCommentWindow");
        // The split error is read under the AvatarComment and WindowComment keys, for the avatar's
        // line and the window text.
        window.Initialize(avatar, messages["AvatarComment"], messages["WindowComment"], AnimationStatus.Hate);
        // The optional continuation runs only after the comment window has disappeared.
        window.OnDisappeared = () =>
        {
            if (onOk != null)
            {
                onOk();
            }
        };
    }

    void OpenBlockWindow(ProposalModel proposal)
    {
        var messages    = Localization.Format("MarriageOfferView.BlockConfirm", proposal.fromAvatar.user.nickname);
        var okStr       = Localization.Get("MarriageOfferView.BlockConfirmOK");
        var cancelStr   = Localization.Get("MarriageOfferView.BlockConfirmCancel");
        var dialog      = ColorMessageConfirmDialog.Generate(messages, okStr, cancelStr);
        dialog.onOK     = d =>
        {
            SingletonBehaviour<UIManager>.Instance.Lock();
            // Blocks by the sending user's id, which must have a value, then unlocks and reloads
            // the proposals.
            ProposalBlockUserModel.Block(proposal.fromAvatar.user.id.Value, () =>
            {
                SingletonBehaviour<UIManager>.Instance.Unlock();
                RefreshView();
            });
        };
    }

    public void OnRejectAllButton()
    {
        // While the avatar has marriage activity, reject-all is refused with a butler message.
        if(avatarModel.MarriageActivity)
        {
            var popup = SingletonBehaviour<UIManager>.Instance.PresentUI<ButlerMessagePopup>("ButlerMessagePopup");
            popup.Initialize(Localization.Get("MarriageOfferView.ButlerMessage.CannotRejectAll"), null);
        }
        else
        {
            var message = Localization.Get("MarriageOfferView.RejectAllConfirm");
            OpenProposeRejectWindow(
                message, 
                id =>
                {
                    SingletonBehaviour<UIManager>.Instance.Lock();
                    // Collects the sender avatar ids of pending proposals only. The request is
                    // sent through the first proposal in the list, so the list must not be empty,
                    // and errors are reported against that proposal. The id parameter is the
                    // chosen reject reason.
                    var rejectIds = new List<int>();
                    foreach (var proposal in proposalModels)
                    {
                        if (proposal.Pending)
                        {
                            rejectIds.Add(proposal.fromAvatarId);
                        }
                    }
                    var proposalModel = proposalModels[0];
                    proposalModel.RejectAll(
                        rejectIds.ToArray(),
                        id,
                        OnRejectSuccess, 
                        err => OnConflict(proposalModel, err)
                    );
                }
            );
        }
    }
}
