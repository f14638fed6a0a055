using UnityEngine;

/// <summary>
/// Goes straight to the target at a constant speed in units per second, and stops exactly on it.
/// </summary>
public class Move2DUniformLinear : Move2DBase
{
	/// <summary>
	/// Walking speed of an avatar, in world units per second.
	/// </summary>
	public const float DefaultSpeed = 40f;

	private readonly float speed;

	public Move2DUniformLinear(Transform transform, float speed = DefaultSpeed, Mode mode = Mode.World)
		: base(transform, mode)
	{
		this.speed = speed;
	}

	public float Speed
	{
		get { return speed; }
	}

	/// <summary>
	/// Velocity points at the target with the full speed, or is zero once there.
	/// </summary>
	public override void BeforeUpdate()
	{
		Vector2 diff = target - Position;
		if (diff.sqrMagnitude <= arriveDistance * arriveDistance)
		{
			velocity = Vector2.zero;
		}
		else
		{
			velocity = diff.normalized * speed;
		}
	}

	/// <summary>
	/// Moves speed * deltaTime along the velocity; a step that would pass the target ends on it.
	/// </summary>
	public override void Update()
	{
		Vector2 position = Position;
		Vector2 diff = target - position;
		float distance = diff.magnitude;
		float step = speed * Time.deltaTime;

		if (distance <= step || distance <= arriveDistance)
		{
			Position = target;
		}
		else
		{
			Position = position + diff / distance * step;
		}
	}
}
