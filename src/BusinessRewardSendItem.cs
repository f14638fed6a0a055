using System;
using UnityEngine;

/// <summary>
/// One reward row of the business event: the reward, what it takes, and a receive button that
/// works once the reward is reached and until it is received. Ranking rewards are handed out by the
/// server and have no button.
/// </summary>
public class BusinessRewardSendItem : BusinessRewardItemBase
{
	[SerializeField]
	private UILabel conditionLabel;

	[SerializeField]
	private UIButton receiveButton;

	[SerializeField]
	private GameObject receivedObj;

	[SerializeField]
	private GameObject completeObj;

	private EvtBusinessReward reward;

	private bool isComplete;

	private bool isReceive;

	/// <summary>
	/// Set by a view that claims the reward itself; without it the row asks the enclosing
	/// BusinessRewardSendView.
	/// </summary>
	public Action<BusinessRewardSendItem> onReceive;

	public int EvtId
	{
		get
		{
			return reward.id;
		}
	}

	public bool IsReceive
	{
		get
		{
			return isReceive;
		}
		set
		{
			isReceive = value;
		}
	}

	private bool IsReceivable
	{
		get
		{
			return reward.category == EvtBusinessReward.Category.Starting || reward.category == EvtBusinessReward.Category.Point;
		}
	}

	/// <summary>
	/// The icon is set here too, so the row is complete before the scroll view lays it out.
	/// </summary>
	public void Initialize(EvtBusinessReward ebr, bool isReceive)
	{
		reward = ebr;
		this.isReceive = isReceive;
		Initialize(ebr);
		conditionLabel.text = ConditionText(ebr);
	}

	private static string ConditionText(EvtBusinessReward ebr)
	{
		switch (ebr.category)
		{
		case EvtBusinessReward.Category.Starting:
			return ebr.startCount.GetValueOrDefault().ToString();
		case EvtBusinessReward.Category.Point:
			return ebr.point.GetValueOrDefault().ToString();
		default:
			return RankRangeText(ebr.rankingUpper, ebr.rankingLower);
		}
	}

	/// <summary>
	/// E.g. "1位" for a single place and "4位～10位" for a range.
	/// </summary>
	public static string RankRangeText(int? upper, int? lower)
	{
		int top = upper.GetValueOrDefault();
		int bottom = lower.GetValueOrDefault(top);
		if (top == bottom)
		{
			return top + "位";
		}
		return top + "位～" + bottom + "位";
	}

	public void CheckComplete(bool isComplete)
	{
		this.isComplete = isComplete;
		CheckComplete();
	}

	/// <summary>
	/// Redraws the row from the reached and received states.
	/// </summary>
	public void CheckComplete()
	{
		completeObj.SetActive(isComplete);
		receivedObj.SetActive(isReceive);
		receiveButton.gameObject.SetActive(IsReceivable && !isReceive);
		receiveButton.isEnabled = isComplete && !isReceive;
	}

	public void OnReceiveButton()
	{
		if (!isComplete || isReceive)
		{
			return;
		}
		if (onReceive != null)
		{
			onReceive(this);
			return;
		}
		BusinessRewardSendView view = GetComponentInParent<BusinessRewardSendView>();
		if (view != null)
		{
			view.OnReceiveButton(this);
		}
	}
}
