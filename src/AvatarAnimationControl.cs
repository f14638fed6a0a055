using UnityEngine;

/// <summary>
/// Drives the Animator of one side (front or back) of an avatar. The Animator has a state for
/// each AnimationStatus, named like it ("Idle", "Walk", ...). Overriding controllers replace the
/// clips, and ResetAnimator goes back to the controller the avatar was made with.
/// </summary>
public class AvatarAnimationControl : MonoBehaviour
{
	private Animator animator;

	private RuntimeAnimatorController defaultController;

	private AnimationStatus status = AnimationStatus.Idle;

	private bool playing;

	private void Awake()
	{
		Setup();
	}

	private void Setup()
	{
		if (animator != null)
		{
			return;
		}
		animator = GetComponent<Animator>();
		if (animator != null)
		{
			defaultController = animator.runtimeAnimatorController;
		}
	}

	/// <summary>
	/// Plays the state of the given status. Asking again for the status already playing keeps it
	/// running, since this is called every frame.
	/// </summary>
	public void ChangeAnimation(AnimationStatus nextStatus)
	{
		Setup();
		if (playing && status == nextStatus)
		{
			return;
		}
		status = nextStatus;
		Play();
	}

	/// <summary>
	/// Replaces the controller, e.g. with an override of the walk and work clips, and plays the
	/// current status with it. A null controller is ignored.
	/// </summary>
	public void ChangeAnimatorController(RuntimeAnimatorController controller)
	{
		Setup();
		if (animator == null || controller == null)
		{
			return;
		}
		animator.runtimeAnimatorController = controller;
		Play();
	}

	/// <summary>
	/// Overrides the clips of the avatar's own controller with the overrider's.
	/// </summary>
	public void ChangeAnimatorController(AvatarAnimatorOverrider overrider)
	{
		Setup();
		if (animator == null || overrider == null)
		{
			return;
		}
		animator.runtimeAnimatorController = overrider.Generate(defaultController);
		Play();
	}

	/// <summary>
	/// Back to the controller the avatar was made with.
	/// </summary>
	public void ResetAnimator()
	{
		Setup();
		if (animator == null)
		{
			return;
		}
		animator.runtimeAnimatorController = defaultController;
		Play();
	}

	public RuntimeAnimatorController GetCurrentAnimatorController()
	{
		Setup();
		return (animator != null) ? animator.runtimeAnimatorController : null;
	}

	/// <summary>
	/// True once the current state has played through. Without an Animator or controller there
	/// is nothing playing.
	/// </summary>
	public bool IsPlayEnd()
	{
		Setup();
		if (animator == null || animator.runtimeAnimatorController == null)
		{
			return true;
		}
		AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
		return info.normalizedTime >= 1f;
	}

	private void Play()
	{
		if (animator == null || animator.runtimeAnimatorController == null)
		{
			playing = false;
			return;
		}
		animator.Play(status.ToString());
		playing = true;
	}
}
