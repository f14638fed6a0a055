using UnityEngine;

/// <summary>
/// コンテンツスプライトレンダラー取得モジュール
/// </summary>
public class UIContentSpritRenderer : NGUIContentBase
{
}
