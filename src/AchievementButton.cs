using UnityEngine;

/// <summary>
/// 実績獲得可能か
/// </summary>
public class AchievementButton : MonoBehaviour
{
  [SerializeField]
	private GameObject achieveEffect;
  private AchievementWindow achievementWindow;

  /// <summary>
  /// Achievements состояние
  /// </summary>
  /// <param name="active">If set to <c>true</c> active.</param>
  public void ChangeEffect(bool active)
  {
    achieveEffect.SetActive(active);
  }

  /// <summary>
  /// OnAchievementButtonClickeded this instance.
  /// </summary>
  public void OnAchievementButtonClicked()
  {
    // Opens only at home and while no window is held. A destroyed window compares equal to null in
    // Unity, so closing it allows reopening.
    if (IngameController.IsHome && achievementWindow == null)
    {
      // 補足チュートリアル
      SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.Achievement,
        () => {
          // エフェクト更新
          ChangeEffect(IngameController.IsHome && IngameController.Instance.User.achievementTrackers.ExistsAchieved());
          // 実績ウィンドウ
          achievementWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<AchievementWindow>("AchievementWindow");
        }, true);
    }
  }
}
