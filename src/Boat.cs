using System;
using UnityEngine;

/// <summary>
/// The boat of the sea exploration facility. Departure sails it from its pier out to sea, where
/// it waits hidden; Back brings it in to the pier again. It is Idle whenever it is not sailing,
/// at the pier or at sea. Taps are passed on to the facility through OnTapped.
/// </summary>
public class Boat : FieldObject
{
	public enum State
	{
		Idle,
		Back,
		Departure,
	}

	public Action<bool> OnTapped;

	/// <summary>
	/// Where the boat sails out to, from the pier, in world units.
	/// </summary>
	[SerializeField]
	private Vector2 seaOffset;

	/// <summary>
	/// Sailing speed in world units per second.
	/// </summary>
	[SerializeField]
	private float speed = 60f;

	private State state = State.Idle;

	private Vector2 pier;

	private Move2DUniformLinear mover;

	public State CurrentState
	{
		get { return state; }
	}

	private void Awake()
	{
		pier = transform.position;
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

	/// <summary>
	/// Brings the boat to the pier: at once with immediate (while the field is still loading),
	/// otherwise sailing in from the sea.
	/// </summary>
	public void Back(bool immediate)
	{
		gameObject.SetActive(true);
		if (immediate)
		{
			SetPosition(pier);
			mover.SetTarget(pier);
			state = State.Idle;
		}
		else
		{
			SetPosition(pier + seaOffset);
			mover.SetTarget(pier);
			state = State.Back;
		}
		UpdateOrders();
	}

	/// <summary>
	/// Sails out to sea with the explorers on board.
	/// </summary>
	public void Departure()
	{
		gameObject.SetActive(true);
		mover.SetTarget(pier + seaOffset);
		state = State.Departure;
	}

	private void SetPosition(Vector2 position)
	{
		transform.position = new Vector3(position.x, position.y, transform.position.z);
	}

	private void Update()
	{
		if (state == State.Idle)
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
		if (state == State.Departure)
		{
			state = State.Idle;
			gameObject.SetActive(false);
		}
		else
		{
			state = State.Idle;
		}
	}
}
