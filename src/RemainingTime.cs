/*
 * Shows a RemainingCounter's remaining time, progress and crystal cost, redrawn every frame, with
 * a button to pay crystals and shorten the wait. It keeps the UseDiamondWindow it opens, so a
 * second tap is ignored while that field is set. CloseDiamondWindow lets an owner cancel and close
 * that window from outside. Confirming in the window runs OnExecuteShortenTime. It either shows a
 * completed notice and cancels the crystal use, or reports the cost through OnCrystalUsed and then
 * shortens the counter.
 */
using UnityEngine;
using System;

public class RemainingTime : BaseUI {

	// -------------------- Field --------------------
	RemainingCounter counter;
	[SerializeField] UILabel remainTimeLabel;
	[SerializeField] UISlider remainTimeSlider;
	[SerializeField] UILabel amountLabel;
	public Action<int, Action<int, Vector3>> OnCrystalUsed;
	/// <summary>
	/// The window opened by OnShortenButton; while it is set, OnShortenButton does nothing.
	/// </summary>
	UseDiamondWindow useDiamondWindow;

	string commentText = "";
	string okText = "";
	string cancelText = "";


	// -------------------- Initializer --------------------
	public void Initialize (RemainingCounter counter) {
		this.counter = counter;
		this.commentText = Localization.Get("UseDiamondWindow.Shorten.CommonMessage");
		this.okText = Localization.Get("UseDiamondWindow.Shorten.CommonOK");
		this.cancelText = Localization.Get("UseDiamondWindow.Shorten.CommonCancel");
		AppplyView ();
	}
	public void Initialize (RemainingCounter counter, string commentText, string okText, string cancelText) {
		this.counter = counter;
		this.commentText = commentText;
		this.okText = okText;
		this.cancelText = cancelText;
		AppplyView ();
	}


	// -------------------- Update --------------------
	void Update () {
		AppplyView ();
	}

	void AppplyView () {
		if (counter == null) {
			return;
		}

		remainTimeLabel.text = GameTimeHelper.GetTimeText (counter.RemainSeconds, false);
		remainTimeSlider.value = counter.ProgressRate ();

		int amount = counter.CalculateAmountOfCrystal ();
		amountLabel.text = amount.ToString ();
	}


	// -------------------- Event --------------------
	public void OnShortenButton () {
		if (useDiamondWindow != null) {
			return;
		}

		useDiamondWindow = UseDiamondWindow.Generate (commentText, counter, okText, cancelText);
		useDiamondWindow.onUseCrystal = (Action<int, Vector3> applyMethod) => {
			// The cost is computed again when the player confirms, not when the window opened.
			OnExecuteShortenTime (counter.CalculateAmountOfCrystal (), applyMethod);
		};
	}
	void OnExecuteShortenTime (int needCrystal, Action<int, Vector3> applyMethod) {
		if (counter == null) {
			return;
		}
		// A finished counter or a zero cost shows a notice and cancels the stored window's crystal
		// use instead of charging.
		if (counter.IsCompleted () || counter.CalculateAmountOfCrystal () <= 0) {
			ConfirmDialog.Generate (Localization.Get("RemainingTime.Shorten.CompletedMessage"), Localization.Get("RemainingTime.Shorten.CompletedOK"));
			useDiamondWindow.CancelUseCrystal ();
			return;
		}
		if (OnCrystalUsed != null) {
			OnCrystalUsed (needCrystal, applyMethod);
		}

		counter.ExecuteShortenTime ();
	}
	/// <summary>
	/// Cancels the window's crystal use first and then closes it; does nothing if no window has
	/// been opened.
	/// </summary>
	public void CloseDiamondWindow () {
		if (useDiamondWindow != null) {
			useDiamondWindow.CancelUseCrystal ();
			useDiamondWindow.Close ();
		}
	}
}
