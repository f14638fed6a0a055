/// <summary>
/// Plain settings row for princess orders: enjoyment bounds and base, timers, an activation limit
/// and a reward coefficient.
/// </summary>
public class MstPrincessOrderSetting {
  public int reduceEnjoyment;
  public int failSecond;
  public int recoverSecond;
  public int activateLimitCount;
  public int minEnjoyment;
  public int maxEnjoyment;
  public int addEnjoymentBase;
  public float rewardRankPointCoef;
}
