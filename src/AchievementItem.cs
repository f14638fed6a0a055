/*
 * Fills one row of the achievement list from an AchievementTrackerModel and pays out the reward
 * for its current grade. Initialize stores the model and draws the labels, the grade icons and one
 * of three states: all collected, collectable with the button shown, or not yet reached.
 * OnCollectButtonTap adds crystals and rank points and plays the icon effect. It then asks the
 * model to record the reward, refreshes the home achievement button, calls the owner's callback
 * and redraws the row.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 実績一つを表す
/// </summary>
public class AchievementItem : MonoBehaviour 
{
	[SerializeField]
	private UILabel titleLabel;
	[SerializeField]
	private UILabel detailLabel;
	[SerializeField]
	private UILabel crystalLabel;
	[SerializeField]
	private UILabel rankPointLabel;
	[SerializeField]
	private UILabel achievementLevelLabel;
	[SerializeField]
	private UILabel progressLabel;
	[SerializeField]
	private UISlider slider;
	[SerializeField]
	private GameObject allAchieved;
	[SerializeField]
	private GameObject nonattainment;
	[SerializeField]
	private UIButton collectButton;
	[SerializeField]
	private List<AchievementIcon> achievementIcons;

	private AchievementTrackerModel trackerModel;
	/// <summary>
	/// The list owner sets this. It is invoked after each reward so that totals shown elsewhere can
	/// refresh.
	/// </summary>
	public System.Action onCollectButtonTap;

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="model">Model.</param>
	public void Initialize(AchievementTrackerModel model)
	{
		trackerModel = model;
		UpdateView();
	}

	/// <summary>
	/// 画面を整える
	/// </summary>
	private void UpdateView()
	{
		UpdateLabels();
		UpdateIcons();

		// 【段階3】実績をすべて集めた
		if (trackerModel.IsAllCollected) {
			allAchieved.SetActive(true);
			collectButton.gameObject.SetActive(false);
			nonattainment.SetActive(false);
		} else {
			allAchieved.SetActive(false);

			// 【段階1】実績獲得条件を満た もしくは経過中
			bool achieved = trackerModel.IsAchieved;
			collectButton.gameObject.SetActive(achieved);
			nonattainment.SetActive(!achieved);
		}
	}

	/// <summary>
	/// 実績アイコンを整える
	/// </summary>
	private void UpdateIcons()
	{
		for (int i = 0; i < achievementIcons.Count; i++) {
			var icon = achievementIcons [i];
			AchievementIcon.State iconState;

			// Icon i stands for grade i + 1, and every grade below trackerModel.grade counts as
			// claimed. For example, grade 3 marks icons 0 and 1 Achieved and then checks grade 3
			// for icon 2.
			if (i + 1 < trackerModel.grade) {
				iconState = AchievementIcon.State.Achieved;
			} else if (trackerModel.CheckAchievedByGrade(i + 1)) {
				iconState = AchievementIcon.State.Achievable;
			} else {
				iconState = AchievementIcon.State.Nonattainment;
			}

			icon.UpdateView(iconState);
		}
	}


	/// <summary>
	/// 各ラベルをセットする
	/// </summary>
	private void UpdateLabels()
	{
		MstAchievementGrade mstGrede = trackerModel.CurrentMstGrade;

		titleLabel.text = trackerModel.TitleText;
		detailLabel.text = trackerModel.DescriptionText;
		crystalLabel.text = mstGrede.rewardCrystal.ToString();
		rankPointLabel.text = mstGrede.rewardRankPoint.ToString();
		achievementLevelLabel.text = mstGrede.number.ToString();

		int amount = trackerModel.Amount;
		int requiredAmount = mstGrede.requiredAmount;
		progressLabel.text = string.Format("{0}/{1}", amount, requiredAmount);
		// Float division gives the fill ratio, so 3 of 5 gives 0.6, while integer division would
		// floor it to 0.
		slider.value = (float)amount / (float)requiredAmount;
	}

	/// <summary>
	/// 報酬獲得
	/// </summary>
	public void OnCollectButtonTap()
	{
		var position = Vector3.zero;

		MstAchievementGrade mstGrede = trackerModel.CurrentMstGrade;

		// クリスタル
		var user = SingletonBehaviour<GameController>.Instance.User;
		user.Crystal += mstGrede.rewardCrystal;
		var iconLauncher = SingletonBehaviour<IconLauncher>.Instance;
		iconLauncher.CreateHomingCrystalIcon(position, mstGrede.rewardCrystal);
		// ランクポイント
		IngameController.Instance.IncreaseRankPoint(mstGrede.rewardRankPoint, position, IconLauncher.IconType.Homing);

		// アイコンにエフェクトをつける
		var icon = achievementIcons[trackerModel.grade - 1];
		// Plays on the icon at index grade - 1, which is the grade being claimed now. For example,
		// grade 2 uses the second icon.
		icon.PlayAchieveEffect();

		// コレクターの状態を更新 + 報っ酬獲得
		collectButton.isEnabled = false;

		// The button stays disabled until the model calls back, which blocks repeat taps. The null
		// check covers a button destroyed before that callback.
		trackerModel.ReceiveReward(() => {
			if (collectButton != null) {
				collectButton.isEnabled = true;
			}
		}, null);

		// AchievementButtonエフェクト更新
		var ingame = IngameController.Instance;
		// Sets the home button's glow from all of the user's trackers, not just this one.
		ingame.IngameUIRoot.AchievementChangeEffect(ingame.User.achievementTrackers.ExistsAchieved());

		// delegate
		if (onCollectButtonTap != null) {
			onCollectButtonTap();
		}

		// 描画更新
		UpdateView();
	}

}
