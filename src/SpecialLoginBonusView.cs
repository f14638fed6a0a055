/*
 * The event calendar. It builds its cells from the current EvtLoginBonus rewards with the special
 * butler message, fills the title and period labels from the event, and greys out the days that
 * fall after the event ends.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class SpecialLoginBonusView : LoginBonusViewBase
{
  [SerializeField]
  private UILabel titleLabel;
  [SerializeField]
  private UILabel periodLabel;

  private void Start()
  {
    // When there is no current event, the labels are left unchanged.
    var evtBonus = EvtLoginBonus.Current;
    if (evtBonus == null)
      return;

    SetTitleLabel(evtBonus);
    SetPeriodLabel(evtBonus);
  }

  private void SetTitleLabel(EvtLoginBonus evtBonus)
  {
    titleLabel.text = evtBonus.name;
  }

  private void SetPeriodLabel(EvtLoginBonus evtBonus)
  {
    // Example output: "3/5 ～ 3/19".
    periodLabel.text = evtBonus.startAt.ToString("M/d")
      + " ～ "
      + evtBonus.endAt.ToString("M/d");
  }

  public override void Initialize(LoginBonusModel.Reward reward, bool isHistory)
  {
    SetField(new List<LoginBonusRewardBase>(EvtLoginBonus.Current.EvtLoginBonusRewards.ToArray()),
      Localization.Get("LoginBonusView.Butler.Message.Special"),
      maidMessageBalloon);
    base.Initialize(reward, isHistory);
    SetUnobtainableItems(reward);

    if (!isHistory)
    {
      BeginAnimation(OpenResultWindow);
    }
  }

  /// <summary>
  /// The walk starts at the first cell not yet obtained: index currentDay, plus one when currentDay
  /// is 0 or today is still unreceived. i counts days ahead, and a cell is greyed when
  /// GameTimeHelper.BeginningOfDay(i) is after endAt. Example: currentDay 3 received, 7 cells:
  /// indexes 3 to 6 pair with i 1 to 4.
  /// </summary>
  private void SetUnobtainableItems(LoginBonusModel.Reward reward)
  {
    bonusItems.Sort((a, b) => a.DayNumber.CompareTo(b.DayNumber));
    int index = reward.currentDay;
    if (index == 0 || reward.IsUnreceivedToday)
      index++;

    int i = 1;
    while (index < bonusItems.Count)
    {
      var isPast = GameTimeHelper.BeginningOfDay(i) > EvtLoginBonus.Current.endAt;
      if (isPast)
      {
        // isPast is always true inside this branch.
        bonusItems[index].SetActiveSpecialRewardItem(false, isPast);
      }
      index++;
      i++;
    }
  }
}
