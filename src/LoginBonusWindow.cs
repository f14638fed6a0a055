/*
 * A window hosting one calendar view. Each method creates the view by prefab name, initializes it,
 * and then sets it as the root UI, so the view's content is built before it appears.
 */
using UnityEngine;

public class LoginBonusWindow : WindowUI
{
  public void OpenLoginBonusView(LoginBonusModel.Reward reward, bool isHistory)
  {
    var view = SingletonBehaviour<UIManager>.Instance.GenerateUI<LoginBonusView>("LoginBonusView");
    view.Initialize(reward, isHistory);
    SetRootUI(view);
  }

  public void OpenSpecialBonusView(LoginBonusModel.Reward reward, bool isHistory)
  {
    var view = SingletonBehaviour<UIManager>.Instance.GenerateUI<SpecialLoginBonusView>("SpecialLoginBonusView");
    view.Initialize(reward, isHistory);
    SetRootUI(view);
  }

  /// <summary>
  /// The first special day opens the normal view; that view later switches to the special one
  /// itself.
  /// </summary>
  public void InitializeFirstSpecial(LoginBonusModel.Reward specialReward, LoginBonusModel normalModel)
  {
    var view = SingletonBehaviour<UIManager>.Instance.GenerateUI<LoginBonusView>("LoginBonusView");
    view.InitializeFirstSpecial(specialReward, normalModel);
    SetRootUI(view);
  }
}
