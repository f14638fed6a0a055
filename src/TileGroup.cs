/*
 * Links one object to the attributes of the tiles it covers; the set is worked out once, in the
 * constructor. An untapped block's tiles come from its master data offsets around
 * UntappedLandControl.BaseGrid; any other object covers a rectangle starting at its grid point.
 * Tiles outside the grid are dropped, so Attributes can be empty.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>TileObjectか、未解放ブロックを内包し、属性群を管理する.</summary>
public class TileGroup<T> where T : TileObject
{
	T tileObj;
	List<TerritoryAttribute> attributes = new List<TerritoryAttribute>();

	public TileGroup (T tileObj)
	{
		Put(tileObj);
	}

	public T Object {
		get {
			return tileObj;
		}
	}

	public List<TerritoryAttribute> Attributes {
		get {
			return attributes;
		}
	}

	void Put (T tileObj)
	{
		// Clearing the list means only the tiles from this call are kept.
		attributes.Clear();
		this.tileObj = tileObj;
		var points = new List<GridUV>();
		if (tileObj is UntappedLandBlock) {
			var block = tileObj as UntappedLandBlock;
			foreach (var p in block.MstUntappedLand.uv) {
				// Blockの原点はUotof座標なので1始まり. Daikon座標だと0始まりなので補正.
				points.Add(SingletonBehaviour<UntappedLandControl>.Instance.BaseGrid + p - GridUV.one);
			}
		} else {
			var gridPoint = tileObj.GetGridPoint();
			var size = tileObj.GetGridSize();
			// A grid point of (10,20) with size (2,3) adds the six tiles u 10..11 by v 20..22.
			for (int c = 0; c < size.u; c++) {
				for (int r = 0; r < size.v; r++) {
					GridUV p = new GridUV(c, r);
					points.Add(gridPoint + p);
				}
			}
		}

		foreach (var point in points) {
			// Reads from the IngameTerritory singleton, so the list stays empty if its SingleAwake
			// has not run yet.
			var attribute = SingletonBehaviour<IngameTerritory>.Instance.GetAttribute(point);
			if (attribute != null) {
				attributes.Add(attribute);
			}
		}
	}
}
