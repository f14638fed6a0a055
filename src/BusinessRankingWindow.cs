using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The rankings of the business event: the point ranking and the best-friend support ranking, one
/// page at a time. A row visits the player's town; the self button jumps to the user's own place.
/// </summary>
public class BusinessRankingWindow : WindowUI
{
	private enum RankingType
	{
		Point,
		Support
	}

	[SerializeField]
	private Prefab itemPrefab;

	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private UIScrollView scrollView;

	[SerializeField]
	private PagerItem pager;

	[SerializeField]
	private GameObject loadingIconPos;

	[SerializeField]
	private UILabel totalingLabel;

	[SerializeField]
	private GameObject pointTabActiveObj;

	[SerializeField]
	private GameObject supportTabActiveObj;

	private RankingType rankingType = RankingType.Point;

	private BusinessRankingModel.Page currentPageData;

	private ConfirmDialog rankConfirmDialog;

	public void Initialize()
	{
		ChangeType(RankingType.Point, true);
	}

	public void OnPointRankingTab()
	{
		ChangeType(RankingType.Point, false);
	}

	public void OnSupportRankingTab()
	{
		ChangeType(RankingType.Support, false);
	}

	private void ChangeType(RankingType type, bool force)
	{
		if (!force && rankingType == type)
		{
			return;
		}
		rankingType = type;
		pointTabActiveObj.SetActive(type == RankingType.Point);
		supportTabActiveObj.SetActive(type == RankingType.Support);
		LoadRankings();
	}

	/// <summary>
	/// Asking by user id without a page gives the page that holds that user.
	/// </summary>
	public void OnGotoSelfRanking()
	{
		LoadRankings(null, SingletonBehaviour<GameController>.Instance.User.id, true);
	}

	private void LoadRankings(int? pageNum = null, int? userId = null, bool isSelfRanking = false)
	{
		SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingIconPos, 100);
		SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Transparent);
		RankingType requested = rankingType;
		Action<BusinessRankingModel.Page> onSuccess = (BusinessRankingModel.Page page) =>
		{
			SingletonBehaviour<UIManager>.Instance.Unlock();
			if (AlreadyDestroyed() || requested != rankingType)
			{
				return;
			}
			currentPageData = page;
			Util.DeleteAllChildren(loadingIconPos.transform);
			UpdateView(isSelfRanking);
		};
		Action<string> onConflict = (string message) =>
		{
			SingletonBehaviour<UIManager>.Instance.Unlock();
			if (AlreadyDestroyed())
			{
				return;
			}
			Util.DeleteAllChildren(loadingIconPos.transform);
			// The message is shown for the jump to the user's own place, once at a time.
			if (isSelfRanking && rankConfirmDialog == null)
			{
				rankConfirmDialog = ConfirmDialog.Generate(message, Localization.Get("Setting.Common.OK"));
			}
		};
		if (rankingType == RankingType.Point)
		{
			BusinessRankingModel.PointRanking(pageNum, userId, onSuccess, onConflict);
		}
		else
		{
			BusinessRankingModel.SupportRanking(pageNum, userId, onSuccess, onConflict);
		}
	}

	private void UpdateView(bool isSelfRanking)
	{
		Util.DeleteAllChildren(grid.transform);
		List<BusinessRankingModel> rankings = currentPageData.rankings;
		// No rankings yet means the totals are still being counted.
		totalingLabel.gameObject.SetActive(rankings == null);
		if (rankings == null)
		{
			return;
		}
		GameObject ownRow = null;
		foreach (BusinessRankingModel ranking in rankings)
		{
			GameObject itemObject = Util.InstantiateTo(grid.gameObject, itemPrefab);
			itemObject.name = string.Format("item{0:000}", ranking.rankNum);
			CommonRankingListItem item = itemObject.GetComponent<CommonRankingListItem>();
			item.Initialize(ranking.player);
			item.SetRanking(ranking.rankNum);
			item.SetRankingPoint(ranking.point, CommonRankingListItem.RankingPointIcon.None);
			if (ranking.player.id == SingletonBehaviour<GameController>.Instance.User.id)
			{
				ownRow = itemObject;
			}
		}
		grid.Reposition();
		scrollView.ResetPosition();
		if (isSelfRanking && ownRow != null)
		{
			scrollView.MoveRelative(-ownRow.transform.localPosition);
		}
		pager.Initialize(currentPageData.current, currentPageData.max);
		Action<int> onPage = (int page) => LoadRankings(page);
		pager.onNextPage = onPage;
		pager.onPrevPage = onPage;
	}
}
