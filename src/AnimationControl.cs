using System;
using UnityEngine;

/// <summary>
/// Reports the end of a removal animation (a tree falling, an obstacle being cut, a land block
/// opening). The animation calls DestroyDeadTree from an event on its last frame; an enabled
/// Animator with no controller has nothing to play, so the end is reported at once.
/// </summary>
public class AnimationControl : MonoBehaviour
{
	/// <summary>
	/// Called once when the animation ends, then cleared.
	/// </summary>
	public Action onDestroyDeadTree;

	private Animator animator;

	private void Awake()
	{
		animator = GetComponent<Animator>();
	}

	private void Update()
	{
		if (onDestroyDeadTree == null || animator == null)
		{
			return;
		}
		if (animator.enabled && animator.runtimeAnimatorController == null)
		{
			DestroyDeadTree();
		}
	}

	/// <summary>
	/// Animation event at the end of the removal animation.
	/// </summary>
	public void DestroyDeadTree()
	{
		Action callback = onDestroyDeadTree;
		onDestroyDeadTree = null;
		if (callback != null)
		{
			callback();
		}
	}
}
