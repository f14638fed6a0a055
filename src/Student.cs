using System;
using UnityEngine;

/// <summary>
/// Added to an avatar attending school. It counts down to the return time, then graduates the
/// avatar on the server and sends it home (onReturnHome). On the way back, once the avatar comes
/// out into the school's notice area, the school is told it can let the avatar go (onNotice).
/// </summary>
[RequireComponent(typeof(AvatarControl))]
public class Student : MonoBehaviour
{
	public Action<AvatarControl> onReturnHome;

	public Action<AvatarControl> onNotice;

	private AvatarControl control;

	private SchoolFacilityStudentModel model;

	private RemainingCounter counter;

	private bool graduated;

	private bool noticed;

	/// <summary>
	/// Countdown from the start of the curriculum to the return time.
	/// </summary>
	public RemainingCounter Counter
	{
		get { return counter; }
	}

	/// <summary>
	/// True once the curriculum is over and the avatar is on its way home.
	/// </summary>
	public bool Graduated
	{
		get { return graduated; }
	}

	public void Initialize(AvatarControl control, SchoolFacilityStudentModel model)
	{
		this.control = control;
		this.model = model;
		graduated = false;
		noticed = false;

		ClearRemainingTimer();
		counter = new RemainingCounter();
		counter.Initialize(GameTime.Parse(model.startAt), GameTime.Parse(model.returnAt));
		counter.OnCompleted = Graduate;
		RemainingTimeExecuter.StartTimer(counter);
	}

	/// <summary>
	/// Ends the curriculum at once for crystals. The crystals are charged when the server has
	/// accepted.
	/// </summary>
	public void ForceGraduate(int needCrystal, Action<int, Vector3> applyMethod)
	{
		if (graduated)
		{
			return;
		}
		ClearRemainingTimer();
		model.ForceGraduate(() =>
		{
			if (applyMethod != null)
			{
				applyMethod(needCrystal, Vector3.zero);
			}
			ReturnHome();
		});
	}

	public void ClearRemainingTimer()
	{
		if (counter != null)
		{
			counter.OnCompleted = null;
			RemainingTimeExecuter.StopTimer(counter);
		}
	}

	private void OnDestroy()
	{
		ClearRemainingTimer();
	}

	private void Graduate()
	{
		if (graduated)
		{
			return;
		}
		model.Graduate(ReturnHome);
	}

	private void ReturnHome()
	{
		// The avatar may have been removed while the request was on its way.
		if (this == null || graduated)
		{
			return;
		}
		graduated = true;
		if (onReturnHome != null)
		{
			onReturnHome(control);
		}
	}

	private void Update()
	{
		if (!graduated || noticed || control == null)
		{
			return;
		}

		SchoolFacility school = SingletonBehaviour<FacilityManager>.Instance.School;
		if (school == null)
		{
			return;
		}

		if (school.InsideNoticeArea(control.Position))
		{
			noticed = true;
			if (onNotice != null)
			{
				onNotice(control);
			}
		}
	}
}
