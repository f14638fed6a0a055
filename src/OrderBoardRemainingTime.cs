/*
 * Shows a countdown label, prefixed with "あと", from a RemainingCounter. Initialize wires the
 * counter's progress to refresh the label and its completion to the caller's callback, then starts
 * it. ResetTimer reuses that same counter with a new range, so Initialize must run first.
 */
using UnityEngine;
using System;

public class OrderBoardRemainingTime : MonoBehaviour {

	[SerializeField]
	UILabel label;

	RemainingCounter counter;

	public void Initialize(RemainingCounter counter, GameTime startTime, GameTime endTime, Action onComplete)
	{
		this.counter = counter;
		counter.Initialize(startTime, endTime);
		counter.OnProgress = UpdateDiscription;
		counter.OnCompleted = onComplete;
		UpdateDiscription();
		RemainingTimeExecuter.StartTimer(counter);
	}

	public void ResetTimer(GameTime startTime, GameTime endTime)
	{
		counter.Initialize(startTime, endTime);
		UpdateDiscription();
		RemainingTimeExecuter.StartTimer(counter);
	}

	private void UpdateDiscription()
	{
		// Skips the update when the label is unassigned or no counter has been given yet.
		if (label == null || counter == null) return;

		label.text = "あと" + GameTimeHelper.GetTimeText(counter.RemainSeconds, false);
	}
}
