/// <summary>
/// Value pair carrying an exp amount and a rank integer.
/// </summary>
public struct PoolingPoint
{
	public int exp;

	public int rank;
}
