/*
 * Holds the configured type of every tile in a ScriptableObject, stored as a flat array that the
 * 2D indexers map into. OnEnable fills a missing array with INVALID tiles, so an asset never holds
 * a null array once enabled.
 */
using UnityEngine;
using System;

/// <summary>タイル設定.</summary>
[Serializable]
public class TerritoryTileInfo
{
	public TerritoryTileType tileType;
}

/// <summary>領地タイル設定.</summary>
[ExecuteInEditMode()]
public class TerritoryTileDataDefault : ScriptableObject
{
	public TerritoryTileInfo[] tileInfoArray;

	public TerritoryTileInfo this [int u, int v] {
		get {
			// Only the upper bounds are checked here; out-of-range high values give null.
			if (u >= TerritorySettings.gridUCount) {
				return null;
			}
			if (v >= TerritorySettings.gridVCount) {
				return null;
			}
			// gridUCount serves as the row stride; tile (2,3) is index 2 * 87 + 3 = 177.
			var index = u * TerritorySettings.gridUCount + v;
			return tileInfoArray [index];
		}
	}

	public TerritoryTileInfo this [GridUV uv] {
		get {
			return this [uv.u, uv.v];
		}
	}

	private void OnEnable ()
	{
		// Existing data is kept; only a missing array is rebuilt with 87 * 87 = 7569 entries.
		if (tileInfoArray == null) {
			int uCount = TerritorySettings.gridUCount;
			int vCount = TerritorySettings.gridVCount;
				
			int arrayLength = uCount * vCount;
			tileInfoArray = new TerritoryTileInfo[arrayLength];
				
			for (int uNo = 0; uNo < uCount; ++uNo) {
				for (int vNo = 0; vNo < vCount; ++vNo) {
					TerritoryTileInfo tileInfo = new TerritoryTileInfo ();
					tileInfo.tileType = TerritoryTileType.INVALID;
					int index = uNo * TerritorySettings.gridUCount + vNo;
					tileInfoArray [index] = tileInfo;
				}
			}
		}
	}
}
