/*
 * Holds the constants of an 87 by 87 diamond grid and converts between world XY, continuous UV
 * lengths and integer tiles. The static constructor derives the tile edge length, angle, axis
 * vectors and a 2x2 matrix with its inverse from the 128 by 64 tile size, then loads the per-tile
 * data from Resources. transformToXY maps tiles to world positions; transformToUV and
 * transformToGridPoint invert this with rounding. ForEachTile and IsValidUV keep iteration and
 * checks inside the grid.
 */
using UnityEngine;

/// <summary>領地設定集.</summary>
public class TerritorySettings
{
	public const int gridUCount = 87;
	public const int gridVCount = 87;
		
	/// <summary>タイルの左右頂点間の距離.</summary>
	public static readonly float gridWidth = 128.0f;

	/// <summary>タイルの上下頂点間の距離.</summary>
	public static readonly float gridHeight = 64.0f;

	/// <summary>サンプリング時に使用するタイルの高さ</summary>
	public static readonly float gridLength;

	/// <summary>タイルがx軸となす角(deg).</summary>
	public static readonly float gridAngle;

	/// <summary>タイルの基準.</summary>
	public static readonly Vector3 gridBase = new Vector3(29, 2761, 0);

	/// <summary>ｕ軸方向単位ベクトル.</summary>
	public static readonly Vector3 axisU;

	/// <summary>ｖ軸方向単位ベクトル.</summary>
	public static readonly Vector3 axisV;

	/// <summary>タイルを斜めに寝かせるための行列.</summary>
	public static readonly Alrezo.Matrix2x2 matrix;

	/// <summary>逆行列.</summary>
	public static readonly Alrezo.Matrix2x2 invMatrix;

	/// <summary>
	/// Both base directions are unit vectors at 45 degrees, which the matrix then tilts into the
	/// diamond axes.
	/// </summary>
	static readonly Vector3 baseU = new Vector3(-0.7071f, -0.7071f, 0);

	static readonly Vector3 baseV = new Vector3(0.7071f, -0.7071f, 0);

	/// <summary>領地タイル設定.</summary>
	public static readonly TerritoryTileDataDefault tileData;

	static TerritorySettings ()
	{
		// sqrt(128² + 64²) * 0.5 ≈ 71.55, the length of one tile edge along u or v.
		gridLength = Mathf.Sqrt(Mathf.Pow(gridWidth, 2) + Mathf.Pow (gridHeight, 2)) * 0.5f;
		// atan2(128, 64) ≈ 63.43 degrees, doubled to about 126.87; gridRad halves it back, so
		// tan(gridRad) is 2.
		gridAngle = Mathf.Atan2(gridWidth, gridHeight) * Mathf.Rad2Deg * 2;
		float gridRad = gridAngle * Mathf.Deg2Rad * 0.5f;

		// Scale(2, 1) stretches x by 2, so the 45 degree base directions become the 2:1 diamond
		// edges; one step of gridLength along axisU is then about (-64, -32), half a tile wide and
		// half a tile high.
		var matrixForAxis = Alrezo.Matrix2x2.Scale(Mathf.Tan(gridRad), 1.0f);
		Vector3 tempU = Alrezo.ColumnVectorUtil.Transform(baseU, matrixForAxis);
		Vector3 tempV = Alrezo.ColumnVectorUtil.Transform(baseV, matrixForAxis);

		// Scales the matrix so a base unit vector maps to exactly one gridLength.
		var scale = gridLength / tempU.magnitude;
		matrix = Alrezo.ColumnVectorUtil.Composite(matrixForAxis, Alrezo.Matrix2x2.Scale(scale, scale));

		invMatrix = matrix.Inverse();
		axisU = tempU.normalized;
		axisV = tempV.normalized;

		axisU.z = 0;
		axisV.z = 0;

		// 領地タイル設定の読み込み.
		tileData = Resources.Load<TerritoryTileDataDefault>("ScriptableObjects/TerritoryTileDataDefault");
	}

	/// <summary>スクリーン座標をワールド座標に変換.</summary>
	public static Vector3 screenToWorld (Vector3 xy)
	{
		// ワールド座標gridBaseに奥行きを合わせて指定のザクリーン座標をworld座標に変換.
		Vector3 tempWorldPos = Camera.main.WorldToScreenPoint(gridBase);
		// Using the depth of gridBase puts the result on the grid's plane; this needs Camera.main
		// to exist.
		Vector3 pos = Camera.main.ScreenToWorldPoint(new Vector3(xy.x, xy.y, tempWorldPos.z));
		return pos;
	}

