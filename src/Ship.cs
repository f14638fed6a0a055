using System;
using UnityEngine;

/// <summary>
/// The trading ship of the harbour. It is made at its berth; Entering sails it in from the
/// offing, Idle keeps it at the berth, and Leaving sails it out to the offing, where it is
/// removed. Taps are passed on to the harbour through OnTapListener.
/// </summary>
public class Ship : FieldObject
{
	/// <summary>
	/// Cast to int for the animator's "State" parameter, so their order matters.
	/// </summary>
	public enum ActionStateType
	{
		Idle,
		Entering,
		Leaving,
	}

	public Action<bool> OnTapListener;

	/// <summary>
	/// The offing, from the berth, in world units.
	/// </summary>
	[SerializeField]
	private Vector2 offingOffset;

	/// <summary>
	/// Sailing speed in world units per second.
	/// </summary>
	[SerializeField]
	private float speed = 60f;

	private ActionStateType actionState = ActionStateType.Idle;

	private Vector2 berth;

	private Move2DUniformLinear mover;

	public ActionStateType ActionState
	{
		get { return actionState; }
	}

	private void Awake()
	{
		berth = transform.position;
		mover = new Move2DUniformLinear(transform, speed);
	}

	private void Start()
	{
		UpdateOrders();
	}

	public override void OnTap(bool isHome)
	{
		base.OnTap(isHome);
		if (OnTapListener != null)
		{
			OnTapListener(isHome);
		}
	}

	public void ExecuteAction(ActionStateType type)
	{
		actionState = type;
		switch (type)
		{
			case ActionStateType.Entering:
				SetPosition(berth + offingOffset);
				mover.SetTarget(berth);
				break;
			case ActionStateType.Leaving:
				mover.SetTarget(berth + offingOffset);
				break;
			default:
				SetPosition(berth);
				mover.SetTarget(berth);
				break;
		}

		if (animator != null)
		{
			animator.enabled = true;
			animator.SetInteger("State", (int)actionState);
		}
	}

	private void SetPosition(Vector2 position)
	{
		transform.position = new Vector3(position.x, position.y, transform.position.z);
	}

	private void Update()
	{
		if (actionState == ActionStateType.Idle)
		{
			return;
		}

		mover.BeforeUpdate();
		mover.Update();
		UpdateOrders();

		if (!mover.IsArrivedTarget)
		{
			return;
		}
		if (actionState == ActionStateType.Entering)
		{
			ExecuteAction(ActionStateType.Idle);
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
