using UniRx;
using UnityEngine;

/// <summary>
/// 実績ウィンドウ
/// </summary>
public class AchievementWindow : WindowUI
{
  // ビュー
	private AchievementView view;

	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start ()
	{
		// ビューが無い時は生成する
		if (view == null) {
			// The view is generated once and becomes the window's root UI.
			view = SingletonBehaviour<UIManager>.Instance.GenerateUI<AchievementView>("AchievementView");
			SetRootUI (view);
		}
	}

}
