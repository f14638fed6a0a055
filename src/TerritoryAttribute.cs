/*
 * Keeps the state of one grid tile: its configured type, read from tileData when constructed, and
 * two separate occupancy slots, one for untapped land blocks and one for every other tile object.
 * IngameTerritory fills and clears the slots through Put and Remove. GetTileType turns occupancy
 * into INVALID, and IsMovable builds on it.
 */
using UnityEngine;

/// <summary>タイルごとのT3マップの情報.</summary>
public class TerritoryAttribute
{

	private readonly TerritoryTileInfo tileInfo;

	/// <summary>タイルの座標.</summary>
	public readonly GridUV point;

	TileGroup<TileObject> objectGroup;

	TileGroup<UntappedLandBlock> untappedBlockGroup;

	public TerritoryAttribute (int u, int v)
	{
		// The first access to TerritorySettings runs its static constructor, which loads tileData.
		tileInfo = TerritorySettings.tileData[u, v];
		point = new GridUV(u, v);
		objectGroup = null;
		untappedBlockGroup = null;
	}

	public TileGroup<TileObject> ObjectGroup {
		get {
			return objectGroup;
		}
		set {
			objectGroup = value;
		}
	}

	public TileGroup<UntappedLandBlock> UntappedBlockGroup {
		get {
			return untappedBlockGroup;
		}
		set {
			untappedBlockGroup = value;
		}
	}

	public UntappedLandBlock UntappedBlock {
		get {
			if (untappedBlockGroup == null) {
				return null;
			}
			return untappedBlockGroup.Object;
		}
	}

	public TileObject TileObj {
		get {
			if (objectGroup == null) {
				return null;
			}
			return objectGroup.Object;
		}
	}

	public FacilityBase Facility {
		get {
			if (objectGroup == null) {
				return null;
			}
			
			// Facility and Obstacle both read the same object slot and return null when its object
			// is of another type.
			if (objectGroup.Object is FacilityBase == false) {
				return null;
			}

			return objectGroup.Object as FacilityBase;
		}
	}

	public ObstacleObject Obstacle {
		get {
			if (objectGroup == null) {
				return null;
			}
			
			if (objectGroup.Object is ObstacleObject == false) {
				return null;
			}
			
			return objectGroup.Object as ObstacleObject;
		}
	}

	/// <summary>タイルの種類を取得.</summary>
	public TerritoryTileType GetTileType (TileObject target = null)
	{
		// 指定されたオブジェクト以外が存在すれば制限.
		if (ContainsOtherObject(target)) {
			return TerritoryTileType.INVALID;
		}
		// さもなくば、デフォルトのアトリビュートを返す.
		return this.tileInfo.tileType;
	}

	bool ContainsOtherObject (TileObject tileObj)
	{
		// An empty tile never counts as occupied.
		if (objectGroup == null && untappedBlockGroup == null) {
			return false;
		}
		if (tileObj != null) {
			// Only the slot matching the target's kind is compared. A facility passed as target
			// still gets true when an untapped block covers the tile, since the untapped slot is
			// not checked for it.
			var isUntapped = tileObj is UntappedLandBlock;
			if (isUntapped && untappedBlockGroup != null) {
				if (tileObj == untappedBlockGroup.Object) {
					return false;
				}
			} else if (!isUntapped && objectGroup != null) {
				if (tileObj == objectGroup.Object) {
					return false;
				}
			}
		}
		return true;
	}

	public bool IsMovable{
		get {
			// GetTileType is called with no target, so a tile holding any object is never movable,
			// whatever its configured type.
			var type = GetTileType();
			if (type == TerritoryTileType.PLAIN) {
				return true;
			}
			if (type == TerritoryTileType.ROAD) {
				return true;
			}
			return false;
		}
	}
}
