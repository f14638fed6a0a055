/*
 * Builds an 87 by 87 grid of TerritoryAttribute objects up front, one per tile. The indexers throw
 * for out-of-range tiles, while Get returns null instead.
 */
using UnityEngine;

/// <summary>属性持ち座標格納用ワーク.</summary>
public class TerritoryWork
{
	TerritoryAttribute[,] attributes;

	public TerritoryWork ()
	{
		var sizeU = TerritorySettings.gridUCount;
		var sizeV = TerritorySettings.gridVCount;
		attributes = new TerritoryAttribute[sizeU, sizeV];

		for (var u = 0; u < sizeU; u++) {
			for (var v = 0; v < sizeV; v++) {
				attributes[u, v] = new TerritoryAttribute(u, v);
			}
		}
	}

	public TerritoryAttribute this[int u, int v] {
		get {
			return attributes[u, v];
		}
	}

	public TerritoryAttribute this[GridUV point] {
		get {
			return this[point.u, point.v];
		}
	}

	public TerritoryAttribute Get (int u, int v)
	{
		if (u >= 0 && u < TerritorySettings.gridUCount && v >= 0 && v < TerritorySettings.gridVCount) {
			return attributes[u, v];
		}
		return null;
	}
	
	public TerritoryAttribute Get (GridUV uv)
	{
		return Get(uv.u, uv.v);
	}
}
