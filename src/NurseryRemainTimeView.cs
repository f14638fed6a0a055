/*
 * Tooltip over a nursery child that shows the child's counter progress and crystal cost, redrawn
 * every frame, and lets the player bring the child back early. While the counter runs, a tap opens
 * a crystal-spending window; once the counter has completed, a tap opens a plain confirmation
 * instead. Both paths end in ExecuteForceReturn, which hands the cost and the apply callback to
 * onCallback and then shortens the counter. A tap is ignored while either dialog reference is set,
 * and closing the tooltip also closes any dialog it holds.
 */
using System;
using UnityEngine;

public class NurseryRemainTimeView : ToolTipUI {
	[SerializeField] UILabel remainLockLabel;
	[SerializeField] UISlider remainTimeSlider;
	[SerializeField] UILabel amountLabel;
	NurseryChild child;
	public Action<int, Action<int, Vector3>> onCallback;

	UseDiamondWindow useDiamondWindow;
	ConfirmDialog confirmDialog;


	// -------------------- Initializer --------------------
	public void Initialize (NurseryChild nurseryChild, Action<int, Action<int, Vector3>> callback) {
		this.child = nurseryChild;
		this.onCallback = callback;
		base.Initialize (child.transform, child.ToolTipPosition ());
	}
	public override void Close (bool animation) {
		base.Close (animation);
		if (useDiamondWindow != null) {
			useDiamondWindow.Close ();
		}
		if (confirmDialog != null) {
			confirmDialog.Close ();
		}
	}
	protected override void Update () {
		base.Update ();
		AppplyView ();
	}


	// -------------------- Helper --------------------
	void AppplyView () {
		// The counter is read from the child on every frame rather than cached.
		var counter = child.Counter;
		if (counter == null) {
			return;
		}

		remainTimeSlider.value = counter.ProgressRate ();

		int amount = counter.CalculateAmountOfCrystal ();
		amountLabel.text = amount.ToString ();
	}
	void OpenUseDiamondWindow () {
		useDiamondWindow = UseDiamondWindow.Generate (Localization.Format("NurseryRemainTimeView.Return.UseCrystal", child.Avatar.name), child.Counter, Localization.Get("UseDiamondWindow.Shorten.CommonOK"), Localization.Get("UseDiamondWindow.Shorten.CommonCancel"));
		useDiamondWindow.onUseCrystal = (Action<int, Vector3> applyMethod) => {
			// The cost is computed again when the player confirms.
			ExecuteForceReturn (child.Counter.CalculateAmountOfCrystal (), applyMethod);
		};
	}
	void OpenConfirmDialog () {
		confirmDialog = ConfirmDialog.Generate (Localization.Format("NurseryRemainTimeView.Return", child.Avatar.name), Localization.Get("UseDiamondWindow.Shorten.CommonOK"), Localization.Get("UseDiamondWindow.Shorten.CommonCancel"));
		confirmDialog.onOK = (ConfirmDialog d) => {
			// The confirmation path charges nothing: needCrystal is 0 and there is no apply
			// callback.
			ExecuteForceReturn (0, null);
		};
	}
	void ExecuteForceReturn (int needCrystal, Action<int, Vector3> applyMethod) {
		if (child.Counter == null) {
			return;
		}
		if (onCallback != null) {
			onCallback (needCrystal, applyMethod);
		}
		child.Counter.ExecuteShortenTime ();
	}


	// -------------------- Event --------------------
	public void OnButtonTap () {
		if (useDiamondWindow != null || confirmDialog != null) {
			return;
		}
		if (child.Counter.IsCompleted ()) {
			OpenConfirmDialog ();
		}
		else {
			OpenUseDiamondWindow ();
		}
	}
}
