/*
 * Lists NPC candidates from AvatarModel, for either adoption or inheritance, builds one
 * AdoptedChildItem per candidate, and on confirmation creates the avatar and reports it through
 * onDecide. ReceiveSettings must be called first: it picks the flow, sets up the title timer and
 * starts the first load. While the adoption cooldown runs, a click goes through a crystal dialog
 * and ForceAdoptionCreate instead of the normal confirmation. Each pick removes its item, and once
 * none remain the list is fetched again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class AdoptedChildSelectView : BaseUI
{
    /// <summary>
    /// Seconds _UpdateView waits after showing the items before it enables the reload button again.
    /// </summary>
    private const int waitReloadSecond = 3;

    [SerializeField]
    private Prefab adoptedChildItemPrefab;
    [SerializeField]
    private UIGrid avatarContents;
    [SerializeField]
    private UIScrollView scrollView;
    [SerializeField]
    private GameObject backButton;
    [SerializeField]
    private UIButton reloadButton;
    [SerializeField]
    private GameObject loadingIcon;
    [SerializeField]
    private GameObject normalTitle;
    [SerializeField]
    private GameObject remainingTitle;
    [SerializeField]
    private UILabel remainTimeLabel;
    [SerializeField]
    private UILabel amountLabel;
    /// <summary>
    /// Set by RefreshTitleView when the cooldown timer starts and cleared by OnCompleted; item
    /// handlers read it at click time, not when they are built.
    /// </summary>
    private bool adoptedTimerOnFlg = false;

    /// <summary>
    /// Cooldown timer shared by the title labels and the crystal dialog; OnCompleted and
    /// DestroyCounter set it to null, after which RefreshTitleView always shows the normal title.
    /// </summary>
    private RemainingCounter counter = new RemainingCounter();

    private List<NpcAvatarModel> avatarModels = new List<NpcAvatarModel>();

    private bool inherit = false;

    private List<AdoptedChildItem> items = new List<AdoptedChildItem>();

    public Action<AvatarModel> onDecide;

    public Action onCreateConflicted;

    /// <summary>
    /// forceRetire hides the back button, so the user can only leave by choosing a candidate.
    /// </summary>
    public void ReceiveSettings(bool inherit, bool forceRetire)
    {
        this.inherit = inherit;
        backButton.SetActive(!forceRetire);
        RefreshTitleView();
        RefreshView();
    }

    private void RefreshView()
    {
        // The copied spinner is removed again at the end of _UpdateView; Lock keeps reload
        // disabled until three seconds after the list is shown.
        UIManager.Instance.CopyLoadingIconTo(loadingIcon, 100);
        avatarContents.gameObject.SetActive(false);
        Util.DeleteAllChildren(avatarContents.transform);
        Lock();
        avatarModels.Clear();
        if (inherit)
        {
            InheritanceFlow();
        }
        else
        {
            AdoptionFlow();
        }
    }

    private void AdoptionFlow()
    {
        // The success callback returns early if the view was destroyed while the request was
        // pending; on error, the dialog's OK navigates back.
        AvatarModel.AdoptionCandidates(
            (adopted) =>
            {
                if (AlreadyDestroyed())
                {
                    return;
                }
                avatarModels = new List<NpcAvatarModel>(adopted);
                UpdateView(OnAdoptedChildOK);
            },
            (message) =>
            {
                var okLabel = Localization.Get("AdoptedChildSelectView.OK");
                var dialog = ConfirmDialog.Generate(message, okLabel);
                dialog.onOK = (d) =>
                {
                    navigation?.Back(true);
                };
            });
    }

    /// <summary>
    /// The item is removed right away, before the create result arrives. On success, every
    /// remaining button is disabled, the avatar is spawned, and onDecide fires only after the
    /// controller's timer update calls back. On failure, onCreateConflicted is raised from the
    /// dialog's OK.
    /// </summary>
    private void OnAdoptedChildOK(NpcAvatarModel avatar, AdoptedChildItem selectItem)
    {
        AvatarModel.AdoptionCreate(avatar,
              (adoptedChild) =>
              {
                  // Counted before the destroyed check, so the achievement is recorded even when
                  // the view is already gone.
                  IngameController.Instance.Achieve(MstAchievement.Category.AdoptAvatar, 1);
                  // インゲーム中に実施することが前提.
                  if (AlreadyDestroyed())
                  {
                      return;
                  }
                  AdoptedSelectButtonOff();
                  AvatarManager.Instance.CreateAvatar(adoptedChild, false);
                  IngameController.Instance.AdoptedChildTimerUpdate(() =>
                  {
                      if (!AlreadyDestroyed() && onDecide != null)
                      {
                          onDecide(adoptedChild);
                      }
                  });
              },
              (message) =>
              {
                  var okLabel = Localization.Get("AdoptedChildSelectView.OK");
                  var dialog = ConfirmDialog.Generate(message, okLabel);
                  dialog.onOK = (d) =>
                  {
                      this.onCreateConflicted?.Invoke();
                  };
              });
        RemoveItem(selectItem);
    }

    private void OnForceAdoptedChildOK(NpcAvatarModel avatar, AdoptedChildItem selectItem,Action<int,Vector3> applyMethod)
    {
        // Held in a local so the success callback still has the timer after OnCompleted or
        // DestroyCounter sets the field to null.
        var crystalCounter = counter;
        AvatarModel.ForceAdoptionCreate(avatar,
              (adoptedChild) =>
              {
                  IngameController.Instance.Achieve(MstAchievement.Category.AdoptAvatar, 1);
                  // インゲーム中に実施することが前提.
                  if (AlreadyDestroyed())
                  {
                      return;
                  }
                  // applyMethod comes from the crystal dialog and receives the crystal amount
                  // computed when creation succeeds.
                  applyMethod(crystalCounter.CalculateAmountOfCrystal(), Vector3.zero);

                  AdoptedSelectButtonOff();
                  AvatarManager.Instance.CreateAvatar(adoptedChild, false);
                  IngameController.Instance.AdoptedChildTimerUpdate(() =>
                  {
                      if (!AlreadyDestroyed() && onDecide != null)
                      {
                          onDecide(adoptedChild);
                      }
                  });
              },
              (message) =>
              {
                  var okLabel = Localization.Get("AdoptedChildSelectView.OK");
                  var dialog = ConfirmDialog.Generate(message, okLabel);
                  dialog.onOK = (d) =>
                  {
                      this.onCreateConflicted?.Invoke();
                  };
              });
        RemoveItem(selectItem);
    }

    private void InheritanceFlow()
    {
        AvatarModel.InheritanceCandidates((adopted) =>
        {
            if (AlreadyDestroyed())
            {
                return;
            }
            avatarModels = new List<NpcAvatarModel>(adopted);
            UpdateView(OnInheritedChildOK);
        },
        (message) =>
        {
            var okLabel = Localization.Get("AdoptedChildSelectView.OK");
            var dialog = ConfirmDialog.Generate(message, okLabel);
            dialog.onOK = (d) =>
            {
                navigation?.Back(true);
            };
        });
    }

    /// <summary>
    /// Unlike adoption, this path neither disables the other buttons nor waits for the timer update
    /// before calling onDecide.
    /// </summary>
    private void OnInheritedChildOK(NpcAvatarModel avatar, AdoptedChildItem selectItem)
    {
        AvatarModel.InheritanceCreate(avatar, (adoptedChild) =>
        {
            IngameController.Instance.Achieve(MstAchievement.Category.AdoptAvatar, 1);
            // インゲーム中に実施することが前提.
            if (AlreadyDestroyed())
            {
                return;
            }
            AvatarManager.Instance.CreateAvatar(adoptedChild, false);
            if (onDecide != null)
            {
                onDecide(adoptedChild);
            }
        },
        (message) =>
        {
            var okLabel = Localization.Get("AdoptedChildSelectView.OK");
            var dialog = ConfirmDialog.Generate(message, okLabel);
            dialog.onOK = (d) =>
            {
                this.onCreateConflicted?.Invoke();
            };
        });
        RemoveItem(selectItem);
    }

    /// <summary>
    /// Example: with three items, picking one leaves two and the grid is repositioned; picking the
    /// last one triggers a full RefreshView and a new fetch.
    /// </summary>
    private void RemoveItem(AdoptedChildItem item)
    {
        items.Remove(item);
        Destroy(item.gameObject);
        if (items.Count <= 0)
        {
            RefreshView();
        }
        else
        {
            avatarContents.repositionNow = true;
            scrollView.ResetPosition();
        }
    }

    private void Lock()
    {
        reloadButton.isEnabled = false;
    }

    private void Unlock()
    {
        reloadButton.isEnabled = true;
    }

    private void UpdateView(Action<NpcAvatarModel, AdoptedChildItem> onSelectOK)
    {
        StartCoroutine(_UpdateView(onSelectOK));
    }

    /// <summary>
    /// Replaces the items list; the old item objects were already destroyed in RefreshView.
    /// </summary>
    private IEnumerator _UpdateView(Action<NpcAvatarModel, AdoptedChildItem> onSelectOK)
    {
        items = new List<AdoptedChildItem>();
        for (var i = 0; i < avatarModels.Count; ++i)
        {
            var avatar = avatarModels[i];
            var obj = Util.InstantiateTo(avatarContents.gameObject, adoptedChildItemPrefab);
            // The zero-padded index keeps the build order in the name, e.g. index 3 gives "0003_"
            // plus the prefab name.
            obj.name = i.ToString("D4") + "_" + obj.name;
            var item = obj.GetComponent<AdoptedChildItem>();
            item.Initialize(avatar);
            // The path is chosen on each click from adoptedTimerOnFlg, so a click after the
            // cooldown ends uses the normal confirmation.
            item.onAdoptedChild = (npc, selectItem) =>
            {
                if(adoptedTimerOnFlg == false)
                { 
                    OnSelectCandidate(npc, selectItem, onSelectOK);
                }
                else
                { 
                    OnForceSelectCandidate(npc,selectItem);
                }
            };
            items.Add(item);
        }
        avatarContents.gameObject.SetActive(true);
        avatarContents.Reposition();
        scrollView.ResetPosition();
        Util.DeleteAllChildren(loadingIcon.transform);
        // Reload stays locked for waitReloadSecond after the list appears.
        yield return new WaitForSeconds(waitReloadSecond);
        Unlock();
    }

    private void OnSelectCandidate(NpcAvatarModel avatar, AdoptedChildItem selectItem, Action<NpcAvatarModel, AdoptedChildItem> onSelectOK)
    {
        var body = Localization.Format("AdoptedChildSelectView.Comfirm", avatar.name);
        var ok = Localization.Get("AdoptedChildSelectView.ComfirmOk");
        var cancel = Localization.Get("AdoptedChildSelectView.ComfirmCancel");
        var dialog = ConfirmDialog.Generate(body, ok, cancel);
        // Removes the UIButtonSe component from the OK button before the dialog is used.
        Destroy(dialog.OkButton.GetComponent<UIButtonSe>());
        dialog.onOK = d =>
        {
            if(onSelectOK!=null)
            { 
                onSelectOK(avatar, selectItem);
            }
        };
    }
    private void OnForceSelectCandidate(NpcAvatarModel avatar, AdoptedChildItem selectItem)
    {
        var okLabel = Localization.Get("ButlerUseCrystalWindow.AdoptedSelect");
        var ok = Localization.Get("ButlerUseCrystalWindow.AdoptedSelect.Ok");
        var cancel = Localization.Get("ButlerUseCrystalWindow.AdoptedSelect.Cancel");
        // The dialog is given the shared counter; onUseCrystal returns the method that applies the
        // crystal amount.
        var dialog = ButlerUseCrystalWindow.GenerateDialog(counter,okLabel, ok, cancel);
        Destroy(dialog.OkButton.GetComponent<UIButtonSe>());
        dialog.onUseCrystal = applyMethod =>
        {
            OnForceAdoptedChildOK(avatar, selectItem, applyMethod);
        };
    }

    public void OnBackButton()
    {
        navigation?.Back(true);
    }

    /// <summary>
    /// Close and OnDestroy both stop the timer; DestroyCounter nulls the field, so whichever runs
    /// second does nothing.
    /// </summary>
    public override void Close(bool animation)
    {
        base.Close(animation);
        DestroyCounter();
    }

    private void OnDestroy()
    {
        DestroyCounter();
    }

    private void DestroyCounter()
    {
        if (counter != null)
        {
            RemainingTimeExecuter.StopTimer(counter);
            counter = null;
        }
    }
    public void OnReloadButton()
    {
        RefreshView();
    }

    /// <summary>
    /// Finish time is lastAdoptedAt plus adoptionInterval seconds, e.g. 10:00 plus 3600 gives
    /// 11:00. At 10:30 the remaining title is shown and the timer starts; at 11:00 or later, or
    /// once counter is null, the normal title is shown.
    /// </summary>
    private void RefreshTitleView()
    {
         var lastAdoptedAt= IngameController.Instance.User.timer.lastAdoptedAt;
            
         // コンフィグ1.中の時間を採用.
         var finishTime = lastAdoptedAt.AddSeconds(GameController.Instance.Environment.adoptionInterval);
       
        if (GameTime.Now >= finishTime || counter == null)
        {
          
            normalTitle.SetActive(true);
            remainingTitle.SetActive(false);
        }
        else
        {
            normalTitle.SetActive(false);
            remainingTitle.SetActive(true);

            // Stopping first avoids registering the same counter twice when the title is refreshed
            // again.
            RemainingTimeExecuter.StopTimer(counter);

            counter.Initialize(lastAdoptedAt, finishTime);
            // 「～時間～分 - クリスタルxx」
            counter.OnProgress = OnProgress;
            counter.OnCompleted = OnCompleted;
            RemainingTimeExecuter.StartTimer(counter);
            adoptedTimerOnFlg = true;
            // Fills the labels immediately instead of waiting for the first timer tick.
            OnProgress();
        }
    }

    public void OnProgress()
    {
        remainTimeLabel.text = Localization.Format("AdoptedChildSelectView.RemainingCounter", GameTimeHelper.GetTimeText(counter.RemainSeconds, false));

        // The crystal cost shown here comes from the same counter that the crystal dialog uses.
        amountLabel.text = counter.CalculateAmountOfCrystal().ToString();
    }

    /// <summary>
    /// Called when the cooldown ends: the crystal path is switched off, the counter is dropped, and
    /// the title goes back to normal.
    /// </summary>
    public void OnCompleted()
    {
        adoptedTimerOnFlg = false;
        counter = null;
        RefreshTitleView();
    }

    /// <summary>
    /// Disables every remaining item's button so nothing else can be picked after a successful
    /// adoption.
    /// </summary>
    private void AdoptedSelectButtonOff()
    {
        foreach (var item in items)
        {
            item.ButtonPushOff();
        }
    }
}
