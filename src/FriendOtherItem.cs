using System;
using UnityEngine;

/// <summary>
/// The "other" page of the friend list: a visit to a neighbour picked by the server, paid with visit
/// points, and the refill of those points with crystals.
/// </summary>
public class FriendOtherItem : MonoBehaviour
{
	[SerializeField]
	private UILabel visitPointLabel;

	[SerializeField]
	private UILabel recoverTimeLabel;

	[SerializeField]
	private UILabel recoverCrystalLabel;

	[SerializeField]
	private UIButton gotoOtherButton;

	[SerializeField]
	private UIButton recoverButton;

	private NeighborMatchingModel model;

	private float receivedTime;

	public Action<int> onGotoOther;

	public Action<int> onRecover;

	/// <summary>
	/// Until the matching arrives both buttons stay disabled.
	/// </summary>
	private void Awake()
	{
		gotoOtherButton.isEnabled = false;
		recoverButton.isEnabled = false;
	}

	public void ReceiveSettings(NeighborMatchingModel model)
	{
		this.model = model;
		receivedTime = Time.realtimeSinceStartup;
		visitPointLabel.text = string.Format("{0}/{1}", model.currentVisitPoint, model.maxVisitPoint);
		recoverCrystalLabel.text = CrystalCalculator.RecoverVisitPoint.ToString();
		// A visit costs a point; the refill is offered only while points are missing.
		gotoOtherButton.isEnabled = model.currentVisitPoint > 0;
		recoverButton.isEnabled = model.currentVisitPoint < model.maxVisitPoint;
		UpdateRecoverTime();
	}

	private void Update()
	{
		if (model != null)
		{
			UpdateRecoverTime();
		}
	}

	/// <summary>
	/// Counts down from the recovery seconds the server sent. Full points show no time.
	/// </summary>
	private void UpdateRecoverTime()
	{
		if (model.currentVisitPoint >= model.maxVisitPoint)
		{
			recoverTimeLabel.text = string.Empty;
			return;
		}
		int remain = Mathf.Max(0, model.recoverSecond - (int)(Time.realtimeSinceStartup - receivedTime));
		recoverTimeLabel.text = GameTimeHelper.GetTimeText(remain);
	}

	public void OnGotoOtherButton()
	{
		if (model == null || model.currentVisitPoint <= 0)
		{
			return;
		}
		if (onGotoOther != null)
		{
			onGotoOther(model.neighborId);
		}
	}

	public void OnRecoverButton()
	{
		if (onRecover != null)
		{
			onRecover(CrystalCalculator.RecoverVisitPoint);
		}
	}
}
