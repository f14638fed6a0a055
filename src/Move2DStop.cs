using UnityEngine;

/// <summary>
/// Standing still: the target is kept but the transform does not move.
/// </summary>
public class Move2DStop : Move2DBase
{
	public Move2DStop(Transform transform, Mode mode = Mode.World)
		: base(transform, mode)
	{
	}

	public override void Update()
	{
		velocity = Vector2.zero;
	}
}
