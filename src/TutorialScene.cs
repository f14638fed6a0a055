using System;
using System.Collections.Generic;

/// <summary>
/// チュートリアルのシーン
/// チュートリアルはシーン === 発生タイミング毎に
/// 実体が生成されることを意味する
/// </summary>
[Serializable]
public class TutorialScene
{
	// タイトル
	public string title;
	// 開始時のユーザ状態
	public UserTutorialStatus status;
	// チュートリアルの情報（カード）のリスト
	public List<Tutorial> tutorials;
}
