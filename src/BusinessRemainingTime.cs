/*
 * Shows a RemainingCounter's remaining time as text and its progress on a slider, and redraws both
 * every frame once Initialize has supplied the counter; until then nothing is drawn.
 */
using UnityEngine;

public class BusinessRemainingTime : BaseUI {

	// -------------------- Field --------------------
	RemainingCounter counter;
	[SerializeField] UILabel remainTimeLabel;
	[SerializeField] UISlider remainTimeSlider;


	// -------------------- Helper --------------------
	public void Initialize (RemainingCounter counter) {
		this.counter = counter;

		AppplyView ();
	}
	void Update () {
		AppplyView ();
	}

	void AppplyView () {
		if (counter == null) {
			return;
		}

		remainTimeLabel.text = GameTimeHelper.GetTimeText (counter.RemainSeconds, false);
		remainTimeSlider.value = counter.ProgressRate ();
	}
}
