/*
 * Drives one child avatar placed in a nursery facility. Its mood comes from a
 * NurseryFacilityStudentModel, and a RemainingCounter registered with RemainingTimeExecuter calls
 * OnProgress and OnCompleted. A tap opens a remaining-time view when the facility has a tutor and
 * a hand dialog otherwise. Initialize must run before any tap or praise. The facility learns that
 * the child has left through onReturnHome, which is set directly or through OnSwitchFacility.
 * Every way out (timer end, time chop, tutor return) goes through ReturnHome, which closes the
 * open UI.
 */
using System;
using System.Collections;
using UnityEngine;

public class NurseryChild : FieldObject
{
	private HandDialog handDialog;
	private NurseryRemainTimeView nurseryRemainView;
	private RemainingCounter counter;
	private NurseryFacilityStudentModel model;
	private AvatarControl childAvatarControl;
	private NurseryFacility facility;
	/// <summary>
	/// Set once ReturnHome runs, so ToWait no longer puts a leaving child back into its wait pose;
	/// Initialize clears it.
	/// </summary>
	private bool returnToHome = false;
	public Action<AvatarControl, NurseryReportModel> onReturnHome;

	#region properties

	public AvatarModel Avatar {
		get { return childAvatarControl.ModelData; }
	}

	public NurseryFacilityStudentModel Model {
		get { return this.model; }
	}

	public RemainingCounter Counter {
		get { return this.counter; }
	}

	public bool IsAngry {
		get { return model.state == NurseryFacilityStudentModel.States.Angry; }
	}

	public bool IsPleasure {
		get { return model.state == NurseryFacilityStudentModel.States.Pleasure; }
	}

	public bool IsExpressionless {
		get { return model.state == NurseryFacilityStudentModel.States.Expressionless; }
	}

	public bool IsOpenUI {
		get { return handDialog != null || nurseryRemainView != null; }
	}

	#endregion

	public void Initialize (AvatarControl avatarControl, NurseryFacilityStudentModel model, NurseryFacility facility)
	{
		this.facility = facility;
		this.model = model;
		childAvatarControl = avatarControl;
		childAvatarControl.ChangeLayerByAttribute ();
		returnToHome = false;
		childAvatarControl.SetNurseryState (model);

		// With a tutor present an angry child is woken here. This also covers visits away from
		// home, where the polling routine is not started.
		if (facility.ExistTutor) {
			if (IsAngry) {
				WakeUp ();
			}
		}
		SetRemainingTimer ();

		if (IngameController.IsHome) {
			StartCoroutine (CheckExistTutorRoutine ());
		}
	}

	public void OnSwitchFacility (NurseryFacility facility, Action<AvatarControl, NurseryReportModel> OnReturnHome)
	{
		this.facility = facility;
		onReturnHome = OnReturnHome;
	}

	public override void OnTap (bool isHome)
	{
		// Taps are ignored unless the avatar is in its nursery play state. Base handling runs for
		// any other tap, but the dialogs open only on the home field.
		if (!childAvatarControl.IsNurseryPlaying ()) {
			return;
		}
		base.OnTap (isHome);

		if (!isHome) {
			return;
		}

		if (handDialog != null) {
			return;
		}
		// Only a child that is neither Angry nor Expressionless is put into the wait pose, facing
		// front and keeping its current left/right side.
		if (!IsAngry && !IsExpressionless) {
			ToWait ();
		}
		if (facility.ExistTutor) {
			nurseryRemainView =
				SingletonBehaviour<UIManager>.Instance.PresentUI<NurseryRemainTimeView> ("NurseryRemainTimeView");
			nurseryRemainView.Initialize (this, ChopTimeExistTutor);
		} else {
			Vector3 position = ToolTipPosition ();
			Vector3 offset = new Vector3 (0, -110f);
			handDialog = SingletonBehaviour<UIManager>.Instance.PresentUI<HandDialog> ("HandDialog");
			handDialog.Initialize (this, position, offset, ChopTime);
		}
	}

