/*
 * Turns off this object's Animator and AnimatorEventHandler once the animator enters the state
 * named by disableState, or right away in Awake when firstDisabled is set. Update notices when the
 * Animator has been switched back on elsewhere and re-enables the event handler, so that later
 * state changes are reported again.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(AnimatorEventHandler))]
public class AnimatorDisabler : MonoBehaviour
{
	[SerializeField]
	private string baseLayer = "Base Layer";

	[SerializeField]
	private string disableState;

	[SerializeField]
	private bool firstDisabled = true;

	private Animator animator;

	private AnimatorEventHandler eventHandler;

	private bool disabled;

	private void Awake()
	{
		animator = GetComponent<Animator>();
		eventHandler = GetComponent<AnimatorEventHandler>();
		eventHandler.OnStateChanged = delegate(AnimatorStateInfo p, AnimatorStateInfo c)
		{
			// The state is matched by the hash of its full path, so a disableState of "Idle" is
			// compared as "Base Layer.Idle".
			if (c.nameHash == Animator.StringToHash(baseLayer + "." + disableState))
			{
				DisableAnimator();
			}
		};
		if (firstDisabled)
		{
			DisableAnimator();
		}
	}

	private void Update()
	{
		if (disabled && animator.enabled)
		{
			disabled = false;
			eventHandler.enabled = true;
		}
	}

	private void DisableAnimator()
	{
		disabled = true;
		animator.enabled = false;
		eventHandler.enabled = false;
	}
}
