using UnityEngine;

/// <summary>
/// Added to a tutor NPC. While the tutor looks after the nursery, each time it stops after a walk
/// it either teaches (the work motion) or strokes a child (the happy motion, which the nursery
/// control holds longer before the next walk).
/// </summary>
[RequireComponent(typeof(AvatarControl))]
public class TeacherControl : MonoBehaviour
{
	/// <summary>
	/// Chance in percent that a stop is spent stroking a child rather than teaching.
	/// </summary>
	[SerializeField]
	private int strokeRate = 30;

	private AvatarControl avatar;

	private bool wasMoving;

	private void Awake()
	{
		avatar = GetComponent<AvatarControl>();
	}

	private void Update()
	{
		if (avatar == null || avatar.ActState == null || !avatar.IsNurseryPlaying())
		{
			wasMoving = false;
			return;
		}

		bool moving = avatar.ActState.IsMoveAction;
		if (wasMoving && !moving && avatar.ActStatus == ActionStatus.Wait)
		{
			if (Random.Range(0, 100) < strokeRate)
			{
				avatar.TeacherStrokeAction();
			}
			else
			{
				avatar.TeacherWorkingAction();
			}
		}
		wasMoving = moving;
	}
}
