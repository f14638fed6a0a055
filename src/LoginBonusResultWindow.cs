/*
 * Popup that shows the reward just granted. It hands the icon and name to a LoginBonusRewardItem,
 * picks a ribbon sprite by bonus type, and opens a halftone backdrop behind itself.
 */
using UnityEngine;

public class LoginBonusResultWindow : WindowUI
{
  private const string normalRibbon = "Ribbon1";
  private const string specialRibbon = "Ribbon3";
  [SerializeField]
  private LoginBonusRewardItem rewardItem;
  [SerializeField]
  private UILabel namelabel;
  [SerializeField]
  private UISprite ribbonSprite;

  /// <summary>
  /// rewardItem.Initialize must run first, because it sets the ItemName read on the next line.
  /// </summary>
  public void Initialize(LoginBonusRewardBase rwd, LoginBonusType bonusType)
  {
    rewardItem.Initialize(rwd);
    Initialize(rewardItem.ItemName, bonusType);
    // One sorting order below this window's panel, so the halftone is drawn behind the popup.
    halftone.MainPanel.sortingOrder = MainPanel.sortingOrder - 1;
    halftone.Open();
  }

  private void Initialize(string itemName, LoginBonusType bonusType)
  {
    namelabel.text = itemName;
    SetRibbonSprite(bonusType);
  }

  private void SetRibbonSprite(LoginBonusType bonusType)
  {
    // Every type other than NormalLoginBonus gets the special ribbon.
    if (bonusType == LoginBonusType.NormalLoginBonus)
      ribbonSprite.spriteName = normalRibbon;
    else
      ribbonSprite.spriteName = specialRibbon;
  }
}
