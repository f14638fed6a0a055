using UnityEngine;

/// <summary>
/// One day of the login bonus row: the day number and its reward, stamped once received. In a
/// special bonus a day that falls after the event is covered as unobtainable.
/// </summary>
public class LoginBonusItem : MonoBehaviour
{
	[SerializeField]
	private UILabel dayLabel;

	[SerializeField]
	private LoginBonusRewardItem rewardItem;

	[SerializeField]
	private GameObject receivedStamp;

	[SerializeField]
	private GameObject todayMark;

	[SerializeField]
	private GameObject unobtainableObj;

	private int dayNumber;

	public int DayNumber
	{
		get
		{
			return dayNumber;
		}
	}

	/// <summary>
	/// Days before currentDay are already received; currentDay is today, received only once the
	/// result window has closed.
	/// </summary>
	public void Initialize(LoginBonusRewardBase rwdData, int currentDay)
	{
		dayNumber = rwdData.dayNumber;
		dayLabel.text = dayNumber.ToString();
		rewardItem.Initialize(rwdData);
		todayMark.SetActive(dayNumber == currentDay);
		unobtainableObj.SetActive(false);
		bool received = dayNumber < currentDay;
		SetActiveRewardItem(!received, received);
	}

	public void SetActiveRewardItem(bool isActive, bool isReceived)
	{
		rewardItem.SetItemActive(isActive);
		receivedStamp.SetActive(isReceived);
	}

	public void SetActiveSpecialRewardItem(bool isActive, bool isUnobtainable)
	{
		rewardItem.SetItemActive(isActive);
		unobtainableObj.SetActive(isUnobtainable);
	}
}
