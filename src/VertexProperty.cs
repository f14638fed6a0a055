using System;
using UnityEngine;

/// <summary>
/// One work point of a facility: a position local to the facility and the way an avatar faces
/// while working there. A struct, so a copy whose horizon is mirrored for a back-facing facility
/// leaves the stored point unchanged.
/// </summary>
[Serializable]
public struct VertexProperty
{
	/// <summary>
	/// Left or right facing at the point. Free keeps the avatar's current facing.
	/// </summary>
	public enum Horizon
	{
		Free,
		Left,
		Right,
	}

	/// <summary>
	/// Up faces back, Down faces front. Free keeps the avatar's current facing.
	/// </summary>
	public enum Vertical
	{
		Free,
		Up,
		Down,
	}

	/// <summary>
	/// UpOnly and DownOnly fix which of the two work animations is played; WorkSkip keeps avatars
	/// from choosing the point as a work target.
	/// </summary>
	[Flags]
	public enum Option
	{
		None = 0,
		UpOnly = 1 << 0,
		DownOnly = 1 << 1,
		WorkSkip = 1 << 2,
	}

	public Vector2 vertex;

	public Horizon horizon;

	public Vertical vertical;

	public Option option;

	/// <summary>
	/// True when every flag of the given option is set.
	/// </summary>
	public bool ContainsOption(Option flags)
	{
		return (option & flags) == flags;
	}
}
