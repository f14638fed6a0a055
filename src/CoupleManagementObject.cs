using System;
using UnityEngine;

/// <summary>
/// Leads a married couple through praising their new baby. Both walk to their meeting points;
/// when both are there they go to the school road together, wait there, and walk home. Once both
/// are back the object destroys itself, and onDestroy tells the caller the visit is over.
/// </summary>
public class CoupleManagementObject : MonoBehaviour
{
	public Action onDestroy;

	private AvatarControl wife;

	private AvatarControl husband;

	private bool wifeArrived;

	private bool husbandArrived;

	private bool setOff;

	private bool wifeReturned;

	private bool husbandReturned;

	public void Initialize(AvatarControl wife, AvatarControl husband)
	{
		this.wife = wife;
		this.husband = husband;

		wife.onArrivedTargetFacility = OnArrivedMeetingPoint;
		husband.onArrivedTargetFacility = OnArrivedMeetingPoint;
		wife.onArrivedToHome = OnArrivedHome;
		husband.onArrivedToHome = OnArrivedHome;
	}

	private void OnArrivedMeetingPoint(AvatarControl control)
	{
		control.onArrivedTargetFacility = null;
		if (control == wife)
		{
			wifeArrived = true;
		}
		else if (control == husband)
		{
			husbandArrived = true;
		}

		if (wifeArrived && husbandArrived)
		{
			SetOff();
		}
	}

	/// <summary>
	/// Both set off for the baby together.
	/// </summary>
	private void SetOff()
	{
		setOff = true;
		if (wife != null)
		{
			wife.SetComStatus(ComStatus.GoToPraingBaby);
		}
		if (husband != null)
		{
			husband.SetComStatus(ComStatus.GoToPraingBaby);
		}
	}

	/// <summary>
	/// The praising is over for this avatar: it is free for work again. The family head stops
	/// where its way back ends and stays on the field; anyone else has gone into the house and
	/// leaves the field.
	/// </summary>
	private void OnArrivedHome(AvatarControl control)
	{
		// An entry into the house that was under way before the couple set off is not the
		// return.
		if (!setOff)
		{
			return;
		}
		control.onArrivedToHome = null;
		control.ModelData.UnassignFacility();

		if (!control.ModelData.IsHead)
		{
			SingletonBehaviour<AvatarManager>.Instance.RemoveAvatar(control);
		}

		if (control == wife)
		{
			wifeReturned = true;
		}
		else if (control == husband)
		{
			husbandReturned = true;
		}
	}

	private void Update()
	{
		// An avatar taken off the field on the way counts as arrived and back, so the other one
		// does not wait for it.
		if (wife == null)
		{
			wifeArrived = true;
			wifeReturned = true;
		}
		if (husband == null)
		{
			husbandArrived = true;
			husbandReturned = true;
		}

		if (!setOff && wifeArrived && husbandArrived)
		{
			SetOff();
		}

		if (wifeReturned && husbandReturned)
		{
			Destroy(gameObject);
		}
	}

	private void OnDestroy()
	{
		if (onDestroy != null)
		{
			onDestroy();
		}
	}
}
