/*
 * Paged ranking screen with Global and Friend genres and several categories, showing ten entries a
 * page up to 100 ranks. Loaded entries are cached per genre in RankingData and reused until the
 * forecast totaling finish time has passed. The header and footer report presses back through
 * callbacks. Each change of genre, category or page goes through UpdateView, which builds the page
 * from the cache or fetches it first, with buttons disabled and a loading icon shown meanwhile.
 * The player's own rank is fetched separately and, when beyond 100, is appended after the last
 * page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RankingView : BaseUI
{
	#region SerializeFields

	[SerializeField]
	private Prefab itemPrefab;
	[SerializeField]
	private UIScrollView scrollView;
	[SerializeField]
	private UIGrid grid;
	[SerializeField]
	private RankingViewHeader header;
	[SerializeField]
	private RankingViewFooter footer;
	[SerializeField]
	private UILabel totalingLabel;
	[SerializeField]
	private GameObject loadingIconPos;

	#endregion

	//ローディングアイコンをパネルより手前に表示するための深度オフセット
	const int uiLoadPriority = 1;

	LoadingIcon loadingIcon;
	RankingModel.Genre genreState;
	Dictionary<RankingModel.Genre, RankingData> rankingData = new Dictionary<RankingModel.Genre, RankingData> ();
	RankingModel.Category categoryState = RankingModel.Category.Popularity;
	int currentPage = 1;
	/// <summary>
	/// PageMax is 100 / 10 = 10 pages. RankingCount can lower the page count for the Friend genre,
	/// but the own-ranking jump still clamps only to PageMax.
	/// </summary>
	static readonly int RankingCountMax = 100;
	static readonly int PageItemCount = 10;
	static readonly int PageMax = RankingCountMax / PageItemCount;

	public int RankingCount {
		get {
			// For the Friend genre the count comes from the user's friend ranking total, clamped
			// to 1..100. For example, 37 gives 37 ranks and 4 pages.
			return genreState == RankingModel.Genre.Friend ? Mathf.Clamp (SingletonBehaviour<GameController>.Instance.User.settings.friendRankingsTotalCount, 1, RankingCountMax) : RankingCountMax;
		}
	}

	public void Initialize (RankingData global, RankingData friend)
	{
		// Dictionary.Add throws on a duplicate key, so Initialize can run only once on an
		// instance.
		rankingData.Add (RankingModel.Genre.Global, global);
		rankingData.Add (RankingModel.Genre.Friend, friend);

		header.Initialize (OnGenreButton, OnCategoryButton);
		footer.Initialize (OnPagerButton, OnOwnersRankingButton);

		var finishTime = SingletonBehaviour<GameController>.Instance.User.settings.forecastRankingFinishTime;
		// ランキングの集計が終わっているなら、キャッシュをクリアする
		if (GameTime.Now > finishTime) {
			ClearRankingData ();
		}

		// The genre starts at its default value and the category at Popularity. The own rank for
		// that pair is fetched before the first page so GenerateItems knows where the player sits;
		// both success and failure redraw.
		if (IsExistOwnersRanking ()) {
			UpdateView ();
		} else {
			LoadOwnersRanking (
				() => {
					// this != null uses Unity's destroyed-object check, so a response that arrives
					// after the view is destroyed does nothing.
					if (this != null) {
						UpdateView ();
					}
				},
				() => {
					if (this != null) {
						UpdateView ();
					}
				});
		}

	}

	RankingModel GetModel (int rankingIndex)
	{
		RankingData data = null;
		rankingData.TryGetValue (genreState, out data);
		var rankingModels = data.GetRankingModels (categoryState);
		return rankingModels.Find ((m) => {
			return m.RankingIndex == rankingIndex;
		});
	}

	bool IsExistRankingData (int rankingIndex)
	{
		RankingData data = null;
		List<RankingModel> models = null;
		rankingData.TryGetValue (genreState, out data);
		models = data.GetRankingModels (categoryState);
		return models.Exists ((m) => {
			return m.RankingIndex == rankingIndex;
		});
	}

	/// <summary>
	/// 現在表示しているページのランキングデータは、取得済みかどうか
	/// </summary>
	bool IsAlreadyLoadRankingPage ()
	{
		// Every rank on the current page must be cached. For example, page 3 checks ranks 21..30,
		// and with a Friend count of 25 it checks 21..25, because the upper bound is clamped to
		// RankingCount.
		int baseCount = 1 + (currentPage - 1) * PageItemCount;

		//１ページで最大件数
		//10ページ目の時は１００位、　それ以外は１０で除算して、最大10件を割り出す
		int pageCount = Mathf.Clamp (currentPage * PageItemCount, 1, RankingCount);
		for (int j = baseCount; j <= pageCount; j++) {
			if (!IsExistRankingData (j)) {
				return false;
			}
		}
		return true;
	}

	int GetOwnersRankingIndex ()
	{
		RankingData data = null;
		rankingData.TryGetValue (genreState, out data);
		return data.GetOwnersRankingIndex (categoryState);
	}

	bool IsExistOwnersRanking ()
	{
		RankingData data = null;
		rankingData.TryGetValue (genreState, out data);
		return data.ExistOwnersRankingIndex (categoryState);
	}

	void AddOwnersRanking (RankingModel ownersRankingModel)
	{
		RankingData data = null;
		rankingData.TryGetValue (genreState, out data);

		var index = ownersRankingModel.RankingIndex;
		data.SetOwnersRankingIndex (categoryState, index);

		// 規定項目外なら末尾に追加
		if (index > RankingCountMax) {
			var rankingList = data.GetRankingModels (categoryState);
			rankingList.Add (ownersRankingModel);
		}
	}

	void ClearRankingData ()
	{
		// Clears the cached data of every genre, not just the current one.
		foreach (var item in rankingData) {
			var data = item.Value;
			data.Clear ();
		}
	}

	void UpdateView (bool showMyRanking = false)
	{
		// ランキング画面を開く前にデータチェックを行うので、loading中の可能性がない
		UpdateHeaderAndFooter ();
		// The totaling label is hidden on each redraw and shown again only when a page load fails.
		totalingLabel.gameObject.SetActive (false);

		if (IsAlreadyLoadRankingPage ()) {
			GenerateItems (showMyRanking);
		} else {
			SetDisableButtons ();
			Util.DeleteAllChildren (grid.transform);

			if (loadingIcon == null) {
				// Created only while loadingIcon is null; the panel depth plus uiLoadPriority
				// draws it above the list.
				loadingIcon = SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo (loadingIconPos, MainPanel.depth + uiLoadPriority);
			}

			LoadRankingModels (
				() => {
					if (this != null) {
						UpdateHeaderAndFooter ();
						GenerateItems (showMyRanking);
					}
				},
				() => {
					if (this != null) {
						UpdateHeaderAndFooter ();
						Util.DeleteAllChildren (loadingIconPos.transform);
						// A failed page fetch is treated as totaling in progress.
						// LoadRankingModels has already cleared the cache, the list stays empty
						// and the totaling label is shown.
						totalingLabel.gameObject.SetActive (true);
						scrollView.ResetPosition ();
					}
				});
		}
	}

	void LoadRankingModels (Action onLoad, Action onConfrict)
	{
		// Fetches one page for the current genre and category and appends it to that genre's
		// cache. Any error clears the cache of every genre before onConfrict runs.
		RankingModel.LoadRankings (currentPage, genreState, categoryState,
			models => {
				RankingData data = null;
				rankingData.TryGetValue (genreState, out data);
				data.AddRankingModels (categoryState, models);
				onLoad ();
			},
			s => {
				ClearRankingData ();
				onConfrict ();
			});
	}

	void LoadOwnersRanking (Action onLoad, Action onConfrict)
	{
		SetDisableButtons ();

		if (loadingIcon == null) {
			// Uses the scroll view's panel depth here, while UpdateView uses MainPanel's depth.
			loadingIcon = SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo (loadingIconPos, scrollView.panel.depth + uiLoadPriority);
		}

		// On success the own rank index is stored and, beyond 100, the model itself is appended.
		// The failure path leaves the cache as it is.
		RankingModel.LoadOwnRanking (genreState, categoryState,
				m => {
					AddOwnersRanking (m);
					onLoad ();
				},
				s => {
					onConfrict ();
				});
	}

	void GenerateItems (bool showOwnersRanking)
	{
		Util.DeleteAllChildren (grid.transform);
		Util.DeleteAllChildren (loadingIconPos.transform);

		var ownersRankingIndex = GetOwnersRankingIndex ();
		var disableItems = new List<GameObject> ();
		// ownersPage is the player's position within a page: rank 23 gives 3, and rank 30 gives 0.
		// Ranks 1 to 3 of a page within the top 100 are already visible at the top, so no scroll
		// adjustment is made for them.
		var ownersPage = (ownersRankingIndex % PageItemCount);

		//自分の順位がページ上部にある時はスクロール位置を調整しない
		if (ownersPage < 4 && ownersPage != 0 && ownersRankingIndex <= RankingCountMax) {
			showOwnersRanking = false;
		}

		for (int i = 0; i < PageItemCount; i++) {
			var rankingIndex = 1 + i + (currentPage - 1) * PageItemCount;

			if (!IsExistRankingData (rankingIndex)) {
				break;
			}

			var item = InstantiateItem (rankingIndex);

			// Rows below the player's rank are collected so RepositionItems can hide them while
			// scrolling to the player. For example, own rank 27 on page 3 collects rows 28..30.
			if (showOwnersRanking && rankingIndex > ownersRankingIndex) {
				disableItems.Add (item);
			}
		}

		// On page 10, a rank beyond 100 is shown as an extra row after rank 100, using the model
		// that AddOwnersRanking appended.
		if (currentPage == PageMax && ownersRankingIndex > RankingCountMax) {
			InstantiateItem (ownersRankingIndex);
		}

		RepositionItems (showOwnersRanking, disableItems);
	}

	GameObject InstantiateItem (int rankingIndex)
	{
		var item = GetModel (rankingIndex);
		GameObject obj = Util.InstantiateTo (grid.gameObject, itemPrefab);
		// The three-digit zero padding makes names such as item007 sort in rank order.
		obj.name = string.Format ("item{0:000}", rankingIndex);

		RankingListItem viewItem = obj.GetComponent<RankingListItem> ();
		viewItem.Initialize (item);
		return obj;
	}

	void RepositionItems (bool showOwnersRanking, List<GameObject> disableItems)
	{
		grid.Reposition ();

		// Hiding the rows below the player and resetting with a bottom pivot brings the player's
		// row to the bottom of the view. The rows are then shown again and the pivot is returned
		// to Top, so later resets scroll to the top.
		if (showOwnersRanking) {
			foreach (var itemObj in disableItems) {
				itemObj.SetActive (false);
			}

			//リポジションを使うと、はみ出した要素に合わせ、gridのトランスフォームが変更されてしまうため
			scrollView.contentPivot = UIWidget.Pivot.Bottom;
			scrollView.ResetPosition ();

			foreach (var itemObj in disableItems) {
				itemObj.SetActive (true);
			}
			scrollView.contentPivot = UIWidget.Pivot.Top; //コンテンツピボットトップに戻す
		} else {
			scrollView.ResetPosition ();
		}
	}

	void UpdateHeaderAndFooter ()
	{
		// Ceiling of RankingCount / 10: 100 gives 10 pages, and 25 gives 3.
		var pageMax = 1 + (RankingCount - 1) / PageItemCount;
		footer.UpdateView (currentPage, pageMax);
		header.UpdateView (genreState, categoryState);
	}

	void SetDisableButtons ()
	{
		header.DisableButtons ();
		footer.DisableButtons ();
	}

	//コールバックメソッド
	void OnGenreButton (RankingModel.Genre genre)
	{
		if (genreState == genre) {
			return;
		}

		genreState = genre;
		currentPage = 1; //現在取得済みデータと被らないよう、常に先頭ページにする

		if (IsExistOwnersRanking ()) {
			UpdateView ();
		} else {
			LoadOwnersRanking (
				() => {
					if (this != null) {
						UpdateView ();
					}
				},
				() => {
					if (this != null) {
						UpdateView ();
					}
				});
		}
	}

	void OnCategoryButton (RankingModel.Category category)
	{
		if (categoryState == category) {
			return;
		}

		categoryState = category;
		currentPage = 1; //現在取得済みデータと被らないよう、常に先頭ページにする

		if (IsExistOwnersRanking ()) {
			UpdateView ();
		} else {
			LoadOwnersRanking (
				() => {
					if (this != null) {
						UpdateView ();
					}
				},
				() => {
					if (this != null) {
						UpdateView ();
					}
				});
		}
	}

	void OnPagerButton (bool isNext)
	{
		if (isNext) {
			// There is no bounds check here. The footer disables next on the last page and back on
			// page 1, which keeps currentPage in range.
			currentPage++;
		} else {
			currentPage--;
		}

		UpdateView ();
	}

	void OnOwnersRankingButton ()
	{
		if (IsExistOwnersRanking ()) {
			// Jumps to the page holding the player's rank. Rank 27 gives 1 + 26 / 10 = 3, and a
			// rank beyond 100 clamps to page 10, where GenerateItems appends it.
			currentPage = Mathf.Clamp (1 + (GetOwnersRankingIndex () - 1) / PageItemCount, 1, PageMax);
			UpdateView (true);
		} else {
			LoadOwnersRanking (
				() => {
					if (this != null) {
						currentPage = Mathf.Clamp (1 + (GetOwnersRankingIndex () - 1) / PageItemCount, 1, PageMax);
						UpdateView (true);
					}
				},
				() => {
					if (this != null) {
						// Failure here is reported as totaling in progress. The list already shown
						// is left in place, and UpdateHeaderAndFooter turns the footer buttons
						// back on.
						ConfirmDialog.Generate ("現在集計中です。", "OK", null);
						UpdateHeaderAndFooter ();
						Util.DeleteAllChildren (loadingIconPos.transform);
					}
				});
		}
	}
}
