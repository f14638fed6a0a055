/*
 * Drives the event train at the station through an animator-backed state of Idle, Leave, Wait or
 * Come, the avatars assigned to ride it, the MVP trophies shown beside it and a timer that brings
 * an empty train back. Initialize rebuilds all of this from a BusinessModel. AssignAvatar sends
 * avatars walking to the entrance, and LeaveStation departs once every rider has entered.
 * OnArrivedRoyalCity and OnArrivedStation finish each trip. On return the riders are sent off one
 * by one, the business is completed with trophies placed, and the train is scheduled to leave
 * again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Train : FieldObject
{
    public enum ActionStateType {
        Idle,   //最初からずっといる
        Leave,  //出る
        Wait,   //いない
        Come,   //入る
    }
    [SerializeField]
    Transform entrancePos;
    public Transform EntrancePos {
        get { return entrancePos; }
    }

    [SerializeField]
    Transform[] paths;
    public Transform[] Paths {
        get { return paths; }
    }

    [SerializeField]
    Transform endPos;
    public Transform EndPos {
        get { return endPos; }
    }

    [SerializeField]
    ProductPosition productPosition;  //プロダクト出現場所
    
    public List<MvpTrophy> MvpTrophies {
        get { return mvpTrophies; }
    }
    List<MvpTrophy> mvpTrophies = new List<MvpTrophy>();

    [SerializeField]
    GameObject shinningEffect;

    Animator trainAnimator;
    ActionStateType actionState = ActionStateType.Wait;
    /// <summary>
    /// True while LeaveStation is waiting for riders still walking in. OnArrivedAvatar checks it so
    /// the train departs once the last rider enters.
    /// </summary>
    public bool IsWaitStaring { get; private set; }
    public bool IsComing {
        get { return actionState == ActionStateType.Come; }
    }
    public bool IsIdling {
        get { return actionState == ActionStateType.Idle; }
    }
    /// <summary>
    /// Set when ComeBack is called while the train is not in Wait. OnArrivedRoyalCity then runs the
    /// queued Come.
    /// </summary>
    bool willBeComing;

    public Action<bool> OnTapped;
    RemainingCounter returnCounter;
    /// <summary>
    /// Delays for sending riders off in turn: rider n leaves after 0.5 + n seconds, so three riders
    /// leave at 0.5, 1.5 and 2.5 seconds.
    /// </summary>
    readonly float returningAvatarFirstDelay = 0.5f;
    readonly float returningAvatarInterval = 1;

    List<AvatarControl> avatars = new List<AvatarControl>();

    public void Shine(bool shine)
    {
        shinningEffect.SetActive(shine);
    }

    //API Modelを返してやるので、これはここにあるべき
    public void Initialize(BusinessModel businessModel)
    {
        // PutTrain must run first because it fetches the Animator that later ExecuteAction calls
        // use and sets the starting actionState.
        PutTrain(businessModel);

        //リロード時の業者情報復帰
        bool isDispatched = businessModel.state == BusinessModel.State.Dispatched;

        // Ready avatars are restored only while the event is active. Only dispatched ones are
        // also marked as assigned.
        if (isDispatched ||
            (businessModel.state == BusinessModel.State.Ready && EvtBusiness.Current.IsActive))
        {
            //電車に客がいるなら
            RestoreAvatars(businessModel.UniteRequests, isDispatched);
        }

        if (IngameController.IsHome && businessModel.state == BusinessModel.State.Completed)
        {
            foreach (var helper in businessModel.myHelpers)
            {
                PutTrophy(helper);
            }
        }

        // With no starts left, a finished or completed business gets a timer that brings the empty
        // train back at the model's reset time.
        if (businessModel.RemainStartCount <= 0)
        {
            if (businessModel.state == BusinessModel.State.Finished
                 || businessModel.state == BusinessModel.State.Completed)
            {
                CreateReturnCounter(businessModel);
            }
        }
    }

    void PutTrain(BusinessModel businessModel)
    {
        trainAnimator = GetComponent<Animator>();

        // Play jumps straight to the state with no transition. A reload shows the train gone
        // (Wait) when it is dispatched, has no starts left or the event is inactive, and at the
        // platform (Idle) otherwise.
        if (businessModel.state == BusinessModel.State.Dispatched ||
            businessModel.RemainStartCount <= 0 || !EvtBusiness.Current.IsActive)
        {
            trainAnimator.Play("Wait");
            actionState = ActionStateType.Wait;
        }
        else
        {
            trainAnimator.Play("Idle");
            actionState = ActionStateType.Idle;
        }
    }

    void RestoreAvatars(List<BusinessRequestModel> requests, bool isDispatched)
    {
        foreach (var request in requests)
        {
            if (request.Avatar != null)
            {
                AssignAvatar(request.Avatar, true);
            }
        }

        // Only a dispatched train gives its restored riders AssignProperty(true). Ready riders
        // keep the false value set by AssignAvatar until LeaveStation runs.
        if (isDispatched)
        {
            foreach (var avatar in avatars)
            {
                avatar.SetAssignProperty(new AvatarControl.AssignProperty(true));
            }
        }
    }

    public override void OnTap(bool isHome)
    {
        base.OnTap(isHome);

        if (OnTapped != null)
            OnTapped(isHome);
    }

    void ExecuteAction(ActionStateType type)
    {
        // Only Wait to Come and Idle to Leave fire animator triggers, and any other pair just
        // records the new state. For example, ExecuteAction(Come) while Idle sets Come with no
        // animation.
        if (actionState == ActionStateType.Wait && type == ActionStateType.Come)
        {
            trainAnimator.SetTrigger("Come");
        }
        else if (actionState == ActionStateType.Idle && type == ActionStateType.Leave)
        {
            trainAnimator.SetTrigger("Leave");
        }

        actionState = type;
    }

    public void LeaveStation()
    {
        IsWaitStaring = true;

        // Every rider gets AssignProperty(true) before the check, including those still walking.
        foreach(var avatar in avatars)
        {
            avatar.SetAssignProperty(new AvatarControl.AssignProperty(true));
        }

        // TrueForAll returns true on an empty list, so a train with no riders leaves at once.
        // Otherwise OnArrivedAvatar makes the departure when the last rider enters.
        if(CheckAllAvatarArrived())
        {
            IsWaitStaring = false;
            ExecuteAction(ActionStateType.Leave);
        }
    }

    public void ComeBack()
    {
        Debug.Log("-----------kaere!");
        // A call while the train is in any state but Wait is queued and replayed by
        // OnArrivedRoyalCity.
        if(actionState != ActionStateType.Wait)
        {
            willBeComing = true;
            return;
        }
        ExecuteAction(ActionStateType.Come);
    }

    public void AssignAvatar(AvatarModel avatar, bool restore = false)
    {
        Debug.Log("+++++++++++++ Train AssignAvatar +++++++++++++");

        var control = GenerateAvatarControl(avatar, restore);
        // The returned control may already be in the list, so it is added only once.
        if (!avatars.Contains(control))
        {
            avatars.Add(control);
        }
        
        if (control.Facility is AmusementDecoFacility)
        {
            control.Facility.UnlinkAvatar(control, 0f);
        }

        // A restored rider is already placed at the last path point and is set inside the train. A
        // new rider first walks to the entrance, where the first arrival callback switches it to
        // GotoTrain and hands the next arrival to OnArrivedAvatar.
        if (restore)
        {
            control.SetComStatus(ComStatus.EnterTrain);
        }
        else
        {
            control.onArrivedTargetFacility = delegate (AvatarControl c)
            {
                c.SetComStatus(ComStatus.GotoTrain);
                c.onArrivedTargetFacility = OnArrivedAvatar;
                c.onArrivedToHome = null;
            };
        }
        control.SetAssignProperty(new AvatarControl.AssignProperty(false));
        var anim = AvatarManager.Instance.FindAvatarAnimation("GoTrain");
        control.OverrideAnimation(anim);

        //状態管理
        var model = AvatarManager.Instance.FindModelByID(avatar.id ?? 0);
        if (model != null)
        {
            model.AssignFacility();
        }

        //アバターの表示更新
        IngameController.Instance.IngameUIRoot.UpdateAvatarLabel();
    }

    public void UnAssignAvatar(AvatarModel avatar, float delaySeconds = 0f)
    {
        Debug.Log("+++++++++++++++ Train UnAssignAvatar +++++++++++++++");

        // Destroyed controls compare equal to null in Unity, so they are dropped before the search
        // by id.
        avatars.RemoveAll(c => c == null);
        var control = avatars.Find(c => c.ModelData.id == avatar.id);
        if (control == null) return;

        // Facility and arrival callback are cleared before the leave routine starts, so a later
        // arrival does not call OnArrivedAvatar for a rider being released.
        control.Facility = null;
        control.ResetAnimator();
        control.onArrivedTargetFacility = null;
        control.SetAssignProperty(null);
        LeaveAvatar(control, delaySeconds);

        avatars.Remove(control);

        //状態管理
        var model = AvatarManager.Instance.FindModelByID(avatar.id.Value);
        if (model != null)
        {
            model.UnassignFacility();
        }

        //アバターの表示更新
        IngameController.Instance.IngameUIRoot.UpdateAvatarLabel();
    }

    void LeaveAvatar(AvatarControl control, float delaySeconds = 0f)
    {
        StartCoroutine(LeaveTrainRoutine(control,delaySeconds));
    }

    IEnumerator LeaveTrainRoutine(AvatarControl control, float delaySeconds)
    {
        // LeaveTrain is applied only after the rider has finished entering, polling once per
        // frame.
        while (control.IsActionGroup(ActionGroup.EnterFacility))
        {
            //駅に入りきるまで待機
            yield return null;
        }
        control.SetDelaySeconds(delaySeconds);
        control.SetComStatus(ComStatus.LeaveTrain);
    }

    AvatarControl GenerateAvatarControl(AvatarModel avatar, bool restore)
    {
        AvatarControl control;

        // A rider known locally uses the local model, and a butler not found locally uses the
        // model from GetHandoffButler. Any other rider uses the model as given.
        var localAvatar = AvatarManager.Instance.FindModelByID(avatar.id ?? 0);
        if (localAvatar != null)
        {
            avatar = localAvatar;
        }
        else if (avatar.IsButler)
        {
            avatar = GetHandoffButler();
        }

        // Restore places the control at the last path point at once. Otherwise the rider walks to
        // the entrance with no delay.
        if (restore)
        {
            control = AvatarManager.Instance.PutToTarget(avatar, Paths[Paths.Length - 1].position);
        }
        else
        {
            control = AvatarManager.Instance.GoToTarget(avatar, EntrancePos.position, 0f);
        }

        return control;
    }

    AvatarModel GetHandoffButler()
    {
        //ローカルには持ってない執事を作る
        //IDが被らないように数える
        int id = AvatarManager.Instance.ButlerCount * -1;
        var butler = AvatarModel.Dummy.Butler;
        butler.id = id;
        return butler;
    }

    void OnArrivedAvatar(AvatarControl control)
    {
        Debug.Log("+++++++++++++ OnArrivedAvatar");

        if (IsWaitStaring && CheckAllAvatarArrived())
        {
            IsWaitStaring = false;
            ExecuteAction(ActionStateType.Leave);
        }
        // Clearing the callback makes it run once per rider.
        control.onArrivedTargetFacility = null;
    }

    bool CheckAllAvatarArrived()
    {
        avatars.RemoveAll(c => c == null);
        return avatars.TrueForAll(a => a.ComStatus == ComStatus.EnterTrain);
    }

    public void UnlinkAllAvatars()
    {
        avatars.RemoveAll(c => c == null);

        if (avatars.Count == 0) return;

        int index = 0;
        // UnAssignAvatar removes each control from avatars, so the loop walks a copy, because
        // changing a List inside its own foreach throws.
        AvatarControl[] workingAvatars = avatars.ToArray();
        foreach (var avatar in workingAvatars)
        {
            UnAssignAvatar(avatar.ModelData, (index * returningAvatarInterval) + returningAvatarFirstDelay);
            index++;
        }
    }

    void Complete(BusinessModel model)
    {
        // The train counts as Come while the completion request runs. It returns to Idle in the
        // callback, which also drops any ComeBack queued meanwhile.
        actionState = ActionStateType.Come;
        model.Complete((List<BusinessRequestHelperModel> contributers) =>
        {
            actionState = ActionStateType.Idle;
            willBeComing = false;

            // No contributors means the business is marked Finished locally. Otherwise each
            // contributor gets a trophy.
            if (contributers == null || contributers.Count == 0) {
                model.state = BusinessModel.State.Finished;
            }
            else
            {
                foreach (var helper in contributers)
                {
                    PutTrophy(helper);
                }
            }
        });
    }

    void PutTrophy(BusinessRequestHelperModel helper)
    {
        bool isContains = mvpTrophies.Exists(r => r.Model.Equals(helper));

        // Helpers whose trophy is already received, who have no trophy, or whose trophy is already
        // shown are skipped, so repeated Initialize or Complete calls place no duplicates.
        if (helper.received || helper.trophy == BusinessRequestHelperModel.Trophy.Nothing || isContains)
        {            
            return;
        }

        var mvpObj = new MvpTrophy();
        var point = productPosition.GetEmptyProductionPoint();

        mvpObj.Initialize(helper, point, (int)transform.position.z + 1, CollectTrophy);  //アバターの前に出す為Z＋１
        mvpTrophies.Add(mvpObj);
    }

    void CollectTrophy(MvpTrophy trophy)
    {
        // Passed to each trophy as its collect callback, so collected trophies leave the list.
        mvpTrophies.Remove(trophy);
    }

    IEnumerator LeaveStationRoutine(float waitSeconds)
    {
        yield return new WaitForSeconds(waitSeconds);
        LeaveStation();
    }

    void CreateReturnCounter(BusinessModel model)
    {
        Debug.Log("--------------Create Return Counter:: " + model.ResetedAt);

        // A previous timer is stopped so that only one counter can fire. When the event is
        // inactive no new timer starts, and the stopped one stays referenced.
        if (returnCounter != null)
        {
            RemainingTimeExecuter.StopTimer(returnCounter);
        }

        if (!EvtBusiness.Current.IsActive) return;

        returnCounter = new RemainingCounter();

        // The event is checked again at completion, since it may have ended while the timer ran.
        returnCounter.OnCompleted = () =>
        {
            if (EvtBusiness.Current.IsActive)
            {
                ReturnUnmannedTrain();
            }
        };

        // Counts down from now to the model's ResetedAt.
        returnCounter.Initialize(GameTime.Now, model.ResetedAt);
        RemainingTimeExecuter.StartTimer(returnCounter);
    }

    void ReturnUnmannedTrain()
    {
        if (returnCounter == null) return;
        // Only a train in Wait can come back. Otherwise OnArrivedRoyalCity retries once the train
        // reaches Wait.
        if (actionState != ActionStateType.Wait)
        {
            return;
        }

        if (returnCounter.IsCompleted())
        {
            ExecuteAction(ActionStateType.Come);
            returnCounter = null;
        }
    }

    //デバッグ
    public void ForceReturnUnmannedTrain()
    {
        // OnCompleted is cleared so the shortened timer does not call ReturnUnmannedTrain a second
        // time.
        returnCounter.OnCompleted = null;
        returnCounter.ExecuteShortenTime();
        ReturnUnmannedTrain();
    }

    public void OnArrivedRoyalCity()
    {
        Debug.Log("++++++++++ OnArrivedRoyalCity ++++++++++");
        actionState = ActionStateType.Wait;

        // A queued ComeBack takes priority. After it the state is Come, so the ReturnUnmannedTrain
        // call below returns without acting.
        if (willBeComing)
        {
            willBeComing = false;
            ExecuteAction(ActionStateType.Come);
        }

        if(EvtBusiness.Current.IsActive)
        {
            ReturnUnmannedTrain();
        }
    }

    public void OnArrivedStation()
    {
        Debug.Log("++++++++++ OnArrivedStation ++++++++++");
        actionState = ActionStateType.Idle;

        var model = IngameController.Instance.BusinessModel;
        // Only a dispatched trip unloads riders and completes the business. Other arrivals just
        // set Idle.
        if (model.state == BusinessModel.State.Dispatched)
        {
            avatars.RemoveAll(c => c == null);
            // The count is taken before UnlinkAllAvatars empties the list. Example: 3 riders give
            // a 3 second wait before LeaveStation, just after the last rider's 2.5 second
            // send-off.
            var numberOfArrivedAvatars = avatars.Count;

            UnlinkAllAvatars();
            Complete(model);

            if (model.RemainStartCount <= 0)
            {
                var waitSeconds = returningAvatarInterval * numberOfArrivedAvatars;
                CreateReturnCounter(model);
                StartCoroutine(LeaveStationRoutine(waitSeconds));
            }
        }

    }
}
