using System;
using UnityEngine;

/// <summary>
/// The rank-up cut-in: the old and new rank with their icons, the rewards of the new rank and what
/// it makes available. onFinish runs once the cut-in has closed.
/// </summary>
public class CutinRankUpWindow : CutinWindowBase
{
	public Action onFinish;

	[SerializeField]
	private UILabel oldRankLabel;

	[SerializeField]
	private UILabel newRankLabel;

	[SerializeField]
	private RankIcon oldRankIcon;

	[SerializeField]
	private RankIcon newRankIcon;

	[SerializeField]
	private UIGrid rewardGrid;

	[SerializeField]
	private Prefab rewardItemPrefab;

	[SerializeField]
	private UIGrid activationGrid;

	[SerializeField]
	private Prefab activationImagePrefab;

	/// <summary>
	/// Both arguments are rank levels, not MstRank ids.
	/// </summary>
	public void Initialize(int oldRank, int newRank)
	{
		ReceiveSettings(CutinType.RankUp);
		SetRank(oldRank, oldRankLabel, oldRankIcon);
		SetRank(newRank, newRankLabel, newRankIcon);

		MstRankupReward[] rewards = MstRankupReward.FindAllByRank(newRank);
		int[] itemIds = Array.ConvertAll(rewards, r => r.mstItemId);
		int[] amounts = Array.ConvertAll(rewards, r => r.amount);
		ShowItems(rewardGrid, rewardItemPrefab, itemIds, amounts);

		MstRankupActivation[] activations = MstRankupActivation.FindAllByRank(newRank);
		ShowImages(activationGrid, activationImagePrefab, Array.ConvertAll(activations, a => a.imagePath));
	}

	private void SetRank(int rankLevel, UILabel label, RankIcon icon)
	{
		MstRank rank = MstRank.FindByRankLevel(rankLevel);
		label.text = rank != null ? rank.name : string.Empty;
		icon.Initialize(rankLevel);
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