	/// <summary>ワールド座標とuv座標の相互変換.</summary>
	public static Vector3 transformToUV (Vector3 xy)
	{
		// z is kept aside and returned unchanged; only x and y are converted.
		float z = xy.z;
		xy.z = 0;
		Vector3 base_def = xy - gridBase;
		// Undoes the tilt, projects onto the 45 degree base directions, then tilts each component
		// again to get its length along the diamond axes, keeping the sign of the projection.
		Vector3 base_Of_hw = Alrezo.ColumnVectorUtil.Transform(base_def, invMatrix);
		float u = Vector3.Dot(baseU, base_Of_hw);
		float v = Vector3.Dot(baseV, base_Of_hw);

		Vector3 tmpU = Alrezo.ColumnVectorUtil.Transform(u * baseU, matrix);
		Vector3 tmpV = Alrezo.ColumnVectorUtil.Transform(v * baseV, matrix);

		float signedU = Mathf.Sign(u) * tmpU.magnitude;
		float signedV = Mathf.Sign(v) * tmpV.magnitude;

		return new Vector3(signedU, signedV, z);
	}

	/// <summary>ワールド座標とuv座標をGridUVの座標で返す.</summary>
	public static GridUV transformToGridPoint (Vector3 xy)
	{
		var uv = transformToUV(xy);
		// Divides by gridLength and rounds: a u length of 100 gives 100 / 71.55 ≈ 1.40, so u = 1.
		var x = Mathf.Round(uv.x / gridLength);
		var y = Mathf.Round(uv.y / gridLength);
		return new GridUV(x, y);
	}

	public static Vector3 transformToXY (float uLength, float vLength)
	{
		// Tile (0,0) maps to gridBase (29, 2761, 0), and each tile step adds gridLength along an
		// axis.
		Vector3 pos = (uLength * axisU) + (vLength * axisV) + gridBase;
		pos.z = 0;
		return pos;
	}

	public static Vector3 transformToXY (GridUV point)
	{
		return transformToXY(point.u * gridLength, point.v * gridLength); 
	}

	public static Vector3 tileCenter (GridUV point)
	{
		return transformToXY(point);
	}

	public static Vector3 tileTop (GridUV point)
	{
		Vector3 v = new Vector3 (0, gridHeight * 0.5f);
		// Shrinking the half-height offset by 1% (32 becomes 31.68) keeps the point just inside
		// the tile's top corner; the other three corner helpers do the same.
		v -= 0.01f * v;
		return tileCenter (point) + v;
	}

	public static Vector3 tileBottom (GridUV point)
	{
		Vector3 v = new Vector3 (0, gridHeight * 0.5f);
		v -= 0.01f * v;
		return tileCenter (point) - v;
	}

	public static Vector3 tileRight (GridUV point)
	{
		Vector3 v = new Vector3 (gridWidth * 0.5f, 0);
		v -= 0.01f * v;
		return tileCenter (point) + v;
	}

	public static Vector3 tileLeft (GridUV point)
	{
		Vector3 v = new Vector3 (gridWidth * 0.5f, 0);
		v -= 0.01f * v;
		return tileCenter (point) - v;
	}


	public static void ForEachTile(GridUV start, GridUV size, System.Action<GridUV> doTile)
	{
		// The range is half-open and clamped to 0..87: start (85,0) with size (5,1) visits only
		// (85,0) and (86,0), and a size of zero or less visits nothing.
		int uStart = Mathf.Clamp(start.u, 0, gridUCount);
		int vStart = Mathf.Clamp(start.v, 0, gridVCount);
		int uEnd = Mathf.Clamp(start.u + size.u, 0, gridUCount);
		int vEnd = Mathf.Clamp(start.v + size.v, 0, gridVCount);
		for (int uCount = uStart; uCount < uEnd; uCount++) {
			for (int vCount = vStart; vCount < vEnd; vCount++) {
				doTile(new GridUV(uCount, vCount));
			}
		}
	}

	public static bool IsValidUV (GridUV uv)
	{
		// Valid tiles have u and v in 0..86.
		if (uv.u < 0) {
			return false;
		}
		if (uv.u >= gridUCount) {
			return false;
		}
		if (uv.v < 0) {
			return false;
		}
		if (uv.v >= gridVCount) {
			return false;
		}
		return true;
	}
}
