using System;
using UnityEngine;

/// <summary>
/// The airship of the balloon event, moored at its port. Takeoff flies it out along flightOffset
/// and back to its mooring; taps are passed on to the port through OnTapped.
/// </summary>
public class Balloon : FieldObject
{
	private enum FlightState
	{
		Moored,
		Outward,
		Homeward,
	}

	public Action<bool> OnTapped;

	/// <summary>
	/// Effect shown while the airship shines to draw the player's attention.
	/// </summary>
	[SerializeField]
	private GameObject shineEffect;

	/// <summary>
	/// Where the flight turns back, from the mooring, in world units.
	/// </summary>
	[SerializeField]
	private Vector2 flightOffset;

	/// <summary>
	/// Flying speed in world units per second.
	/// </summary>
	[SerializeField]
	private float speed = 60f;

	private FlightState state = FlightState.Moored;

	private Vector2 mooring;

	private Move2DUniformLinear mover;

	public bool IsMoving
	{
		get { return state != FlightState.Moored; }
	}

	private void Awake()
	{
		mover = new Move2DUniformLinear(transform, speed);
	}

	public override void OnTap(bool isHome)
	{
		base.OnTap(isHome);
		if (OnTapped != null)
		{
			OnTapped(isHome);
		}
	}

	public void Shine(bool shine)
	{
		if (shineEffect != null)
		{
			shineEffect.SetActive(shine);
		}
	}

	/// <summary>
	/// Starts a flight from where the airship is moored. Ignored while it is already flying.
	/// </summary>
	public void Takeoff()
	{
		if (IsMoving)
		{
			return;
		}
		mooring = transform.position;
		if (animator != null)
		{
			animator.enabled = true;
			animator.SetTrigger("Takeoff");
		}
		state = FlightState.Outward;
		mover.SetTarget(mooring + flightOffset);
	}

	private void Update()
	{
		if (!IsMoving)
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
		if (state == FlightState.Outward)
		{
			state = FlightState.Homeward;
			mover.SetTarget(mooring);
		}
		else
		{
			state = FlightState.Moored;
		}
	}
}
