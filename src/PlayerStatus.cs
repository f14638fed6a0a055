/// <summary>
/// Holds a player's mstRankId and level as two plain integers.
/// </summary>
public struct PlayerStatus
{
	public int mstRankId;

	public int level;
}
