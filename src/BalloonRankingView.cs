/*
 * Shows one page of balloon rankings with a pager. LoadRankings fetches a page, or the page
 * holding a given user, under a transparent input lock. It stores the result in currentPageData
 * and redraws the list. UpdateView then rebuilds the rows, scrolls to the user's own row when
 * asked, and points the pager back at LoadRankings for the next or previous page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BalloonRankingView : BaseUI
{
	[SerializeField]
	private PagerItem pager;

	[SerializeField]
	private Prefab itemPrefab;

	[SerializeField]
	private GameObject loadingIconPos;

	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private UILabel totalingLabel;

	[SerializeField]
	private UIScrollView scrollView;

	private BalloonRankingModel.Page currentPageData;

	private ConfirmDialog rankConfirmDialog;

	public void Initialize()
	{
		LoadRankings();
	}

	/// <summary>
	/// When the page has no rankings, only the totaling label shows and the existing rows and pager
	/// stay unchanged.
	/// </summary>
	private void UpdateView(bool isSelfRanking)
	{
		totalingLabel.gameObject.SetActive(false);
		if (currentPageData.rankings == null)
		{
			totalingLabel.gameObject.SetActive(true);
			return;
		}
		Util.DeleteAllChildren(grid.transform);
		BalloonRankingListItem balloonRankingListItem = null;
		List<BalloonRankingModel> rankings = currentPageData.rankings;
		for (int i = 0; i < rankings.Count; i++)
		{
			GameObject gameObject = Util.InstantiateTo(grid.gameObject, itemPrefab);
			gameObject.name = string.Format("item{0:000}", rankings[i].rankNum);
			BalloonRankingListItem component = gameObject.GetComponent<BalloonRankingListItem>();
			component.Initialize(rankings[i]);
			if (SingletonBehaviour<GameController>.Instance.User.id == rankings[i].player.id)
			{
				balloonRankingListItem = component;
			}
		}
		grid.Reposition();
		scrollView.ResetPosition();
		if (isSelfRanking && balloonRankingListItem != null)
		{
			// Moving by the negative local position of the user's row brings that row to the
			// scroll view's origin.
			scrollView.MoveRelative(-balloonRankingListItem.transform.localPosition);
		}
		SetupPager();
	}

	/// <summary>
	/// Failure also redraws using the last stored page. An error dialog appears only for the
	/// self-ranking jump, and at most one such dialog is kept.
	/// </summary>
	private void LoadRankings(int? pageNum = null, int? userId = null, bool isSelfRanking = false)
	{
		SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingIconPos, 100);
		SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Transparent);
		BalloonRankingModel.Index(pageNum, userId, delegate(BalloonRankingModel.Page page)
		{
			SingletonBehaviour<UIManager>.Instance.Unlock();
			currentPageData = page;
			Util.DeleteAllChildren(loadingIconPos.transform);
			UpdateView(isSelfRanking);
		}, delegate(string message)
		{
			SingletonBehaviour<UIManager>.Instance.Unlock();
			if (isSelfRanking && rankConfirmDialog == null)
			{
				rankConfirmDialog = ConfirmDialog.Generate(message, Localization.Get("Setting.Common.OK"));
			}
			Util.DeleteAllChildren(loadingIconPos.transform);
			UpdateView(isSelfRanking);
		});
	}

	public void OnGotToSelfRanking()
	{
		LoadRankings(null, SingletonBehaviour<GameController>.Instance.User.id, true);
	}

	/// <summary>
	/// Next and previous share one handler because the pager passes the target page number.
	/// </summary>
	private void SetupPager()
	{
		pager.Initialize(currentPageData.current, currentPageData.max);
		Action<int> action = delegate(int pageNum)
		{
			LoadRankings(pageNum);
		};
		pager.onNextPage = action;
		pager.onPrevPage = action;
	}
}
