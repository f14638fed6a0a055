/*
 * Polls layer 0 of the Animator on each fixed step and passes the old and new state info to
 * OnStateChanged when the state hash changes. Reset takes a fresh sample, so a change made outside
 * the polling is not reported.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimatorEventHandler : MonoBehaviour
{
	private Animator animator;

	private AnimatorStateInfo previousState;

	private AnimatorStateInfo currentState;

	public Action<AnimatorStateInfo, AnimatorStateInfo> OnStateChanged;

	private void Awake()
	{
		animator = GetComponent<Animator>();
		previousState = animator.GetCurrentAnimatorStateInfo(0);
	}

	private void FixedUpdate()
	{
		currentState = animator.GetCurrentAnimatorStateInfo(0);
		if (previousState.nameHash != currentState.nameHash)
		{
			AnimatorStateInfo previousState = this.previousState;
			this.previousState = currentState;
			// The new state is stored even when nothing is reported, and a change away from a
			// state whose hash is 0 is never passed on.
			if (OnStateChanged != null && previousState.nameHash != 0)
			{
				OnStateChanged(previousState, currentState);
			}
		}
	}

	public void Reset()
	{
		previousState = animator.GetCurrentAnimatorStateInfo(0);
	}
}
