/*
 * The normal calendar view. Initialize fills the base class with the master reward list and,
 * unless it is a history view, plays the walk animation and then opens the result window.
 * InitializeFirstSpecial draws the normal calendar with every day inactive. After the animation it
 * waits for a screen tap, closes this window with a slide-up, and opens the special calendar in a
 * new LoginBonusWindow that inherits the original close callback.
 */
using UnityEngine;
using System.Collections.Generic;

public class LoginBonusView : LoginBonusViewBase
{
  [SerializeField]
  private RuntimeAnimatorController slideupUIAnimation;
  [SerializeField]
  private LoginBonusRewardItem lastDayRewardItem;
  [SerializeField]
  private GameObject specialMessageBalloon;

  /// <summary>
  /// SetField must come before base.Initialize, because UpdateView builds cells from rwdDataList.
  /// </summary>
  public override void Initialize(LoginBonusModel.Reward reward, bool isHistory)
  {
    // ログインボーナスメッセージ設定
    SetField(new List<LoginBonusRewardBase>(Mst.Instance.mstLoginBonusReward),
      Localization.Get("LoginBonusView.Butler.Message.Normal"),
      maidMessageBalloon);

    // SetField sorted the list by dayNumber, so the last element is the highest day; an empty list
    // would make the index -1 and throw.
    SetLastBonusIcon();

    base.Initialize(reward, isHistory);

    if (!isHistory)
    {
      BeginAnimation(OpenResultWindow);
    }
  }

  public void InitializeFirstSpecial(LoginBonusModel.Reward specialReward, LoginBonusModel normalModel)
  {
    // スペシャルログインボーナスメッセージ設定
    SetField(new List<LoginBonusRewardBase>(Mst.Instance.mstLoginBonusReward),
      Localization.Get("LoginBonusView.Butler.Message.Normal"),
      specialMessageBalloon);

    SetLastBonusIcon();

    base.Initialize(normalModel.ConvartModelToLoginBonusReward(), false);
    // Nothing from the normal calendar is granted on this path, so the last-day slot and every day
    // cell are greyed out.
    lastDayRewardItem.SetItemActive(false);

    // スペシャルログイン用に初期化
    foreach (var item in bonusItems)
    {
      item.SetActiveRewardItem(false, false);
    }

    // The tap handler clears itself first, so a second tap cannot start another switch.
    BeginAnimation(delegate
    {
      SingletonBehaviour<UIManager>.Instance.OnTapScreenLock = () =>
      {
        SingletonBehaviour<UIManager>.Instance.OnTapScreenLock = null;
        ChangeSpecialBonusWindow(specialReward);
      };
    });
  }

  private void SetLastBonusIcon()
  {
    var index = rwdDataList.Count - 1;
    var lastDayRwdData = rwdDataList[index];
    lastDayRewardItem.Initialize(lastDayRwdData);
  }

  /// <summary>
  /// Wraps the current window's OnDisappeared. The old callback is captured before being replaced
  /// and handed to the new window, so the loader's onWindowClose fires only when the special window
  /// closes.
  /// </summary>
  private void ChangeSpecialBonusWindow(LoginBonusModel.Reward specialReward)
  {
    var current = navigation.BaseUI;

    var disappearAction = current.OnDisappeared;
    current.OnDisappeared = () =>
    {
      // Releases the Transparent lock held since the loader, then takes it again for the new
      // window.
      SingletonBehaviour<UIManager>.Instance.Unlock();

      var window = SingletonBehaviour<UIManager>.Instance.PresentUI<LoginBonusWindow>("LoginBonusWindow");
      window.OnDisappeared = disappearAction;
      SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Transparent);

      window.OpenSpecialBonusView(specialReward, false);
    };

    // The slide-up animation is set before Close so the closing uses it.
    current.ChangeAnimation(slideupUIAnimation);
    current.Close();
  }
}
