/*
 * Plain MonoBehaviour that shows a RemainingCounter's remaining time, progress and current crystal
 * cost to finish, redraws them every frame, and lets the player spend crystals to shorten the
 * wait. Initialize takes the counter together with either default localized window texts or texts
 * from the caller. OnShortenButton opens a UseDiamondWindow. Confirming it runs
 * OnExecuteShortenTime, which reports the cost through OnCrystalUsed and then shortens the
 * counter.
 */
using UnityEngine;
using System;

public class InnerUIRemainingTime : MonoBehaviour {

	// -------------------- Field --------------------
	RemainingCounter counter;
	[SerializeField] UILabel remainTimeLabel;
	[SerializeField] UISlider remainTimeSlider;
	[SerializeField] UILabel amountLabel;
	public Action<int, Action<int, Vector3>> OnCrystalUsed;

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
	/// <summary>
	/// Overload for callers that supply their own window message and button texts.
	/// </summary>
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

	public void AppplyView () {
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
		var window = UseDiamondWindow.Generate (commentText, counter, okText, cancelText);
		window.onUseCrystal = (Action<int, Vector3> applyMethod) => {
			// The cost is computed again at confirmation time, not taken from when the window
			// opened.
			OnExecuteShortenTime (window, counter.CalculateAmountOfCrystal (), applyMethod);
		};
	}
	public void OnExecuteShortenTime (UseDiamondWindow window, int needCrystal, Action<int, Vector3> applyMethod) {
		if (counter == null) {
			return;
		}
		// A completed counter or a zero cost shows a notice and cancels the window's crystal use,
		// so nothing is charged or shortened.
		if (counter.IsCompleted () || counter.CalculateAmountOfCrystal () <= 0) {
			ConfirmDialog.Generate (Localization.Get("RemainingTime.Shorten.CompletedMessage"), Localization.Get("RemainingTime.Shorten.CompletedOK"));
			window.CancelUseCrystal ();
			return;
		}
		if (OnCrystalUsed != null) {
			OnCrystalUsed (needCrystal, applyMethod);
		}

		counter.ExecuteShortenTime ();
	}
}
