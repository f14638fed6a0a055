using System;
using UnityEngine;

/// <summary>
/// The level-up cut-in: the old and new level, the rewards of the new level and what it makes
/// available. onFinish runs once the cut-in has closed.
/// </summary>
public class CutinLevelUpWindow : CutinWindowBase
{
	public Action onFinish;

	[SerializeField]
	private UILabel oldLevelLabel;

	[SerializeField]
	private UILabel newLevelLabel;

	[SerializeField]
	private UIGrid rewardGrid;

	[SerializeField]
	private Prefab rewardItemPrefab;

	[SerializeField]
	private UIGrid activationGrid;

	[SerializeField]
	private Prefab activationImagePrefab;

	public void Initialize(int oldLevel, int newLevel)
	{
		ReceiveSettings(CutinType.LevelUp);
		oldLevelLabel.text = oldLevel.ToString();
		newLevelLabel.text = newLevel.ToString();

		MstLevelupReward[] rewards = MstLevelupReward.FindAllByLevel(newLevel);
		int[] itemIds = Array.ConvertAll(rewards, r => r.mstItemId);
		int[] amounts = Array.ConvertAll(rewards, r => r.amount);
		ShowItems(rewardGrid, rewardItemPrefab, itemIds, amounts);

		MstLevelupActivation[] activations = MstLevelupActivation.FindAllByLevel(newLevel);
		ShowImages(activationGrid, activationImagePrefab, Array.ConvertAll(activations, a => a.imagePath));
	}

	protected override void OnDisappear()
	{
		base.OnDisappear();
		if (onFinish != null)
		{
			onFinish();
		}
	}
}
