/*
 * Builds the scrollable achievement list and the label for total progress. Start orders the user's
 * trackers by displayOrder and reverses them so higher values come first. It then fills the label
 * and the recycling scroll view, whose rows are reinitialized by index from the same list. A
 * collect tap in any row built at start recounts the label.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

/// <summary>
/// AchievementWindowの描画担当
/// </summary>
public class AchievementView : BaseUI
{
	[SerializeField]
	private UIRollScrollView scrollView;
	[SerializeField]
	private Prefab itemPrefab;
  [SerializeField]
  private UILabel achievementLabel;

  // 実績コレクター
	private List<AchievementTrackerModel> trackers = new List<AchievementTrackerModel>();

	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start()
	{
		// This is the user's own list, so the sort and reverse below reorder it in place for every
		// other holder of it as well.
		var realtrackers = IngameController.Instance.User.achievementTrackers;

		// 発見順にソート
		realtrackers.Sort((a, b) => {
			return a.MstAchievement.displayOrder - b.MstAchievement.displayOrder;
		});
		// 新しい物が上になるように入れ替える.
		realtrackers.Reverse();
		trackers = realtrackers;

    // 獲得率を表示する
    SetAchievementLabel();
		// リストを構築します.
		InitializeScrollView();

	}

	/// <summary>
	/// リストを構築します.
	/// </summary>
	private void InitializeScrollView()
	{
		// 設定
		List<GameObject> childs = scrollView.Initialize(trackers.Count, this.itemPrefab.gameObject, 6);

		// 各アイテム（子）の初期化
		for (int i = 0; i < childs.Count; i++) {
			var commander = childs [i].GetComponent<AchievementItem>();
			commander.Initialize(trackers[i]);
      commander.onCollectButtonTap = () => {
        SetAchievementLabel();
      };
		}

		scrollView.onUpdateItem = OnCirculateItem;
	}

	/// <summary>
	/// リサイクル時のイベント
	/// </summary>
	/// <param name="number">Number.</param>
	/// <param name="item">Item.</param>
	private void OnCirculateItem(int number, GameObject item)
	{
		var commander = item.GetComponent<AchievementItem>();
		commander.Initialize(trackers[number]);
	}

  /// <summary>
  /// 実績達成率を表示する
  /// </summary>
  private void SetAchievementLabel()
  {
    int achievedCount = CalculateAchievedCount();
    // Each tracker adds MaxGrage grades to the total, so 10 trackers with a MaxGrage of 5 give 50.
    int maxGrade = trackers.Count * AchievementTrackerModel.MaxGrage;
    achievementLabel.text = string.Format("{0}/{1}", achievedCount, maxGrade);
  }

  /// <summary>
  /// 実績を達成している数を計算する
  /// </summary>
  /// <returns>達成している数.</returns>
  private int CalculateAchievedCount()
  {
    int achievedCount = 0;
    foreach (var tracker in trackers) {
      // Counts grade - 1 claimed grades per tracker, clamped so that grade 0 counts 0 and no
      // tracker exceeds MaxGrage.
      achievedCount += Mathf.Clamp(tracker.grade - 1, 0, AchievementTrackerModel.MaxGrage);
    }
    return achievedCount;
  }
}
