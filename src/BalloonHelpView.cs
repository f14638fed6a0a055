/*
 * Lists balloon help requests under two tabs, friend help and global help. Each tab's list is
 * fetched once and cached in helpModelList by help type, so switching back to a tab only redraws
 * it. A fetch that returns nothing falls through to Shuffle. Rows call back into UpdateView after
 * packing, and HelpModelList gives them the current tab's list, which must already be loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BalloonHelpView : BaseUI
{
	[SerializeField]
	private Prefab itemPrefab;

	[SerializeField]
	private GameObject loadingIconPos;

	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private UIScrollView scrollView;

	[SerializeField]
	private UILabel nothingHelpsLabel;

	private Dictionary<BalloonCargoModel.HelpType, List<BalloonHelpModel>> helpModelList;

	private BalloonCargoModel.HelpType currentHelpType = BalloonCargoModel.HelpType.FriendHelp;

	public List<BalloonHelpModel> HelpModelList
	{
		get
		{
			return helpModelList[currentHelpType];
		}
	}

	public void Initialize()
	{
		helpModelList = new Dictionary<BalloonCargoModel.HelpType, List<BalloonHelpModel>>();
		LoadHelps();
	}

	/// <summary>
	/// Creates rows only for requests that are not IsPackableAll, and marks each player as a friend
	/// only on the friend tab. When no rows are made, the "nothing" label shows.
	/// </summary>
	public void UpdateView()
	{
		Util.DeleteAllChildren(grid.transform);
		List<BalloonHelpModel> list = helpModelList[currentHelpType];
		int num = 0;
		for (int i = 0; i < list.Count; i++)
		{
			if (!list[i].IsPackableAll)
			{
				GameObject gameObject = Util.InstantiateTo(grid.gameObject, itemPrefab);
				BalloonHelpListItem component = gameObject.GetComponent<BalloonHelpListItem>();
				bool flag = currentHelpType == BalloonCargoModel.HelpType.FriendHelp;
				list[i].player.IsFriend = flag;
				component.Initialize(list[i], this);
				num++;
			}
		}
		grid.Reposition();
		scrollView.ResetPosition();
		nothingHelpsLabel.gameObject.SetActive(num <= 0);
	}

	/// <summary>
	/// A cached tab skips the fetch. Otherwise the loading icon shows until the response arrives.
	/// </summary>
	private void LoadHelps()
	{
		if (helpModelList.ContainsKey(currentHelpType))
		{
			UpdateView();
			return;
		}
		nothingHelpsLabel.gameObject.SetActive(false);
		SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingIconPos, 100);
		BalloonHelpModel.Index(currentHelpType, delegate(List<BalloonHelpModel> helpList)
		{
			Util.DeleteAllChildren(loadingIconPos.transform);
			if (helpList.Count <= 0)
			{
				OnShuffle();
			}
			else
			{
				SetupHelpModelList(helpList);
			}
		});
	}

	/// <summary>
	/// Locks input with a transparent lock until the shuffle answers. On failure the list is
	/// cleared, the label shows the server's message, and nothing is cached, so the next LoadHelps
	/// fetches again.
	/// </summary>
	public void OnShuffle()
	{
		nothingHelpsLabel.gameObject.SetActive(false);
		SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingIconPos, 100);
		SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Transparent);
		BalloonHelpModel.Shuffle(currentHelpType, delegate(List<BalloonHelpModel> helpList)
		{
			SingletonBehaviour<UIManager>.Instance.Unlock();
			SetupHelpModelList(helpList);
		}, delegate(string message)
		{
			SingletonBehaviour<UIManager>.Instance.Unlock();
			Util.DeleteAllChildren(loadingIconPos.transform);
			Util.DeleteAllChildren(grid.transform);
			nothingHelpsLabel.gameObject.SetActive(true);
			nothingHelpsLabel.text = message;
		});
	}

	private void SetupHelpModelList(List<BalloonHelpModel> helpList)
	{
		Util.DeleteAllChildren(loadingIconPos.transform);
		helpModelList[currentHelpType] = helpList;
		UpdateView();
	}

	/// <summary>
	/// Both tab handlers set the type before LoadHelps because it reads currentHelpType.
	/// </summary>
	public void OnLoadFriends()
	{
		currentHelpType = BalloonCargoModel.HelpType.FriendHelp;
		LoadHelps();
	}

	public void OnLoadGlobal()
	{
		currentHelpType = BalloonCargoModel.HelpType.GlobalHelp;
		LoadHelps();
	}
}
