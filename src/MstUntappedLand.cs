/// <summary>
/// Plain data for one untapped land entry: an id, the ids in adjoinId, GridUV positions, an initial
/// flag and a prefab name.
/// </summary>
public class MstUntappedLand
{
	public int id;
	
	public int[] adjoinId;
	
	public GridUV[] uv;
	
	public GridUV startUv;
	
	public bool initial;
	
	public string prefab;
}
