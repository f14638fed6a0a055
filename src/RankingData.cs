/*
 * Holds ranking entries in one list per category (Popularity, Level, RankPoint), plus the owner's
 * index per category. GetRankingModels returns the live list, so a caller that modifies it changes
 * the stored data.
 */
using System.Collections.Generic;
using UnityEngine;

public class RankingData
{
	private List<RankingModel> modelsPopular = new List<RankingModel> ();
	private List<RankingModel> modelsLevel = new List<RankingModel> ();
	private List<RankingModel> modelsRank = new List<RankingModel> ();
	private Dictionary<RankingModel.Category, int> ownersRankingIndexData = new Dictionary<RankingModel.Category, int> ();

	public List<RankingModel> GetRankingModels (RankingModel.Category category)
	{
		switch (category) {
		case RankingModel.Category.Popularity:
			return modelsPopular;
		case RankingModel.Category.Level:
			return modelsLevel;
		case RankingModel.Category.RankPoint:
			return modelsRank;
		default:
			Debug.LogWarning ("Invalid Ranking Category.");
			return null;
		}
	}

	public void AddRankingModels (RankingModel.Category category, RankingModel[] models)
	{
		List<RankingModel> List = GetRankingModels (category);
		List.AddRange (models);
	}

	public void Clear ()
	{
		modelsPopular.Clear ();
		modelsLevel.Clear ();
		modelsRank.Clear ();

		ownersRankingIndexData.Clear ();
	}

	public void SetOwnersRankingIndex (RankingModel.Category category, int ownersRankingIndex)
	{
		// Dictionary.Add throws for a category that already has an index, so Clear is needed
		// before setting it again.
		ownersRankingIndexData.Add (category, ownersRankingIndex);
	}

	public int GetOwnersRankingIndex (RankingModel.Category category)
	{
		// A category without an index reads as 0, the same as a real index of 0;
		// ExistOwnersRankingIndex tells the two apart.
		int ownersRankingIndex = 0;
		ownersRankingIndexData.TryGetValue (category, out ownersRankingIndex);
		return ownersRankingIndex;
	}

	public bool ExistOwnersRankingIndex (RankingModel.Category category)
	{
		return ownersRankingIndexData.ContainsKey (category);
	}
}
