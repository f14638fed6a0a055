/*
 * Shows the slot machine's free-play area and keeps it in step with the model's free-play and
 * charge flags. Initialize must run before anything else; until then Update does nothing. Each
 * frame Update works out one of four states from the model and rebuilds the layout only when that
 * state has changed. The layout sets which button shows, whether it is enabled, and what the wait
 * label says. In the Wait state the label also counts down each frame to the start of the next
 * day. Button clicks are passed on through OnChargeClicked and OnFreePlayClicked, which the owner
 * assigns.
 */
using UnityEngine;
using System;

public class FreePlayField : MonoBehaviour
{
    [SerializeField]
    private UILabel waitTimeLabel;

    [SerializeField]
    private UISlider chargedPointSlider;

    [SerializeField]
    private UILabel chargedPointLabel;

    [SerializeField]
    private UIButton freePlayButton;

    [SerializeField]
    private GameObject freePlayEnable;
    [SerializeField]
    private GameObject freePlayDisable;

    [SerializeField]
    private UIButton chargeButton;

    [SerializeField]
    private UISprite chargeEnable;

    [SerializeField]
    private UISprite chargeDisable;

    public Action OnChargeClicked;
    public Action OnFreePlayClicked;

    private enum Status
    {
        Wait, // チャージは無い、一定時間待てば遊べる
        Charge, // チャージを行えば遊べる
        Play, // フリープレイが出来る
        EndOfCharge // チャージは体験済みでこれ以降は体験できない
    }

    /// <summary>
    /// Last state applied by SwitchButton; UpdateButtonStatus compares against it so the layout is
    /// rebuilt only on a change.
    /// </summary>
    private Status status = Status.Wait;
    private EvtSlotMachine evtSlotMachine;
    private SlotMachineModel slotMachineModel;

    public void Initialize(SlotMachineModel model)
    {
        this.slotMachineModel = model;
        this.evtSlotMachine = model.EvtSlotMachine;

        // Applied here directly because status already defaults to Wait: if the model starts in
        // Wait, UpdateButtonStatus would see no change and never lay out the buttons.
        SwitchButton(CurrentStatus());
    }

    /// <summary>
    /// Turning this off stops Update and greys out both buttons without changing status. That is
    /// why turning it on forces SwitchButton: the cached status may still match, and
    /// UpdateButtonStatus alone would leave the buttons greyed.
    /// </summary>
    public bool IsEnable {
        get { return enabled; }
        set {
            enabled = value;
            if(value == false) {
                SetChargeButtonEnable(false);
                SetPlayButtonEnable(false);
            } else {
                SwitchButton(CurrentStatus());
            }
        }
    }

    void Update()
    {
        if(slotMachineModel == null) {
            return;
        }
        UpdateButtonStatus();
        // Only Wait refreshes the countdown. EndOfCharge also shows this label, but with a fixed
        // message set in SwitchButton that must not be overwritten.
        if(status == Status.Wait) {
            UpdateWaitTimeLabel();
        }
    }

    private void UpdateButtonStatus()
    {
        Status nowStatus = CurrentStatus();

        if(this.status == nowStatus) {
            return;
        }

        SwitchButton(nowStatus);
    }

    private void SetChargeButtonEnable(bool enable)
    {
        this.chargeButton.isEnabled = enable;
        chargeEnable.gameObject.SetActive(enable);
        chargeDisable.gameObject.SetActive(!enable);
    }

    private void SetPlayButtonEnable(bool enable)
    {
        this.freePlayButton.isEnabled = enable;
        freePlayEnable.SetActive(enable);
        freePlayDisable.SetActive(!enable);
    }

    private void SetWaitTimeLabelActive(bool active)
    {
        waitTimeLabel.gameObject.SetActive(active);
    }

    // チャージ回数のゲージを更新する
    private void UpdateChargeSlider()
    {
        // Floats avoid integer division. For example, chargeCount 2 and chargeMax 5 fill the gauge
        // to 0.4 instead of 0.
        chargedPointSlider.value = (float)slotMachineModel.chargeCount / (float)evtSlotMachine.chargeMax;
        chargedPointLabel.text = Localization.Format("SlotMachineView.SlotMachineChargeButton.ChargedPoint", slotMachineModel.chargeCount, evtSlotMachine.chargeMax);
    }

    // チャージ待ちの時間を表示する
    private void UpdateWaitTimeLabel()
    {
        var tomorrow = GameTimeHelper.BeginningOfDay(1);
        // Seconds left until the start of the next day, e.g. 3600 when one hour remains, formatted
        // by GetTimeText.
        int waitUnixTimeSeconds = (int)(tomorrow.ToUnixTimeSeconds() - GameTime.Now.ToUnixTimeSeconds());
        waitTimeLabel.text = Localization.Format("SlotMachineView.FreePlayField.WaitingTimeMessage",  GameTimeHelper.GetTimeText(waitUnixTimeSeconds));
    }

    /// <summary>
    /// Each case sets the visibility of both buttons and the wait label. Only the visible button's
    /// enabled state is touched. The charge gauge is refreshed only here, so it updates on state
    /// changes and on Initialize.
    /// </summary>
    private void SwitchButton(Status s)
    {
        this.status = s;

        switch (status)
        {
        case Status.Wait:
            {
                freePlayButton.gameObject.SetActive(false);
                chargeButton.gameObject.SetActive(true);
                SetWaitTimeLabelActive(true);
                SetChargeButtonEnable(false);
                break;
            }
        case Status.Charge:
            {
                freePlayButton.gameObject.SetActive(false);
                chargeButton.gameObject.SetActive(true);
                SetWaitTimeLabelActive(false);
                SetChargeButtonEnable(true);
                break;
            }
        case Status.Play:
            {
                freePlayButton.gameObject.SetActive(true);
                chargeButton.gameObject.SetActive(false);
                SetWaitTimeLabelActive(false);
                SetPlayButtonEnable(true);
                break;
            }
        case Status.EndOfCharge:
            {
                freePlayButton.gameObject.SetActive(false);
                chargeButton.gameObject.SetActive(true);

                SetWaitTimeLabelActive(true);
                SetChargeButtonEnable(false);

                // EndOfCharge reuses the wait label for a fixed message in place of a countdown.
                waitTimeLabel.text = Localization.Format("SlotMachineView.FreePlayField.EndOfCharge");
                break;
            }
        }

        UpdateChargeSlider();
    }

    /// <summary>
    /// Free play takes priority. Otherwise, when ShouldCharge is false the state is EndOfCharge;
    /// when it is true, the state is Charge if CanCharge holds and Wait if not.
    /// </summary>
    private Status CurrentStatus()
    {
        if (slotMachineModel.CanFreePlay) {
            return Status.Play;
        } else {
            if (slotMachineModel.ShouldCharge) {
                if (slotMachineModel.CanCharge) {
                    return Status.Charge;
                }
                return Status.Wait;
            } else {
                return Status.EndOfCharge;
            }
        }
    }

    public void OnCharge()
    {
        OnChargeClicked();
    }

    public void OnFreePlay()
    {
        OnFreePlayClicked();
    }

    /// <summary>
    /// Either component may be absent from this GameObject; a missing one is simply skipped.
    /// </summary>
    public void ChargeEffectAnimation()
    {
        Effect effect = GetComponent<Effect>();
        Animator animator = GetComponent<Animator>();

        if (effect!=null)
            effect.Show();

        if (animator!=null)
            animator.enabled = true;
    }

}
