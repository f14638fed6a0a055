
/// <summary>
/// A balloon-event fever period; IsFever checks its inclusive time window.
/// </summary>
public class EvtBalloonFever
{
	public int id;
	public int evtBalloonId;
	public float magnification;
	public GameTime startAt;	
	public GameTime endAt;
		
	public bool IsFever(GameTime nowTime)
	{
		return startAt <= nowTime && nowTime <= endAt;
	}
}
