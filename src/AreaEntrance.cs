using UnityEngine;

/// <summary>
/// Entrance of a facility: the tiles in front of it where avatars arrive, and the routes from
/// there into the facility. Tiles are offsets from the facility's grid point and the route points
/// are local to the facility, both as for a front-facing facility.
/// </summary>
public class AreaEntrance : MonoBehaviour
{
	[SerializeField]
	private GridUV[] localTiles = new GridUV[0];

	[SerializeField]
	private Vector2Path[] localPathes = new Vector2Path[0];

	public GridUV[] LocalTiles
	{
		get { return localTiles; }
		set { localTiles = value; }
	}

	public Vector2Path[] LocalPathes
	{
		get { return localPathes; }
		set { localPathes = value; }
	}
}
