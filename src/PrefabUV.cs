/*
 * Serializable pair of a Prefab field and a GridUV value.
 */
using System;

[Serializable]
public struct PrefabUV
{
	public Prefab prefab;

	public GridUV uv;
}
