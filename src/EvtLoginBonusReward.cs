/// <summary>
/// Extends LoginBonusRewardBase with the evtLoginBonusId of one login-bonus event.
/// </summary>
public class EvtLoginBonusReward : LoginBonusRewardBase
{
    public int evtLoginBonusId;
}
