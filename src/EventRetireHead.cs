/*
 * Retires the given head avatar and hands over to a successor. After a supplemental tutorial, it
 * pushes a view to pick an heir from the inheritable avatars, or an adopted child when there are
 * none, and stops the event if no successor was picked. It then plays the retirement and then the
 * inheritance, passing the working flag from the first to the second. If the inheritance reports a
 * conflict, a follow-up EventForceRetireHead is queued for the new head.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EventRetireHead : EventBase
{
    private AvatarModel retireAvatar;
    private int retireRankPoint;
    private bool retireWorking;
    private List<ProposalModel> proposalModels;
    private NavigationController navigation;
    
    private AvatarModel inheritAvatar;
    private bool inheritConflict;

    // ---------- Initialize ---------- //
    public EventRetireHead()
    {
    }

    public void SetParameters(AvatarModel avatar, List<ProposalModel> proposals, NavigationController navi)
    {
        this.retireAvatar = avatar;
        this.proposalModels = proposals;
        this.navigation = navi;
    }

    // ---------- Flow ---------- //
    protected override IEnumerator Flow()
    {
        // Cleared so that the stop decision depends only on this run's selection.
        this.inheritAvatar = null;

        // 継承に関するチュートリアルを挿入
        yield return this.SupplementTutorialInheritance();

        var inheritables = SingletonBehaviour<AvatarManager>.Instance.InheritableAvatarModels;

        if(inheritables.Count > 0)
        {
            // 当主を選択
            yield return this.SelectInherit(inheritables);
        }
        else
        {
            // 養子を選択
            yield return this.SelectAdopted();
        }

        // A null successor, for example from a destroyed selection view or a failed adoption, ends
        // the flow through EventStop and skips both cutins.
        if (this.inheritAvatar == null)
        {
            yield return this.EventStop;
        }

        yield return this.PlayRetireCutin();
        // Must run after PlayRetireCutin, because it reads the retireWorking value set there.
        yield return this.PlayInheritCutin();

        if (this.inheritConflict)
        {
            // Generate appends to the queue, so the follow-up runs after this event in the same
            // EventManager pass.
            var eve = SingletonBehaviour<EventManager>.Instance.Generate<EventForceRetireHead>();
            eve.SetParameters(this.inheritAvatar);
        }
    }

    // ---------- Avatars ---------- //
    IEnumerator SupplementTutorialInheritance()
    {
        var finish = false;
        // The flow waits, checking every frame, until the tutorial hook calls back.
        SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.InheritanceFamiliy, () =>
        {
            finish = true;
        });

        while (!finish)
        {
            yield return null;
        }
    }

    private IEnumerator SelectInherit(List<AvatarModel> inheritables)
    {
        bool finish = false;

        var view = SingletonBehaviour<UIManager>.Instance.GenerateUI<InheritSelectView>("InheritSelectView");
        this.navigation.BaseUI.AddChild(view);
        // The view is added under the navigation's base UI and pushed before it receives its
        // settings.
        this.navigation.PushUI(view);

        view.ReceiveSettings(this.retireAvatar, inheritables, this.proposalModels);
        view.onInherit = (avatar) =>
        {
            this.inheritAvatar = avatar;
            finish = true;
        };

        // Also ends when the view is destroyed, since Unity's null check is true then, and
        // inheritAvatar is left null.
        while (!finish && view != null)
        {
            yield return null;
        }
    }

    private IEnumerator SelectAdopted()
    {
        bool finish = false;

        var view = SingletonBehaviour<UIManager>.Instance.GenerateUI<AdoptedChildSelectView>("AdoptedChildSelectView");
        this.navigation.BaseUI.AddChild(view);
        this.navigation.PushUI(view);

        view.ReceiveSettings(true, false);
        view.onDecide = (adoptedChild) =>
        {
            this.inheritAvatar = adoptedChild;
            finish = true;
        };

        // A failed adoption finishes without a successor, which Flow treats as a stop.
        view.onCreateConflicted = () =>
        {
            Debug.LogError("Error: 相続する養子を作成できませんでした.");
            finish = true;
        };

        while (!finish)
        {
            yield return null;
        }
    }

    // ---------- Cutin ---------- //
    private IEnumerator PlayRetireCutin()
    {
        var finish = false;
        SingletonBehaviour<AvatarManager>.Instance.Retire(this.retireAvatar, false, (working) =>
        {
            // Kept for PlayInheritCutin, which passes it on to AvatarManager.Inherit.
            this.retireWorking = working;
            finish = true;
        });

        while (!finish)
        {
            yield return null;
        }
    }

    private IEnumerator PlayInheritCutin()
    {
        var finish = false;
        var _retireAvatar = this.retireAvatar;
        var _working = this.retireWorking;

        // The model's Inherit takes a success callback with a report and a conflict callback with
        // an item name. Both paths call AvatarManager.Inherit, but only the success path records
        // the achievement and adds rank points.
        this.inheritAvatar.Inherit((calReport) =>
        {
            IngameController.Instance.Achieve(MstAchievement.Category.InheritFamily, 1);
            SingletonBehaviour<AvatarManager>.Instance.Inherit(_retireAvatar, this.inheritAvatar, _working,
            () =>
            {
                // 相続で評判ポイント増加
                var eve = IngameController.Instance.IncreaseRankPoint(calReport.increaseRankPoint, Vector3.zero);

                if (eve != null)
                {
                    IngameController.Instance.IsReloadBringFriend = true;

                    // 友達キャラクターのランキング遷移を完了させるまで、評判カウント増加イベントの中断処理を止める
                    eve.onEventFinish = () =>
                    {
                        IngameController.Instance.IsReloadBringFriend = false;  // 中断再開
                    };
                }

                finish = true;
            });
        },
        (conflictedItemName) =>
        {
            // Marks the conflict, which makes Flow queue EventForceRetireHead after this cutin.
            this.inheritConflict = true;
            SingletonBehaviour<AvatarManager>.Instance.Inherit(_retireAvatar, this.inheritAvatar, _working, () =>
            {
                finish = true;
            });
        });

        while (!finish)
        {
            yield return null;
        }
    }
}