	private void ToWait ()
	{
		if (returnToHome) {
			return;
		}
		childAvatarControl.ToWait ();
		childAvatarControl.SetDirection (true, childAvatarControl.IsLeft);
	}

	public override void CloseAllRetainUI ()
	{
		base.CloseAllRetainUI ();

		if (handDialog != null) {
			handDialog.Close ();
			handDialog = null;
		}
		if (nurseryRemainView != null) {
			nurseryRemainView.Close ();
			nurseryRemainView = null;
		}
	}

	/// <summary>
	/// Returns true when the avatar is not in nursery play, or when a voiced praise is sent through
	/// the model. Returns false when praising is not allowed or the personality is 0; then only the
	/// local stroke reaction plays. The achievement counts only if the child is in Pleasure when
	/// the model's callback runs.
	/// </summary>
	public bool Praise ()
	{
		if (!childAvatarControl.IsNurseryPlaying ()) {
			return true;
		}
		bool isPlayingVoice = false;
		if (!model.IsCanPraising || childAvatarControl.ModelData.ability.personality == 0) {
			isPlayingVoice = false;
			PraiseAvatar ();
		} else {
			isPlayingVoice = true;
			model.Praise (() => {
				PraiseAvatar ();
				ShowParamUpMessage ();
				if (IsPleasure) {
					IngameController.Instance.Achieve (MstAchievement.Category.PraiseChild, 1);
				}
			});
		}
		return isPlayingVoice;
	}

	public void OnReturnTutor ()
	{
		ReturnHome ();
		RemainingTimeExecuter.StopTimer (Counter);
	}

	/// <summary>
	/// The return and the timer stop happen at once. The model callback later applies the crystal
	/// cost through applyMethod with a zero position, and the report passed home is null.
	/// </summary>
	private void ChopTime (int needCrystal, Action<int, Vector3> applyMethod)
	{
		model.ForceReturn (() => { applyMethod (needCrystal, Vector3.zero); });
		ReturnHome ();
		RemainingTimeExecuter.StopTimer (Counter);
	}

	/// <summary>
	/// Unlike ChopTime, the return and the timer stop wait for the model's callback, which supplies
	/// the report handed to onReturnHome; applyMethod may be null.
	/// </summary>
	private void ChopTimeExistTutor (int needCrystal, Action<int, Vector3> applyMethod)
	{
		ForceReturnExistTutor (false, () => {
			if (applyMethod != null) {
				applyMethod (needCrystal, Vector3.zero);
			}
		});
	}

	private void ForceReturnExistTutor (bool isAdult, Action onSuccess = null)
	{
		model.ForceReturnExistTutor (isAdult, (m) => {
			ReturnHome (m);
			RemainingTimeExecuter.StopTimer (Counter);
			if (onSuccess != null) {
				onSuccess ();
			}
		});
	}

	/// <summary>
	/// Polls once a second while a tutor is present. An angry child is woken, and an adult child is
	/// sent home as an adult, which ends the loop; otherwise the loop runs for the coroutine's
	/// lifetime.
	/// </summary>
	private IEnumerator CheckExistTutorRoutine ()
	{
		while (true) {
			if (facility.ExistTutor) {
				if (IsAngry) {
					WakeUp ();
				}
				if (childAvatarControl.ModelData.IsAdult) {
					ForceReturnExistTutor (true, null);
					yield break;
				}
			}
			yield return new WaitForSeconds (1.0f);
		}
	}

	/// <summary>
	/// Runs on each counter tick. An Expressionless child wakes once PleasureRecoverAt has passed,
	/// and nothing happens while no recovery time is set.
	/// </summary>
	private void OnProgress ()
	{
		if (!model.PleasureRecoverAt.HasValue) {
			return;
		}
		if (IsExpressionless) {
			if (model.PleasureRecoverAt != null && model.PleasureRecoverAt <= GameTime.Now) {
				WakeUp ();
			}
		}
	}

