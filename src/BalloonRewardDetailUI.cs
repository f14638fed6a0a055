/*
 * Fills the reward panel for a balloon: points, trend bonus, rank points, experience and money.
 * During a fever campaign it also shows the multiplier, the end date and time, the boosted points
 * and the base points.
 */
using System;
using UnityEngine;

public class BalloonRewardDetailUI : MonoBehaviour
{
	[SerializeField]
	private UILabel balloonRewardPointLabel;

	[SerializeField]
	private UILabel balloonRewardTrendBonusLabel;

	[SerializeField]
	private UILabel balloonRewardRankLabel;

	[SerializeField]
	private UILabel balloonRewardExpLabel;

	[SerializeField]
	private UILabel balloonRewardMoneyLabel;

	[SerializeField]
	private GameObject campaignInfoObj;

	[SerializeField]
	private UILabel campaignMagnificationLabel;

	[SerializeField]
	private UILabel campaignEndDateLabel;

	[SerializeField]
	private UILabel campaignEndTimeLabel;

	[SerializeField]
	private UILabel campaignBasePointLabel;

	public void InitializeView(BalloonModel.Point reward)
	{
		UpdateFeverView(reward);
		SetBonusLabel();
		SetBalloonRewardLabels(reward);
	}

	private void SetBalloonRewardLabels(BalloonModel.Point reward)
	{
		balloonRewardRankLabel.text = reward.rankPoint.ToString();
		balloonRewardExpLabel.text = reward.expPoint.ToString();
		balloonRewardMoneyLabel.text = reward.money.ToString();
	}

	/// <summary>
	/// The "+0;-0" format puts a sign on every value: 3 shows as +3, -2 as -2, and 0 as +0.
	/// </summary>
	private void SetBonusLabel()
	{
		int totalKingTrend = EvtBalloon.Current.GetTotalKingTrend(SingletonBehaviour<FacilityManager>.Instance);
		balloonRewardTrendBonusLabel.text = totalKingTrend.ToString("+0;-0");
	}

	public void UpdateFeverView(BalloonModel.Point reward)
	{
		if (EvtBalloon.Current.IsFever)
		{
			EvtBalloonFever currentFever = EvtBalloon.Current.CurrentFever;
			campaignInfoObj.SetActive(true);
			campaignMagnificationLabel.text = string.Format(Localization.Get("BalloonView.Campaign.FesPointBonus"), currentFever.magnification.ToString("F1"));
			// An end at 9:05 on 7 March shows as 3/7 and 9:05.
			campaignEndDateLabel.text = currentFever.endAt.ToString("M/d");
			campaignEndTimeLabel.text = string.Format(Localization.Get("BalloonView.Campaign.EndTime"), currentFever.endAt.ToString("H:mm"));
			// Boosted points are rounded up in decimal; for example, 15 points at a 1.5 multiplier
			// give 22.5, shown as 23.
			balloonRewardPointLabel.text = string.Format(Localization.Get("BalloonView.Campaign.CampaignPoint"), ((int)Math.Ceiling((decimal)reward.balloonPoint * (decimal)currentFever.magnification)).ToString());
			campaignBasePointLabel.text = string.Format(Localization.Get("BalloonView.Campaign.BasePoint"), reward.balloonPoint.ToString());
		}
		else
		{
			campaignInfoObj.SetActive(false);
			balloonRewardPointLabel.text = string.Format(Localization.Get("BalloonView.Campaign.Point"), reward.balloonPoint.ToString());
		}
	}
}
