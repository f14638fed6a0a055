/*
 * Tooltip over a facility under construction that shows build progress, remaining time and the
 * crystal cost to finish early, and passes avatar add and remove taps to its owner. Initialize
 * estimates how much work is already done and how much the current builders will still add before
 * their work spans end, using each builder's start time and velocity. Each progress event from the
 * counter then adds the active builders' combined velocity to the done amount. Update redraws the
 * view every frame. Shortening opens a UseDiamondWindow; confirming it reports the crystal cost
 * through onCrystalUsed and then tells the counter to shorten.
 */
using System;
using UnityEngine;

public class ConstructingView : ToolTipUI {

	// -------------------- Field --------------------
	[SerializeField] UIButton addAvatarButton;
	[SerializeField] UIButton removeAvatarButton;
	[SerializeField] UISlider progressBar;
	[SerializeField] UISlider hour24Bar;
	[SerializeField] UILabel remainTimeLabel;
	[SerializeField] UILabel diamondAmountLabel;
	RemainingCounter counter;
	/// <summary>
	/// Sum of the velocities of builders still inside their work span; UpdateProgress adds this
	/// amount on each OnProgress.
	/// </summary>
	double constructionPower;
	/// <summary>
	/// Total workload of the facility, taken from its master data.
	/// </summary>
	double sumConstructionValue;
	/// <summary>
	/// Work done so far; it starts from the per-builder estimate and grows with each progress
	/// event.
	/// </summary>
	double presentConstructionValue;
	/// <summary>
	/// True only when the done work plus what active builders will still add exceeds the workload.
	/// </summary>
	bool isCanConstructing;
	public Action onAddButtonTap;
	public Action onRemoveButtonTap;
	public Action<int, Action<int, Vector3>> onCrystalUsed;


	// -------------------- Update --------------------
	protected override void Update () {
		base.Update ();
		ApplyView ();
	}

	// -------------------- Initializer --------------------
	public void Initialize (FacilityModel model, RemainingCounter counter, Transform target, bool isCannotAvatar, Action<int, Action<int, Vector3>> onDiamondUsed = null) {
		base.Initialize (target, new Vector3 (0f, 0f, 0f));
		InitializeRemainingTime (model, counter, onDiamondUsed);

		if (isCannotAvatar) {
			addAvatarButton.isEnabled = false;
		}
		else {
			addAvatarButton.isEnabled = true;
		}

		// During the tutorial the add button is hidden altogether, whatever isCannotAvatar says.
		if(TutorialManager.Instance.InTutorial){
			addAvatarButton.gameObject.SetActive(false);
		}
	}
	void InitializeRemainingTime (FacilityModel model, RemainingCounter counter, Action<int, Action<int, Vector3>> onCrystalUsed) {
		this.counter = counter;
		this.onCrystalUsed = onCrystalUsed;
		constructionPower = 0;
		presentConstructionValue = 0;
		double change = 0;
		foreach (FacilityModel.Builder builder in model.builders) {
			GameTime now = GameTime.Now;
			// Each builder works for GameYear * 4 seconds from its startAt, and rest is that full
			// span.
			double rest = BaseModel.GameYear * 4;
			// A builder whose span has already ended counts its whole span as done and adds
			// nothing to change or constructionPower.
			if (now > builder.startAt.AddSeconds (BaseModel.GameYear * 4)) {
				presentConstructionValue += rest * builder.velocity;
				continue;
			}
			// sec is the time this builder still has. For example, with a 100 s span, 30 s left
			// and velocity 2, the done amount gains 2 × 70 = 140 and change gains 2 × 30 = 60.
			double sec = (builder.startAt.AddSeconds (BaseModel.GameYear * 4) - now).TotalSeconds;
			presentConstructionValue += builder.velocity * (rest - sec);
			change += builder.velocity * sec;
			constructionPower += builder.velocity;
		}
		sumConstructionValue = model.Mst.Construction.workLoad;
		isCanConstructing = false;
		// If the builders will reach the workload within their spans, the countdown is shown;
		// otherwise UpdateRemainTime shows the over-one-day text.
		if (sumConstructionValue < presentConstructionValue + change) {
			isCanConstructing = true;
		}

		ApplyView ();

		// Projected total as a fraction of the workload. It is set only once here, while
		// progressBar is refreshed every frame, and it can exceed 1 when the projection
		// overshoots.
		hour24Bar.value = (float)((presentConstructionValue + change) / sumConstructionValue);
		// Every OnProgress from the counter advances presentConstructionValue, which drives
		// progressBar on the next ApplyView.
		counter.OnProgress += () => {
			UpdateProgress ();
		};
	}


	// -------------------- Helper --------------------
	public void ApplyView () {
		// Update calls this every frame, including before Initialize, so it draws nothing until a
		// counter is set.
		if (counter == null) {
			return;
		}
		UpdateRemainTime ();
		progressBar.value = (float)(presentConstructionValue / sumConstructionValue);
		int amount = AmountUseCrystal ();
		diamondAmountLabel.text = amount.ToString ();
	}
	public override void Close (bool animation) {
		base.Close (animation);
	}


	// -------------------- Update --------------------
	void UpdateProgress () {
		presentConstructionValue += constructionPower;
	}
	void UpdateRemainTime () {
		if (isCanConstructing) {
			remainTimeLabel.text = GameTimeHelper.GetTimeText (counter.RemainSeconds, false);
		}
		else {
			remainTimeLabel.text = Localization.Get("ConstructingView.OverOneDay");
		}
	}


	// -------------------- Calculate --------------------
	int AmountUseCrystal () {
		int value = counter.CalculateAmountOfCrystal ();
		return value;
	}


	//  -------------------- Event --------------------
	public void OnAddAvatarButtonTap () {
		if (onAddButtonTap != null) {
			onAddButtonTap ();
		}
	}
	public void OnRemoveAvatarButtonTap () {
	   	if (onRemoveButtonTap != null) {
			onRemoveButtonTap ();
		}
	}

	public void OnShortenButtonTap () {
		var window = UseDiamondWindow.Generate (Localization.Get("UseDiamondWindow.Shorten.CommonMessage"), counter, Localization.Get("UseDiamondWindow.Shorten.CommonOK"), Localization.Get("UseDiamondWindow.Shorten.CommonCancel"));
		window.onUseCrystal = (Action<int, Vector3> applyMethod) => {
			OnExecuteShortenTime (window, AmountUseCrystal (), applyMethod);
		};
	}
	public void OnExecuteShortenTime (UseDiamondWindow window, int needCrystal, Action<int, Vector3> applyMethod) {
		if (counter == null) {
			return;
		}
		// A finished counter or a zero cost shows a notice and cancels the window's crystal use,
		// so nothing is charged or shortened.
		if (counter.IsCompleted () || AmountUseCrystal () <= 0) {
			ConfirmDialog.Generate (Localization.Get("ConstructingView.Shorten.CompletedMessage"), Localization.Get("ConstructingView.Shorten.CompletedOK"));
			window.CancelUseCrystal ();
			return;
		}
		// The owner gets the cost computed when the window was confirmed, plus the window's
		// applyMethod. The counter is shortened even if no owner is listening.
		if (onCrystalUsed != null) {
			onCrystalUsed (needCrystal, applyMethod);
		}
		counter.ExecuteShortenTime ();
	}
}
