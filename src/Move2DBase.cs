using UnityEngine;

/// <summary>
/// Moves a transform in the x-y plane toward a target point. z is never changed, since it
/// carries the draw order. In World mode positions are world positions; in Local mode they are
/// local to the transform's parent.
/// </summary>
public abstract class Move2DBase
{
	public enum Mode
	{
		World,
		Local,
	}

	/// <summary>
	/// Distance at which the target counts as reached.
	/// </summary>
	protected const float arriveDistance = 0.01f;

	protected readonly Transform transform;

	protected readonly Mode mode;

	protected Vector2 target;

	protected Vector2 velocity;

	protected Move2DBase(Transform transform, Mode mode)
	{
		this.transform = transform;
		this.mode = mode;
		this.target = Position;
	}

	public Vector2 Target
	{
		get { return target; }
	}

	/// <summary>
	/// Movement per second of the current frame.
	/// </summary>
	public Vector2 Velocity
	{
		get { return velocity; }
	}

	public bool IsArrivedTarget
	{
		get { return (target - Position).sqrMagnitude <= arriveDistance * arriveDistance; }
	}

	public virtual void SetTarget(Vector2 target)
	{
		this.target = target;
	}

	/// <summary>
	/// Prepares the frame's movement before Update runs it.
	/// </summary>
	public virtual void BeforeUpdate()
	{
	}

	/// <summary>
	/// Moves for one frame.
	/// </summary>
	public abstract void Update();

	protected Vector2 Position
	{
		get
		{
			return (mode == Mode.Local) ? (Vector2)transform.localPosition : (Vector2)transform.position;
		}
		set
		{
			if (mode == Mode.Local)
			{
				transform.localPosition = new Vector3(value.x, value.y, transform.localPosition.z);
			}
			else
			{
				transform.position = new Vector3(value.x, value.y, transform.position.z);
			}
		}
	}
}
