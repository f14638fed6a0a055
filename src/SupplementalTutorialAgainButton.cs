/*
 * Replay button for one supplemental tutorial: Initialize looks the tutorial up by category and
 * shows its title, and a tap replays it.
 */
using UnityEngine;

public class SupplementalTutorialAgainButton : MonoBehaviour
{
	[SerializeField]
	private UILabel buttonLabel;
    SupplementalTutorial supplementalTutorial;

	/// <summary>
	/// 一度表示した初出チュートリアルを見返す用ボタンの初期化処理
	/// </summary>
	public void Initialize(SupplementalTutorialModel model)
	{
		supplementalTutorial = SingletonBehaviour<TutorialManager>.Instance.Supplemental(model.category);
		UpdateView();
	}

    /// <summary>
    /// ビューの描画更新を行う
    /// </summary>
    private void UpdateView()
	{
		buttonLabel.text = supplementalTutorial.title;
	}
    
    /// <summary>
    /// タップしたときの処理
    /// </summary>
    public void OnButtonTap()
	{
		// Initialize must run first, since supplementalTutorial is set only there.
		supplementalTutorial.ShowOnly();
	}
}
