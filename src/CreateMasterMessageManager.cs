using UnityEngine;

/// <summary>
/// アバター制御ステータス.
/// </summary>
public enum ControlStatus
{
	Stop	= 0,	// 停止中.
	Move,			// 移動中.
}

/// <summary>
/// 移動状態ステータス.
/// </summary>
public enum MoveStatus
{
	Stop	= 0,	// 停止.
	UniformLinear,	// 等速.
	/// <summary>
	/// StatusCount counts the move states above and is not itself a state.
	/// </summary>
	StatusCount,
}
