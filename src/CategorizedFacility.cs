/*
 * Serializable pair of a FacilityCategory value and a GridUV value.
 */
using System;

[Serializable]
public struct CategorizedFacility
{
	public FacilityCategory category;

	public GridUV uv;
}