	/// <summary>
	/// With a tutor present, the timer end does not send the child home; CheckExistTutorRoutine or
	/// OnReturnTutor does that instead.
	/// </summary>
	private void OnCompleted ()
	{
		if (facility.ExistTutor) {
			return;
		}
		ReturnHome ();
	}

	private void ReturnHome (NurseryReportModel report = null)
	{
		returnToHome = true;
		CloseAllRetainUI ();
		if (onReturnHome != null) {
			onReturnHome (childAvatarControl, report);
		}
	}

	public void PraiseAvatar ()
	{
		if (childAvatarControl != null) {
			SingletonBehaviour<SoundManager>.Instance.PlaySound ("se_etc_stroke");
			childAvatarControl.PraiseReaction (model);
		}
	}

	/// <summary>
	/// Only in the Pleasure state. ExpPoint grants 1 exp instead of a message. Other stats raise
	/// the local ability by 1, including the Max variants, which only change the text. Unknown
	/// statuses show nothing.
	/// </summary>
	private void ShowParamUpMessage ()
	{
		if (!IsPleasure) {
			return;
		}
		Vector3 position;
		// Experience goes through a homing icon launched from the child's UI position, so this
		// path raises no ability.
		if (model.increasedStatus == NurseryFacilityStudentModel.IncreasedStatuses.ExpPoint) {
			position = SingletonBehaviour<IconLauncher>.Instance.WorldToUIPoint (transform);
			IngameController.Instance.IncreaseExp (
				1,
				position,
				IconLauncher.IconType.Homing);
			return;
		}

		var paramName = string.Empty;
		if (model.increasedStatus == NurseryFacilityStudentModel.IncreasedStatuses.Intelligence ||
			model.increasedStatus == NurseryFacilityStudentModel.IncreasedStatuses.IntelligenceMax) {
			paramName = Localization.Get ("NurseryFacility.Param.Intelligence");
			childAvatarControl.ModelData.ability.intelligence++;
		} else if (model.increasedStatus == NurseryFacilityStudentModel.IncreasedStatuses.Vitality ||
			model.increasedStatus == NurseryFacilityStudentModel.IncreasedStatuses.VitalityMax) {
			paramName = Localization.Get ("NurseryFacility.Param.Vitality");
			childAvatarControl.ModelData.ability.vitality++;
		} else if (model.increasedStatus == NurseryFacilityStudentModel.IncreasedStatuses.Charm ||
			model.increasedStatus == NurseryFacilityStudentModel.IncreasedStatuses.CharmMax) {
			paramName = Localization.Get ("NurseryFacility.Param.Charm");
			childAvatarControl.ModelData.ability.charm++;
		} else {
			return;
		}

		string message;
		if (model.increasedStatus == NurseryFacilityStudentModel.IncreasedStatuses.IntelligenceMax ||
			model.increasedStatus == NurseryFacilityStudentModel.IncreasedStatuses.VitalityMax ||
			model.increasedStatus == NurseryFacilityStudentModel.IncreasedStatuses.CharmMax) {
			message = Localization.Format ("NurseryFacility.Param.Max", paramName);
		} else {
			message = Localization.Format ("NurseryFacility.Param.Increase", paramName);
		}
		SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage (message,
			transform.position,
			2,
			SeType.Normal
		);
	}

	private void SetRemainingTimer ()
	{
		// The counter spans model.startAt to model.returnAt, both parsed from strings, and its
		// callbacks are attached before it is started.
		GameTime startGameTime = GameTime.Parse (model.startAt);
		GameTime endGameTime = GameTime.Parse (model.returnAt);
		counter = new RemainingCounter ();
		counter.Initialize (startGameTime, endGameTime);
		counter.OnProgress = OnProgress;
		counter.OnCompleted = OnCompleted;
		RemainingTimeExecuter.StartTimer (counter);
	}

	private void WakeUp ()
	{
		model.ResetPraiseCount ();
		model.state = NurseryFacilityStudentModel.States.Pleasure;
		childAvatarControl.WakeUpNursery ();
	}
}
