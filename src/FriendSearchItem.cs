using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds a player by user code and offers a friend request to them. A player who is already a
/// friend, or the user themself, gets a message instead.
/// </summary>
public class FriendSearchItem : MonoBehaviour
{
	[SerializeField]
	private UIInput codeInput;

	[SerializeField]
	private UIButton searchButton;

	private List<FriendModel> friendList = new List<FriendModel>();

	/// <summary>
	/// Receives the player found and the kind of friendship asked for.
	/// </summary>
	public Action<PlayerModel, FriendCategory> OnFriendRequestListener;

	public List<FriendModel> FriendList
	{
		get
		{
			return friendList;
		}
		set
		{
			friendList = value ?? new List<FriendModel>();
		}
	}

	public void OnSearchButton()
	{
		string code = codeInput.value == null ? string.Empty : codeInput.value.Trim();
		if (code.Length == 0)
		{
			return;
		}
		searchButton.isEnabled = false;
		NeighborModel.SearchPlayer(code, (PlayerModel player) =>
		{
			// The reply can come after the friend page has been left.
			if (this == null)
			{
				return;
			}
			searchButton.isEnabled = true;
			OnFound(player);
		});
	}

	private void OnFound(PlayerModel player)
	{
		string okText = Localization.Get("FriendList.Ok");
		if (player.id == SingletonBehaviour<GameController>.Instance.User.id)
		{
			ConfirmDialog.Generate(Localization.Get("FriendList.Search.Myself"), okText);
			return;
		}
		if (friendList.Exists(f => f.toUserId == player.id))
		{
			ConfirmDialog.Generate(Localization.Format("FriendList.Search.AlreadyFriend", player.nickname), okText);
			return;
		}
		FriendRequestConfirmDialog dialog = FriendRequestConfirmDialog.GenerateDialog(
			Localization.Format("FriendList.Search.ConfirmOffer", player.nickname),
			okText,
			Localization.Get("FriendList.Cancel"),
			player);
		dialog.onOK = (ConfirmDialog d) =>
		{
			codeInput.value = string.Empty;
			if (OnFriendRequestListener != null)
			{
				OnFriendRequestListener(player, FriendCategory.Real);
			}
		};
	}
}
