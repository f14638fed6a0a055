using System;
using UnityEngine;

/// <summary>
/// The sub-tabs of the friend page: friends, requests sent and requests received. OnTabChanged
/// reports the tab chosen.
/// </summary>
public class FriendTab : MonoBehaviour
{
	[SerializeField]
	private GameObject friendActiveObj;

	[SerializeField]
	private GameObject sentActiveObj;

	[SerializeField]
	private GameObject receivedActiveObj;

	private FriendListTabType currentFriendTabType = FriendListTabType.Friend;

	public Action<FriendListTabType> OnTabChanged;

	public FriendListTabType CurrentFriendTabType
	{
		get
		{
			return currentFriendTabType;
		}
	}

	/// <summary>
	/// Starts on the friends tab without reporting a change.
	/// </summary>
	public void Initialize()
	{
		currentFriendTabType = FriendListTabType.Friend;
		UpdateView();
	}

	public void OnFriendTab()
	{
		ChangeTab(FriendListTabType.Friend);
	}

	public void OnSentTab()
	{
		ChangeTab(FriendListTabType.FriendSent);
	}

	public void OnReceivedTab()
	{
		ChangeTab(FriendListTabType.FriendReceived);
	}

	private void ChangeTab(FriendListTabType type)
	{
		if (currentFriendTabType == type)
		{
			return;
		}
		currentFriendTabType = type;
		UpdateView();
		if (OnTabChanged != null)
		{
			OnTabChanged(type);
		}
	}

	private void UpdateView()
	{
		friendActiveObj.SetActive(currentFriendTabType == FriendListTabType.Friend);
		sentActiveObj.SetActive(currentFriendTabType == FriendListTabType.FriendSent);
		receivedActiveObj.SetActive(currentFriendTabType == FriendListTabType.FriendReceived);
	}
}
