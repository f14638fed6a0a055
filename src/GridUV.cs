using System;
using UnityEngine;

/// <summary>
/// A tile position or a tile count on the territory grid: u along TerritorySettings.axisU, v along
/// axisV. A struct, so a copy changed with UVSwap leaves the original as it was.
/// </summary>
[Serializable]
public struct GridUV
{
	public int u;

	public int v;

	public static readonly GridUV zero = new GridUV(0, 0);

	public static readonly GridUV one = new GridUV(1, 1);

	public GridUV(int u, int v)
	{
		this.u = u;
		this.v = v;
	}

	/// <summary>
	/// For values that are already whole numbers, such as Mathf.Round results. Fractions are
	/// dropped.
	/// </summary>
	public GridUV(float u, float v)
	{
		this.u = (int)u;
		this.v = (int)v;
	}

	public GridUV(GridUV other)
	{
		this.u = other.u;
		this.v = other.v;
	}

	/// <summary>
	/// Exchanges u and v, e.g. (2,3) becomes (3,2). Used when a facility turns to face back.
	/// </summary>
	public void UVSwap()
	{
		int tmp = u;
		u = v;
		v = tmp;
	}

	public static GridUV operator +(GridUV a, GridUV b)
	{
		return new GridUV(a.u + b.u, a.v + b.v);
	}

	public static GridUV operator -(GridUV a, GridUV b)
	{
		return new GridUV(a.u - b.u, a.v - b.v);
	}

	/// <summary>
	/// Integer division of both parts, e.g. (5,3) / 2 is (2,1).
	/// </summary>
	public static GridUV operator /(GridUV a, int d)
	{
		return new GridUV(a.u / d, a.v / d);
	}

	public static bool operator ==(GridUV a, GridUV b)
	{
		return a.u == b.u && a.v == b.v;
	}

	public static bool operator !=(GridUV a, GridUV b)
	{
		return !(a == b);
	}

	public override bool Equals(object obj)
	{
		return obj is GridUV && this == (GridUV)obj;
	}

	public override int GetHashCode()
	{
		return u * 397 ^ v;
	}

	public override string ToString()
	{
		return "(" + u + "," + v + ")";
	}
}
