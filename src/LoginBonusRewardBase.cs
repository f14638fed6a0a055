/// <summary>
/// Login bonus reward row that adds no fields or behavior of its own; every value comes from
/// LoginBonusRewardBase.
/// </summary>
public class MstLoginBonusReward : LoginBonusRewardBase {
}

public class LoginBonusRewardBase {
  public int id;
  public int dayNumber;
  public LoginBonusRewardCategory rewardCategory;
  public int? rewardId;
  public int? rewardSubId;
  public int amount;
}
